/*
 * Builds one long Japanese reading from a computed ChartResult by appending sections, in a fixed
 * order, to a single StringBuilder. Every sentence is fixed wording or a lookup in ReadingMaster
 * or PremiumReadingLibrary, so the same chart and theme always give the same text. The resolved
 * theme key decides which optional sections and which deep-dive helper run. Library essays are
 * added only while PremiumReadingLibrary.Enabled is true. The finished text goes through
 * CheckQuality, and the issues it finds are returned with the text in a ReadingTextDto.
 */
using System.Text;
using FortuneKit.Application.Operations;
using ShichuSuimeiPro.Application.Readings;
using ShichuSuimeiPro.Core.Domain;
using ShichuSuimeiPro.Core.Services;
using ShichuSuimeiPro.Text.Library;

namespace ShichuSuimeiPro.Text;

/// <summary>
/// テンプレート提供エンジン（互換名）。知識辞書から命式に該当する文を選んで整えた文章を組み立てる。
/// 鑑定対象者の生年月日等で変化するのは参照する辞書とその並び順のみであり、
/// 同じ入力には常に同じ出力となる（決定論的）。AI は生成に使用しない。
/// </summary>
public sealed class ProfessionalReadingTextGenerator : IProfessionalReadingTextGenerator
{
    /// <summary>
    /// Everything is written through the local Sec and Line helpers declared at the end of the
    /// method, which share sb. The deep-dive helpers receive the same builder, so their sections
    /// land between the theme focus bullets and the closing. ElementScores must be non-empty,
    /// because ElementBalanceNarrative calls First on it.
    /// </summary>
    public ReadingTextDto Generate(ChartResult chart, string theme)
    {
        var sb = new StringBuilder();
        // A null, empty or whitespace-only DisplayName falls back to ご相談者, so the 様 suffix always
        // follows some name.
        var name = string.IsNullOrWhiteSpace(chart.Input.DisplayName) ? "ご相談者" : chart.Input.DisplayName;
        var dayStem = chart.DayStem;
        var dayElement = Sexagenary.StemElement(dayStem);
        var profile = chart.Profile;
        // Every later branch tests themeKey. The raw theme string only appears inside headings and
        // sentences. A key of 総合 gets the general reading with all optional sections.
        var themeKey = ReadingMaster.ResolveThemeKey(theme);

        // This first heading is written straight to sb rather than through Sec, so the text starts
        // without a leading blank line.
        sb.AppendLine($"【総合所見（{theme}）】");
        Line($"{name}様の命式は、日干{dayStem}（{dayElement}の{Sexagenary.StemPolarity(dayStem)}）を中心に、{chart.Strength.Label}・{chart.Structure.Name}という骨格を持つ命式です。");
        // A null HourPillar is treated as a missing birth time. The hour pillar is then dropped
        // from the sentence and a note explains why. The same null test decides whether 時柱 appears
        // in the palace list below.
        Line(
            $"年柱{chart.YearPillar.Pillar.Kanji}・月柱{chart.MonthPillar.Pillar.Kanji}・日柱{chart.DayPillar.Pillar.Kanji}"
            + (chart.HourPillar == null ? "（時柱は出生時刻が未入力のため省略しています）" : $"・時柱{chart.HourPillar.Pillar.Kanji}")
            + "という四つの柱から、性質と運気の流れを読み解いていきます。");
        // Only the 総合 key gets the whole-life introduction. Every other key announces a focused
        // section later in the text.
        Line(themeKey == "総合"
            ? "本書では、あなたという人の本質から、仕事・金運・対人・健康、そして人生全体の運気の流れまでを、順を追って詳しくお伝えします。"
            : $"本書は、ご相談テーマである『{theme}』を特に深く掘り下げてお伝えしつつ、命式全体の本質から運気の流れまでを順を追って解説します。後半に、{theme}に的を絞った詳しい鑑定を設けています。");

        // ── 命式の全体像 ──
        Sec("命式の全体像");
        // Palace is indexed directly by pillar name, so it must hold entries for 年柱, 月柱 and 日柱,
        // and also for 時柱 whenever an hour pillar exists.
        Line($"四柱は、年柱が{ReadingMaster.Palace["年柱"]}、月柱が{ReadingMaster.Palace["月柱"]}、日柱が{ReadingMaster.Palace["日柱"]}"
            + (chart.HourPillar == null ? "" : $"、時柱が{ReadingMaster.Palace["時柱"]}") + "を表します。");
        Line($"あなたの命式の中心となる月支は{chart.MonthPillar.Pillar.Branch}で、その蔵干（{chart.MonthPillar.SelectedHiddenStem}）が{chart.MonthPillar.HiddenStemTenGod}にあたり、社会的な立ち位置や働き方の基調を示します。");
        // The wording depends only on whether any pillar is flagged IsVoidBranch. VoidBranches is
        // named in both variants, so this line is always written.
        var voidLine = chart.Pillars.Any(p => p.IsVoidBranch)
            ? $"{profile.VoidLabel}（{chart.VoidBranches}）が命式内の柱にかかっており、その分野では一度立ち止まって価値観を見つめ直すと、かえって良い流れが生まれます。"
            : $"{profile.VoidLabel}は{chart.VoidBranches}で、命式の主要な柱には直接かかっていません。";
        Line(voidLine);

        // ── あなたという人 ──
        Sec("あなたという人");
        // A day stem missing from DayStemDetail gets a neutral fallback sentence instead of a
        // skipped line.
        Line(ReadingMaster.DayStemDetail.GetValueOrDefault(dayStem, "落ち着いた気質の方です。"));
        // The fixed prefix keeps this line non-blank. It is therefore written even when
        // ElementCharacter has no entry and the lookup returns an empty string.
        Line($"日干{dayStem}が属する{dayElement}は、{ReadingMaster.ElementCharacter.GetValueOrDefault(dayElement, "")}");

        // 日干の深読み
        if (PremiumReadingLibrary.Enabled)
        {
            // Every library lookup in this method follows the same pattern. A null result means
            // there is no essay, and the heading is written only together with a body, never on
            // its own.
            var essence = PremiumReadingLibrary.FindDayStemEssence(dayStem);
            if (essence != null) { Sec($"日干の深読み　{dayStem}"); Line(essence.Body); }
        }

        Sec("性格の核");
        // The month stem's ten-god takes precedence, and the hidden stem's ten-god stands in only
        // when it is null. The resulting group drives the talent, work, love and social sentences
        // below, so changing this choice shifts all of them.
        var monthGodMain = chart.MonthPillar.StemTenGod ?? chart.MonthPillar.HiddenStemTenGod;
        var monthGroup = Sexagenary.TenGodGroup(monthGodMain);
        Line("月柱に表れる" + monthGodMain + "は、あなたの社会的な性格の核を示します。" + ReadingMaster.GroupTalent.GetValueOrDefault(monthGroup, ""));
        var core = ReadingMaster.TenGodAtPalaceText(monthGroup, "月柱");
        Line(core);

        // 命式内の星の総合傾向
        Line(DominantGroupNarrative(chart));

        // 干合・支合の縁
        if (chart.Relations.Any(r => r.Category == "干合"))
        {
            // This 干合 note is independent of the love section, which tests the same category again
            // through RelationLoveNarrative.
            Line("命式内に干合があり、人との縁を結びつけて物事を進める力が備わっています。協調と巻き込みの力が、あなたの持ち味をさらに引き立てます。");
        }

        // 干支関係（干合の相手干など）の深読み
        if (PremiumReadingLibrary.Enabled)
        {
            // The first two distinct categories, in Relations order, are looked up with the fixed
            // scope 命式内. A chart with three categories only ever gets essays for the first two.
            foreach (var cat in chart.Relations.Select(r => r.Category).Distinct().Take(2))
            {
                var combo = PremiumReadingLibrary.FindRelationCombo(cat, "命式内");
                if (combo != null) { Sec($"干支関係の深読み　{cat}"); Line(combo.Body); }
            }
        }

        Sec("内面とエネルギー");
        // An unknown twelve-stage name yields an empty tail, leaving just the stage sentence.
        Line($"日柱の十二運は{chart.DayPillar.TwelveStage}です。{ReadingMaster.TwelveStage.GetValueOrDefault(chart.DayPillar.TwelveStage, "")}");
        Line($"命式全体の強弱は{chart.Strength.Label}と判断しました。{ReadingMaster.StrengthApproach.GetValueOrDefault(chart.Strength.Label, "")}");
        // Strength.Detail is printed verbatim in parentheses as the basis for the strength label.
        Line("（判定の根拠：" + chart.Strength.Detail + "）");

        // 宿命プロファイルの深読み（知識辞書の証跡対応を適用時のみ追加）
        if (PremiumReadingLibrary.Enabled)
        {
            var strength = PremiumReadingLibrary.FindStrength(chart.Strength.Label);
            if (strength != null) { Sec($"宿命プロファイルの深読み　身強身弱（{chart.Strength.Label}）"); Line(strength.Body); }
        }
        // 十二運の深読み（日柱・月柱）
        if (PremiumReadingLibrary.Enabled)
        {
            // The day pillar comes first and then the month pillar, so the day-stage essay always
            // precedes the month-stage one when both exist.
            foreach (var (stage, palace) in new[] { (chart.DayPillar.TwelveStage, "日柱"), (chart.MonthPillar.TwelveStage, "月柱") })
            {
                var ts = PremiumReadingLibrary.FindTwelveStagePalace(stage, palace);
                if (ts != null) { Sec($"十二運の深読み　{stage}×{palace}"); Line(ts.Body); }
            }
        }

        // ── 五行バランス ──
        Sec("五行バランス");
        Line(ElementBalanceNarrative(chart));
        Line($"命式を整える鍵となる五行（用神）は{chart.Yojin.PrimaryElement}、補佐となる喜神は{chart.Yojin.FavorableElement}、過剰になりやすい忌神は{chart.Yojin.UnfavorableElement}です。この三つを軸に、開運の方針を後ほど詳しくお伝えします。");

        // 五行の深読み（最強・最弱）
        if (PremiumReadingLibrary.Enabled)
        {
            // The strongest element is the first after a descending sort, and the weakest is the
            // first after an ascending sort. LINQ ordering is stable, so on a tie the element met
            // earlier in ElementScores wins in each sort.
            var strongEl = chart.ElementScores.OrderByDescending(kv => kv.Value).First().Key;
            var weakEl = chart.ElementScores.OrderBy(kv => kv.Value).First().Key;
            var s = PremiumReadingLibrary.FindElementStrong(strongEl);
            if (s != null) { Sec($"宿命プロファイルの深読み　五行最強（{strongEl}）"); Line(s.Body); }
            var w = PremiumReadingLibrary.FindElementWeak(weakEl);
            if (w != null) { Sec($"宿命プロファイルの深読み　五行最弱（{weakEl}）"); Line(w.Body); }
        }

        // ── 才能と適性 ──
        Sec("才能と適性");
        // StructureNarrative picks its sentence by substring tests on the structure name, so the
        // text after Basis depends on the order of those tests.
        Line($"格局は{chart.Structure.Name}です（{chart.Structure.Basis}）。{StructureNarrative(chart.Structure.Name)}");
        Line($"日干の五行{dayElement}と、命式に強く表れる通変星から見ると、" + ReadingMaster.GroupTalent.GetValueOrDefault(monthGroup, ""));

        // 格局・用神の深読み（親和的文体）
        if (PremiumReadingLibrary.Enabled)
        {
            var st = PremiumReadingLibrary.FindStructure(chart.Structure.Name);
            if (st != null) { Sec($"宿命プロファイルの深読み　格局（{chart.Structure.Name}）"); Line(st.Body); }
            var yj = PremiumReadingLibrary.FindYojinElement(chart.Yojin.PrimaryElement);
            if (yj != null) { Sec($"宿命プロファイルの深読み　用神（{chart.Yojin.PrimaryElement}）"); Line(yj.Body); }
            // The unfavorable-element essay is added only for the general theme. Structure and
            // primary-element essays are added for every theme.
            if (themeKey == "総合")
            {
                var av = PremiumReadingLibrary.FindAvoidElement(chart.Yojin.UnfavorableElement);
                if (av != null) { Sec($"宿命プロファイルの深読み　忌神（{chart.Yojin.UnfavorableElement}）"); Line(av.Body); }
            }
        }

        // ── 仕事 ──
        Sec("仕事・キャリア");
        Line(ReadingMaster.GroupWork.GetValueOrDefault(monthGroup, "複数の分野を組み合わせる働き方で持ち味が活きます。"));
        Line("五行の観点では、" + ReadingMaster.ElementWork.GetValueOrDefault(chart.Yojin.PrimaryElement, ""));
        // Labels other than the four named strengths, such as a balanced one, fall to the default
        // sentence about adaptability.
        switch (chart.Strength.Label)
        {
            case "極身強":
            case "身強":
                Line("エネルギーの強い命式なので、裁量や挑戦の場があるほど力を発揮できます。受け身よりも、自ら動いて道を切り開く姿勢が成果につながります。");
                break;
            case "身弱":
            case "極身弱":
                Line("周囲の支えを活かす配置なので、信頼できるチームや環境を選ぶことが成果を左右します。一人で抱え込まず、協力者を得ることが飛躍の鍵です。");
                break;
            default:
                Line("攻守のバランスが取れているため、状況に応じて役割を変えられる柔軟さが武器になります。");
                break;
        }

        // ── お金 ──
        Sec("金運・財運");
        Line("財運の質は、用神の五行" + chart.Yojin.PrimaryElement + "の性質から、" + ReadingMaster.ElementWealth.GetValueOrDefault(chart.Yojin.PrimaryElement, ""));
        // Unlike the switch above, this choice has only two outcomes. Any label other than the two
        // strong ones, a balanced label included, gets the weaker-chart wording.
        Line(chart.Strength.Label is "極身強" or "身強"
            ? "身強の命式は財を扱う力があり、自分から動いて稼ぐ・回す働き方が向きます。ただし勢いで動かしすぎないよう、計画的な管理を添えると安定します。"
            : "身弱寄りの命式では、無理な拡大より堅実な守りと貯蓄が財を育てます。信頼できる人や仕組みに任せることも、財運を安定させる方法です。");

        // ── 恋愛 ──
        Sec("恋愛・結婚");
        Line("あなたの愛情表現は、日干の五行" + dayElement + "から、" + ReadingMaster.ElementLove.GetValueOrDefault(dayElement, ""));
        Line(ReadingMaster.GroupLove.GetValueOrDefault(monthGroup, ""));
        Line(RelationLoveNarrative(chart));

        // ── 家族・対人 ──
        Sec("家庭・家族");
        Line("身近な人との関わりでは、" + ReadingMaster.ElementFamily.GetValueOrDefault(dayElement, ""));
        Line(ReadingMaster.GroupSocial.GetValueOrDefault(monthGroup, ""));
        Line(SocialNarrative(chart));

        // ── 健康 ──
        Sec("健康・養生");
        Line($"五行バランスから見た養生の目安です。補いたい五行は{chart.Yojin.PrimaryElement}、控えめにしたい五行は{chart.Yojin.UnfavorableElement}です。");
        Line("・" + chart.Yojin.PrimaryElement + "：" + ReadingMaster.ElementHealthAdvice.GetValueOrDefault(chart.Yojin.PrimaryElement, ""));
        Line("・" + chart.Yojin.UnfavorableElement + "：" + ReadingMaster.ElementHealthAdvice.GetValueOrDefault(chart.Yojin.UnfavorableElement, ""));
        // The health section always ends with this non-medical disclaimer, whatever the theme.
        Line("これは四柱推命の五行配当に基づく生活上の目安であり、医学的な診断ではありません。気になる症状は専門の医療機関へご相談ください。");

        // 特殊星・神殺（命式内に現れたもの）
        var hits = chart.Shinsatsu
            .Select(s => (s.Name, Note: ReadingMaster.ShinsatsuNote.GetValueOrDefault(s.Name)))
            .Where(x => !string.IsNullOrEmpty(x.Note))
            .GroupBy(x => x.Name)
            .Select(g => g.First())
            .Take(6)
            .ToList();
        // hits keeps only stars with a non-empty note, keeps the first row for each name, and
        // stops at six. A chart listing one star twice among eight annotated stars still prints
        // six distinct bullets. With no hits, the heading is skipped as well.
        if (hits.Count > 0)
        {
            Sec("特殊星・神殺が示す個性");
            foreach (var (n, note) in hits) Line($"・{n}：{note}");
        }

        // 神殺の深読み（命式内の上位 3 件）
        if (PremiumReadingLibrary.Enabled)
        {
            // These names are taken before any note filter. A star without a ShinsatsuNote can
            // therefore still get a library essay, and at most three distinct names are ever
            // looked up.
            foreach (var shinsatsuName in chart.Shinsatsu.Select(s => s.Name).Distinct().Take(3))
            {
                var sd = PremiumReadingLibrary.FindShinsatsuDeep(shinsatsuName);
                if (sd != null) { Sec($"神殺の深読み　{shinsatsuName}"); Line(sd.Body); }
            }
        }

        // ── 七柱・納音 ──
        Sec("七柱・納音からの補足");
        // a holds the auxiliary pillars. The lambdas further down reuse the name a for
        // annual-fortune rows, which shadows this local inside them.
        var a = chart.Auxiliary;
        // If no nayin row has the position 日柱, an em dash is printed in place of a name.
        Line($"納音五行では、日柱{chart.DayPillar.Pillar.Kanji}が「{chart.PillarNayin.FirstOrDefault(n => n.Position == "日柱")?.Name ?? "—"}」にあたり、本質を補う性質の読みに使えます。");
        // A null Meikyu is treated as a missing birth time and replaces both palace sentences with
        // an omission note. Shinkyu is read through ?., so a null value leaves an empty slot. The
        // caveat about differing methods is appended in both cases.
        Line($"胎元は{a.Taigen.Kanji}（受胎時の柱・体質や素質の補助）、胎息は{a.Taisoku.Kanji}（日柱の干合支合・隠れた縁）です。"
            + (a.Meikyu != null ? $"命宮は{a.Meikyu.Kanji}（精神・仕事運の宮）、身宮は{a.Shinkyu?.Kanji}（現実・財運の宮）です。" : "（命宮・身宮は出生時刻が必要なため省略しています）")
            + "（命宮・身宮は流派により算法が分かれるため参考としてお読みください）");

        // ── 大運と年運 ──
        Sec("人生全体の運気の流れ");
        // Forward adds 順行 and Backward adds 逆行. Any other direction leaves LuckStartNote without a
        // suffix.
        Line(chart.LuckStartNote + (chart.LuckDirection == LuckDirection.Forward ? "（順行）" : chart.LuckDirection == LuckDirection.Backward ? "（逆行）" : ""));
        Line(LifeFlowNarrative(chart));

        // Age is a plain difference of years with no month or day, so birth year 1990 and base
        // year 2025 give 35. The cycle test includes both StartAge and EndAge. If two cycles cover
        // the age, the earlier one in the list is used.
        var age = chart.AnnualBaseYear - chart.Input.BirthDate.Year;
        var current = chart.LuckCycles.FirstOrDefault(l => age >= l.StartAge && age <= l.EndAge);
        // Without a matching cycle, for example when LuckCycles is empty, the current-luck section
        // and its essay are both skipped.
        if (current != null)
        {
            Sec("現在の運気");
            var curGroup = Sexagenary.TenGodGroup(current.StemTenGod);
            Line($"現在は{current.Pillar.Kanji}の大運（{current.StartAge}〜{current.EndAge}歳・{current.StemTenGod}・{current.TwelveStage}）の中にいます。");
            Line(ReadingMaster.LuckByGroup.GetValueOrDefault(curGroup, ""));
            if (!string.IsNullOrWhiteSpace(current.Note))
            {
                Line($"この大運は{current.Note}にあたるため、急がず流れを整える意識が役立ちます。");
            }
            // 大運の深読み（現在の十年運・親和的文体）
            if (PremiumReadingLibrary.Enabled)
            {
                var dc = PremiumReadingLibrary.FindLuckDecadeTenGod(current.StemTenGod);
                if (dc != null) { Sec($"大運の深読み　{current.StemTenGod}の10年"); Line(dc.Body); }
            }
        }

        Sec("今年・来年の運勢");
        // The current year is matched exactly against AnnualBaseYear, and the next year against
        // AnnualBaseYear + 1. Either row may be missing, and each sentence is written only when
        // its row exists. Inside these lambdas, a is the annual row.
        var now = chart.AnnualFortunes.FirstOrDefault(a => a.Year == chart.AnnualBaseYear);
        var next = chart.AnnualFortunes.FirstOrDefault(a => a.Year == chart.AnnualBaseYear + 1);
        if (now != null)
        {
            // The void-year clause and the parenthesized note are appended only when they apply. A
            // plain year yields just the pillar sentence followed by the group reading.
            Line($"{now.Year}年は{now.Pillar.Kanji}（{now.StemTenGod}）の年回りです。" + ReadingMaster.LuckByGroup.GetValueOrDefault(Sexagenary.TenGodGroup(now.StemTenGod), "")
                + (now.IsVoidYear ? $"なお今年は{profile.VoidLabel}にあたるため、新規の拡大よりも基盤の整理・見直しに向く一年です。" : "")
                + (string.IsNullOrWhiteSpace(now.Note) ? "" : $"（{now.Note}）"));
        }
        if (next != null)
        {
            Line($"{next.Year}年は{next.Pillar.Kanji}（{next.StemTenGod}）の年回りで、" + ReadingMaster.LuckByGroup.GetValueOrDefault(Sexagenary.TenGodGroup(next.StemTenGod), ""));
        }
        // 年運の深読み（流年・親和的文体）
        if (PremiumReadingLibrary.Enabled && now != null)
        {
            var ana = PremiumReadingLibrary.FindAnnualTenGod(now.StemTenGod);
            if (ana != null) { Sec($"年運の深読み　{now.StemTenGod}の年"); Line(ana.Body); }
            var ang = PremiumReadingLibrary.FindAnnualStage(now.TwelveStage);
            if (ang != null) { Sec($"年運の深読み　{now.TwelveStage}の年"); Line(ang.Body); }
        }

        // ── 後天運サマリー・寒暖燥湿・六親・十神バランス・健康・旺相休囚死・空亡・生涯四季 ──
        var generalRead = themeKey == "総合";

        // The interaction summary is written for every theme. Only rows listing at least one
        // relation are itemized: the first three luck cycles and the first four years, in list
        // order.
        Sec("後天運の作用（運気の巡り合わせ）");
        Line(chart.FortuneInteractions.Summary);
        // 運気に特別な巡りがある時期のみ詳述
        foreach (var c in chart.FortuneInteractions.LuckRows.Where(x => x.Relations.Count > 0).Take(3))
            Line($"・大運 {c.Label} {c.Kanji}（{c.TenGod}）＝{c.Headline}（{string.Join("・", c.Relations)}）");
        foreach (var c in chart.FortuneInteractions.AnnualRows.Where(x => x.Relations.Count > 0).Take(4))
            Line($"・{c.Label} {c.Kanji}＝{c.Headline}（{string.Join("・", c.Relations)}）");

        // The climate, ten-god balance, seasonal-force, void-application and life-stage sections
        // appear only for 総合. 六親 is shared with 恋愛 and 結婚, and the body-type section is shared
        // with 健康.
        if (generalRead)
        {
            Sec("寒暖燥湿（調候バランス）");
            Line(chart.Climate.Summary);
            Line($"なお、用神{chart.Yojin.PrimaryElement}は命式の強弱を整える観点、寒暖燥湿は気候を整える観点で、補う五行が一致しないこともあります。両方をあわせて総合的に読みます。");
        }

        if (generalRead || themeKey is "恋愛" or "結婚")
        {
            Sec("六親法（家族・縁の星）");
            Line(chart.Rokushin.Summary);
            foreach (var r in chart.Rokushin.Entries)
                Line($"・{r.Relative}（{r.Basis}・{r.Star}）：{r.Reading}");
        }

        if (generalRead)
        {
            Sec("通変星バランス（性格構造）");
            Line(chart.TenGodBalance.Summary);
        }

        if (generalRead || themeKey == "健康")
        {
            Sec("健康・体質（五行と臓腑）");
            Line(chart.Health.Summary);
        }

        if (generalRead)
        {
            Sec("旺相休囚死（五行の季節的な勢い）");
            Line(chart.SeasonalForces.Summary);
            // States are joined with ／ in the order of Forces, one element＝state pair each.
            Line("五行の状態：" + string.Join("／", chart.SeasonalForces.Forces.Select(f => f.Element + "＝" + f.State)));

            Sec("空亡の応用（柱位置と解空）");
            Line(chart.VoidApplication.Summary);
            // 空亡の深読み（領域別）
            if (PremiumReadingLibrary.Enabled)
            {
                foreach (var dom in new[] { "仕事", "恋愛・家庭" })
                {
                    // Lookups are keyed by the whole VoidBranches string plus a fixed domain,
                    // tried for work first and then for love and family.
                    var vd = PremiumReadingLibrary.FindVoidDomain(chart.VoidBranches, dom);
                    if (vd != null) { Sec($"空亡の深読み　{chart.VoidBranches}×{dom}"); Line(vd.Body); }
                }
            }

            Sec("宮位による人生の四季");
            Line(chart.LifeStages.Summary);
            foreach (var r in chart.LifeStages.Rows)
                Line($"・{r.Stage}（{r.AgeRange}・{r.Position}{r.Kanji}）：{r.Reading}");
            // 十神×宮位の深読み
            if (PremiumReadingLibrary.Enabled)
            {
                // Every pillar is tried, including the hour pillar when it exists, keyed by the
                // hidden stem's ten-god and the pillar's position.
                foreach (var p in chart.Pillars)
                {
                    var tp = PremiumReadingLibrary.FindTenGodPalace(p.HiddenStemTenGod, p.Position);
                    if (tp != null) { Sec($"宮位の深読み　{p.Position}×{p.HiddenStemTenGod}"); Line(tp.Body); }
                }
            }
        }

        // ── 開運の指針 ──
        Sec("開運の指針");
        Line($"命式を整える鍵は、用神{chart.Yojin.PrimaryElement}を補い、忌神{chart.Yojin.UnfavorableElement}が過剰にならないようにすることです。");
        // ElementOpenLuck returns a generic sentence for an element outside the five, so these
        // bullets are never blank.
        Line("・" + chart.Yojin.PrimaryElement + "を補う：" + ElementOpenLuck(chart.Yojin.PrimaryElement));
        Line("・" + chart.Yojin.FavorableElement + "も味方に：" + ElementOpenLuck(chart.Yojin.FavorableElement));
        Line("・" + chart.Yojin.UnfavorableElement + "が強まる時期は、無理を重ねず休息と整えを意識すると、運の波が穏やかになります。");
        Line($"・ラッキーカラー：{chart.Kaiun.Colors}／吉方位：{chart.Kaiun.Direction}／力が出る季節：{chart.Kaiun.Season}");
        Line($"・合う食・味：{chart.Kaiun.Foods}／おすすめの過ごし方：{chart.Kaiun.Action}");
        Line("・" + chart.Kaiun.Element + "の気が活きる分野：" + chart.Kaiun.Aptitude);
        if (generalRead)
        {
            // The mediating-element clause is inserted only when HasTsukan is true. The illness
            // and remedy elements are always named.
            Line($"・用神の補助：{(chart.YojinSupplement.HasTsukan ? $"通関用神は{chart.YojinSupplement.TsukanElement}（相剋する二気を仲介）、" : "")}病は{chart.YojinSupplement.ByoElement}・薬は{chart.YojinSupplement.YakuElement}。過剰な{chart.YojinSupplement.ByoElement}を{chart.YojinSupplement.YakuElement}で整えると安定します。");
        }

        // ── ご相談テーマに沿った重点 ──
        Sec($"ご相談テーマ「{theme}」の重点");
        Line($"ここからは、お選びいただいた『{theme}』に的を絞り、{name}様の命式から読み解けることを詳しくお伝えします。");
        // ThemeFocus must contain a 総合 entry. The fallback argument is indexed on every call,
        // because C# evaluates it before GetValueOrDefault runs, and any key without its own list
        // reuses that entry.
        foreach (var f in ReadingMaster.ThemeFocus.GetValueOrDefault(themeKey, ReadingMaster.ThemeFocus["総合"]))
        {
            Line("・着眼点：" + f);
        }
        // The theme deep dive writes its own headings in the same 【】 format, directly after the
        // focus bullets and before the closing section.
        AppendThemeDeepDive(sb, chart, theme, themeKey);

        // ── 結び ──
        Sec("むすびに");
        Line($"{name}様の命式は、{dayElement}の{Sexagenary.StemPolarity(dayStem)}である{dayStem}を軸に、{chart.Strength.Label}・{chart.Structure.Name}という個性を備えています。");
        Line("生まれ持った質は、活かし方次第でいかようにも花開きます。本書が、あなたらしい歩みを選ぶための一助となれば幸いです。");
        sb.AppendLine();
        // The disclaimer is appended after a blank line regardless of theme, so every reading ends
        // with it.
        sb.AppendLine("本鑑定は四柱推命に基づく傾向の整理としてお読みください。将来の結果を保証するものではなく、医療・法律・税務・投資などの専門判断は、それぞれの専門家へご相談ください。");

        var text = sb.ToString();
        // The check runs on the complete text, library essays and dictionary sentences included,
        // so wording from any source can raise an issue.
        var quality = CheckQuality(text);
        // The same string is passed for both text arguments of ReadingTextDto.
        return new ReadingTextDto(text, text, quality);

        // Each heading is preceded by a blank line and wrapped in 【】. The deep-dive helpers and
        // AppendTenGodDomainDeepDive repeat this layout.
        void Sec(string title)
        {
            sb.AppendLine();
            sb.AppendLine($"【{title}】");
        }

        // Null, empty and whitespace-only text is dropped. This is how missing dictionary entries
        // and empty narratives vanish without leaving blank lines. Any call that adds a fixed
        // prefix is therefore always written.
        void Line(string text)
        {
            if (!string.IsNullOrWhiteSpace(text))
            {
                sb.AppendLine(text);
            }
        }
    }

    // ── 通変星の傾向 ──
    private static string DominantGroupNarrative(ChartResult chart)
    {
        // Tallies ten-god groups over every pillar: the hidden-stem star always, and the stem star
        // when it is not null. With four pillars and one null StemTenGod, seven stars are counted.
        // If 財 appears three times and 印 twice, 財 is reported. The sort is stable, so a tie goes
        // to the group met first in dictionary enumeration.
        var counts = new Dictionary<string, int>(StringComparer.Ordinal);
        void Add(string k) => counts[k] = counts.GetValueOrDefault(k) + 1;
        foreach (var p in chart.Pillars)
        {
            if (p.StemTenGod != null) Add(Sexagenary.TenGodGroup(p.StemTenGod));
            Add(Sexagenary.TenGodGroup(p.HiddenStemTenGod));
        }
        var top = counts.OrderByDescending(kv => kv.Value).FirstOrDefault();
        // An empty Pillars list yields a default pair whose key is null. The empty string returned
        // makes Line skip the sentence.
        if (top.Key == null || top.Value == 0) return "";
        return $"命式全体では{top.Key}の星が比較的多く、{ReadingMaster.GroupTalent.GetValueOrDefault(top.Key, "")}この傾向が、あなたの行動の基調になりやすいでしょう。";
    }

    // ── 五行バランスの文章 ──
    private static string ElementBalanceNarrative(ChartResult chart)
    {
        // The strongest and weakest elements are the first and last entries of one descending
        // list. Elements under 40% of the mean are also named as low. For 木3, 火1, 土2, 金2 and 水0.5,
        // the mean is 1.7 and the cutoff is 0.68, so only 水 is named. The format 0.# prints 3 as 3
        // and 0.5 as 0.5.
        var ordered = chart.ElementScores.OrderByDescending(kv => kv.Value).ToList();
        var top = ordered.First();
        var bottom = ordered.Last();
        var avg = chart.ElementScores.Values.Average();
        var lows = chart.ElementScores.Where(kv => kv.Value < avg * 0.4).Select(kv => kv.Key).ToList();
        var sb = new StringBuilder();
        sb.Append($"五行の配分は、最も強いのが{top.Key}（{top.Value:0.#}）、最も弱いのが{bottom.Key}（{bottom.Value:0.#}）です。");
        sb.Append($"{top.Key}の気が前面に出やすく、{ReadingMaster.ElementCharacter.GetValueOrDefault(top.Key, "")}");
        // If no element falls below the cutoff, the text ends after the strongest element's
        // character sentence.
        if (lows.Count > 0)
        {
            sb.Append($"一方で{string.Join("・", lows)}の気は控えめなので、その性質を生活で意識的に補うと、心身のバランスが整いやすくなります。");
        }
        return sb.ToString();
    }

    // ── 格局の意味 ──
    private static string StructureNarrative(string structureName)
    {
        // These are ordered substring tests, and the first hit wins. A name containing both 従 and
        // 財 gets the 従 sentence, and 財 is tested before 正官 and 印. Reordering the tests changes
        // which sentence a compound name receives.
        if (structureName.Contains("従")) return "周囲の強い気に従うことで活きる特殊な骨格で、流れに乗ることが成功の鍵です。";
        if (structureName.Contains("建禄")) return "自立・自営に向く骨格で、自分の力で道を築く働き方が性に合います。";
        if (structureName.Contains("月劫")) return "仲間や競争相手の中で磨かれる骨格で、人と肩を並べる場や共同の取り組みで持ち味が出ます。";
        if (structureName.Contains("月刃") || structureName.Contains("陽刃")) return "強い行動力を持つ骨格で、勢いを良い方向に使える環境でこそ伸びます。";
        if (structureName.Contains("食神")) return "おおらかで表現豊かな骨格で、衣食住や創作、人を楽しませる分野で力が出ます。";
        if (structureName.Contains("傷官")) return "鋭い才能と感性の骨格で、専門性や独創性を活かせる場で輝きます。";
        if (structureName.Contains("財")) return "現実感覚に優れた骨格で、実務・経営・財を扱う分野で成果を出しやすいでしょう。";
        if (structureName.Contains("正官")) return "規律と信用を重んじる骨格で、組織や公的な役割で評価されます。";
        if (structureName.Contains("偏官") || structureName.Contains("七殺")) return "困難を突破する行動力の骨格で、責任ある立場や勝負どころで力を発揮します。";
        if (structureName.Contains("印")) return "学びと支援の骨格で、知識・専門・人を支える分野で長く信頼を築けます。";
        // Names matching none of the substrings get a generic sentence about the ten-god balance.
        return "命式の通変星のバランスを活かすことで、持ち味が安定して発揮されます。";
    }

    // ── 干支関係の傾向 ──
    private static string RelationLoveNarrative(ChartResult chart)
    {
        // Every matching note is collected in a fixed order: peach blossom, 干合, 支合, then a 冲 whose
        // Members contain 日. The notes are joined with no separator. A chart with 桃花 and 支合 gets
        // two sentences back to back. The steady-relationship sentence is used only when nothing
        // matches.
        var notes = new List<string>();
        if (chart.Shinsatsu.Any(s => s.Name.Contains("桃花"))) notes.Add("咸池（桃花）を持ち、人を惹きつける魅力に恵まれています。");
        if (chart.Relations.Any(r => r.Category == "干合")) notes.Add("干合の縁があり、強く結びつく相手との出会いが運命を動かしやすい配置です。");
        if (chart.Relations.Any(r => r.Category == "支合")) notes.Add("支合があり、身近な相手と安定した関係を築きやすいでしょう。");
        if (chart.Relations.Any(r => r.Category == "冲" && r.Members.Contains("日"))) notes.Add("日支に冲があり、関係に変化や刺激が生じやすい分、距離感の調整が長続きの鍵になります。");
        if (notes.Count == 0) notes.Add("派手さより、信頼を積み重ねて深まる関係に縁があります。焦らず時間をかけることで真価が伝わります。");
        return string.Join("", notes);
    }

    private static string SocialNarrative(ChartResult chart)
    {
        // Only the first matching case is returned. 天乙貴人, matched by exact name, outranks any 冲,
        // so a chart with both gets just the noble-star sentence.
        if (chart.Shinsatsu.Any(s => s.Name == "天乙貴人"))
        {
            return "天乙貴人があり、要所で引き立てや援助に恵まれやすい方です。人の縁を大切にすることが、そのまま運を開く力になります。";
        }
        if (chart.Relations.Any(r => r.Category == "冲"))
        {
            return "支の冲を持つため、人間関係に変化を経験しやすい分、適応力と視野の広さが育ちます。";
        }
        return "穏やかに信頼を積み重ねるタイプで、長い付き合いの中で真価が伝わります。";
    }

    // ── 大運の解説 ──
    private static string LifeFlowNarrative(ChartResult chart)
    {
        // An empty LuckCycles list is worded as an unset gender, the case in which the direction
        // of the cycles cannot be fixed.
        if (chart.LuckCycles.Count == 0)
        {
            return "性別が未指定のため大運の順逆が確定していません。性別を入力すると、人生全体の運気の流れを詳しくお示しできます。";
        }
        // Each cycle's stage is scored with the local Stage table, and the highest score wins.
        // Ties keep list order, so the earliest of the equal cycles is named. For 長生 (72), 帝旺 (95)
        // and 建禄 (88), the 帝旺 cycle is chosen. Unknown stages score 50, the same as 衰.
        var strongest = chart.LuckCycles.OrderByDescending(l => Stage(l.TwelveStage)).First();
        // The opening age comes from LuckCycles[0]. The ten-year interval is fixed wording and is
        // not derived from the rows.
        return $"大運は{chart.LuckCycles[0].StartAge}歳から10年ごとに巡ります。十二運の勢いから見ると、{strongest.StartAge}〜{strongest.EndAge}歳（{strongest.Pillar.Kanji}・{strongest.TwelveStage}）あたりは特にエネルギーが高まりやすい充実期です。人生は波を描きながら進むため、勢いのある時期に種をまき、静かな時期に整えるリズムを意識すると、流れを味方にできます。";

        static int Stage(string s) => s switch { "帝旺" => 95, "建禄" => 88, "冠帯" => 78, "長生" => 72, "養" => 62, "胎" => 52, "衰" => 50, "沐浴" => 46, "病" => 40, "墓" => 36, "死" => 30, "絶" => 24, _ => 50 };
    }

    // ── 開運の指針 ──
    private static string ElementOpenLuck(string element) => element switch
    {
        "木" => "緑の多い環境、朝の時間の活用、新しい学びを始めること。色は青・緑、方位の意識は東。",
        "火" => "日当たりの良い環境、人前に出る機会、明るい色を取り入れること。色は赤・紫、方位の意識は南。",
        "土" => "生活リズムの安定、住環境を整えること、土台づくり。色は黄・茶、方位の意識は中央。",
        "金" => "整理整頓、質の良い道具、ルールや約束事を明確にすること。色は白・金、方位の意識は西。",
        "水" => "休息と睡眠の質、水辺の環境、情報や知識の吸収。色は黒・紺、方位の意識は北。",
        _ => "五行のバランスを意識した生活を整えること。"
    };

    // ── ご相談テーマの深掘り ──
    private static void AppendThemeDeepDive(StringBuilder sb, ChartResult chart, string theme, string themeKey)
    {
        // Unknown keys, 総合 included, go to the comprehensive dive. 恋愛 and 結婚 share one helper, as
        // do 仕事 and 転職, and each pair differs only by the flag passed.
        switch (themeKey)
        {
            case "恋愛": AppendRomanceDeepDive(sb, chart, isMarriage: false); break;
            case "結婚": AppendRomanceDeepDive(sb, chart, isMarriage: true); break;
            case "仕事": AppendCareerDeepDive(sb, chart, isJobChange: false); break;
            case "転職": AppendCareerDeepDive(sb, chart, isJobChange: true); break;
            case "健康": AppendHealthDeepDive(sb, chart); break;
            case "金運": AppendWealthDeepDive(sb, chart); break;
            default: AppendComprehensiveDeepDive(sb, chart); break;
        }
    }

    /// <summary>恋愛／結婚テーマの深掘り。四部構成。</summary>
    private static void AppendRomanceDeepDive(StringBuilder sb, ChartResult chart, bool isMarriage)
    {
        // Local Sec and Line repeat Generate's formatting on the passed builder. Sec also returns
        // its title.
        string Sec(string t)
        {
            sb.AppendLine();
            sb.AppendLine($"【{t}】");
            return t;
        }
        void Line(string t)
        {
            if (!string.IsNullOrWhiteSpace(t)) sb.AppendLine(t);
        }

        var theme = isMarriage ? "結婚" : "恋愛";
        var dayStem = chart.DayStem;
        var dayElement = Sexagenary.StemElement(dayStem);
        var dayBranch = chart.DayPillar.Pillar.Branch;
        // monthGroup is derived as in Generate: the stem star first, with the hidden-stem star as
        // the fallback.
        var monthGroup = Sexagenary.TenGodGroup(chart.MonthPillar.StemTenGod ?? chart.MonthPillar.HiddenStemTenGod);
        var counts = GroupCounts(chart);

        // ── 深掘り①：適性 ──
        Sec($"{theme}の深掘り①：あなたの{theme}のかたち");
        Line($"日干{dayStem}（{dayElement}）の愛情表現として、{ReadingMaster.ElementLove.GetValueOrDefault(dayElement, "")}");
        Line($"通変星から見た{theme}の基調は、{ReadingMaster.GroupLove.GetValueOrDefault(monthGroup, "")}");

        // 神殺の特性
        var hasPeach = HasShinsatsu(chart, "桃花", "咸池");
        // The peach-blossom test accepts either 桃花 or 咸池 as a substring of any star name.
        Line(hasPeach
            ? "命式に咸池（桃花）があり、自然と人を惹きつける華と色気を備えています。出会いの機会に恵まれやすい一方、ご縁が増えやすい配置でもあるため、相手をじっくり見極める落ち着きが幸運の鍵になります。"
            : "華やかさで惹くより、誠実さと安心感でじわじわと好かれるタイプです。時間をかけて距離を縮めるほど、あなたの良さが相手に深く伝わります。");

        // 配偶者星（男性＝財、女性＝官）の出現状況
        var partnerGroup = PartnerStarGroup(chart);
        // Gender picks the spouse-star group: 財 for men and 官殺 for women. The group's count sets
        // the tone: three or more reads as plentiful, zero as absent, and one or two as moderate.
        // A count of 財=2 therefore gives the moderate sentence.
        if (partnerGroup != null)
        {
            // Any non-null group other than 財 is worded as the husband star.
            var starName = partnerGroup == "財" ? "異性（妻）の星である財星" : "異性（夫）の星である官星";
            var n = counts.GetValueOrDefault(partnerGroup);
            Line(n >= 3
                ? $"命式に{starName}が豊かにあり、異性とのご縁や機会が多い配置です。選択肢が多い分、『これだけは譲れない』という基準をひとつ持つと、相手選びの迷いが減ります。"
                : n == 0
                    ? $"命式に{starName}が表面に出ておらず、{theme}は受け身になりやすい配置です。自分から一歩踏み出す、出会いの場に身を置くことで、ご縁が動き出します。"
                    : $"命式の{starName}は程よくあり、無理のないペースでご縁を育てていける配置です。");
        }
        else
        {
            Line("性別が未入力のため、配偶者星（男性は財星・女性は官星）の読みは省略しています。性別を入力すると、より具体的にお相手とのご縁をお伝えできます。");
        }

        // ── 深掘り②：相性の読み方 ──
        Sec($"{theme}の深掘り②：惹かれ合うお相手のタイプ");
        // The day branch is read as the spouse palace. The group of its hidden stem's ten-god
        // selects the partner image from SpousePalaceImage.
        var spouseGod = chart.DayPillar.HiddenStemTenGod;
        var spouseGroup = Sexagenary.TenGodGroup(spouseGod);
        var dayBranchElement = Sexagenary.BranchElement(dayBranch);
        Line($"配偶者の宮である日支は{dayBranch}（{dayBranchElement}）で、その蔵干は{spouseGod}にあたります。{SpousePalaceImage(spouseGroup)}");
        Line($"あなたの運を補う五行は用神{chart.Yojin.PrimaryElement}です。{chart.Yojin.PrimaryElement}の気をまとう人——{ElementPersonHint(chart.Yojin.PrimaryElement)}——と一緒にいると、心が安定し、物事が良い方向へ回りやすいでしょう。");
        if (HasRelation(chart, "干合")) Line("命式に干合の縁があり、『この人だ』と直感する強い結びつきの相手と出会いやすい配置です。理屈を超えて惹かれ合うご縁を大切にしてください。");
        if (HasRelation(chart, "支合")) Line("支合の和合があり、一緒にいて自然体でいられる、波長の合う相手と落ち着いた関係を築きやすいでしょう。");

        // ── 深掘り③：活かし方・時期 ──
        Sec($"{theme}のご縁が動きやすい時期");
        // Without a gender the timing section still runs, using the 財 star by default. The heading
        // therefore appears in every romance or marriage dive.
        var timingGroup = partnerGroup ?? "財";
        var timingLabel = timingGroup == "財" ? "財星（妻の星）" : "官星（夫の星）";
        // Cycles match by the group of their stem star. Every match is listed in list order as an
        // age range with its pillar.
        var timingLuck = LuckCyclesForGroup(chart, timingGroup);
        Line(timingLuck.Count > 0
            ? $"{theme}のご縁は、{timingLabel}が巡る大運で動きやすくなります。あなたの場合、{ string.Join("、", timingLuck.Select(c => $"{c.StartAge}〜{c.EndAge}歳（{c.Pillar.Kanji}）")) }の時期が、出会いや関係の進展が起こりやすい運気です。"
            : $"大運に{timingLabel}が直接巡る時期は限られますが、干合・支合が成立する年や、用神{chart.Yojin.PrimaryElement}が強まる運気で、ご縁が動きやすくなります。");
        // The year note receives this method's Line as a delegate, so it writes through the same
        // blank-skipping helper.
        AppendRomanceYearNote(chart, timingGroup, timingLabel, Line);
        Sec($"{theme}を深め、長続きさせる鍵");
        var warnings = new List<string>();
        // Warnings accumulate in a fixed order: a 冲 on 日, then 刑 or 害 on 日, then a void day
        // branch, then three or more 比劫. Each becomes a bullet. The reassurance sentence is used
        // only when the list is empty.
        if (chart.Relations.Any(r => r.Category == "冲" && r.Members.Contains("日")))
            warnings.Add("日支に冲があり、刺激や変化が起こりやすい配置です。距離が近づきすぎた時に衝突しやすいので、ひと呼吸おく・少し間を取る習慣が長続きを助けます。");
        // The pattern binds first, so this reads as a category of 刑 or 害, combined with a member
        // 日.
        if (chart.Relations.Any(r => r.Category is "刑" or "害" && r.Members.Contains("日")))
            warnings.Add("日支に刑・害の関わりがあり、近い関係ほど細かなすれ違いが生じやすい面があります。察してもらうより、言葉にして確かめ合うことが安定につながります。");
        if (chart.DayPillar.IsVoidBranch)
            warnings.Add("配偶者の宮が空亡にかかっており、一時的にご縁が薄く感じられる時期が来ることがあります。焦って決めず、価値観を見つめ直す期間と捉えると、かえって良い相手に恵まれます。");
        if (counts.GetValueOrDefault("比劫") >= 3)
            warnings.Add("比劫が強く、恋愛では張り合いや嫉妬が出やすい面もあります。勝ち負けにせず、相手の領分を尊重する姿勢が関係を安定させます。");
        if (warnings.Count == 0) warnings.Add("命式上、関係を壊しやすい大きな衝突の配置は目立ちません。誠実さと思いやりを積み重ねることが、そのまま長続きの力になります。");
        foreach (var w in warnings) Line($"・{w}");
        Line($"関わり方の軸は、用神{chart.Yojin.PrimaryElement}を意識すること。{ElementOpenLuck(chart.Yojin.PrimaryElement)}こうした要素を二人の時間に取り入れると、関係が穏やかに育ちます。");
        Line(isMarriage
            ? "結婚は命式の傾向を土台にしつつ、二人の歩み寄りで形づくるものです。お相手の命式と併せた相性鑑定も、より確かな見通しに役立ちます。"
            : "恋愛は命式の傾向を踏まえつつ、あなたとお相手の選択で育てていくものです。気になる相手ができたら、相性鑑定でお二人のご縁をさらに詳しく読み解けます。");

        // 十神ドメインの深い掘り下げ（知識辞書・適用時のみ）
        if (PremiumReadingLibrary.Enabled)
        {
            // Both themes use the fixed domain 恋愛・結婚, with the month star and the most frequent
            // star as subjects.
            AppendTenGodDomainDeepDive(sb, "恋愛・結婚", TenGodDomainSubjects(chart));
        }
    }

    /// <summary>テーマの星が今年の年柱に現れているかで、恋愛・結婚の時期を一言添える。</summary>
    private static void AppendRomanceYearNote(ChartResult chart, string timingGroup, string timingLabel, Action<string> Line)
    {
        // A matching star group takes precedence over a void year, so a void year whose stem star
        // is the timing group still gets the favorable sentence. A year matching neither case adds
        // nothing, and so does a missing current-year row.
        var now = chart.AnnualFortunes.FirstOrDefault(a => a.Year == chart.AnnualBaseYear);
        if (now == null) return;
        if (Sexagenary.TenGodGroup(now.StemTenGod) == timingGroup)
        {
            Line($"今年{now.Year}年は{timingLabel}にあたる{now.Pillar.Kanji}の年回りで、出会いや関係の進展が動きやすい一年です。");
        }
        else if (now.IsVoidYear)
        {
            Line($"今年{now.Year}年は空亡の年回りにあたり、新しいご縁を急ぐより、関係の土台や自分の気持ちを整えるのに向く一年です。");
        }
    }

    /// <summary>仕事／転職テーマの深掘り。四部構成。</summary>
    private static void AppendCareerDeepDive(StringBuilder sb, ChartResult chart, bool isJobChange)
    {
        string Sec(string t)
        {
            sb.AppendLine();
            sb.AppendLine($"【{t}】");
            return t;
        }
        void Line(string t)
        {
            if (!string.IsNullOrWhiteSpace(t)) sb.AppendLine(t);
        }

        var dayElement = Sexagenary.StemElement(chart.DayStem);
        var monthGroup = Sexagenary.TenGodGroup(chart.MonthPillar.StemTenGod ?? chart.MonthPillar.HiddenStemTenGod);
        var counts = GroupCounts(chart);
        // The most frequent of the five named groups is picked. A tie goes to whichever group came
        // first in counts enumeration. If none of them is counted, the month group stands in.
        var strongGroup = counts
            .Where(kv => kv.Key is "比劫" or "食傷" or "財" or "官殺" or "印")
            .OrderByDescending(kv => kv.Value)
            .Select(kv => kv.Key)
            .FirstOrDefault() ?? monthGroup;

        // Plain work and job change each write their own four sections. Both use
        // AppendCareerCautions, and both end with the work-domain essays.
        if (!isJobChange)
        {
            Sec("仕事の深掘り①：あなたの適職の核");
            Line($"格局は{chart.Structure.Name}（{chart.Structure.Basis}）です。{StructureNarrative(chart.Structure.Name)}");
            Line($"月支{chart.MonthPillar.Pillar.Branch}の蔵干が{chart.MonthPillar.HiddenStemTenGod}にあたり、これがあなたの働き方の基調を示します。{ReadingMaster.GroupWork.GetValueOrDefault(monthGroup, "")}");
            Line("五行の観点では、用神" + chart.Yojin.PrimaryElement + "に沿って、" + ReadingMaster.ElementWork.GetValueOrDefault(chart.Yojin.PrimaryElement, ""));

            Sec("仕事の深掘り②：あなたの強みの星");
            Line($"命式で最も強く表れているのは{strongGroup}の星です。{ReadingMaster.GroupTalent.GetValueOrDefault(strongGroup, "")}{CareerStrengthDetail(strongGroup)}");
            // This choice has three outcomes: strong labels, weak labels, and everything else,
            // which is worded as 中和.
            Line(chart.Strength.Label is "極身強" or "身強"
                ? "身強の命式は、自分で判断し動ける裁量の大きい立場ほど力を発揮します。指示待ちよりも、企画・提案・推進の側に回ると評価が伸びます。"
                : chart.Strength.Label is "身弱" or "極身弱"
                    ? "身弱寄りの命式は、信頼できるチームや後ろ盾のある環境でこそ実力が出ます。役割分担を活かし、得意分野に集中できる職場が向きます。"
                    : "中和の命式は、状況に応じて主導と補佐を使い分けられる柔軟さが武器です。幅広い役割をこなせる適応力が信頼につながります。");

            Sec("仕事の深掘り③：評価・飛躍が高まる時期");
            AppendCareerTiming(chart, Line);

            Sec("仕事の深掘り④：キャリアの注意点と伸ばし方");
            AppendCareerCautions(chart, counts, Line);
            Line($"伸ばし方の軸は、用神{chart.Yojin.PrimaryElement}を活かせる分野・環境を選ぶこと。強みの{strongGroup}を磨きながら、{chart.Yojin.PrimaryElement}の要素を仕事に取り入れると、力が安定して発揮されます。");
        }
        else
        {
            // ── 転職テーマ ──
            Sec("転職の深掘り①：今の運気は動きどきか");
            // Age and the current cycle are derived exactly as in Generate, so both parts of the
            // reading name the same cycle.
            var age = chart.AnnualBaseYear - chart.Input.BirthDate.Year;
            var current = chart.LuckCycles.FirstOrDefault(l => age >= l.StartAge && age <= l.EndAge);
            if (current != null)
            {
                var curGroup = Sexagenary.TenGodGroup(current.StemTenGod);
                Line($"現在は{current.Pillar.Kanji}の大運（{current.StartAge}〜{current.EndAge}歳・{current.StemTenGod}）の中にいます。{JobChangeTendency(curGroup)}");
            }
            var now = chart.AnnualFortunes.FirstOrDefault(a => a.Year == chart.AnnualBaseYear);
            if (now != null)
            {
                var nowGroup = Sexagenary.TenGodGroup(now.StemTenGod);
                // A void year replaces the group tendency with advice to prepare, whichever star
                // the year carries.
                Line($"今年{now.Year}年は{now.Pillar.Kanji}（{now.StemTenGod}）の年回りで、{(now.IsVoidYear ? "空亡にあたるため、性急な決断より情報収集と準備に向く一年です。" : JobChangeTendency(nowGroup))}");
            }

            Sec("転職の深掘り②：向いている方向");
            Line($"用神{chart.Yojin.PrimaryElement}を活かせる方向として、{ReadingMaster.ElementWork.GetValueOrDefault(chart.Yojin.PrimaryElement, "")}");
            Line($"格局{chart.Structure.Name}の持ち味から見ると、{StructureNarrative(chart.Structure.Name)}この方向に沿う職場・職種を選ぶと、転職後の定着と評価が安定します。");

            Sec("転職の深掘り③：動くべき時期・控える時期");
            AppendJobChangeTiming(chart, Line);

            Sec("転職の深掘り④：転職を成功させる準備");
            AppendCareerCautions(chart, counts, Line);
            Line(chart.Strength.Label is "身弱" or "極身弱"
                ? "身弱寄りの命式では、勢いだけの転職より、信頼できる紹介・後ろ盾のあるルートが安全です。条件面だけでなく、支えてくれる人や環境があるかを重視してください。"
                : "決断力のある命式なので、方向さえ定まれば思い切った一手が活きます。ただし、感情的な勢いではなく、用神に沿った『活かせる場かどうか』を判断軸にしてください。");
        }

        // 十神ドメインの深い掘り下げ（知識辞書・適用時のみ）
        if (PremiumReadingLibrary.Enabled)
        {
            AppendTenGodDomainDeepDive(sb, "仕事・適職", TenGodDomainSubjects(chart));
        }
    }

    /// <summary>仕事テーマ：飛躍が高まる時期。</summary>
    private static void AppendCareerTiming(ChartResult chart, Action<string> Line)
    {
        // A cycle qualifies if its stem star is 官殺, 財 or 食傷, or if its stage is 帝旺, 建禄 or 長生.
        // Either condition alone is enough, so a 印 cycle at 帝旺 is listed.
        var hot = chart.LuckCycles
            .Where(l =>
            {
                var g = Sexagenary.TenGodGroup(l.StemTenGod);
                return g is "官殺" or "財" or "食傷" || l.TwelveStage is "帝旺" or "建禄" or "長生";
            })
            .Select(l => $"{l.StartAge}〜{l.EndAge}歳（{l.Pillar.Kanji}・{l.StemTenGod}/{l.TwelveStage}）")
            .ToList();
        Line(hot.Count > 0
            ? "責任・評価・実利が動きやすいのは、官殺・財・食傷の星や勢いの強い十二運が巡る大運です。あなたの場合、" + string.Join("、", hot) + "あたりが、力を試され飛躍につながりやすい時期です。"
            : "大きな飛躍の大運は限られますが、年運で官殺・財・食傷が巡る年に挑戦の種をまくと、着実に成果へつながります。");

        var now = chart.AnnualFortunes.FirstOrDefault(a => a.Year == chart.AnnualBaseYear);
        if (now != null)
        {
            var ng = Sexagenary.TenGodGroup(now.StemTenGod);
            if (ng is "官殺" or "財" or "食傷")
            {
                // Only 官殺, 財 or 食傷 reach this line, so the final branch of the nested conditional
                // always means 食傷.
                Line($"今年{now.Year}年は{now.StemTenGod}の年回りで、{(ng == "官殺" ? "役割や評価が高まりやすい" : ng == "財" ? "実利・成果につながりやすい" : "発信・新企画が動きやすい")}一年です。");
            }
        }
    }

    /// <summary>転職テーマ：動くべき時期・控える時期。</summary>
    private static void AppendJobChangeTiming(ChartResult chart, Action<string> Line)
    {
        // Only 官殺 and 財 cycles count here, a narrower set than the work timing uses.
        var hot = chart.LuckCycles
            .Where(l => Sexagenary.TenGodGroup(l.StemTenGod) is "官殺" or "財")
            .Select(l => $"{l.StartAge}〜{l.EndAge}歳（{l.Pillar.Kanji}・{l.StemTenGod}）")
            .ToList();
        Line(hot.Count > 0
            ? "新しい役割・収入につながりやすいのは、官殺・財が巡る大運です。あなたの場合、" + string.Join("、", hot) + "あたりが、環境を変える後押しが得られやすい時期です。"
            : "大運での大きな転機は限られるため、年運で官殺・財が巡る年を動きどきの目安にすると良いでしょう。");

        // Void years are taken from the base year onward, in list order, two at most, and rendered
        // with the 年 suffix.
        var voidNow = chart.AnnualFortunes
            .Where(a => a.IsVoidYear && a.Year >= chart.AnnualBaseYear)
            .Take(2)
            .Select(a => $"{a.Year}年")
            .ToList();
        if (voidNow.Count > 0)
        {
            Line("一方、" + string.Join("・", voidNow) + "は空亡の年回りにあたり、転職そのものより準備・情報収集・スキル整えに向く時期です。この期間に足場を固めると、次の動きが活きます。");
        }
    }

    /// <summary>健康テーマの深掘り。四部構成。</summary>
    private static void AppendHealthDeepDive(StringBuilder sb, ChartResult chart)
    {
        string Sec(string t)
        {
            sb.AppendLine();
            sb.AppendLine($"【{t}】");
            return t;
        }
        void Line(string t)
        {
            if (!string.IsNullOrWhiteSpace(t)) sb.AppendLine(t);
        }

        // The strongest and weakest elements are the first and last of one descending sort, as in
        // ElementBalanceNarrative.
        var scores = chart.ElementScores.OrderByDescending(kv => kv.Value).ToList();
        var strong = scores.First();
        var weak = scores.Last();
        var forbidden = chart.Yojin.UnfavorableElement; // 忌神（過剰にしてはいけない五行）
        var healthAdvice = ReadingMaster.ElementHealthAdvice.GetValueOrDefault(chart.Yojin.PrimaryElement, "");

        // ── 深掘り①：五行の偏りと体の傾向 ──
        Sec("健康の深掘り①：五行の偏りと体の傾向");
        Line($"五行の配分は、最も強いのが{strong.Key}（{strong.Value:0.#}）、最も弱いのが{weak.Key}（{weak.Value:0.#}）です。四柱推命では、強すぎる五行と弱すぎる五行に対応する体の部位に、負担や不調が出やすいと考えます。");
        Line($"・強い{strong.Key}：{ReadingMaster.ElementOrgan.GetValueOrDefault(strong.Key, "")} エネルギーが過剰になりやすいので、使いすぎ・高ぶりすぎに注意し、適度に発散・休息を取り入れましょう。");
        Line($"・弱い{weak.Key}：{ReadingMaster.ElementOrgan.GetValueOrDefault(weak.Key, "")} 力が不足しがちなので、対応する部位をいたわり、生活で意識的に補うと安定します。");

        // ── 深掘り②：養生の基本方針 ──
        Sec("健康の深掘り②：養生の基本方針");
        Line($"あなたにとって補いたい五行は用神{chart.Yojin.PrimaryElement}、控えめにしたい五行は忌神{forbidden}です。");
        Line("・" + chart.Yojin.PrimaryElement + "を補う：" + ReadingMaster.ElementHealthAdvice.GetValueOrDefault(chart.Yojin.PrimaryElement, ""));
        Line($"・{forbidden}を抑える：{ReadingMaster.ElementHealthAdvice.GetValueOrDefault(forbidden, "")}この五行が強まる時期は、特に無理を控えると波が穏やかになります。");

        // ── 深掘り③：体調の波が出やすい時期 ──
        Sec("健康の深掘り③：体調の波が出やすい時期");
        // Cycles are matched by the element of the pillar's stem, not by ten-god group, and that
        // element is compared directly with the unfavorable element.
        var busy = chart.LuckCycles
            .Where(l => Sexagenary.StemElement(l.Pillar.Stem) == forbidden)
            .Select(l => $"{l.StartAge}〜{l.EndAge}歳（{l.Pillar.Kanji}）")
            .ToList();
        Line(busy.Count > 0
            ? $"忌神{forbidden}が強まる大運——{string.Join("、", busy)}——は、心身に負担がかかりやすい時期です。この期間は予定を詰め込みすぎず、休養と生活リズムを優先すると、大きく崩しにくくなります。"
            : $"大運で忌神{forbidden}が極端に強まる時期は目立ちませんが、忙しさが重なる年は意識して休息を取りましょう。");
        var now = chart.AnnualFortunes.FirstOrDefault(a => a.Year == chart.AnnualBaseYear);
        // The current year is flagged by the same stem-element comparison used for the cycles
        // above.
        if (now != null && Sexagenary.StemElement(now.Pillar.Stem) == forbidden)
        {
            Line($"今年{now.Year}年は忌神{forbidden}が巡る年回りで、疲れがたまりやすい一年です。早めの休息と、無理のないペース配分を心がけてください。");
        }

        // ── 深掘り④：日々の整え方 ──
        Sec("健康の深掘り④：日々の整え方");
        Line("・" + chart.Yojin.PrimaryElement + "を補う毎日の工夫：" + ElementOpenLuck(chart.Yojin.PrimaryElement));
        // healthAdvice is the primary element's advice, the same text as the 補う bullet in the
        // second section.
        Line($"・食と生活：{healthAdvice}");
        Line("これは四柱推命の五行配当に基づく生活上の目安であり、医学的な診断ではありません。気になる症状や不調が続く場合は、自己判断なさらず専門の医療機関へご相談ください。");

        // 十神ドメインの深い掘り下げ（知識辞書・適用時のみ）
        if (PremiumReadingLibrary.Enabled)
        {
            AppendTenGodDomainDeepDive(sb, "健康・養生", TenGodDomainSubjects(chart));
        }
    }

    /// <summary>金運テーマの深掘り。四部構成。</summary>
    private static void AppendWealthDeepDive(StringBuilder sb, ChartResult chart)
    {
        string Sec(string t)
        {
            sb.AppendLine();
            sb.AppendLine($"【{t}】");
            return t;
        }
        void Line(string t)
        {
            if (!string.IsNullOrWhiteSpace(t)) sb.AppendLine(t);
        }

        var counts = GroupCounts(chart);
        var zai = counts.GetValueOrDefault("財");
        var shok = counts.GetValueOrDefault("食傷");
        var primaryElement = chart.Yojin.PrimaryElement;

        // ── 深掘り①：財の質 ──
        Sec("金運の深掘り①：あなたの財の質");
        Line("財運の質は、用神" + primaryElement + "の性質から、" + ReadingMaster.ElementWealth.GetValueOrDefault(primaryElement, ""));
        Line(zai >= 3
            ? "命式に財星が豊かにあり、お金やビジネスの機会に恵まれやすい配置です。回す力がある分、入りも出も大きくなりやすいので、管理の仕組みを持つと資産が定着します。"
            : zai == 0
                ? "命式に財星が表面に出ておらず、コツコツ堅実に積み上げるほど財が安定する配置です。一攫千金より、定収入と貯蓄を土台にすると着実に育ちます。"
                : "命式の財星は程よくあり、地道さと機会を両立できる、バランスの良い財運の配置です。");
        Line(chart.Strength.Label is "極身強" or "身強"
            ? "身強の命式は、自分から動いて稼ぐ・財を扱う力があります。攻めの働き方・投資にも向きますが、勢いで広げすぎないよう計画を添えると安定します。"
            : "身弱寄りの命式では、無理な拡大より守りと貯蓄が財を育てます。信頼できる人・仕組みに任せることも、財運を安定させる賢い方法です。");

        // ── 深掘り②：稼ぎ方・増やし方 ──
        Sec("金運の深掘り②：稼ぎ方・増やし方の戦略");
        // Branches are tried in order: any 食傷 together with any 財 wins first. Otherwise two or
        // more 食傷 wins, then two or more 財, then the steady fallback. With 食傷=2 and 財=0 the second
        // branch applies. With 食傷=0 and 財=1 none of the first three apply.
        if (shok >= 1 && zai >= 1)
            Line("食傷から財星へとつながる『食傷生財』の流れがあり、自分の技術・発信・アイデアを収入に変える稼ぎ方が向いています。得意を磨いて世に出すことが、そのまま財につながります。");
        else if (shok >= 2)
            Line("食傷の星が強く、表現・企画・技術を収入源にできる素地があります。アウトプットを増やし、価値を形にして提供する流れを作ると財が動きます。");
        else if (zai >= 2)
            Line("財星そのものが強く、商売・実務・資産運用など、お金を直接扱う分野で力を発揮します。数字に強い堅実さを活かしてください。");
        else
            Line("派手な稼ぎ方より、信頼と継続を積み上げる働き方が財を育てます。安定した収入源を軸に、少しずつ運用や副収入を広げると堅実です。");
        Line("五行の働き方では、" + ReadingMaster.ElementWork.GetValueOrDefault(primaryElement, "") + "この分野での収入が、あなたの財運と相性良くかみ合います。");

        // ── 深掘り③：財運が動く時期 ──
        Sec("金運の深掘り③：財運が動く時期");
        // Money cycles are those whose stem star is 財 or 食傷. The loss-risk cycles further down are
        // the 比劫 ones.
        var moneyLuck = chart.LuckCycles
            .Where(l =>
            {
                var g = Sexagenary.TenGodGroup(l.StemTenGod);
                return g is "財" or "食傷";
            })
            .Select(l => $"{l.StartAge}〜{l.EndAge}歳（{l.Pillar.Kanji}・{l.StemTenGod}）")
            .ToList();
        Line(moneyLuck.Count > 0
            ? "財運が動きやすいのは、財星・食傷が巡る大運です。あなたの場合、" + string.Join("、", moneyLuck) + "あたりが、実入りや稼ぐ力が高まりやすい時期です。"
            : "大運で財星が強く巡る時期は限られますが、年運で財・食傷が巡る年に種をまくと、実りにつながりやすくなります。");
        var now = chart.AnnualFortunes.FirstOrDefault(a => a.Year == chart.AnnualBaseYear);
        if (now != null)
        {
            var ng = Sexagenary.TenGodGroup(now.StemTenGod);
            if (ng is "財" or "食傷")
            {
                Line($"今年{now.Year}年は{now.StemTenGod}の年回りで、収入や成果が動きやすい一年です。チャンスを形にする行動が活きます。");
            }
        }

        // ── 深掘り④：散財・損失に注意の時期と守り方 ──
        Sec("金運の深掘り④：散財・損失に注意の時期と守り方");
        var risk = chart.LuckCycles
            .Where(l => Sexagenary.TenGodGroup(l.StemTenGod) == "比劫")
            .Select(l => $"{l.StartAge}〜{l.EndAge}歳（{l.Pillar.Kanji}）")
            .ToList();
        Line(risk.Count > 0
            ? "比劫が巡る大運——" + string.Join("、", risk) + "——は、出費・分け合い・人付き合いの費用がかさみやすい時期です。大きな投資や保証は慎重に判断し、契約は書面で確認すると安心です。"
            : "比劫が極端に強まる時期は目立ちませんが、人付き合いや勢いでの出費が増える年は、固定費と大口支出を見直すと守りが固まります。");
        Line($"忌神{chart.Yojin.UnfavorableElement}が強まる時期は、無理な勝負を避け、堅実な管理に徹することが財を守ります。攻めと守りの切り替えが、長期の金運を安定させる鍵です。");

        // 十神ドメインの深い掘り下げ（知識辞書・適用時のみ）
        if (PremiumReadingLibrary.Enabled)
        {
            AppendTenGodDomainDeepDive(sb, "金運・財", TenGodDomainSubjects(chart));
        }
    }

    /// <summary>総合テーマの深掘り。三部構成。</summary>
    private static void AppendComprehensiveDeepDive(StringBuilder sb, ChartResult chart)
    {
        string Sec(string t)
        {
            sb.AppendLine();
            sb.AppendLine($"【{t}】");
            return t;
        }
        void Line(string t)
        {
            if (!string.IsNullOrWhiteSpace(t)) sb.AppendLine(t);
        }

        var counts = GroupCounts(chart);
        // Uses the same strongest-group rule as the career dive, but 印 is the fallback when no
        // named group is counted.
        var strongGroup = counts
            .Where(kv => kv.Key is "比劫" or "食傷" or "財" or "官殺" or "印")
            .OrderByDescending(kv => kv.Value)
            .Select(kv => kv.Key)
            .FirstOrDefault() ?? "印";

        // ── 総合①：核となる方向性 ──
        Sec("総合の重点①：あなたの命式が最も輝く方向");
        Line($"格局{chart.Structure.Name}・用神{chart.Yojin.PrimaryElement}・最も強い{strongGroup}の星——この三つが、あなたの人生の主軸です。{ReadingMaster.GroupTalent.GetValueOrDefault(strongGroup, "")}");
        Line($"日干{chart.DayStem}（{Sexagenary.StemElement(chart.DayStem)}）の{chart.Strength.Label}という骨格を踏まえると、{ReadingMaster.StrengthApproach.GetValueOrDefault(chart.Strength.Label, "")}");

        // ── 総合②：四大テーマの要点 ──
        Sec("総合の重点②：仕事・金運・恋愛・健康のバランス");
        Line("・仕事：" + ReadingMaster.GroupWork.GetValueOrDefault(strongGroup, ""));
        Line("・金運：" + ReadingMaster.ElementWealth.GetValueOrDefault(chart.Yojin.PrimaryElement, ""));
        Line("・恋愛：" + ReadingMaster.ElementLove.GetValueOrDefault(Sexagenary.StemElement(chart.DayStem), ""));
        // This bullet uses the unfavorable element's advice, whereas the general health section
        // gave advice for both elements.
        Line("・健康：" + ReadingMaster.ElementHealthAdvice.GetValueOrDefault(chart.Yojin.UnfavorableElement, ""));
        Line("特定のテーマをより深く知りたい場合は、鑑定入力の『鑑定テーマ』でそのテーマを選ぶと、その分野に的を絞った詳しい鑑定をご用意します。");

        // ── 総合③：現在の運気と今後の見通し ──
        Sec("総合の重点③：今後の運気の波と過ごし方");
        // Age and the current cycle follow the same year-difference rule and inclusive range as in
        // Generate.
        var age = chart.AnnualBaseYear - chart.Input.BirthDate.Year;
        var current = chart.LuckCycles.FirstOrDefault(l => age >= l.StartAge && age <= l.EndAge);
        if (current != null)
        {
            Line($"現在は{current.Pillar.Kanji}の大運（{current.StartAge}〜{current.EndAge}歳・{current.StemTenGod}）の中にいます。" + ReadingMaster.LuckByGroup.GetValueOrDefault(Sexagenary.TenGodGroup(current.StemTenGod), ""));
        }
        Line($"用神{chart.Yojin.PrimaryElement}を補い、忌神{chart.Yojin.UnfavorableElement}が過剰な時期に無理をしないこと——この基本を守るだけで、運気の波を穏やかに乗りこなせます。");

        // 十神ドメインの深い掘り下げ（知識辞書・適用時のみ）
        if (PremiumReadingLibrary.Enabled)
        {
            // Subjects are computed once and reused for the work domain and then the relationships
            // domain.
            var subjects = TenGodDomainSubjects(chart);
            AppendTenGodDomainDeepDive(sb, "仕事・適職", subjects);
            AppendTenGodDomainDeepDive(sb, "対人・家族", subjects);
        }
    }

    // ── 共通ヘルパー ──

    /// <summary>通変星グループごとに星の個数を数え上げる。主星・蔵干星をあわせて集計する。</summary>
    private static Dictionary<string, int> GroupCounts(ChartResult chart)
    {
        // Each pillar adds one or two stars: its hidden-stem star always, and its stem star only
        // when it is not null. Only groups that occur get keys, so callers read missing groups as
        // 0 through GetValueOrDefault.
        var counts = new Dictionary<string, int>(StringComparer.Ordinal);
        void Add(string k) => counts[k] = counts.GetValueOrDefault(k) + 1;
        foreach (var p in chart.Pillars)
        {
            if (p.StemTenGod != null) Add(Sexagenary.TenGodGroup(p.StemTenGod));
            Add(Sexagenary.TenGodGroup(p.HiddenStemTenGod));
        }
        return counts;
    }

    /// <summary>命式内で最も多く現れる通変星（同数は名前の序数順で先のもの）。</summary>
    private static string DominantTenGod(ChartResult chart)
    {
        // Raw ten-god names are counted rather than groups. Ties are broken by ordinal name order,
        // so the result is stable. Pillars must be non-empty, because First is called on the
        // tally.
        var counts = new Dictionary<string, int>(StringComparer.Ordinal);
        void Add(string k) => counts[k] = counts.GetValueOrDefault(k) + 1;
        foreach (var p in chart.Pillars)
        {
            if (p.StemTenGod != null) Add(p.StemTenGod);
            Add(p.HiddenStemTenGod);
        }
        return counts.OrderByDescending(kv => kv.Value)
            .ThenBy(kv => kv.Key, StringComparer.Ordinal)
            .First().Key;
    }

    /// <summary>十神ドメインの深掘りに使う星の一覧（月柱の星・命式内で最も多い星。重複を除く）。</summary>
    private static IReadOnlyList<string> TenGodDomainSubjects(ChartResult chart)
    {
        // Distinct collapses the pair when the month star is also the most frequent star, so only
        // one essay is looked up.
        var monthGod = chart.MonthPillar.StemTenGod ?? chart.MonthPillar.HiddenStemTenGod;
        var dominant = DominantTenGod(chart);
        return new[] { monthGod, dominant }.Distinct().ToList();
    }

    /// <summary>
    /// 知識辞書の十神 × ドメインを適用したときだけ、テーマ別の深掘りに見出し付きで追加する。
    /// </summary>
    private static void AppendTenGodDomainDeepDive(StringBuilder sb, string domain, IReadOnlyList<string> tenGods)
    {
        // A ten-god without an essay for this domain is skipped. A found entry gets a blank line,
        // a heading in the shared 【】 format, and its body.
        foreach (var god in tenGods.Distinct())
        {
            var e = PremiumReadingLibrary.FindTenGodDomain(god, domain);
            if (e == null) continue;
            sb.AppendLine();
            sb.AppendLine($"【十神の深読み　{god}×{domain}】");
            sb.AppendLine(e.Body);
        }
    }

    /// <summary>
    /// Ordinal substring match: true if any star name contains any of the keys.
    /// </summary>
    private static bool HasShinsatsu(ChartResult chart, params string[] keys) =>
        chart.Shinsatsu.Any(s => keys.Any(k => s.Name.Contains(k, StringComparison.Ordinal)));

    /// <summary>
    /// The category must match exactly.
    /// </summary>
    private static bool HasRelation(ChartResult chart, string category) =>
        chart.Relations.Any(r => r.Category == category);

    /// <summary>配偶者星のグループ。男性は財・女性は官（性別未入力時は null）。</summary>
    private static string? PartnerStarGroup(ChartResult chart) => chart.Input.Gender switch
    {
        FortuneKit.Domain.Gender.Male => "財",
        FortuneKit.Domain.Gender.Female => "官殺",
        _ => null,
    };

    /// <summary>
    /// List order is kept, and the romance timing sentence relies on it when listing ages.
    /// </summary>
    private static List<LuckCycleRow> LuckCyclesForGroup(ChartResult chart, string group) =>
        chart.LuckCycles.Where(l => Sexagenary.TenGodGroup(l.StemTenGod) == group).ToList();

    /// <summary>
    /// Elements outside the five get a generic description, so the sentence built around it still
    /// reads whole.
    /// </summary>
    private static string ElementPersonHint(string element) => element switch
    {
        "木" => "向上心があり誠実で、共に成長していける人",
        "火" => "明るく情熱的で、場を温めてくれる社交的な人",
        "土" => "落ち着きと包容力があり、安心させてくれる誠実な人",
        "金" => "筋が通っていて美意識が高く、頼りがいのある人",
        "水" => "柔軟で聡明、聞き上手で気配りのできる人",
        _ => "あなたを自然体にしてくれる相手",
    };

    /// <summary>
    /// Keys are the ten-god groups. Any other value gets a generic partner line.
    /// </summary>
    private static string SpousePalaceImage(string group) => group switch
    {
        "比劫" => "対等で気の合う、友達のように並んで歩ける相手と縁があります。",
        "食傷" => "明るく表現豊かで、一緒にいて楽しい相手と縁があります。",
        "財" => "現実的で家庭をしっかり支えてくれる、面倒見の良い相手と縁があります。",
        "官殺" => "誠実で頼りがいがあり、きちんとリードしてくれる相手と縁があります。",
        "印" => "優しく包み込んでくれる、知的で穏やかな相手と縁があります。",
        _ => "あなたを支えてくれる相手と縁があります。",
    };

    /// <summary>
    /// Unknown groups return an empty string, which leaves only the GroupTalent text in the
    /// sentence.
    /// </summary>
    private static string CareerStrengthDetail(string group) => group switch
    {
        "比劫" => "独立・自営や、対等な立場での協働で本領を発揮します。",
        "食傷" => "企画・表現・技術など、自分のアイデアを形にする場で輝きます。",
        "財" => "実務・経営・営業など、価値とお金を回す現場で成果を出します。",
        "官殺" => "管理職・専門職・公的な役割など、責任ある立場で組織を率いられます。",
        "印" => "教育・研究・士業など、知識と信頼を軸にした分野で長く評価されます。",
        _ => "",
    };

    /// <summary>
    /// Groups outside the five get a neutral line that advises against hasty change.
    /// </summary>
    private static string JobChangeTendency(string group) => group switch
    {
        "官殺" => "役割や責任が動きやすく、昇進・転職など立場の変化が起こりやすい運気です。求められて動く転機に縁があります。",
        "財" => "実利や新しい収入源が動きやすく、条件面での前進が期待できる運気です。具体的な好条件があれば動く価値があります。",
        "食傷" => "新しい挑戦・独立・発信が動きやすい運気です。自分の力を試したい気持ちが高まりやすい時期です。",
        "比劫" => "独立心が高まり、環境を変えたくなりやすい運気です。勢いだけで動かず、足場を固めてからの一手が安全です。",
        "印" => "学び直し・充電に向く運気で、急いで動くより準備・資格取得に適した時期です。",
        _ => "穏やかな運気で、性急な変化より現状を充実させるのに向く時期です。",
    };

    /// <summary>
    /// Each caution is independent, so a chart may get none or all four. The 官殺 caution needs both
    /// a 官殺 cycle somewhere in LuckCycles and a weak strength label.
    /// </summary>
    private static void AppendCareerCautions(ChartResult chart, Dictionary<string, int> counts, Action<string> Line)
    {
        // 官殺が巡る大運があり、命式が身弱寄りの場合
        var kansatsu = chart.LuckCycles.Any(l => Sexagenary.TenGodGroup(l.StemTenGod) == "官殺") && chart.Strength.Label is "身弱" or "極身弱";
        if (kansatsu)
            Line("・官殺が巡る時期は責任やプレッシャーが増えやすく、身弱寄りの命式では抱え込みすぎに注意が必要です。周囲に頼り、役割を分担することが力を保つ鍵です。");
        if (counts.GetValueOrDefault("比劫") >= 3)
            Line("・比劫が強く、独立心が旺盛な反面、対人での張り合いや摩擦が出やすい面があります。競争より協働の視点を持つと、味方が増えます。");
        if (chart.Relations.Any(r => r.Category == "冲"))
            Line("・命式に冲があり、環境の変化を経験しやすい配置です。変化を恐れず、適応力と視野の広さに変えていくと強みになります。");
        if (counts.GetValueOrDefault("食傷") >= 3)
            Line("・食傷が強く発想と表現に富む反面、型にはまる仕事では窮屈さを感じやすい傾向があります。裁量と創意の余地がある環境を選ぶと伸びます。");
    }

    /// <summary>
    /// Each phrase is matched as a plain ordinal substring anywhere in the text.
    /// </summary>
    private static readonly string[] ForbiddenClaims = ["必ず", "絶対", "断定", "致命的", "不幸になる"];

    /// <summary>
    /// Each phrase is reported at most once, however often it appears, and issues follow the order
    /// of ForbiddenClaims. An empty result means no phrase matched and 専門 was found.
    /// </summary>
    private static IReadOnlyList<string> CheckQuality(string text)
    {
        var issues = new List<string>();
        foreach (var phrase in ForbiddenClaims)
        {
            if (text.Contains(phrase, StringComparison.Ordinal))
            {
                issues.Add("断定・恐怖訴求の可能性がある表現「" + phrase + "」が含まれています。");
            }
        }
        if (!text.Contains("専門", StringComparison.Ordinal))
        {
            issues.Add("専門判断への誘導文が見つかりません。");
        }
        return issues;
    }
}
