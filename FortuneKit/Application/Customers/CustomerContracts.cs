/*
 * Defines the records and the repository contract that carry customers and their reading sessions
 * between the use cases and storage. CreateCustomerRequest serves both for new customers and for
 * updates, while CustomerDto adds the stored id and the theme of the most recent session. Reading
 * sessions are added against an existing customer id and listed back with that customer's name
 * attached.
 */
using FortuneKit.Domain;

namespace FortuneKit.Application.Customers;

/// <summary>顧客一件。LastReadingTheme は直近の鑑定テーマ（まだ鑑定していなければ null）。</summary>
public sealed record CustomerDto(
    string CustomerId,
    string DisplayName,
    string Kana,
    DateOnly BirthDate,
    TimeOnly? BirthTime,
    Gender Gender,
    string BirthPlace,
    string Notes,
    string? LastReadingTheme);

/// <summary>顧客検索。Text が空なら全件。新しく登録した順に Offset 件を飛ばして Limit 件まで。</summary>
public sealed record CustomerSearchQuery(string Text, int Limit, int Offset);

/// <summary>顧客の登録（更新にも同じ形を使う）。</summary>
public sealed record CreateCustomerRequest(
    string DisplayName,
    string Kana,
    DateOnly BirthDate,
    TimeOnly? BirthTime,
    Gender Gender,
    string? BirthPlace,
    string Notes);

/// <summary>鑑定一回分の記録。</summary>
public sealed record CreateReadingSessionRequest(
    string CustomerId,
    string RuleSetId,
    string Theme,
    string ChartSummary,
    string DraftText,
    string DeliveryText,
    string ExportPath,
    string Notes);

/// <summary>鑑定履歴の一行（顧客名つき）。</summary>
public sealed record ReadingSessionDto(
    string SessionId,
    string CustomerId,
    string CustomerName,
    string RuleSetId,
    string Theme,
    string ChartSummary,
    string DraftText,
    string DeliveryText,
    string ExportPath,
    string Notes,
    DateTimeOffset CreatedAt);

/// <summary>顧客と鑑定履歴の保存先。</summary>
public interface ICustomerRepository
{
    /// <summary>表が無ければ作る（何度呼んでもよい）。</summary>
    Task InitializeAsync();
    /// <summary>
    /// Matching and paging follow CustomerSearchQuery, so the returned list is at most Limit long.
    /// </summary>
    Task<IReadOnlyList<CustomerDto>> SearchAsync(CustomerSearchQuery query);
    /// <summary>
    /// Returns the stored customer with its new id; a fresh customer has no sessions yet.
    /// </summary>
    Task<CustomerDto> CreateAsync(CreateCustomerRequest request);
    /// <summary>該当する顧客が無ければ null。</summary>
    Task<CustomerDto?> UpdateAsync(string customerId, CreateCustomerRequest request);
    /// <summary>顧客とその鑑定履歴を削除する。</summary>
    Task DeleteAsync(string customerId);
    /// <summary>
    /// The request names an existing customer id, and the returned row carries that customer's
    /// name.
    /// </summary>
    Task<ReadingSessionDto> AddSessionAsync(CreateReadingSessionRequest request);
    /// <summary>customerId が空なら全顧客の履歴。新しい順。</summary>
    Task<IReadOnlyList<ReadingSessionDto>> ListSessionsAsync(string customerId, int limit);
}
