/*
 * Scores two charts' compatibility by collecting stem-branch relations between the day pillars,
 * between the year pillars and across both charts pooled together. A base score is then adjusted
 * by which relation categories appear, by five-element complement and by a shared void group. Five
 * life-area rows are derived from that score, clamped to 30–96 and graded, and a summary explains
 * the result in sentences.
 */
using ShichuSuimeiPro.Core.Domain;

namespace ShichuSuimeiPro.Core.Services;

/// <summary>
/// 2人の命式を突き合わせ、日干・日支の対比や五行補完から相性を見る。
/// 伝統的な相性占法を現代風に平易に解説する。
/// </summary>
public static class CompatibilityAnalyzer
{
    public static CompatibilityResult Analyze(ChartResult a, ChartResult b)
    {
        // The year-pillar filter below keeps only 支合, 冲 and 三合, so a year-level 刑, 害 or 破 never
        // changes the score.
        var relations = StemBranchRelations.DetectBetween(
            (a.DayPillar.Pillar.Stem, a.DayPillar.Pillar.Branch),
            (b.DayPillar.Pillar.Stem, b.DayPillar.Pillar.Branch)).ToList();

        // 年支同士の関係も相性観の材料（育った世代・環境の近さ）に加える
        relations.AddRange(StemBranchRelations
            .Detect([("A年支", a.YearPillar.Pillar.Stem, a.YearPillar.Pillar.Branch),
                     ("B年支", b.YearPillar.Pillar.Stem, b.YearPillar.Pillar.Branch)])
            .Where(r => r.Category is "支合" or "冲" or "三合"));

        // 2人の命式を合わせた全支での会局（三合＝結束／方合＝同一行動）を数える
        var combined = new List<(string Position, string Stem, string Branch)>();
        combined.AddRange(a.Pillars.Select(p => ("A" + p.Position, p.Pillar.Stem, p.Pillar.Branch)));
        combined.AddRange(b.Pillars.Select(p => ("B" + p.Position, p.Pillar.Stem, p.Pillar.Branch)));
        var groups = new List<RelationHit>();
        StemBranchRelations.DetectGroups(combined, groups);
        // Pooled hits are relabeled with the member tag A・B合算, which the joint-group check further
        // down uses to recognize them.
        relations.AddRange(groups.Select(h => h with { Members = "A・B合算" }));

        // The base of 60 moves once per category present, not per hit; for example, a stem combo,
        // a clash and two complemented elements give 60 + 15 − 12 + 8 = 71.
        var score = 60;
        var hasStemCombo = relations.Any(r => r.Category == "干合");
        var hasBranchCombo = relations.Any(r => r.Category is "支合" or "三合" or "方合");
        var hasClash = relations.Any(r => r.Category == "冲");
        var hasHarm = relations.Any(r => r.Category is "刑" or "害");
        var hasDestruction = relations.Any(r => r.Category == "破");

        if (hasStemCombo) score += 15;
        if (hasBranchCombo) score += 10;
        if (hasClash) score -= 12;
        if (hasHarm) score -= 6;
        if (hasDestruction) score -= 4;

        var complementCount = CountComplement(a.ElementScores, b.ElementScores);
        score += Math.Min(10, complementCount * 4);
        var complement = complementCount > 0
            ? $"相手の強い五行が自分の不足{complementCount}項目を補い合う配置です。"
            : "五行の補完は小さめで、似た気質の組み合わせです。";

        var sameVoid = a.VoidBranches == b.VoidBranches;
        var voidNote = sameVoid
            ? $"同じ{a.Profile.VoidLabel}（{a.VoidBranches}）を持ち、価値観の波長が合いやすい組み合わせです。"
            : $"{a.Profile.VoidLabel}は異なります（A: {a.VoidBranches} / B: {b.VoidBranches}）。";
        if (sameVoid) score += 4;

        // This note is used by the love row only when there is no stem combo, and it is whatever
        // note the first collected relation carries.
        var dayStemNote = relations[0].Note;
        // Each row offsets the shared score before clamping. Continuing the 71 example with no
        // branch combo or harm, the rows are love 77, marriage 67, work 75, family 71 and money
        // 70, all graded おおむね良好.
        var scoreRows = new List<CompatibilityScoreRow>
        {
            new("恋愛", Clamp(score + (hasStemCombo ? 6 : 0)), Grade(Clamp(score + (hasStemCombo ? 6 : 0))),
                hasStemCombo ? "日干干合があり強く引き合う相" : dayStemNote),
            new("結婚", Clamp(score + (hasBranchCombo ? 4 : 0) - (hasClash ? 4 : 0)), Grade(Clamp(score + (hasBranchCombo ? 4 : 0) - (hasClash ? 4 : 0))),
                hasClash ? "冲があるため生活リズムの調整が鍵" : "生活面の安定を作りやすい"),
            new("仕事", Clamp(score + (hasClash ? 4 : 0)), Grade(Clamp(score + (hasClash ? 4 : 0))),
                hasClash ? "冲は仕事では刺激・推進力にもなる" : "役割分担で力を発揮"),
            new("家族", Clamp(score - (hasHarm ? 4 : 0)), Grade(Clamp(score - (hasHarm ? 4 : 0))),
                hasHarm ? "刑・害があるため距離感の調整を意識" : "互いの領分を尊重しやすい"),
            new("金銭感覚", Clamp(score - 5 + complementCount * 2), Grade(Clamp(score - 5 + complementCount * 2)),
                "五行バランスの差が金銭観の差に出やすい")
        };

        var hasJointGroup = relations.Any(r => r.Members == "A・B合算" && r.Category is "三合" or "方合");
        var hasDayBranchCombo = relations.Any(r => r.Members == "日支" && r.Category is "支合" or "三合");
        var hasYearBranchCombo = relations.Any(r => r.Members.Contains("年支", StringComparison.Ordinal)
                                                    && r.Category is "支合" or "三合");
        // The summary's branch sentence depends on hasDayBranchCombo, which is narrower than
        // the hasBranchCombo used for scoring, so branch points can be scored without that
        // sentence appearing.
        var summary = BuildSummary(a, b, hasStemCombo, hasDayBranchCombo, hasClash, sameVoid, hasDestruction, hasJointGroup, hasYearBranchCombo);

        return new CompatibilityResult(
            a.Input.DisplayName,
            b.Input.DisplayName,
            relations,
            scoreRows,
            complement,
            voidNote,
            summary);
    }

    private static int CountComplement(IReadOnlyDictionary<string, double> mine, IReadOnlyDictionary<string, double> partner)
    {
        // Average throws on an empty dictionary, so mine must hold at least one element. An
        // element counts when it is under 60% of my average while the partner's value reaches that
        // average: with an average of 2.0, my 1.0 counts if the partner has 2.0 or more. An
        // element missing from the partner reads as 0.
        var myAverage = mine.Values.Average();
        return mine.Count(kv => kv.Value < myAverage * 0.6 && partner.GetValueOrDefault(kv.Key) >= myAverage);
    }

    private static string Grade(int score) => score switch
    {
        >= 80 => "良好",
        >= 65 => "おおむね良好",
        >= 50 => "普通",
        _ => "要調整"
    };

    // 診断幅を 30〜96 に収める（低すぎる／満点等の過信を避ける）
    internal static int Clamp(int v) => Math.Clamp(v, 30, 96);

    /// <summary>
    /// Sentences are added in a fixed order, one per true flag, and the fallback line appears only
    /// when no flag is set. The day-stem line with each stem's element always comes last, and all
    /// lines are joined by newlines.
    /// </summary>
    private static string BuildSummary(
        ChartResult a,
        ChartResult b,
        bool stemCombo,
        bool branchCombo,
        bool clash,
        bool voidOverlap,
        bool destruction,
        bool groupUnion,
        bool yearBranchCombo = false)
    {
        var lines = new List<string>();
        if (stemCombo) lines.Add("日干同士が干合し、自然と引き合う強い縁の配置です。");
        if (groupUnion) lines.Add("二人の命式を合わせると三合会局・方合が成立し、単独の支合以上に強い結束の気が生まれる配置です（参考値）。");
        if (branchCombo) lines.Add("日支に合があり、生活のリズムを共有しやすい関係です。");
        if (yearBranchCombo) lines.Add("年支同士に合があり、育った環境や世代の感覚が通じやすい組み合わせです。");
        if (clash) lines.Add("支の冲があるため、変化や刺激の多い関係になりやすく、距離感の調整が活かし方の鍵です。");
        if (destruction) lines.Add("支の破があり、計画や形が崩れやすい場面が出やすいため、こまめな認識合わせを意識すると良い関係です。");
        if (voidOverlap) lines.Add("同じ空亡グループで、価値観の根が近い組み合わせです。");
        if (lines.Count == 0) lines.Add("際立った合・冲はなく、穏やかに関係を育てられる組み合わせです。");
        lines.Add($"{a.Input.DisplayName}様は{a.DayStem}（{Sexagenary.StemElement(a.DayStem)}）、{b.Input.DisplayName}様は{b.DayStem}（{Sexagenary.StemElement(b.DayStem)}）の日干です。");
        return string.Join("\n", lines);
    }
}
