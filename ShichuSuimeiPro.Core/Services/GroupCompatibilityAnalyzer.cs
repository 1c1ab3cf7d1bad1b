/*
 * Scores every unordered pair in a group by running CompatibilityAnalyzer on the two charts and
 * reducing each result to one rounded score, a grade and a note. It then builds a one-sentence
 * Japanese summary from the resulting list of pairs.
 */
using ShichuSuimeiPro.Core.Domain;

namespace ShichuSuimeiPro.Core.Services;

/// <summary>複数人のグループ相性（総当たりペア）</summary>
public sealed record GroupPair(int AIndex, string A, int BIndex, string B,
    int Score, string Grade, string Note);

public sealed record GroupAnalysis(
    IReadOnlyList<string> Names,
    IReadOnlyList<GroupPair> Pairs,
    string Summary);

public static class GroupCompatibilityAnalyzer
{
    /// <summary>3名以上（2名でも可）の各ペアの相性を計算する</summary>
    public static GroupAnalysis Analyze(
        IReadOnlyList<(string Name, ChartResult Chart)> members)
    {
        var names = members.Select(m => m.Name).ToArray();
        var pairs = new List<GroupPair>();
        for (var i = 0; i < members.Count; i++)
        {
            // Starting j at i + 1 visits each pair once and skips self-pairs, so four members give
            // six pairs; the stored indices map a pair back to the input list.
            for (var j = i + 1; j < members.Count; j++)
            {
                var c = CompatibilityAnalyzer.Analyze(members[i].Chart, members[j].Chart);
                // Math.Round defaults to banker's rounding, so an average of 72.5 becomes 72.
                var score = (int)Math.Round(c.Scores.Average(s => s.Score));
                var note = c.PairRelations.FirstOrDefault()?.Note ?? "";
                pairs.Add(new GroupPair(i, members[i].Name, j, members[j].Name,
                    score, Grade(score), note));
            }
        }
        var summary = BuildSummary(pairs);
        return new GroupAnalysis(names, pairs, summary);
    }

    private static string Grade(int score) => score switch
    {
        >= 80 => "良好",
        >= 65 => "おおむね良好",
        >= 50 => "普通",
        _ => "要調整"
    };

    private static string BuildSummary(IReadOnlyList<GroupPair> pairs)
    {
        // No pairs means fewer than two members; returning early keeps best and worst from being
        // null, and on ties MaxBy and MinBy keep the earliest pair.
        if (pairs.Count == 0) return "2名以上を選ぶと総当たりの相性を計算します。";
        var best = pairs.MaxBy(p => p.Score)!;
        var worst = pairs.MinBy(p => p.Score)!;
        var avg = (int)Math.Round(pairs.Average(p => p.Score));
        return $"グループ平均 {avg} 点。最も噛み合うのは {best.A}×{best.B}（{best.Score}）、" +
               $"配慮が要るのは {worst.A}×{worst.B}（{worst.Score}）です。";
    }
}
