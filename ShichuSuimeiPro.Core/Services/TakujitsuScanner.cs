/*
 * Builds a date-ordered candidate list by running the daily fortune analysis once per day from a
 * start date. Each candidate copies that day's kanji, mark, headline and reasons, with no
 * filtering or ranking.
 */
using ShichuSuimeiPro.Core.Domain;

namespace ShichuSuimeiPro.Core.Services;

/// <summary>
/// 選日/択日: 起点日から指定日数分の日運(<see cref="DateFortuneAnalyzer"/>)を
/// 走査し、日付順に候補として返す。
/// </summary>
public static class TakujitsuScanner
{
    /// <summary>
    /// 走査日数の上限。
    /// </summary>
    public const int MaxDays = 93;

    public static IReadOnlyList<TakujitsuCandidate> Scan(ChartResult chart, DateOnly fromDate, int days)
    {
        // Out-of-range requests are clamped instead of rejected, so 0 or negative days scan only
        // fromDate, and 200 scans 93 days.
        var count = Math.Clamp(days, 1, MaxDays);
        var candidates = new List<TakujitsuCandidate>(count);
        for (var i = 0; i < count; i++)
        {
            var date = fromDate.AddDays(i);
            var fortune = DateFortuneAnalyzer.Analyze(chart, date);
            candidates.Add(new TakujitsuCandidate(date, fortune.Kanji, fortune.Mark, fortune.Headline, fortune.Reasons));
        }

        return candidates;
    }
}

public sealed record TakujitsuCandidate(
    DateOnly Date,
    string Kanji,
    string Mark,
    string Headline,
    IReadOnlyList<string> Reasons);
