/*
 * Books three appointments around the current month and checks the newest-first listing, the
 * revenue summary and the twelve-month revenue table. Because the dates follow the real clock, the
 * expected upcoming count is computed at run time rather than fixed.
 */
using FortuneKit.Application.Practice;

namespace ShichuSuimeiPro.Tests.FortuneKit;

public class PracticeStoreTests
{
    [Fact]
    public async Task Appointments_are_booked_listed_and_summed_into_revenue()
    {
        using var host = new FortuneKitHost();
        await host.Get<InitializePracticeStoreUseCase>().ExecuteAsync();
        var now = DateTimeOffset.Now;
        // Noon on the 1st of the current month at the local offset. Run before noon on the 1st,
        // this time still lies in the future.
        var thisMonth = new DateTimeOffset(new DateTime(now.Year, now.Month, 1, 12, 0, 0));
        var book = host.Get<CreateAppointmentUseCase>();
        await book.ExecuteAsync(new CreateAppointmentRequest("佐藤花子", thisMonth, 10000, "総合運", "予約", ""));
        await book.ExecuteAsync(new CreateAppointmentRequest("鈴木一郎", thisMonth.AddMonths(-2), 5000, "仕事", "予約", ""));
        var future = await book.ExecuteAsync(new CreateAppointmentRequest("田中三郎", thisMonth.AddMonths(1), 8000, "恋愛", "予約", "初回"));

        var listed = await host.Get<ListAppointmentsUseCase>().ExecuteAsync(50);
        // Listed by appointment time, latest first: next month, this month, then two months ago.
        Assert.Equal(["田中三郎", "佐藤花子", "鈴木一郎"], listed.Select(a => a.CustomerName));
        Assert.Equal(future, listed[0]);
        // The argument caps how many appointments are returned.
        Assert.Equal(2, (await host.Get<ListAppointmentsUseCase>().ExecuteAsync(2)).Count);

        var summary = await host.Get<GetRevenueSummaryUseCase>().ExecuteAsync();
        // 23000 is the sum of all three fees (10000 + 5000 + 8000). The last figure counts
        // appointments after now: next month's, plus this month's if its noon has not passed yet.
        Assert.Equal(new RevenueSummaryDto(1, 10000, 3, 23000, thisMonth > now ? 2 : 1), summary);

        var monthly = await host.Get<GetMonthlyRevenueUseCase>().ExecuteAsync(12);
        Assert.Equal(12, monthly.Count);
        // The twelve monthly rows end at the current month. So [^1] is this month and [^3] is two
        // months back.
        Assert.Equal(new MonthlyRevenueDto(thisMonth.ToString("yyyy/MM"), 1, 10000), monthly[^1]);
        Assert.Equal(new MonthlyRevenueDto(thisMonth.AddMonths(-2).ToString("yyyy/MM"), 1, 5000), monthly[^3]);
        // 10000 + 5000 = 15000. Next month's 8000 lies outside the window.
        Assert.Equal(15000, monthly.Sum(m => m.Revenue));
    }
}
