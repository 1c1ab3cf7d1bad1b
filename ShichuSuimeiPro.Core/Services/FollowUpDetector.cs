/*
 * Lists the dates on which a customer is worth contacting. For each customer it computes a chart
 * and reads change events from the timeline builder over a window of one to three months. It keeps
 * void entry and exit, luck-cycle switches and other turning points, drops yearly and monthly
 * changes, and adds the next birthday when that falls inside the window. DetectAll runs this for
 * every customer and merges the results into one date-ordered list.
 */
using ShichuSuimeiPro.Core.Domain;
using FortuneKit.Domain;

namespace ShichuSuimeiPro.Core.Services;

/// <summary>フォローアップの分類。顧客管理・ダッシュボード・ブリーフィングで共通に使う。</summary>
public static class FollowUpKinds
{
    public const string VoidEnter = "空亡入り";
    public const string VoidExit = "空亡明け";
    public const string LuckCycleSwitch = "大運切替";
    public const string Birthday = "誕生日";
    public const string Other = "転機日";
    public static readonly IReadOnlyList<string> All = new[] { VoidEnter, VoidExit, LuckCycleSwitch, Birthday, Other };
}

/// <summary>顧客ごとの声掛け候補日。</summary>
public sealed record FollowUpEvent(string CustomerId, string CustomerName, DateOnly Date, string Kind, string Title, string Detail);

/// <summary>顧客ごとの「声掛け候補日」。今日から指定月数以内に起きる転機日と、
/// 次の誕生日を抽出する。</summary>
public static class FollowUpDetector
{
    /// <summary>計算プロファイルが指定されないときに使う既定値。</summary>
    public static readonly CalculationProfile DefaultProfile = CalculationProfile.Standard;

    public static IReadOnlyList<FollowUpEvent> Detect(
        IShichuCalculationEngine engine, string customerId, string customerName,
        DateOnly birthDate, TimeOnly? birthTime, Gender gender, DateOnly today, int months,
        CalculationProfile? calcProfile = null)
    {
        var result = new List<FollowUpEvent>();
        // Months are clamped to 1..3, so 0 gives a one-month window and 12 a three-month one.
        // DateOnly.AddMonths moves past the end of a shorter month to its last day, so Jan 31 plus
        // one month becomes Feb 28 or 29.
        var to = today.AddMonths(Math.Clamp(months, 1, 3));

        ChartResult chart;
        try
        {
            chart = engine.Calculate(new BirthProfile(customerName, birthDate, birthTime, gender), calcProfile ?? DefaultProfile, today.Year);
        }
        catch
        {
            // Any failure while computing the chart yields an empty list. DetectAll therefore
            // carries on, and that customer contributes no events.
            return result; // 命式化できない顧客はスキップ
        }

        foreach (var e in FortuneChangeTimelineBuilder.Build(engine, chart, today, to))
        {
            // A null kind marks a category that is not offered as a follow-up.
            var kind = ResolveKind(e);
            if (kind != null)
            {
                result.Add(new FollowUpEvent(customerId, customerName, e.Date, kind, e.Title, e.Detail));
            }
        }

        // 次の誕生日（当年版が過ぎていれば来年版）
        var birthday = NextBirthday(birthDate, today);
        // The window end is inclusive. NextBirthday always returns a date after today, so a
        // birthday falling today is not listed.
        if (birthday <= to)
        {
            // Age is the difference in years, so someone born in 1990 with the birthday in 2025 is
            // listed as turning 35.
            var age = birthday.Year - birthDate.Year;
            result.Add(new FollowUpEvent(customerId, customerName, birthday, FollowUpKinds.Birthday, $"{age}歳の誕生日", $"{birthday:M月d日}"));
        }

        return result.OrderBy(e => e.Date).ToList();
    }

    /// <summary>顧客一覧から全件まとめて抽出する。</summary>
    public static IReadOnlyList<FollowUpEvent> DetectAll(
        IShichuCalculationEngine engine,
        IEnumerable<(string CustomerId, string CustomerName, DateOnly BirthDate, TimeOnly? BirthTime, Gender Gender)> customers,
        DateOnly today, int months, CalculationProfile? calcProfile = null)
    {
        var all = new List<FollowUpEvent>();
        foreach (var c in customers)
        {
            all.AddRange(Detect(engine, c.CustomerId, c.CustomerName, c.BirthDate, c.BirthTime, c.Gender, today, months, calcProfile));
        }
        // Events on the same date are ordered by customer name using ordinal comparison, which
        // keeps the order the same regardless of culture.
        return all.OrderBy(e => e.Date).ThenBy(e => e.CustomerName, StringComparer.Ordinal).ToList();
    }

    private static string? ResolveKind(ChangeEvent e)
    {
        // A void event whose title contains neither word fails both guarded arms and falls through
        // to the default, Other.
        return e.Category switch
        {
            "空亡" when e.Title.Contains("入る", StringComparison.Ordinal) => FollowUpKinds.VoidEnter,
            "空亡" when e.Title.Contains("明ける", StringComparison.Ordinal) => FollowUpKinds.VoidExit,
            "大運" => FollowUpKinds.LuckCycleSwitch,
            "年運" => null,
            "月運" => null,
            _ => FollowUpKinds.Other,
        };
    }

    private static DateOnly NextBirthday(DateOnly birthDate, DateOnly today)
    {
        // The day is capped at the month's length, so a Feb 29 birthday becomes Feb 28 in a
        // non-leap year. A candidate equal to today is pushed to next year.
        var day = Math.Min(birthDate.Day, DateTime.DaysInMonth(today.Year, birthDate.Month));
        var candidate = new DateOnly(today.Year, birthDate.Month, day);
        if (candidate <= today)
        {
            day = Math.Min(birthDate.Day, DateTime.DaysInMonth(today.Year + 1, birthDate.Month));
            candidate = new DateOnly(today.Year + 1, birthDate.Month, day);
        }
        return candidate;
    }
}
