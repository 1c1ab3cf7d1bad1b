/*
 * Turns a chart's pillars into display rows that explain the strength verdict without changing any
 * rule or number. Transparency marks each hidden stem of each branch by whether any pillar's
 * heavenly stem equals it. Roots checks each heavenly stem against the hidden stems of every
 * branch. Both only read the same pillar tuples and return rows in pillar order, so empty input
 * gives an empty list.
 */
using ShichuSuimeiPro.Core.Domain;

namespace ShichuSuimeiPro.Core.Services;

/// <summary>
/// 身強弱判定の根拠を一般ユーザー向けに説明する純粋関数群。
/// 判定ルールと数値は変えず、命式から透干・通根を表示用に写し取るだけの層。
/// </summary>
public static class StrengthEvidence
{
    /// <summary>
    /// 透干: 各柱の蔵干のそれぞれについて、命式の天干に現れているかを示す。
    /// </summary>
    public static IReadOnlyList<TransparencyRow> Transparency(
        IReadOnlyList<(string Position, string Stem, string Branch)> pillars)
    {
        // The set is built from every pillar, including the one being checked, so a hidden stem
        // matching its own pillar's stem counts as shown; repeated stems collapse into one entry.
        var chartStems = pillars.Select(p => p.Stem).ToHashSet(StringComparer.Ordinal);
        var rows = new List<TransparencyRow>();
        foreach (var (position, _, branch) in pillars)
        {
            foreach (var hidden in Sexagenary.HiddenStems(branch))
            {
                var isPresent = chartStems.Contains(hidden.Stem);
                rows.Add(new TransparencyRow(
                    position + "（" + branch + "）",
                    hidden.Stem + "（" + hidden.Kind + "）",
                    isPresent ? "透干" : "蔵のみ",
                    isPresent ? hidden.Stem + "が天干に現れています" : "天干に現れていません"));
            }
        }
        return rows;
    }

    /// <summary>
    /// 通根: 各柱の天干に対して、いずれかの支(自柱を含む)の蔵干に
    /// 同じ干、または本気で同じ五行の干があるか。
    /// 判定式そのものではなく、一般ユーザー向けの表示用の存在判定。
    /// </summary>
    public static IReadOnlyList<RootRow> Roots(
        IReadOnlyList<(string Position, string Stem, string Branch)> pillars)
    {
        var rows = new List<RootRow>();
        foreach (var (position, stem, _) in pillars)
        {
            var baseElement = Sexagenary.StemElement(stem);
            var roots = new List<string>();
            // Every branch is scanned, the own pillar included; the same stem qualifies under any
            // kind, while a same-element stem qualifies only when its kind is "本気".
            foreach (var (_, _, otherBranch) in pillars)
            {
                foreach (var hidden in Sexagenary.HiddenStems(otherBranch))
                {
                    if (hidden.Stem == stem)
                    {
                        roots.Add(otherBranch + "（" + hidden.Kind + hidden.Stem + "・同干）");
                    }
                    else if (Sexagenary.StemElement(hidden.Stem) == baseElement && hidden.Kind == "本気")
                    {
                        roots.Add(otherBranch + "（本気" + hidden.Stem + "・同五行）");
                    }
                }
            }

            // Distinct drops identical entries, such as two pillars sharing a branch that produce
            // the same text twice; the remaining count decides between "通根" and "根なし".
            var distinctRoots = roots.Distinct().ToList();
            rows.Add(new RootRow(
                position,
                stem,
                distinctRoots.Count > 0 ? "通根" : "根なし",
                distinctRoots.Count > 0
                    ? string.Join("、", distinctRoots)
                    : "支に根を持ちません"));
        }

        return rows;
    }
}
