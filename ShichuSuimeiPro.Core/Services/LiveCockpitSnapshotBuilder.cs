/*
 * Gathers one day's readings: the active luck cycle, the annual row for the engine's solar year,
 * the latest monthly term already begun, and the day reading. The caller supplies the engine,
 * chart and date.
 */
using ShichuSuimeiPro.Core.Domain;

namespace ShichuSuimeiPro.Core.Services;

public sealed record CockpitSnapshot(
    LuckCycleRow? CurrentLuck,
    AnnualFortuneRow ThisYear,
    MonthlyFortuneRow? ThisMonth,
    DateFortune Today);

public static class LiveCockpitSnapshotBuilder
{
    /// <summary>指定日（既定は呼び出し側が与える「今日」）のライブコクピット状態を組み立てる。</summary>
    public static CockpitSnapshot Build(IShichuCalculationEngine engine,
        ChartResult chart, DateOnly asOf)
    {
        var currentLuck = LuckCycleCalendar.Current(chart, asOf);
        var thisYear = engine.BuildAnnualFortuneRange(chart, engine.SolarYearOf(asOf), 1)[0];
        var asOfDateTime = asOf.ToDateTime(TimeOnly.MinValue);
        // Last year's rows let early-January dates find a term begun the previous year; terms
        // starting after midnight of asOf are excluded, giving null if none qualify.
        var thisMonth = engine.BuildMonthlyFortunes(chart, asOf.Year)
            .Concat(engine.BuildMonthlyFortunes(chart, asOf.Year - 1))
            .Where(m => m.TermStartJst <= asOfDateTime)
            .OrderByDescending(m => m.TermStartJst)
            .FirstOrDefault();
        var today = DateFortuneAnalyzer.Analyze(chart, asOf);
        return new CockpitSnapshot(currentLuck, thisYear, thisMonth, today);
    }
}
