/*
 * Detects auxiliary stars by looking up fixed tables keyed by the day stem, the month branch, or
 * the trine group of the year and day branches, then checking every supplied position's branch for
 * a match. Detect runs all checks through a local Mark helper that adds one hit per matching
 * position to a shared list. Doubtful stars are added only in extended mode, and repeated hits are
 * merged at the end. TentokuStem and GetsutokuStem return the stem-valued month stars separately,
 * because stems cannot be matched against branches.
 */
using ShichuSuimeiPro.Core.Domain;

namespace ShichuSuimeiPro.Core.Services;

// 神殺。値は体系ごとに異なるため、ここを単一の正本（Single Source of Truth）とする。
// 検出の主軸は日干基準。年支・月支・刻支を基準に論じる流派とは値が異なるため、
// どの基準で立てた星かは UI 側で必ず明示すること。
// 根拠が弱い値は拡張モード（ShinsatsuMode.Extended）でのみ立てる。
// 神殺は吉凶の「可能性を強調する表示」であり、肯定的な結果を訴求する根拠ではない。
public static class ShinsatsuCatalog
{
    // 天乙貴人（日干基準）
    private static readonly Dictionary<string, string[]> TenitsuKijin = new(StringComparer.Ordinal)
    {
        ["甲"] = ["丑", "未"], ["戊"] = ["丑", "未"], ["庚"] = ["丑", "未"],
        ["乙"] = ["子", "申"], ["己"] = ["子", "申"],
        ["丙"] = ["亥", "酉"], ["丁"] = ["亥", "酉"],
        ["辛"] = ["寅", "午"], ["壬"] = ["巳", "卯"], ["癸"] = ["巳", "卯"],
    };

    // 天徳貴人（月支基準）。卯・午・酉・子 は天徳が十二支のため、干として解釈しない。
    private static readonly Dictionary<string, string> Tentoku = new(StringComparer.Ordinal)
    {
        ["寅"] = "丁", ["卯"] = "申", ["辰"] = "壬", ["巳"] = "辛", ["午"] = "亥", ["未"] = "甲",
        ["申"] = "癸", ["酉"] = "寅", ["戌"] = "丙", ["亥"] = "乙", ["子"] = "巳", ["丑"] = "庚",
    };

    // 文昌貴人（日干基準）
    private static readonly Dictionary<string, string> Bunsho = new(StringComparer.Ordinal)
    {
        ["甲"] = "巳", ["乙"] = "午", ["丙"] = "申", ["丁"] = "酉", ["戊"] = "申",
        ["己"] = "酉", ["庚"] = "亥", ["辛"] = "子", ["壬"] = "寅", ["癸"] = "卯",
    };

    // 金輿（日干基準）
    private static readonly Dictionary<string, string> Kinyo = new(StringComparer.Ordinal)
    {
        ["甲"] = "辰", ["乙"] = "巳", ["丙"] = "未", ["丁"] = "申", ["戊"] = "未",
        ["己"] = "申", ["庚"] = "戌", ["辛"] = "亥", ["壬"] = "丑", ["癸"] = "寅",
    };

    // 紅艶（流派差が大きいため拡張モードのみ・参考）
    private static readonly Dictionary<string, string> Kouen = new(StringComparer.Ordinal)
    {
        ["甲"] = "午", ["乙"] = "申", ["丙"] = "寅", ["丁"] = "未", ["戊"] = "辰",
        ["己"] = "辰", ["庚"] = "戌", ["辛"] = "酉", ["壬"] = "子", ["癸"] = "申",
    };

    // 魁罡（日柱限定・4 種）
    private static readonly string[] Kaigou = ["庚辰", "庚戌", "壬辰", "戊戌"];

    // 三合座標：申子辰／寅午戌／巳酉丑／亥卯未
    private static readonly string[] Ekiba = ["寅", "申", "亥", "巳"];     // 駅馬
    /// <summary>
    /// These five arrays are indexed by TrineGroupIndex, so their order must follow its numbering.
    /// For group 0 (申子辰) the stars fall on 寅, 酉, 辰, 巳 and 亥.
    /// </summary>
    private static readonly string[] Kanchi = ["酉", "卯", "午", "子"];    // 咸池（桃花）
    private static readonly string[] Kagai = ["辰", "戌", "丑", "未"];     // 華蓋
    private static readonly string[] Gousatsu = ["巳", "亥", "寅", "申"];  // 劫殺
    private static readonly string[] Boushin = ["亥", "巳", "申", "寅"];   // 亡神

    /// <summary>
    /// Every star except 魁罡 is reported once per matching entry in branches, so one star can appear
    /// at several positions. yearBranch and dayBranch must be real branches, because
    /// TrineGroupIndex throws ArgumentException for anything else.
    /// </summary>
    public static IReadOnlyList<ShinsatsuHit> Detect(
        string dayStem,
        string dayPillarKanji,
        string monthBranch,
        IReadOnlyList<(string Position, string Branch)> branches,
        string yearBranch,
        string dayBranch,
        ShinsatsuMode mode) // ShinsatsuMode 値 None の場合、空配列を返す
    {
        if (mode == ShinsatsuMode.None)
        {
            return [];
        }

        var hits = new List<ShinsatsuHit>();
        // Mark tests every position against the predicate and records a hit for each match, so
        // results follow the order of the calls below.
        void Mark(string name, Func<string, bool> matches, string basis, string meaning)
        {
            foreach (var (position, branch) in branches)
            {
                if (matches(branch))
                {
                    hits.Add(new ShinsatsuHit(name, position, basis, meaning));
                }
            }
        }

        // === 日干・月支から立てるもの ===
        if (TenitsuKijin.TryGetValue(dayStem, out var kijinBranches))
        {
            Mark("天乙貴人", b => kijinBranches.Contains(b), $"日干{dayStem}", "最上の吉神。援助・引き立てに恵まれやすい");
        }

        // Only month branches whose 天徳 is a branch (卯, 午, 酉, 子) pass this check. For 寅 the value 丁
        // is a stem, so nothing is marked here and TentokuStem reports it instead.
        if (Tentoku.TryGetValue(monthBranch, out var tentoku)
            && Array.IndexOf(Sexagenary.Branches, tentoku) >= 0)
        {
            Mark("天徳貴人", b => b == tentoku, $"月支{monthBranch}", "災いを和らげる徳の吉神");
        }

        if (Bunsho.TryGetValue(dayStem, out var bunsho))
        {
            Mark("文昌貴人", b => b == bunsho, $"日干{dayStem}", "学問・文筆の才を支える吉神");
        }

        var roku = Sexagenary.RokuBranch(dayStem);
        Mark("禄神", b => b == roku, $"日干{dayStem}", "自力・生活力の強まり");

        var blade = Sexagenary.YangBladeBranch(dayStem);
        if (blade is not null)
        {
            Mark("羊刃", b => b == blade, $"日干{dayStem}", "強い行動力。過剰になると波乱要因");
            // 飛刃 sits six places after the blade, wrapping at 12: a blade at index 9 gives (9 + 6)
            // % 12 = 3.
            if (mode == ShinsatsuMode.Extended)
            {
                // 飛刃は羊刃の冲支
                string flying = Sexagenary.Branches[(Sexagenary.BranchIndex(blade) + 6) % 12];
                Mark("飛刃", b => b == flying, $"羊刃{blade}の冲", "羊刃に準じる変動の星（参考）");
            }
        }

        // 魁罡は日柱限定
        if (Array.IndexOf(Kaigou, dayPillarKanji) >= 0)
        {
            // This hit is added directly rather than through Mark because it depends on the whole
            // day pillar, not on any branch.
            hits.Add(new ShinsatsuHit("魁罡", "日柱", dayPillarKanji, "極端に強い気性。吉凶の振れ幅が大きい"));
        }
        // === 年支・日支から立てるもの ===
        foreach (var (position, branch) in new[] { ("年支", yearBranch), ("日支", dayBranch) })
        {
            // A year branch 子 gives group 0, so 駅馬 is sought at 寅 in every position. When the year
            // and day branches share a group, each star is marked twice per position, and the
            // final grouping keeps the year-based hit because it comes first.
            int group = TrineGroupIndex(branch);
            Mark("駅馬", b => b == Ekiba[group], position + branch, "移動・変化・外向きの運動性");
            Mark("咸池（桃花）", b => b == Kanchi[group], position + branch, "魅力・人気。対人の引力が強まる");
            Mark("華蓋", b => b == Kagai[group], position + branch, "精神性・芸術性・独行の気質");
            if (mode == ShinsatsuMode.Extended)
            {
                Mark("劫殺", b => b == Gousatsu[group], position + branch, "外からの急変に注意（参考）");
                Mark("亡神", b => b == Boushin[group], position + branch, "内からの消耗に注意（参考）");
            }
        }

        if (Kinyo.TryGetValue(dayStem, out var kinyo))
        {
            Mark("金輿", b => b == kinyo, $"日干{dayStem}", "良縁・援助に恵まれやすい吉神");
        }

        if (mode == ShinsatsuMode.Extended && Kouen.TryGetValue(dayStem, out var kouen))
        {
            Mark("紅艶", b => b == kouen, $"日干{dayStem}", "色気・愛嬌の星（流派差あり・参考）");
        }

        // 同じ神殺・同じ位置の重複（年支・日支が同じ三合に属する場合など）は 1 件に畳む
        return hits.GroupBy(h => (h.Name, h.Position)).Select(g => g.First()).ToArray();
    }

    // 天徳貴人（月支基準）の干。天徳が十二支となる月支では null を返す。
    public static string? TentokuStem(string monthBranch) =>
        Tentoku.TryGetValue(monthBranch, out var t) && Array.IndexOf(Sexagenary.Stems, t) >= 0 ? t : null;

    // 月徳貴人（月支基準）の干。月支の三合ごとに決まる。
    public static string? GetsutokuStem(string monthBranch) => TrineGroupIndex(monthBranch) switch
    {
        0 => "壬",
        1 => "丙",
        2 => "庚",
        3 => "甲",
        _ => null,
    };

    /// <summary>
    /// Any string outside the twelve listed branches throws ArgumentException.
    /// </summary>
    private static int TrineGroupIndex(string branch) => branch switch
    {
        "申" or "子" or "辰" => 0,
        "寅" or "午" or "戌" => 1,
        "巳" or "酉" or "丑" => 2,
        "亥" or "卯" or "未" => 3,
        _ => throw new ArgumentException("Unknown branch: " + branch, nameof(branch)),
    };
}
