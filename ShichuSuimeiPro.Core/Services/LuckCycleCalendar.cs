/*
 * Places luck-cycle boundaries on the calendar. The chart's start age is rounded to whole months,
 * and each later row adds twelve months per year of StartAge difference. Current uses these
 * boundaries to pick the row in force on a given date.
 */
using ShichuSuimeiPro.Core.Domain;

namespace ShichuSuimeiPro.Core.Services;

/// <summary>
/// 大運サイクルの開始日を既存 ChartResult から算出する。
/// </summary>
/// <remarks>
/// 開始年月齢は月数に四捨五入し、大運境界は月精度（出生日に月数を加算）で扱う。
/// </remarks>
public static class LuckCycleCalendar
{
    /// <summary>開始年月齢（年単位、小数可）を大運境界に使う整数月数へ四捨五入する</summary>
    public static int StartMonths(double startAgeYears) =>
        (int)Math.Round(startAgeYears * 12, MidpointRounding.AwayFromZero);

    /// <summary>大運行の開始日（月精度）。開始年月齢が無いか大運行が無い場合は null</summary>
    public static DateOnly? StartDate(ChartResult chart, LuckCycleRow row)
    {
        if (!chart.LuckStartAgeYears.HasValue || chart.LuckCycles.Count == 0) return null;
        // 日数ではなく月数で加算する
        var dateMonths = StartMonths(chart.LuckStartAgeYears.Value)
                         + (row.StartAge - chart.LuckCycles[0].StartAge) * 12;
        // For example, a start age of 3.5 years gives 42 months; a row whose StartAge is 10 above
        // the first adds 120 months, so its boundary is 162 months after birth; AddMonths clamps
        // to the month's last day.
        return chart.Input.BirthDate.AddMonths(dateMonths);
    }

    /// <summary>asOf 時点の大運行（開始日が asOf 以前の最後の行。該当なしは最初の行）。境界の初日はその行に含める</summary>
    public static LuckCycleRow? Current(ChartResult chart, DateOnly asOf)
    {
        if (chart.LuckCycles.Count == 0) return null;
        var current = chart.LuckCycles[0];
        // Rows are scanned in list order and the last one already started wins. Before the first
        // boundary, or when a missing start age makes every StartDate null, the first row is
        // returned.
        foreach (var row in chart.LuckCycles)
            if (StartDate(chart, row) is { } d && d <= asOf) current = row;
        return current;
    }
}
