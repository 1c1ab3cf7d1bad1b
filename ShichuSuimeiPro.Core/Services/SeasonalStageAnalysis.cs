/*
 * Rates the five elements by the birth month's branch, interprets the chart's void branches, maps
 * the pillars onto life stages, and marks void hits across the ten-year and yearly cycles. Each
 * public builder takes values already computed elsewhere and returns a record holding both
 * structured rows and ready-made Japanese reading text. Private switch helpers supply fixed
 * phrases keyed by state, position, ten-god group or branch pair. No state is shared between
 * calls, so the builders can be called in any order.
 */
using ShichuSuimeiPro.Core.Domain;

namespace ShichuSuimeiPro.Core.Services;

/// <summary>時節による五行エネルギー・空亡の読み替え・一生の命運サイクル。</summary>
public static class SeasonalStageAnalysis
{
    /// <summary>
    /// 生まれた月の季節による五行の旺相休囚死。
    /// 当令する五行を「旺」とし、以下「相」「休」「囚」「死」の順に勢いが弱まる。
    /// </summary>
    public static SeasonalForces BuildSeasonalForces(string monthBranch)
    {
        var seasonElement = Sexagenary.BranchElement(monthBranch);
        // The rank of every element is measured from this index, so the month branch's element
        // must be present in Sexagenary.Elements.
        var seasonIdx = Array.IndexOf(Sexagenary.Elements, seasonElement);
        var forces = new List<SeasonalForce>();
        for (var i = 0; i < Sexagenary.Elements.Length; i++)
        {
            // Each state is picked by its offset from the season element, modulo 5. With seasonIdx
            // 0, index 0 is 旺, 1 is 相, 4 is 休, 3 is 囚 and the remaining 2 is 死.
            var state = i == seasonIdx ? "旺"
                : (seasonIdx + 1) % 5 == i ? "相"
                : (seasonIdx + 4) % 5 == i ? "休"
                : (seasonIdx + 3) % 5 == i ? "囚"
                : "死";
            forces.Add(new SeasonalForce(Sexagenary.Elements[i], state, StateNote(state)));
        }
        var season = SeasonLabel(monthBranch);
        var reading = $"生まれ月（月支{monthBranch}）は{season}で、当令の{seasonElement}が最も勢いを持ちます（旺）。" +
            $"次いで{Sexagenary.Elements[(seasonIdx + 1) % 5]}が相、{Sexagenary.Elements[(seasonIdx + 4) % 5]}が休、{Sexagenary.Elements[(seasonIdx + 3) % 5]}が囚、{Sexagenary.Elements[(seasonIdx + 2) % 5]}が死です。";
        var advice = "同じ五行でも、季節の勢いに乗っているかどうかで働きの強さが変わります。";
        return new SeasonalForces(season, seasonElement, forces, reading + advice);
    }

    private static string StateNote(string state) => state switch
    {
        "旺" => "最も力が強い（働きが前面に出る）",
        "相" => "勢いがある二番手（伸びやか）",
        "休" => "役目を終えて休息・平常運転",
        "囚" => "弱まり始め（力を出しにくい）",
        "死" => "最も弱い（補いが要る）",
        _ => state,
    };

    /// <summary>
    /// Any branch not listed, including an unknown value, falls into the earth-season label.
    /// </summary>
    private static string SeasonLabel(string branch) => branch switch
    {
        "寅" or "卯" => "春（木の季節）",
        "巳" or "午" => "夏（火の季節）",
        "申" or "酉" => "秋（金の季節）",
        "亥" or "子" => "冬（水の季節）",
        _ => "土用（季節の変わり目・土の季節）",
    };

    /// <summary>空亡の読み替え：空亡の柱がどこにあり、冲・合で解空されているか。</summary>
    public static VoidApplication BuildVoidApplication(IReadOnlyList<PillarDetail> pillars, IReadOnlyList<RelationHit> relations, string voidLabel)
    {
        var voidPositions = pillars.Where(p => p.IsVoidBranch).Select(p => p.Position).ToList();
        // 解空：空亡の支が冲・支合・三合に組み込まれている（散らず命式内で作用がある）
        var resolvedBy = new List<string>();
        foreach (var r in relations)
        {
            var category = r.Category;
            // The relation must be one of the three categories and must not be the chart-wide
            // entry. The `or` alternatives bind inside the pattern before `&&` applies.
            if (category is "冲" or "支合" or "三合" && r.Members != "命式全体")
            {
                foreach (var pos in voidPositions)
                {
                    // A relation is tied to a void pillar by the first character of its position,
                    // such as "年" from "年柱", found anywhere in Members. One relation that touches
                    // two void pillars adds its Kind twice, and the Distinct below collapses the
                    // repeats.
                    if (r.Members.Contains(pos.Substring(0, 1), StringComparison.Ordinal))
                    {
                        resolvedBy.Add(r.Kind);
                    }
                }
            }
        }
        var isResolved = resolvedBy.Count > 0;
        var resolution = isResolved
            ? $"解空：{string.Join("・", resolvedBy.Distinct())}により{voidLabel}の作用が和らぎます。"
            : "";

        string reading;
        // With no void pillar in the chart, the resolution text is never used, even though
        // relations were still scanned.
        if (voidPositions.Count == 0)
        {
            reading = $"命式の年月日時に{voidLabel}の支は無く、後天運（大運・年運）で巡るときだけ{voidLabel}の影響を受けます。";
        }
        else
        {
            // Positions outside the four pillars fall through VoidTheme unchanged.
            var themes = voidPositions.Select(VoidTheme);
            reading = $"{string.Join("・", voidPositions)}が{voidLabel}に当たります（{string.Join("／", themes)}）。" +
                $"{voidLabel}の領域は、世間の常識どおりに進めるほど噛み合わず、自分なりのやり方を確立することで活きてきます。" +
                (isResolved ? resolution : $"この{voidLabel}は命式内で冲・合に遭っておらず、テーマがそのまま残ります。");
        }
        return new VoidApplication(voidPositions, isResolved, resolution, reading);
    }

    private static string VoidTheme(string position) => position switch
    {
        "年柱" => "年柱＝家系・祖先・目上との縁が宿命的テーマ",
        "月柱" => "月柱＝社会・仕事・親との縁が宿命的テーマ",
        "日柱" => "日柱＝配偶者・家庭が宿命的テーマ",
        "時柱" => "時柱＝子供・部下・晩年が宿命的テーマ",
        _ => position,
    };

    private static readonly string[] StrongStages = ["長生", "冠帯", "建禄", "帝旺"];
    private static readonly string[] WeakStages = ["病", "死", "墓", "絶"];

    /// <summary>命式の四つの柱を人生の四時（生涯）に当てた枠組みの読み。</summary>
    public static LifeStages BuildLifeStages(PillarDetail year, PillarDetail month, PillarDetail day, PillarDetail? hour)
    {
        // The day row passes a fixed label instead of a ten god, and Row treats 中年期 specially
        // because of it.
        var rows = new List<LifeStageRow>
        {
            Row("初年期", "0〜15歳ごろ", year, year.StemTenGod),
            Row("青年期", "16〜30歳ごろ", month, month.StemTenGod),
            Row("中年期", "31〜45歳ごろ", day, "日主（自分自身）"),
        };
        // A null hour pillar gives three rows, and the advice text notes the omission.
        if (hour is not null)
        {
            rows.Add(Row("晩年期", "46歳ごろ〜", hour, hour.StemTenGod));
        }

        var advice = "命式の四つの柱は、人生の四季（初年・青年・中年・晩年）にも対応します。各期の通変星と十二運から、その時期に前面へ出る性質と勢いを読み、力の入れどころ・抜きどころの目安にします。"
            + (hour is null ? "（出生時刻が不明のため、晩年期＝時柱は省略しています。）" : "");
        return new LifeStages(rows, advice);
    }

    private static LifeStageRow Row(string stage, string ageRange, PillarDetail pillar, string? tenGod)
    {
        // A null stem ten god falls back to the hidden-stem ten god.
        var effectiveTenGod = tenGod ?? pillar.HiddenStemTenGod;
        // For 中年期 the ten-god argument is the self label, so the group is read from the
        // hidden-stem ten god instead.
        var group = stage == "中年期" ? Sexagenary.TenGodGroup(pillar.HiddenStemTenGod) : Sexagenary.TenGodGroup(effectiveTenGod);
        var theme = group switch
        {
            "比劫" => "自立心・行動力・仲間との関わり",
            "印" => "学び・受容・支えられること",
            "食傷" => "表現・才能・楽しみ",
            "財" => "現実・経済・行動の成果",
            "官殺" => "責任・立場・規律",
            _ => "持ち味",
        };
        // Twelve stages found in neither array, such as 沐浴, 衰, 胎 or 養, get the neutral wording.
        var strength = StrongStages.Contains(pillar.TwelveStage) ? "勢いよく活発に" : WeakStages.Contains(pillar.TwelveStage) ? "静かに内向きに" : "穏やかに";
        var scene = stage switch
        {
            "初年期" => "この時期の経験が、その後の土台になります。",
            "青年期" => "社会へ出ていく勢いと方向づけの時期です。",
            "中年期" => "人生の本舞台。力を出し切る時期です。",
            _ => "円熟と継承の時期。無理なく整える生き方が活きます。",
        };
        var reading = $"{theme}が{strength}出る時期（十二運：{pillar.TwelveStage}）。{scene}";
        return new LifeStageRow(stage, ageRange, pillar.Position, pillar.Pillar.Kanji, effectiveTenGod, pillar.TwelveStage, reading);
    }

    /// <summary>生年月日から算出した個人ごとの空亡（旬空）を年運・大運に当てる読み。</summary>
    public static VoidFortuneGuide BuildVoidFortuneGuide(string voidBranches, string voidLabel,
        IReadOnlyList<LuckCycleRow> luckCycles, IReadOnlyList<AnnualFortuneRow> upcomingAnnualFortunes)
    {
        // Each cycle is checked only by its branch against the personal void pair.
        var luckCycleHits = luckCycles.Select(l => new VoidFortuneHit(
            $"{l.StartAge}〜{l.EndAge}歳", l.Pillar.Kanji, Sexagenary.IsVoidBranch(voidBranches, l.Pillar.Branch))).ToList();
        // Select keeps the input order, so annualHits[i] matches upcomingAnnualFortunes[i]. The
        // triple-void loop below relies on this.
        var annualHits = upcomingAnnualFortunes.Select(a => new VoidFortuneHit(
            $"{a.Year}年（{a.Age}歳）", a.Pillar.Kanji, Sexagenary.IsVoidBranch(voidBranches, a.Pillar.Branch))).ToList();

        var group = VoidGroupReading(voidBranches);
        var luckHitCount = luckCycleHits.Count(h => h.IsVoid);
        var annualHitCount = annualHits.Count(h => h.IsVoid);
        var summary = $"生年月日から算出したご本人の{voidLabel}は「{voidBranches}」です。{group}"
            + (luckHitCount > 0 ? $"生涯の大運10期のうち{luckHitCount}期の支が{voidLabel}に該当します。" : "生涯の大運10期に、支が該当する期はありません。")
            + (annualHits.Count > 0 ? (annualHitCount > 0 ? $"向こう{annualHits.Count}年のうち{annualHitCount}年の支が{voidLabel}に該当します。" : $"向こう{annualHits.Count}年に、支が該当する年はありません。") : "");

        // 年運の空亡が、ご本人の大運（生涯の段階）そのものでも空亡に当たっている年（トリプル空亡）
        var tripleVoid = new List<VoidFortuneHit>();
        for (var i = 0; i < annualHits.Count; i++)
        {
            if (!annualHits[i].IsVoid) continue;
            var age = upcomingAnnualFortunes[i].Age;
            // The first cycle whose inclusive StartAge..EndAge range contains the age is taken. An
            // age outside every cycle leaves -1, and that year is not counted as triple void.
            var currentCycleIndex = -1;
            for (var j = 0; j < luckCycles.Count; j++)
            {
                if (age >= luckCycles[j].StartAge && age <= luckCycles[j].EndAge)
                {
                    currentCycleIndex = j;
                    break;
                }
            }
            if (currentCycleIndex >= 0 && luckCycleHits[currentCycleIndex].IsVoid)
            {
                tripleVoid.Add(annualHits[i]);
            }
        }

        return new VoidFortuneGuide(voidBranches, voidLabel, group, luckCycleHits, annualHits, summary, tripleVoid);
    }

    /// <summary>
    /// Only exact two-branch strings match; any other value gets the fallback text.
    /// </summary>
    private static string VoidGroupReading(string voidBranches) => voidBranches switch
    {
        "戌亥" => "戌亥は、秋から冬へ移り変わる時期にあたる支の組です。形にしてきたものを一度手放し、内省や次の準備に向かう性質が重ねられることがあります。この空亡の柱では、世間の慣例よりも自分の内側の実感を頼りに進めると、テーマが活きてくるとされます。",
        "申酉" => "申酉はともに秋（金の季節）にあたる支の組で、実りを収穫し、形を整えて締めくくる時期の性質が重ねられます。この空亡の柱では、周囲の評価や慣例に合わせるより、自分なりの基準で仕上げ方を決めることが実感につながりやすいとされます。",
        "午未" => "午未は、夏の盛りから季節の変わり目（土用）へ向かう支の組です。勢いを外へ発散する時期から、いったん立ち止まって整える時期への移行の性質が重ねられます。この空亡の柱は、周囲のペースに合わせるより、自分の呼吸で緩急をつけることが活きるとされます。",
        "辰巳" => "辰巳は、春の終わりから夏への境目にあたる支の組です。準備してきたものが動き出し、勢いがつき始める時期の性質が重ねられます。この空亡の柱では、既定の手順どおりに進めるよりも、自分なりのタイミングで動き出すことが実感につながりやすいとされます。",
        "寅卯" => "寅卯はともに春（木の季節）にあたる支の組で、芽吹き・始まり・成長の性質が重ねられます。この空亡の柱では、決まったやり方を踏襲するよりも、自分なりの育て方・伸ばし方を見つけることがテーマの活かしどころとされます。",
        "子丑" => "子丑は、冬の底から次の春への準備期にあたる支の組です。蓄える・耐える・静かに力をためる性質が重ねられます。この空亡の柱では、周囲と同じペースで動くよりも、自分の内側で機が熟すのを待つことが活きるとされます。",
        _ => "この組の一般的な解説は準備中です。",
    };
}
