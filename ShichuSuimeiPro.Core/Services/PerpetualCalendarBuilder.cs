/*
 * Builds the stem-branch calendar for every day of a month, or of a year as twelve months, using
 * the solar-term provider for the year and month boundaries. For each day, ForMonth calls
 * BuildDay. BuildDay takes the day pillar straight from the date and picks the year pillar by
 * comparing the day's noon with Risshun. It takes the month from the term in force at noon and
 * flags any term that begins on that date. When a chart is passed, the day is also marked if its
 * branch is one of that chart's void branches.
 */
using ShichuSuimeiPro.Core.Domain;

namespace ShichuSuimeiPro.Core.Services;

/// <summary>
/// 干支万年暦（東京JST）。1900〜2100年に対応。
/// ① 年柱=立春JST切替 ② 月柱=節入り基準
/// ③ 月干=五虎遁 ④ 日柱=日干支
/// </summary>
public static class PerpetualCalendarBuilder
{
    /// <summary>対応年の下限。</summary>
    public const int MinYear = 1900;

    /// <summary>対応年の上限。</summary>
    public const int MaxYear = 2100;

    /// <summary>指定月の各日の干支を生成する。personChart（任意）を渡すと空亡（旬空）も付与する。</summary>
    public static PerpetualCalendarMonth ForMonth(ISolarTermProvider solarTerms, int year, int month, ChartResult? personChart = null)
    {
        // Both range checks run before any date is built, so an unsupported year or month never
        // reaches the provider.
        if (year < MinYear || year > MaxYear)
        {
            throw new ArgumentOutOfRangeException(nameof(year), $"干支万年暦は{MinYear}〜{MaxYear}年に対応しています（指定: {year}年）。");
        }

        if (month is < 1 or > 12)
        {
            throw new ArgumentOutOfRangeException(nameof(month), "月は1〜12で指定してください。");
        }

        var daysInMonth = DateTime.DaysInMonth(year, month);
        var days = new List<PerpetualCalendarDay>(daysInMonth);
        // Days are built one at a time from 1 up to DaysInMonth, so the list is always in date
        // order with no gaps; February 2024 gives 29 entries.
        for (var d = 1; d <= daysInMonth; d++)
        {
            days.Add(BuildDay(solarTerms, new DateOnly(year, month, d), personChart));
        }

        return new PerpetualCalendarMonth(year, month, days);
    }

    /// <summary>指定年の12か月分。</summary>
    public static IReadOnlyList<PerpetualCalendarMonth> ForYear(ISolarTermProvider solarTerms, int year, ChartResult? personChart = null)
    {
        // Each month goes through ForMonth, so a year outside 1900–2100 throws on the first month
        // and no partial list is returned.
        var months = new List<PerpetualCalendarMonth>(12);
        for (var m = 1; m <= 12; m++)
        {
            months.Add(ForMonth(solarTerms, year, m, personChart));
        }

        return months;
    }

    private static PerpetualCalendarDay BuildDay(ISolarTermProvider solarTerms, DateOnly date, ChartResult? personChart)
    {
        var dayPillar = ShichuCalculationEngine.DayPillar(date);

        // Noon stands for the whole day, so a term that begins late on a date counts from the next
        // day on. If Risshun starts at 17:00 on 4 February, noon that day is earlier, and 4
        // February still belongs to the previous year.
        var noonJst = date.ToDateTime(new TimeOnly(12, 0, 0));
        var risshun = solarTerms.FindRisshun(date.Year);
        // If the date's noon falls before that year's Risshun, the year pillar comes from
        // date.Year - 1. For example, 2 February 2000 uses 1999.
        var yearRef = noonJst < risshun.StartJst ? date.Year - 1 : date.Year;
        var yearPillar = ShichuCalculationEngine.YearPillar(yearRef);

        SetsuTerm? enclosing;
        try
        {
            enclosing = solarTerms.FindPreviousOrEqual(noonJst);
        }
        catch (ArgumentOutOfRangeException)
        {
            // When the provider throws ArgumentOutOfRangeException for this noon, the first entry
            // of Terms supplies the month branch and index instead.
            enclosing = solarTerms.Terms[0];
        }

        var monthIndex = enclosing.SolarMonthIndex;
        // The month stem comes from the year pillar's stem, so it shifts whenever the Risshun rule
        // above moves the year.
        var monthStem = Sexagenary.MonthStem(yearPillar.Stem, monthIndex + 1);
        var monthPillar = new Pillar(Sexagenary.PillarIndex(monthStem, enclosing.MonthBranch), monthStem, enclosing.MonthBranch);

        // 節入りはこの日のどこかか（時刻はJST）
        var setsu = solarTerms.Terms.FirstOrDefault(t => DateOnly.FromDateTime(t.StartJst) == date);
        var isSetsu = setsu is not null;
        var setsuLabel = setsu is null ? null : $"{setsu.TermName} {setsu.StartJst:H:mm}節入り";

        // 命式の空亡に入る日か
        var voided = personChart is not null && Sexagenary.IsVoidBranch(personChart.VoidBranches, dayPillar.Branch);

        // With no chart, voided is always false.
        return new PerpetualCalendarDay(date, yearPillar, monthPillar, dayPillar, isSetsu, setsuLabel, voided);
    }
}
