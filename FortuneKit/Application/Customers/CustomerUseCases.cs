/*
 * Wraps each ICustomerRepository operation in its own use case class that passes the call straight
 * through; only the update case adds a rule of its own. Each class takes the repository through
 * its primary constructor, so they all work on whatever instance the caller injects.
 */
namespace FortuneKit.Application.Customers;

/// <summary>顧客ストア（表）を用意する。</summary>
public sealed class InitializeCustomerStoreUseCase(ICustomerRepository repository)
{
    public Task ExecuteAsync() => repository.InitializeAsync();
}

/// <summary>氏名・かな・メモの文字列で顧客を探す（ページ指定つき）。</summary>
public sealed class SearchCustomersUseCase(ICustomerRepository repository)
{
    public Task<IReadOnlyList<CustomerDto>> ExecuteAsync(CustomerSearchQuery query) => repository.SearchAsync(query);
}

/// <summary>顧客を登録する。</summary>
public sealed class CreateCustomerUseCase(ICustomerRepository repository)
{
    public Task<CustomerDto> ExecuteAsync(CreateCustomerRequest request) => repository.CreateAsync(request);
}

/// <summary>登録済みの顧客の内容を書き換える。</summary>
public sealed class UpdateCustomerUseCase(ICustomerRepository repository)
{
    /// <summary>
    /// Turns the repository's null for an unknown id into KeyNotFoundException, so a caller gets
    /// either the updated customer or an exception, never null.
    /// </summary>
    public async Task<CustomerDto> ExecuteAsync(string customerId, CreateCustomerRequest request) =>
        await repository.UpdateAsync(customerId, request)
        ?? throw new KeyNotFoundException($"顧客（{customerId}）が見つかりません。");
}

/// <summary>顧客を削除する。その顧客の鑑定履歴もすべて消える。</summary>
public sealed class DeleteCustomerUseCase(ICustomerRepository repository)
{
    public Task ExecuteAsync(string customerId) => repository.DeleteAsync(customerId);
}

/// <summary>鑑定を一回分、顧客の履歴へ記録する。</summary>
public sealed class CreateReadingSessionUseCase(ICustomerRepository repository)
{
    /// <summary>
    /// The repository looks up the customer named in the request; this use case adds no check of
    /// its own.
    /// </summary>
    public Task<ReadingSessionDto> ExecuteAsync(CreateReadingSessionRequest request) => repository.AddSessionAsync(request);
}

/// <summary>鑑定履歴を新しい順に返す。customerId が空なら全顧客分。</summary>
public sealed class ListReadingSessionsUseCase(ICustomerRepository repository)
{
    public Task<IReadOnlyList<ReadingSessionDto>> ExecuteAsync(string customerId, int limit) =>
        repository.ListSessionsAsync(customerId, limit);
}
