/*
 * Reads each luck cycle and each annual row against the natal pillars: the relations it forms
 * (StemBranchRelations.DetectAgainst), a quality from how its stem and branch elements meet the
 * 用神・喜神・忌神, and a headline picked from the strongest relation. Luck rows keep the order and
 * count of the luck cycles, so readers can match them by index; annual labels carry the year.
 */
using ShichuSuimeiPro.Core.Domain;

namespace ShichuSuimeiPro.Core.Services;

/// <summary>後天運（大運・年運）と命式の作用（合冲刑害・用神との噛み合い）。</summary>
public static class FortuneInteractionAnalyzer
{
    /// <summary>
    /// Both timelines go through Read with the same natal pillars and 用神 assessment, and the
    /// summary joins two sentences: one built from the luck rows only, one from luck and annual
    /// rows together.
    /// </summary>
    public static FortuneInteractionTimeline Build(
        IReadOnlyList<(string position, string stem, string branch)> pillars,
        IReadOnlyList<LuckCycleRow> luckCycles,
        IReadOnlyList<AnnualFortuneRow> annuals,
        YojinAssessment yojin)
    {
        var luckRows = luckCycles
            .Select(l => Read(pillars, "大運", $"{l.StartAge}〜{l.EndAge}歳", l.Pillar, l.StemTenGod, yojin))
            .ToList();
        var annualRows = annuals
            .Select(a => Read(pillars, "流年", $"{a.Year}年（{a.Age}歳）", a.Pillar, a.StemTenGod, yojin))
            .ToList();

        // Score is computed again on the luck pillar, so a cycle counts as a tailwind exactly when
        // its quality is one of the two favourable bands.
        var goodLuck = luckRows.Where(r => Score(r.Kanji, yojin) > 0).Select(r => r.Label).ToList();
        // Read sets the headline from the first matching category, so these prefixes catch every
        // row with a 天剋地冲, 伏吟 or 冲 hit. A row with 冲 and 干合 still reads 冲.
        var turning = luckRows.Concat(annualRows)
            .Where(r => r.Headline.StartsWith("天剋地冲", StringComparison.Ordinal) || r.Headline.StartsWith("伏吟", StringComparison.Ordinal) || r.Headline.StartsWith("冲", StringComparison.Ordinal))
            .Select(r => r.Label).ToList();
        // An empty luck list gets the gender note in place of the tailwind sentence. At most three
        // tailwind cycles and four turning points are named, and ほか marks any beyond that.
        var summary = (luckRows.Count == 0
                ? "性別未指定のため大運は未確定で、年運の作用のみを示します。"
                : goodLuck.Count > 0
                    ? $"用神{yojin.PrimaryElement}・喜神{yojin.FavorableElement}が巡る追い風の大運は{string.Join("・", goodLuck.Take(3))}{(goodLuck.Count > 3 ? "ほか" : "")}です。"
                    : $"大運10期には用神{yojin.PrimaryElement}・喜神{yojin.FavorableElement}が強く巡る時期が少なく、日々の整えが鍵になります。")
            + (turning.Count > 0
                ? $"冲・伏吟で命式が揺さぶられる変化の節目は{string.Join("・", turning.Take(4))}{(turning.Count > 4 ? "ほか" : "")}です。"
                : "命式を大きく揺さぶる冲・伏吟の時期は見当たりません。");
        return new FortuneInteractionTimeline(luckRows, annualRows, summary);
    }

    private static FortuneInteraction Read(
        IReadOnlyList<(string position, string stem, string branch)> pillars,
        string period, string label, Pillar pillar, string tenGod, YojinAssessment yojin)
    {
        var hits = StemBranchRelations.DetectAgainst(pillars, period, pillar.Stem, pillar.Branch);
        var relations = hits.Select(h => h.Kind).Distinct().ToList();
        var score = Score(pillar.Kanji, yojin);
        // The sum runs from −4 to +4. With 用神 木 and 喜神 水, 甲子 scores 2 + 1 = 3 and is a 好調期. A 忌神
        // stem with a 用神 branch scores −2 + 2 = 0, which is the ordinary band.
        var quality = score switch
        {
            >= 3 => "用神・喜神が重なる好調期",
            > 0 => "用神の追い風",
            0 => "可もなく不可もない平常運",
            > -3 => "忌神に注意",
            _ => "忌神が重なる慎重期",
        };
        string? headline = null;
        // Headlines is walked in its array order, so the strongest category present wins even if
        // weaker ones also hit.
        foreach (var (category, text) in Headlines)
        {
            if (hits.Any(h => h.Category == category))
            {
                headline = text;
                break;
            }
        }
        // A period that forms no relation still gets a headline, built from its stem's ten-god
        // group.
        headline ??= $"{Sexagenary.TenGodGroup(tenGod)}のテーマが穏やかに進む";
        return new FortuneInteraction(period, label, pillar.Kanji, tenGod, quality, relations, headline);
    }

    /// <summary>強い作用から順に見出しを選ぶ（天剋地冲 → 伏吟 → 冲 → 合 → 刑害破）。</summary>
    private static readonly (string Category, string Text)[] Headlines =
    [
        ("天剋地冲", "天剋地冲：大きな転機・刷新の時"),
        ("伏吟", "伏吟：同じテーマが繰り返される時"),
        ("冲", "冲：変動・移動が起こりやすい時"),
        ("干合", "干合：縁と結び付きが強まる時"),
        ("支合", "支合：協力と安定が得られる時"),
        ("三合", "半会：気がまとまり勢いが出る時"),
        ("刑", "刑：摩擦や試練に注意する時"),
        ("害", "害：行き違いに注意する時"),
        ("破", "破：計画の崩れに注意する時"),
    ];

    /// <summary>干と支の五行が用神 +2・喜神 +1・忌神 −2 として合計する。</summary>
    private static int Score(string kanji, YojinAssessment yojin)
    {
        // The checks run 用神, then 喜神, then 忌神, so an element named in more than one slot takes the
        // first match.
        int Of(string element) =>
            element == yojin.PrimaryElement ? 2
            : element == yojin.FavorableElement ? 1
            : element == yojin.UnfavorableElement ? -2
            : 0;
        // The first character of the kanji is read as the stem and the second as the branch.
        return Of(Sexagenary.StemElement(kanji.Substring(0, 1))) + Of(Sexagenary.BranchElement(kanji.Substring(1, 1)));
    }
}
