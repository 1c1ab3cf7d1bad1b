/*
 * Finds every date in a range of whole years whose day pillar is a given sexagenary sign. It
 * locates the first match by stepping one day at a time, then steps in 60-day jumps.
 */
using ShichuSuimeiPro.Core.Domain;

namespace ShichuSuimeiPro.Core.Services;

public sealed record SexagenaryMatch(DateOnly Date, string Kanji);

/// <summary>
/// 六十干支の「逆引き」。「己丑の日って何月何日？」「この干支は最後にいつ出た？」という類の質問に、
/// 連続アルゴリズム（日柱）を使って機械的に答える。
/// </summary>
public static class SexagenaryLookup
{
    public static IReadOnlyList<SexagenaryMatch> FindDayPillarDates(string kanji, int fromYear, int toYear)
    {
        var matches = new List<SexagenaryMatch>();
        // Empty, blank or one-character input returns an empty list rather than throwing.
        if (string.IsNullOrWhiteSpace(kanji) || kanji.Length < 2)
        {
            return matches;
        }

        // 先頭文字を天干、2文字目を地支とみなす（例: "己丑"）
        var stem = kanji.Substring(0, 1);
        var branch = kanji.Substring(1, 1);
        int targetIndex;
        try
        {
            // Any exception from the index lookup, as for an unknown stem or branch, is treated as
            // no match. Characters after the second are ignored, but the original string is echoed
            // in each result.
            targetIndex = Sexagenary.PillarIndex(stem, branch);
        }
        catch
        {
            return matches;
        }

        // The range runs from January 1 of fromYear to December 31 of toYear inclusive. If
        // fromYear is after toYear, both loops are skipped and the list is empty.
        var day = new DateOnly(fromYear, 1, 1);
        var end = new DateOnly(toYear, 12, 31);

        // 60日周期なので、最初の該当日を見つけたら60日ずつ飛ばして走査
        while (day <= end && ShichuCalculationEngine.DayPillar(day).Index != targetIndex)
        {
            day = day.AddDays(1);
        }
        // Day pillars repeat every 60 days, so after the first hit each later one lies exactly 60
        // days on, with no need to recheck the pillar.
        while (day <= end)
        {
            matches.Add(new SexagenaryMatch(day, kanji));
            day = day.AddDays(60);
        }
        return matches;
    }
}
