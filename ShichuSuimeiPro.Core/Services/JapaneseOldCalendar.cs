/*
 * Converts between Gregorian dates and old-calendar dates using .NET's JapaneseLunisolarCalendar.
 * ToOldCalendar reads the lunar month and day, folds a leap month into 1–12 numbering and takes
 * the year from the Gregorian date. ToGregorian finds a date by calling ToOldCalendar day by day
 * until a conversion matches. Dates outside the calendar's range give null.
 */
using System.Globalization;

namespace ShichuSuimeiPro.Core.Services;

/// <summary>旧暦（太陰太陽暦）を日本独自の暦法（JapaneseLunisolarCalendar）で相互変換する。</summary>
/// <remarks>
/// 対応範囲は JapaneseLunisolarCalendar の対応範囲に従う。範囲外の日付は null を返す。
/// </remarks>
public sealed record OldCalendarDate(int Year, int Month, int Day, bool IsLeapMonth)
{
    public string Format() =>
        $"（旧暦）{Year}年 {(IsLeapMonth ? "閏" : "")}{Month}月{Day}日";
}

public static class JapaneseOldCalendar
{
    private static readonly JapaneseLunisolarCalendar Cal = new();

    public static DateTime MinSupported => Cal.MinSupportedDateTime;
    public static DateTime MaxSupported => Cal.MaxSupportedDateTime;

    /// <summary>日付が JapaneseLunisolarCalendar の対応範囲内かどうか。</summary>
    public static bool IsSupported(DateOnly date) =>
        date.ToDateTime(TimeOnly.MinValue) is var dt &&
        dt >= Cal.MinSupportedDateTime && dt <= Cal.MaxSupportedDateTime;

    public static OldCalendarDate? ToOldCalendar(DateOnly date)
    {
        if (!IsSupported(date)) return null;
        var dt = date.ToDateTime(TimeOnly.MinValue);
        try
        {
            var era = Cal.GetEra(dt);
            var lunarYear = Cal.GetYear(dt);
            var lunarMonth = Cal.GetMonth(dt);
            var lunarDay = Cal.GetDayOfMonth(dt);
            // lunarYear is era-relative, so it serves only this lookup; GetLeapMonth gives the
            // leap month's position in a 13-month year.
            var leapMonth = Cal.GetLeapMonth(lunarYear, era); // 閏月が無い年は 0
            var isLeap = leapMonth != 0 && lunarMonth == leapMonth;
            // Months from the leap position on shift down by one: with a leap month at position 5,
            // month 5 becomes leap 4 and month 6 becomes 5.
            var month = leapMonth != 0 && lunarMonth >= leapMonth ? lunarMonth - 1 : lunarMonth;
            // 旧暦年は旧暦正月（1月）に切り替わる。新暦1〜2月に記録された行は、
            // 当該新暦年の旧暦正月前（=前年の旧暦年）として扱う。
            var lunarYearBase = date.Month is <= 2 && month >= 11
                ? date.Year - 1
                : date.Year;
            return new OldCalendarDate(lunarYearBase, month, lunarDay, isLeap);
        }
        catch (ArgumentOutOfRangeException)
        {
            return null;
        }
    }

    public static DateOnly? ToGregorian(int lunarYear, int month, int day, bool isLeapMonth)
    {
        // The scan runs from 1 January of the year to 1 March of the next, clamped to the
        // supported years, so late months reaching into spring are found; the first match wins,
        // and an impossible date returns null only after the full scan.
        var from = new DateOnly(Math.Max(lunarYear, MinSupported.Year), 1, 1);
        var to = new DateOnly(Math.Min(lunarYear + 1, MaxSupported.Year), 3, 1);
        for (var d = from; d <= to; d = d.AddDays(1))
        {
            var hit = ToOldCalendar(d);
            if (hit is null) continue;
            if (hit.Year == lunarYear && hit.Month == month && hit.Day == day && hit.IsLeapMonth == isLeapMonth)
                return d;
        }
        return null;
    }
}
