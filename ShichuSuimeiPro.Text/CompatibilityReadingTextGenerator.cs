/*
 * Builds one reading in a single StringBuilder, always in the same section order: summary, both
 * charts, pair relations, optional day-stem text from the library, five theme scores, element and
 * void notes, then the disclaimer. The private helpers all append to that same builder, and each
 * section heading is preceded by a blank line. Line drops null or blank text, so a missing summary
 * or note vanishes without leaving a gap.
 */
using System;
using System.Linq;
using System.Text;
using ShichuSuimeiPro.Application.Readings;
using ShichuSuimeiPro.Core.Domain;
using ShichuSuimeiPro.Core.Services;
using ShichuSuimeiPro.Text.Library;

namespace ShichuSuimeiPro.Text;

/// <summary>
/// 相性鑑定の文章を生成する。2人の命式と相性結果から、総合所見・二人の命式・
/// 干支関係・テーマ別スコア・五行の補完・空亡・鑑定上の注意をまとめる。
/// </summary>
public sealed class CompatibilityReadingTextGenerator : ICompatibilityReadingTextGenerator
{
    public string Generate(ChartResult chartA, ChartResult chartB, CompatibilityResult result)
    {
        ArgumentNullException.ThrowIfNull(chartA);
        ArgumentNullException.ThrowIfNull(chartB);
        ArgumentNullException.ThrowIfNull(result);

        var sb = new StringBuilder();

        // When the chart's own display name is blank, the name stored on the compatibility result
        // is used instead.
        var nameA = string.IsNullOrWhiteSpace(chartA.Input.DisplayName) ? result.NameA : chartA.Input.DisplayName;
        var nameB = string.IsNullOrWhiteSpace(chartB.Input.DisplayName) ? result.NameB : chartB.Input.DisplayName;

        sb.AppendLine("【総合所見（相性）】");
        Line(result.Summary, sb);
        Line($"{nameA}様（日干{chartA.DayStem}・{Sexagenary.StemElement(chartA.DayStem)}・{chartA.Strength.Label}・{chartA.Structure.Name}）と{nameB}様（日干{chartB.DayStem}・{Sexagenary.StemElement(chartB.DayStem)}・{chartB.Strength.Label}・{chartB.Structure.Name}）の四柱推命の相性を、日干支の関係・五行の補完・テーマ別スコアの3つの観点から読み解きます。", sb);

        Section("二人の命式", sb);
        Line(FormatChartLine(nameA, chartA), sb);
        Line(FormatChartLine(nameB, chartB), sb);

        Section("干支関係", sb);
        // An empty relation list prints a fixed sentence, so the section heading never stands
        // alone.
        if (result.PairRelations.Count == 0)
        {
            Line("命式間に際立った干合・支合・冲などの成立はありません。", sb);
        }
        else
        {
            foreach (var r in result.PairRelations)
            {
                Line($"・{r.Category}｜{r.Kind}（{r.Members}）：{r.Note}", sb);
            }
        }

        // This text is appended only when the library returns one, and it is appended raw, so any
        // line breaks must come from the library.
        var compat = PremiumReadingLibrary.BuildCompatibilitySectionText(chartA.DayStem, chartB.DayStem);
        if (compat is not null)
        {
            sb.AppendLine();
            sb.Append(compat);
        }

        // Each key must equal a score's Theme string exactly; an unmatched key prints a "not
        // calculated" sentence instead of a score.
        AppendThemeSection(sb, result, "恋愛の相性", "恋愛");
        AppendThemeSection(sb, result, "結婚の相性", "結婚");
        AppendThemeSection(sb, result, "仕事の相性", "仕事");
        AppendThemeSection(sb, result, "家族の相性", "家族");
        AppendThemeSection(sb, result, "金銭感覚の相性", "金銭感覚");

        Section("五行の補完・空亡", sb);
        Line(result.ElementComplementNote, sb);
        Line(result.VoidOverlapNote, sb);

        Section("鑑定にあたって", sb);
        Line("本鑑定は四柱推命に基づく相性傾向の整理であり、将来の結果や成果を保証するものではありません。相性は関係の優劣を測るものではなく、お二人の関係を育てるための参考としてお使いください。", sb);
        Line("また本書は、医療・法律・税務・投資・雇用などの専門的判断の代替にはなりません。重要な決定については各分野の専門家にご相談ください。", sb);

        // TrimEnd strips the newline left by the final AppendLine.
        return sb.ToString().TrimEnd();
    }

    private static string FormatChartLine(string name, ChartResult c)
    {
        // The hour pillar is optional; when it is null, only three pillars are listed.
        var pillars = $"年柱{c.YearPillar.Pillar.Kanji}・月柱{c.MonthPillar.Pillar.Kanji}・日柱{c.DayPillar.Pillar.Kanji}"
                      + (c.HourPillar is null ? "" : $"・時柱{c.HourPillar.Pillar.Kanji}");
        return $"{name}様：{pillars}／{c.Profile.VoidLabel}：{c.VoidBranches}";
    }

    private static void AppendThemeSection(StringBuilder sb, CompatibilityResult result, string title, string themeKey)
    {
        sb.AppendLine();
        sb.AppendLine($"【{title}】");
        // If several scores share a theme, the first one wins.
        var score = result.Scores.FirstOrDefault(s => s.Theme == themeKey);
        if (score is not null)
        {
            // A full stop is added after Point, so Point should not end with one.
            sb.AppendLine($"{themeKey}の相性はおよそ{score.Score}点（{score.Grade}）です。{score.Point}。");
        }
        else
        {
            sb.AppendLine($"{themeKey}のテーマ別スコアは計算されていません。");
        }
    }

    private static void Section(string title, StringBuilder sb)
    {
        sb.AppendLine();
        sb.AppendLine($"【{title}】");
    }

    private static void Line(string text, StringBuilder sb)
    {
        if (string.IsNullOrWhiteSpace(text)) return;
        sb.AppendLine(text);
    }
}
