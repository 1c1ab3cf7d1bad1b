/*
 * Checks the fortune tables derived from one chart born 2000-01-01, all through the shared
 * CoreCharts engine. The first test walks annual pillars, the twelve solar-term months of 2024,
 * the day pillar, a February of auspicious-day scores and a ten-day scan, and ties each result to
 * the others. The second test pins how each entry point treats a request beyond its range: empty,
 * clamped or null.
 */
using ShichuSuimeiPro.Core.Services;

namespace ShichuSuimeiPro.Tests.Core;

public class FortuneTablesTests
{
    [Fact]
    public void Annual_monthly_day_fortunes_auspicious_days_and_takujitsu_for_a_chart()
    {
        var chart = CoreCharts.Chart(2000, 1, 1);
        var engine = CoreCharts.Engine;

        // A range of 3 starting at 2024 gives the pillars for 2024, 2025 and 2026, each one step
        // further along the sixty-pillar cycle.
        Assert.Equal(["甲辰", "乙巳", "丙午"], engine.BuildAnnualFortuneRange(chart, 2024, 3).Select(a => a.Pillar.Kanji));

        var months = engine.BuildMonthlyFortunes(chart, 2024);
        Assert.Equal(12, months.Count);
        // Monthly rows follow solar terms, not calendar months. The first row of 2024 begins at 小寒
        // on January 6 at 05:49 JST, and the next begins at 立春.
        Assert.Equal(("小寒〜", new DateTime(2024, 1, 6, 5, 49, 0), "乙丑"), (months[0].TermLabel, months[0].TermStartJst, months[0].Pillar.Kanji));
        Assert.Equal(("立春〜", new DateTime(2024, 2, 4, 17, 27, 0), "丙寅"), (months[1].TermLabel, months[1].TermStartJst, months[1].Pillar.Kanji));
        // RowForCalendarMonth returns the existing row instance, not a copy. For calendar month 2
        // that is the row whose term starts in February.
        Assert.Same(months[1], MonthlyFortuneCalendar.RowForCalendarMonth(months, 2024, 2));

        var day = new DateOnly(2024, 2, 10);
        Assert.Equal(ShichuCalculationEngine.DayPillar(day).Kanji, DateFortuneAnalyzer.Analyze(chart, day).Kanji);

        var feb = AuspiciousDayCalculator.ForMonth(chart, 2024, 2);
        // 2024 is a leap year, so February gives 29 day entries.
        Assert.Equal(29, feb.Count);
        // Index 9 is February 10, because index 0 is the 1st, so a calendar score equals the
        // single-day analysis for that date.
        Assert.Equal(DateFortuneAnalyzer.Analyze(chart, day).Score, feb[9].Score);

        var scan = TakujitsuScanner.Scan(chart, day, 10);
        // The scan starts on the given day itself and covers consecutive days, so 10 days from
        // February 10 run through February 19.
        Assert.Equal(Enumerable.Range(0, 10).Select(day.AddDays), scan.Select(s => s.Date));
    }

    [Fact]
    public void Out_of_range_requests_are_clamped_or_empty()
    {
        var chart = CoreCharts.Chart(2000, 1, 1);
        // Month 13 gives an empty list rather than an exception.
        Assert.Empty(AuspiciousDayCalculator.ForMonth(chart, 2024, 13));
        // A request for 200 days is cut down to TakujitsuScanner.MaxDays.
        Assert.Equal(TakujitsuScanner.MaxDays, TakujitsuScanner.Scan(chart, new DateOnly(2024, 1, 1), 200).Count);
        // A request for 500 years yields 120 entries.
        Assert.Equal(120, CoreCharts.Engine.BuildAnnualFortuneRange(chart, 2000, 500).Count);
        // Calendar month 0 matches no row and gives null.
        Assert.Null(MonthlyFortuneCalendar.RowForCalendarMonth(CoreCharts.Engine.BuildMonthlyFortunes(chart, 2024), 2024, 0));
    }
}
