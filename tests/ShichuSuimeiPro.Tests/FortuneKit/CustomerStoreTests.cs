/*
 * Checks the customer store through its use cases and a fresh host per test. It covers repeated
 * initialisation, paged and text search (including kana), update with a cleared birth time, and
 * deletion that takes the customer's reading sessions with it. It also covers session listing and
 * the last-theme field, and refusal of unknown customer ids. Initialize must run before any other
 * use case, because every test calls it first.
 */
using FortuneKit.Application.Customers;
using FortuneKit.Data.Sqlite;
using FortuneKit.Domain;

namespace ShichuSuimeiPro.Tests.FortuneKit;

public class CustomerStoreTests
{
    /// <summary>
    /// Every person shares the same birth date, time, gender and place, so only name and kana
    /// differ between records.
    /// </summary>
    private static CreateCustomerRequest Person(string name, string kana = "") =>
        new(name, kana, new DateOnly(1990, 5, 17), new TimeOnly(8, 30), Gender.Female, "東京都", "");

    [Fact]
    public async Task Customers_are_registered_searched_with_paging_updated_and_deleted_with_their_sessions()
    {
        using var host = new FortuneKitHost();
        await host.Get<InitializeCustomerStoreUseCase>().ExecuteAsync();
        // Initialising twice must not fail, so the store setup can be called on each start.
        await host.Get<InitializeCustomerStoreUseCase>().ExecuteAsync();
        var create = host.Get<CreateCustomerUseCase>();
        var sato = await create.ExecuteAsync(Person("佐藤花子", "さとうはなこ"));
        await create.ExecuteAsync(Person("鈴木一郎"));
        await create.ExecuteAsync(Person("佐藤次郎"));
        var search = host.Get<SearchCustomersUseCase>();

        // Pages of 2: offset 0 gives the first two results, offset 2 the remaining one.
        var firstPage = await search.ExecuteAsync(new CustomerSearchQuery("", 2, 0));
        var secondPage = await search.ExecuteAsync(new CustomerSearchQuery("", 2, 2));
        // The first page holds the two most recently created customers, latest first.
        Assert.Equal(["佐藤次郎", "鈴木一郎"], firstPage.Select(c => c.DisplayName));
        Assert.Equal("佐藤花子", Assert.Single(secondPage).DisplayName);
        // The text query matches the two names that contain it, not the third.
        Assert.Equal(2, (await search.ExecuteAsync(new CustomerSearchQuery("佐藤", 100, 0))).Count);
        // The query matches the kana field, which only this customer has filled in.
        Assert.Equal(sato.CustomerId, Assert.Single(await search.ExecuteAsync(new CustomerSearchQuery("はなこ", 100, 0))).CustomerId);

        // The request is rebuilt with `with`, so update receives full field values. A null birth
        // time clears the stored time, while the unchanged birth date and gender are kept.
        var updated = await host.Get<UpdateCustomerUseCase>().ExecuteAsync(sato.CustomerId,
            Person("山田花子") with { BirthTime = null, BirthPlace = "大阪府" });
        Assert.Equal(("山田花子", null, "大阪府", new DateOnly(1990, 5, 17), Gender.Female),
            (updated.DisplayName, updated.BirthTime, updated.BirthPlace, updated.BirthDate, updated.Gender));

        await host.Get<CreateReadingSessionUseCase>().ExecuteAsync(new CreateReadingSessionRequest(sato.CustomerId, "STANDARD_JP", "仕事", "", "", "", "", ""));
        await host.Get<DeleteCustomerUseCase>().ExecuteAsync(sato.CustomerId);
        Assert.DoesNotContain(await search.ExecuteAsync(new CustomerSearchQuery("", 100, 0)), c => c.CustomerId == sato.CustomerId);
        // The session table is counted with raw SQL, since deletion removed the customer from
        // every use case's view.
        using var connection = host.Get<ISqliteConnectionFactory>().OpenConnection();
        using var count = connection.CreateCommand();
        count.CommandText = "SELECT COUNT(*) FROM reading_sessions";
        // COUNT(*) comes back as a 64-bit integer, hence 0L. Zero rows means the customer's
        // session was deleted along with the customer.
        Assert.Equal(0L, count.ExecuteScalar());
    }

    [Fact]
    public async Task Reading_sessions_are_listed_newest_first_and_set_the_last_theme()
    {
        using var host = new FortuneKitHost();
        await host.Get<InitializeCustomerStoreUseCase>().ExecuteAsync();
        var a = await host.Get<CreateCustomerUseCase>().ExecuteAsync(Person("佐藤花子"));
        var b = await host.Get<CreateCustomerUseCase>().ExecuteAsync(Person("鈴木一郎"));
        var record = host.Get<CreateReadingSessionUseCase>();
        // Three sessions are recorded in this order: customer a, then b, then a again with a
        // different theme.
        foreach (var (customer, theme) in new[] { (a, "総合"), (b, "恋愛"), (a, "仕事") })
            await record.ExecuteAsync(new CreateReadingSessionRequest(customer.CustomerId, "STANDARD_JP", theme, "", "", "", "", ""));

        var list = host.Get<ListReadingSessionsUseCase>();
        // An empty customer id lists sessions for everyone, newest first.
        Assert.Equal(["仕事", "恋愛", "総合"], (await list.ExecuteAsync("", 100)).Select(s => s.Theme));
        // Filtering by customer id with a limit of 1 yields that customer's latest session,
        // carrying the customer's name.
        var latest = Assert.Single(await list.ExecuteAsync(a.CustomerId, 1));
        Assert.Equal(("仕事", "佐藤花子"), (latest.Theme, latest.CustomerName));
        var customers = await host.Get<SearchCustomersUseCase>().ExecuteAsync(new CustomerSearchQuery("", 100, 0));
        // The search result's last-theme field reflects the newest session, not the first one.
        Assert.Equal("仕事", customers.Single(c => c.CustomerId == a.CustomerId).LastReadingTheme);
    }

    [Fact]
    public async Task Unknown_customer_is_refused_for_update_and_session()
    {
        using var host = new FortuneKitHost();
        await host.Get<InitializeCustomerStoreUseCase>().ExecuteAsync();
        // Both update and session creation throw KeyNotFoundException for an id that was never
        // created.
        await Assert.ThrowsAsync<KeyNotFoundException>(() => host.Get<UpdateCustomerUseCase>().ExecuteAsync("C-none", Person("誰か")));
        await Assert.ThrowsAsync<KeyNotFoundException>(() => host.Get<CreateReadingSessionUseCase>().ExecuteAsync(
            new CreateReadingSessionRequest("C-none", "STANDARD_JP", "総合", "", "", "", "", "")));
    }
}
