/*
 * Rates each year for money, health, love and work, then derives an overall rating from those
 * four. For each year, sorted by year, it builds up to two layers: the ten-year cycle whose age
 * range covers that year's age, then the year itself. It tests each layer's ten-god or
 * twelve-stage signal against the theme's rule. The result is a row with a level (0 normal, 1 or 2
 * by count of positive layers, 3 adjust), a reason code and a reason text. The four base rows are
 * cached and reused for the overall row and for the two-person merge. BuildProfile applies the
 * same rules to the birth-chart pillars instead of yearly layers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FortuneKit.Domain;
using ShichuSuimeiPro.Core.Services;
using ShichuSuimeiPro.Core.Domain;

namespace ShichuSuimeiPro.Application.Operations;

/// <summary>
/// テーマ運（金運・健康・恋愛結婚・仕事転職）の年別判定と総合運の導出。
///
/// 年運と、その年齢を含む大運から **通変星と十二運だけ** を参照する。
/// 通変星の分類には <see cref="Sexagenary.TenGodGroup"/> を使う。
/// </summary>
public static class ThemeScoreCalculator
{
    /// <summary>平常（● 該当なし）。</summary>
    public const int LevelNormal = 0;

    /// <summary>⚪ そわそわ（特定の星が年運に出る）。</summary>
    public const int LevelRising = 1;

    /// <summary>◎ ワクワク（まとまって強まる）。</summary>
    public const int LevelStrong = 2;

    /// <summary>🔔 整える（ネガティブない兆しで負荷が重なる）— ネガ文言は使わず「整える」に置換。</summary>
    public const int LevelAdjust = 3;

    /// <summary>
    /// テーマ共通の免責文。
    /// </summary>
    public const string DisclaimerText = "流れの目安であり、出来事を断定するものではありません。";

    /// <summary>
    /// 健康・体調テーマの免責文。
    /// </summary>
    public const string HealthDisclaimerText = "体調を整えたい年・生活で気をつけたい傾向の目安です。病名・体の部位・発症時期を示すものではありません。";

    /// <summary>恋愛・結婚運の免責文（出産時期の断定禁止を含む）。</summary>
    public const string RelationshipDisclaimerText = "関係が動きやすい年の目安です。婚期・出産の時期を断定するものではありません。";

    /// <summary>1 行も動かないテーマへ付ける「※」印。</summary>
    public const string NoMovementRowMark = "※";

    /// <summary>「※」印のテーマに付ける注記文。</summary>
    public const string NoMovementRowFootnote = "※ 印のテーマは、この期間に大きな動きが見られません。";

    /// <summary>
    /// Chooses which of a layer's two signals a rule reads: the stem ten-god or the twelve-stage
    /// value.
    /// </summary>
    private enum RuleBasis { TenGod, TwelveStage }

    /// <summary>
    /// IsAdjust is always tested before IsPositive, so a signal that passed both tests would count
    /// only as adjust.
    /// </summary>
    private sealed record ThemeRule(
        RuleBasis Basis,
        Func<string, bool> IsAdjust,
        Func<string, bool> IsPositive,
        string BasisLabel);

    /// <summary>
    /// Label is the Japanese prefix in reason text, and Code is the token in reason codes. A null
    /// signal is skipped by both tests rather than treated as a miss.
    /// </summary>
    private readonly record struct AnnualLayer(string Label, string Code, string? TenGod, string? TwelveStage)
    {
        public string? SignalFor(RuleBasis basis) => basis == RuleBasis.TenGod ? TenGod : TwelveStage;
    }

    /// <summary>総合運を含む全テーマ（Compute の既定）。</summary>
    public static readonly IReadOnlyList<ThemeKind> AllThemes = new[]
    {
        ThemeKind.Overall, ThemeKind.Wealth, ThemeKind.Health, ThemeKind.Relationship, ThemeKind.Career,
    };

    /// <summary>4 テーマ（総合以外）— 総合運の合算の入力。</summary>
    private static readonly IReadOnlyList<ThemeKind> BaseThemes = new[]
    {
        ThemeKind.Wealth, ThemeKind.Health, ThemeKind.Relationship, ThemeKind.Career,
    };

    /// <summary>
    /// Read only through DisplayName; a ThemeKind absent here makes the indexer throw
    /// KeyNotFoundException.
    /// </summary>
    private static readonly IReadOnlyDictionary<ThemeKind, string> DisplayNames = new Dictionary<ThemeKind, string>
    {
        [ThemeKind.Overall] = "総合運",
        [ThemeKind.Wealth] = "金運",
        [ThemeKind.Health] = "健康・体調",
        [ThemeKind.Relationship] = "恋愛・結婚",
        [ThemeKind.Career] = "仕事・転職",
    };

    /// <summary>
    /// The weak and strong stage sets share no member, so each stage is adjust, positive or
    /// neither; stages in neither set never move the health level.
    /// </summary>
    private static readonly HashSet<string> HealthWeakStages = new() { "衰", "病", "死", "墓" };
    private static readonly HashSet<string> HealthStrongStages = new() { "長生", "冠帯", "建禄", "帝旺" };

    /// <summary>
    /// 全行が該当なし（1 行以上あるときのみ true）。
    /// </summary>
    public static bool IsAllNormal(IReadOnlyList<ThemeYearScore> scores) =>
        scores.Count > 0 && scores.All(s => s.Level == LevelNormal);

    /// <summary>
    /// 期間内に動きのないテーマへの注記文。
    /// </summary>
    public static string NoMovementNoticeText(string themeLabel) =>
        $"この期間、{themeLabel}に大きな動きは見られません。";

    /// <summary>
    /// テーマの表示名。未登録の値は辞書の引き損ねで例外になる。
    /// </summary>
    public static string DisplayName(ThemeKind theme) => DisplayNames[theme];

    /// <summary>
    /// Gender matters only for Relationship, where any value other than Female takes the male star
    /// pair. Overall has no rule and throws, so callers must never pass it here.
    /// </summary>
    private static ThemeRule RuleFor(ThemeKind theme, Gender gender) => theme switch
    {
        // 金運 = 財の群で強まり、劫財で整える
        ThemeKind.Wealth => new ThemeRule(
            RuleBasis.TenGod,
            IsAdjust: tg => tg == "劫財",
            IsPositive: tg => Sexagenary.TenGodGroup(tg) == "財",
            BasisLabel: "通変星"),
        // 仕事・転職 = 官殺・印の群で強まり、傷官で整える
        ThemeKind.Career => new ThemeRule(
            RuleBasis.TenGod,
            IsAdjust: tg => tg == "傷官",
            IsPositive: tg =>
            {
                var g = Sexagenary.TenGodGroup(tg);
                return g == "官殺" || g == "印";
            },
            BasisLabel: "通変星"),
        // 健康・体調は十二運で読む
        ThemeKind.Health => new ThemeRule(
            RuleBasis.TwelveStage,
            IsAdjust: st => HealthWeakStages.Contains(st),
            IsPositive: st => HealthStrongStages.Contains(st),
            BasisLabel: "十二運"),
        // 恋愛・結婚 = 配偶者星は性別非対称 — 女命：傷官＝整える／正官＝強まる、
        // 男命：劫財＝整える／正財＝強まる
        ThemeKind.Relationship => new ThemeRule(
            RuleBasis.TenGod,
            IsAdjust: tg => tg == (gender == Gender.Female ? "傷官" : "劫財"),
            IsPositive: tg => tg == (gender == Gender.Female ? "正官" : "正財"),
            BasisLabel: "通変星（配偶者星）"),
        _ => throw new ArgumentOutOfRangeException(nameof(theme), theme,
            "総合運は個別ルールを持たない（4テーマの合算）。"),
    };

    /// <summary>
    /// 4 テーマ + 総合運の年別判定（大運は当該年の年齢をカバーするものだけを年運へ加味）。
    /// 行はテーマ順・年の昇順に並ぶ。
    /// </summary>
    public static IReadOnlyList<ThemeYearScore> Compute(
        ChartResult chart,
        IReadOnlyList<AnnualFortuneRow> annuals,
        IReadOnlyList<ThemeKind>? themes = null)
    {
        ArgumentNullException.ThrowIfNull(chart);
        ArgumentNullException.ThrowIfNull(annuals);
        // A null theme list means all five themes, Overall first.
        themes ??= AllThemes;

        // Sorting makes rows ascending even for unordered input; OrderBy is stable, so among
        // duplicate years the later input row overwrites the cached score and each duplicate still
        // emits a row.
        var years = annuals.OrderBy(a => a.Year).ToList();
        var gender = chart.Input.Gender;

        // 4 テーマの年行を 1 回ずつ算出し、個別行と総合運の両方で共有する。
        var baseScores = new Dictionary<(ThemeKind Theme, int Year), ThemeYearScore>();
        // All four base themes are always scored, even when the caller asked for one, because
        // Overall needs all four; Overall is kept out of this loop since RuleFor throws for it.
        foreach (var theme in BaseThemes)
        {
            var rule = RuleFor(theme, gender);
            foreach (var annual in years)
            {
                // Layers depend only on the chart and year, so each theme rebuilds identical
                // layers; the per-theme rule alone changes the outcome.
                var layers = BuildLayers(chart, annual);
                baseScores[(theme, annual.Year)] = BuildIndividualScore(theme, annual.Year, layers, rule);
            }
        }

        var list = new List<ThemeYearScore>(themes.Count * years.Count);
        foreach (var theme in themes)
        {
            // The overall row is built from the four cached base rows of the same year, in
            // BaseThemes order.
            if (theme == ThemeKind.Overall)
            {
                foreach (var annual in years)
                {
                    var four = BaseThemes.Select(t => baseScores[(t, annual.Year)]).ToList();
                    list.Add(BuildOverallScore(annual.Year, four));
                }
                continue;
            }
            foreach (var annual in years)
            {
                // Output order follows the requested theme list; a theme repeated there yields its
                // rows again.
                list.Add(baseScores[(theme, annual.Year)]);
            }
        }

        return list;
    }

    /// <summary>
    /// Both bounds are inclusive; if cycles overlap the first one listed wins, and an age outside
    /// every cycle gives null, leaving only the yearly layer.
    /// </summary>
    private static LuckCycleRow? FindCoveringDecade(ChartResult chart, int age) =>
        chart.LuckCycles.FirstOrDefault(d => age >= d.StartAge && age <= d.EndAge);

    /// <summary>
    /// The cycle layer is added before the yearly one, so reason codes and texts list 大運 ahead of
    /// 年運, and at most two layers exist.
    /// </summary>
    private static IReadOnlyList<AnnualLayer> BuildLayers(ChartResult chart, AnnualFortuneRow annual)
    {
        var layers = new List<AnnualLayer>(2);
        var decade = FindCoveringDecade(chart, annual.Age);
        if (decade is not null)
        {
            layers.Add(new AnnualLayer("大運", "DECADE", decade.StemTenGod, decade.TwelveStage));
        }
        layers.Add(new AnnualLayer("年運", "ANNUAL", annual.StemTenGod, annual.TwelveStage));
        return layers;
    }

    private static ThemeYearScore BuildIndividualScore(
        ThemeKind theme, int year, IReadOnlyList<AnnualLayer> layers, ThemeRule rule)
    {
        // Adjust hits from any layer decide the row at once; positive hits in the other layer are
        // then neither counted nor mentioned.
        var adjustHits = layers.Select(l => (Layer: l, Signal: l.SignalFor(rule.Basis)))
            .Where(t => t.Signal is not null && rule.IsAdjust(t.Signal)).ToList();
        if (adjustHits.Count > 0)
        {
            // 整える兆しが 1 層でもあれば整える年
            var reasonCode = string.Join(";", adjustHits.Select(h => h.Layer.Code + ":" + h.Signal));
            var reasonText = string.Join("、",
                adjustHits.Select(h => $"{h.Layer.Label}の{rule.BasisLabel}が{h.Signal}")) + "。整えたい時期です。";
            return new ThemeYearScore(theme, year, LevelAdjust, reasonCode, reasonText);
        }

        var positiveHits = layers.Select(l => (Layer: l, Signal: l.SignalFor(rule.Basis)))
            .Where(t => t.Signal is not null && rule.IsPositive(t.Signal)).ToList();
        // The level is the positive-hit count, which matches LevelRising (1) and LevelStrong (2)
        // only because there are at most two layers. Example: both layers positive gives 2 and a
        // code such as "DECADE:x;ANNUAL:y"; none gives 0 and code "NONE".
        var level = positiveHits.Count;
        var code = positiveHits.Count == 0
            ? "NONE"
            : string.Join(";", positiveHits.Select(h => h.Layer.Code + ":" + h.Signal));
        var text = positiveHits.Count == 0
            ? $"この年は目立った{rule.BasisLabel}の重なりが見られず、平常運です。"
            : string.Join("、",
                positiveHits.Select(h => $"{h.Layer.Label}の{rule.BasisLabel}が{h.Signal}")) + "。";
        return new ThemeYearScore(theme, year, level, code, text);
    }

    /// <summary>
    /// 総合運 = 4 テーマの合算（整える=-1 として和を取る）。
    /// 和が -2 以下なら整える年、-1〜0 は平常、1〜2 はそわそわ、3 以上はワクワク。
    /// </summary>
    private static ThemeYearScore BuildOverallScore(int year, IReadOnlyList<ThemeYearScore> fourScores)
    {
        // Adjust rows count -1 and the rest count their level, so the sum runs from -4 to 8.
        // Example: Wealth 2, Health adjust, Relationship 1, Career 0 gives 2-1+1+0 = 2, which maps
        // to LevelRising; two adjust rows and two normal rows give -2, which maps to LevelAdjust.
        var signed = fourScores.Sum(s => s.Level == LevelAdjust ? -1 : s.Level);
        var overallLevel = signed <= -2 ? LevelAdjust : signed switch
        {
            -1 or 0 => LevelNormal,
            1 or 2 => LevelRising,
            _ => LevelStrong,
        };
        // Writes each theme's enum name with its raw level, keeping 3 for adjust rather than -1,
        // e.g. "Wealth:2;Health:3;Relationship:1;Career:0".
        var overallCode = string.Join(";", fourScores.Select(s => $"{s.Theme}:{s.Level}"));

        // Names in both lists follow BaseThemes order; LevelNormal rows appear in neither, which
        // is why the all-empty case gets the fixed normal text.
        var adjustLabels = fourScores.Where(s => s.Level == LevelAdjust).Select(s => DisplayName(s.Theme)).ToList();
        var activeLabels = fourScores
            .Where(s => s.Level == LevelRising || s.Level == LevelStrong)
            .Select(s => DisplayName(s.Theme))
            .ToList();

        string overallText;
        if (adjustLabels.Count == 0 && activeLabels.Count == 0)
        {
            overallText = "この年は金運・健康体調・恋愛結婚・仕事転職のいずれにも目立った動きが見られず、平常運です。";
        }
        else if (adjustLabels.Count == 0)
        {
            overallText = string.Join("・", activeLabels) + "が動きやすい年です。";
        }
        else if (activeLabels.Count == 0)
        {
            overallText = string.Join("・", adjustLabels) + "が整えたい時期に重なります。";
        }
        else
        {
            overallText = string.Join("・", activeLabels) + "が動きやすい一方、"
                + string.Join("・", adjustLabels) + "は整えたい時期に重なります。";
        }

        return new ThemeYearScore(ThemeKind.Overall, year, overallLevel, overallCode, overallText);
    }

    /// <summary>
    /// 相性表示の恋愛・結婚運＝A・B 両者の恋愛・結婚スコアを同年で併記した合成行（A の年のうち B にもある年）。
    /// </summary>
    public static IReadOnlyList<ThemeYearScore> ComputeCompatibilityOverlap(
        ChartResult chartA,
        IReadOnlyList<AnnualFortuneRow> annualsA,
        string labelA,
        ChartResult chartB,
        IReadOnlyList<AnnualFortuneRow> annualsB,
        string labelB)
    {
        ArgumentNullException.ThrowIfNull(chartA);
        ArgumentNullException.ThrowIfNull(annualsA);
        ArgumentNullException.ThrowIfNull(chartB);
        ArgumentNullException.ThrowIfNull(annualsB);
        ArgumentNullException.ThrowIfNull(labelA);
        ArgumentNullException.ThrowIfNull(labelB);

        // Compute still scores all four base themes internally. A repeated year in either input
        // makes ToDictionary throw ArgumentException.
        var rowsA = Compute(chartA, annualsA, new[] { ThemeKind.Relationship }).ToDictionary(s => s.Year);
        var rowsB = Compute(chartB, annualsB, new[] { ThemeKind.Relationship }).ToDictionary(s => s.Year);

        // Years follow the A rows, keeping only those B also has; years only B has are dropped.
        var years = annualsA.Select(a => a.Year).Where(rowsB.ContainsKey).OrderBy(y => y).ToList();
        var list = new List<ThemeYearScore>(years.Count);
        foreach (var year in years)
        {
            list.Add(BuildOverlapScore(year, rowsA[year], rowsB[year], labelA, labelB));
        }

        return list;
    }

    /// <summary>両者の行から相性表示の合成行を作る（同年・固定文）。</summary>
    private static ThemeYearScore BuildOverlapScore(
        int year, ThemeYearScore a, ThemeYearScore b, string labelA, string labelB)
    {
        var aAdjust = a.Level == LevelAdjust;
        var bAdjust = b.Level == LevelAdjust;

        // When both sides are adjust, both reason texts are embedded in the text.
        if (aAdjust && bAdjust)
        {
            return new ThemeYearScore(
                ThemeKind.Relationship,
                year,
                LevelAdjust,
                "BOTH_ADJUST;A:" + a.ReasonCode + ";B:" + b.ReasonCode,
                $"{labelA}様・{labelB}様の双方が整えたい時期に重なります（{labelA}様: {a.ReasonText} / {labelB}様: {b.ReasonText}）");
        }

        // Both-adjust has returned already, so the sum is at least -1. Example: A adjust (-1) and
        // B level 2 gives 1, so LevelRising; A adjust and B level 1 gives 0, so LevelNormal; one
        // side adjust with the other at 0 gives -1, so LevelAdjust.
        var aSigned = aAdjust ? -1 : a.Level;
        var bSigned = bAdjust ? -1 : b.Level;
        var sum = aSigned + bSigned;
        var mergedLevel = sum switch
        {
            -1 => LevelAdjust,
            0 => LevelNormal,
            1 => LevelRising,
            _ => LevelStrong,
        };

        // Text depends on whether the non-adjust side moved at all; the code keeps both sides'
        // reason codes behind the "ONE_ADJUST" prefix.
        if (aAdjust || bAdjust)
        {
            // 片方だけが整える側
            var (adjustLabel, adjustRow) = aAdjust ? (labelA, a) : (labelB, b);
            var (otherLabel, otherRow) = aAdjust ? (labelB, b) : (labelA, a);
            return new ThemeYearScore(
                ThemeKind.Relationship,
                year,
                mergedLevel,
                "ONE_ADJUST;A:" + a.ReasonCode + ";B:" + b.ReasonCode,
                otherRow.Level > 0
                    ? $"{adjustLabel}様に整えたい兆しがある一方、{otherLabel}様は恋愛・結婚運に動きが見られ、整えたい面と動きやすい面が同時に出やすい年です（{adjustLabel}様: {adjustRow.ReasonText} / {otherLabel}様: {otherRow.ReasonText}）"
                    : $"{adjustLabel}様の側に負荷が寄りやすい年です（{adjustLabel}様: {adjustRow.ReasonText}）。{otherLabel}様はこの年、恋愛・結婚運に目立った重なりが見られません。");
        }

        // With no adjust on either side, the text names only the sides whose level is above zero,
        // in A-then-B order.
        var activeLabels = new List<string>();
        if (a.Level > 0) activeLabels.Add(labelA);
        if (b.Level > 0) activeLabels.Add(labelB);
        var reasonCode = "A:" + a.ReasonCode + ";B:" + b.ReasonCode;
        var reasonText = activeLabels.Count == 0
            ? $"{labelA}様・{labelB}様とも、この年は恋愛・結婚運に目立った重なりが見られず、平常運です。"
            : $"{string.Join("・", activeLabels)}様の恋愛・結婚運が動きやすい年です（{labelA}様: {a.ReasonText} {labelB}様: {b.ReasonText}）";
        return new ThemeYearScore(ThemeKind.Relationship, year, mergedLevel, reasonCode, reasonText);
    }

    /// <summary>
    /// テーマ単体画面用の命式プロファイル（注目ハイライト + 星の傾向）。
    /// 総合運は単体画面を持たないので対象外（ArgumentException）。
    /// </summary>
    public static ThemeProfile BuildProfile(ChartResult chart, ThemeKind theme)
    {
        ArgumentNullException.ThrowIfNull(chart);
        // Checked before RuleFor, so the caller gets ArgumentException instead of the
        // ArgumentOutOfRangeException RuleFor would throw.
        if (theme == ThemeKind.Overall)
        {
            throw new ArgumentException("総合運は個別画面を持たないため型プロフィールを持たない。", nameof(theme));
        }

        var rule = RuleFor(theme, chart.Input.Gender);
        var pillars = chart.Pillars.ToList();

        // Twelve-stage themes read one stage per pillar. A stage in the weak set is labelled 整えたい
        // and one in the strong set 旺じる; stages in neither set are left out.
        if (rule.Basis == RuleBasis.TwelveStage)
        {
            // 十二運で読むテーマ
            var phrases = pillars
                .Where(p => rule.IsPositive(p.TwelveStage) || rule.IsAdjust(p.TwelveStage))
                .Select(p => $"{p.Position}が{p.TwelveStage}（{(rule.IsAdjust(p.TwelveStage) ? "整えたい" : "旺じる")}）")
                .ToList();
            var highlight = phrases.Count == 0
                ? "命式の柱に十二運の強弱がはっきり偏る配置は見当たりません。"
                : string.Join("・", phrases);
            var summary = DisplayName(theme) + "は十二運（長生・冠帯・建禄・帝旺=強まる／衰・病・死・墓=整えたい）から読みます。命式では" + highlight;
            return new ThemeProfile(highlight, summary);
        }

        var tenGodPhrases = new List<string>();
        foreach (var p in pillars)
        {
            var stem = p.StemTenGod;
            // The stem ten-god may be null and is then skipped, while the hidden-stem ten-god goes
            // to the rule as it is. One pillar can therefore add up to two phrases.
            if (stem is not null && (rule.IsPositive(stem) || rule.IsAdjust(stem)))
            {
                tenGodPhrases.Add($"{p.Position}の天干が{stem}（{(rule.IsAdjust(stem) ? "整えたい" : "該当")}）");
            }
            if (rule.IsPositive(p.HiddenStemTenGod) || rule.IsAdjust(p.HiddenStemTenGod))
            {
                tenGodPhrases.Add($"{p.Position}の蔵干が{p.HiddenStemTenGod}（{(rule.IsAdjust(p.HiddenStemTenGod) ? "整えたい" : "該当")}）");
            }
        }

        // The same phrase is both the highlight and the tail of the summary, so the summary always
        // ends with the highlight text.
        var phrase = tenGodPhrases.Count == 0 ? "命式の柱に該当する通変星は見当たりません。" : string.Join("・", tenGodPhrases);
        var summaryText = $"{DisplayName(theme)}は{rule.BasisLabel}から読みます。命式では{phrase}";
        return new ThemeProfile(phrase, summaryText);
    }

    /// <summary>テーマ単体画面用プロフィール。</summary>
    public sealed record ThemeProfile(string HighlightText, string SummaryText);
}
