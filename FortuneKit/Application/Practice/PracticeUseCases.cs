/*
 * Wraps the practice repository. Three use cases forward their calls directly, and two build
 * revenue figures by calling SumFeesAsync over computed ranges that include the start and exclude
 * the end.
 */
namespace FortuneKit.Application.Practice;

/// <summary>予約・売上ストア（表）を用意する。</summary>
public sealed class InitializePracticeStoreUseCase(IPracticeRepository repository)
{
    public Task ExecuteAsync() => repository.InitializeAsync();
}

/// <summary>予約を登録する。</summary>
public sealed class CreateAppointmentUseCase(IPracticeRepository repository)
{
    public Task<AppointmentDto> ExecuteAsync(CreateAppointmentRequest request) => repository.AddAsync(request);
}

/// <summary>予約を予定日時の新しい順に返す。</summary>
public sealed class ListAppointmentsUseCase(IPracticeRepository repository)
{
    public Task<IReadOnlyList<AppointmentDto>> ExecuteAsync(int limit) => repository.ListAsync(limit);
}

/// <summary>今月（この PC の暦で）・通算の件数と売上、今後の予約件数。</summary>
public sealed class GetRevenueSummaryUseCase(IPracticeRepository repository)
{
    public async Task<RevenueSummaryDto> ExecuteAsync()
    {
        var now = DateTimeOffset.Now;
        // The month start is a DateTime with no offset and converts to DateTimeOffset at the local
        // offset. For a day in March, the range runs from the 1st of March up to, but not
        // including, the 1st of April.
        var monthStart = new DateTime(now.Year, now.Month, 1);
        var month = await repository.SumFeesAsync(monthStart, monthStart.AddMonths(1));
        var total = await repository.SumFeesAsync(DateTimeOffset.MinValue, DateTimeOffset.MaxValue);
        // The upcoming range starts at this moment, so an appointment scheduled a minute ago is no
        // longer counted.
        var upcoming = await repository.SumFeesAsync(now, DateTimeOffset.MaxValue);
        // Only the count of the upcoming range is kept; its revenue is dropped.
        return new RevenueSummaryDto(month.Count, month.Revenue, total.Count, total.Revenue, upcoming.Count);
    }
}

/// <summary>今月までの直近 months か月の売上を、古い月から順に返す。</summary>
public sealed class GetMonthlyRevenueUseCase(IPracticeRepository repository)
{
    public async Task<IReadOnlyList<MonthlyRevenueDto>> ExecuteAsync(int months)
    {
        var today = DateTime.Now;
        var thisMonth = new DateTime(today.Year, today.Month, 1);
        var rows = new List<MonthlyRevenueDto>();
        // back counts down from months - 1 to 0, so rows come out oldest first; for example,
        // months = 3 in May gives March, April and May. A months value of zero or less gives an
        // empty list.
        for (var back = months - 1; back >= 0; back--)
        {
            var start = thisMonth.AddMonths(-back);
            var (count, revenue) = await repository.SumFeesAsync(start, start.AddMonths(1));
            // The invariant culture keeps the slash as written; under another culture, '/' in a
            // custom format becomes that culture's date separator.
            rows.Add(new MonthlyRevenueDto(start.ToString("yyyy/MM", System.Globalization.CultureInfo.InvariantCulture), count, revenue));
        }
        return rows;
    }
}
