/*
 * Tests the premium PDF exporters end to end. Each test makes a scratch folder and resolves an
 * exporter from the provider that PdfText.Services returns. It builds a request from charts
 * computed for fixture birth profiles, then reads the written PDF back as per-page text. Check
 * ties the exporter's reported page count to both the extracted pages and a separate page counter
 * before any content is asserted. Content assertions look for fixed Japanese headings on the
 * cover, in the body and on the last page, and each test deletes its folder in a finally block
 * even when an assertion fails.
 */
using FortuneKit.Domain;
using FortuneKit.Pdf;
using Microsoft.Extensions.DependencyInjection;
using ShichuSuimeiPro.Application.Operations;
using ShichuSuimeiPro.Application.Readings;
using ShichuSuimeiPro.Core.Domain;
using ShichuSuimeiPro.Core.Services;
using ShichuSuimeiPro.Rulesets;
using ShichuSuimeiPro.Tests.Application;

namespace ShichuSuimeiPro.Tests.Pdf;

public class PremiumPdfTests
{
    /// <summary>
    /// Seven birth profiles, one with a null birth time. Tests take the first six for the valid
    /// matrix, and the first two or all seven for the refused sizes.
    /// </summary>
    private static readonly BirthProfile[] Family =
    [
        AppServices.Taro,
        AppServices.Hanako,
        new("鈴木一郎", new DateOnly(2015, 4, 1), new TimeOnly(6, 0), Gender.Male),
        new("鈴木桜", new DateOnly(2018, 8, 20), null, Gender.Female),
        new("鈴木正", new DateOnly(1955, 1, 10), new TimeOnly(12, 0), Gender.Male),
        new("鈴木和子", new DateOnly(1958, 12, 31), new TimeOnly(21, 15), Gender.Female),
        new("鈴木次郎", new DateOnly(2020, 2, 4), new TimeOnly(3, 0), Gender.Male),
    ];

    /// <summary>
    /// Returns the page texts only after two checks pass. The count the exporter reported must
    /// equal the extracted page count, and that count must match what PdfPageCounter reads from the
    /// same file, so a mismatch between text extraction and page structure fails here rather than
    /// in a content assertion.
    /// </summary>
    private static string[] Check(string path, int pageCount)
    {
        var pages = PdfText.Pages(path);
        Assert.Equal(pageCount, pages.Length);
        Assert.Equal(PdfPageCounter.Count(path), pages.Length);
        return pages;
    }

    [Fact]
    public void The_kaiun_techo_has_a_page_per_month_with_its_calendar()
    {
        var dir = AppServices.TempDir();
        try
        {
            using var sp = PdfText.Services(dir);
            var engine = sp.GetRequiredService<IShichuCalculationEngine>();
            var chart = AppServices.Chart(AppServices.Hanako);
            // The request carries one year and the monthly fortunes for it, the first entry of a
            // one-year annual range for the same year, and twelve calendar SVGs labelled by month
            // number in order from Range(1, 12).
            var result = sp.GetRequiredService<IKaiunTechoPdfExporter>().Export(new KaiunTechoPdfRequest(
                chart.Input.DisplayName, 2026, chart, engine.BuildMonthlyFortunes(chart, 2026),
                engine.BuildAnnualFortuneRange(chart, 2026, 1)[0],
                Enumerable.Range(1, 12).Select(m => PdfText.Svg($"{m}月")).ToList(), dir));

            var pages = Check(result.OutputPath, result.PageCount);
            Assert.Contains("年間開運手帳", pages[0]);
            Assert.Contains("2026年の年間サマリー", string.Concat(pages));
            // Because of the trailing newline, a month label only counts when it ends a text line,
            // not when it appears inside a sentence.
            for (var m = 1; m <= 12; m++) Assert.Contains(pages, p => p.Contains($"{m}月\n"));
            // pages[^1] is the last page, where the closing memo section must land.
            Assert.Contains("巻末メモ", pages[^1]);
        }
        finally { Directory.Delete(dir, true); }
    }

    [Fact]
    public void The_monthly_deep_report_has_an_overview_and_every_month()
    {
        var dir = AppServices.TempDir();
        try
        {
            using var sp = PdfText.Services(dir);
            var chart = AppServices.Chart(AppServices.Taro);
            // The same months list feeds both the request and the final assertion, so the first
            // month's pillar kanji must appear somewhere in the text.
            var months = sp.GetRequiredService<IShichuCalculationEngine>().BuildMonthlyFortunes(chart, 2026);
            var result = sp.GetRequiredService<IMonthlyDeepReportPdfExporter>().Export(
                new MonthlyDeepReportPdfRequest(chart.Input.DisplayName, 2026, chart, months, dir));

            var pages = Check(result.OutputPath, result.PageCount);
            Assert.Contains("月運深掘りレポート", pages[0]);
            Assert.Contains(pages, p => p.Contains("年間概観"));
            for (var m = 1; m <= 12; m++) Assert.Contains(pages, p => p.Contains($"2026年 {m}月の深掘り"));
            Assert.Contains(months[0].Pillar.Kanji, string.Concat(pages));
        }
        finally { Directory.Delete(dir, true); }
    }

    [Fact]
    public void The_rule_set_comparison_lists_every_rule_set()
    {
        var dir = AppServices.TempDir();
        try
        {
            // Two providers are used: app supplies the reading use case and the rule set catalog,
            // while sp supplies the PDF exporter writing into the same folder. Both are disposed
            // at the end of the try block.
            using var app = AppServices.Build(dir);
            using var sp = PdfText.Services(dir);
            var rows = app.GetRequiredService<ExecuteReadingUseCase>().CompareAllRuleSets(AppServices.Taro);
            // Keyed by RuleSetId, so ToDictionary throws on duplicate ids, and the lookups below
            // throw KeyNotFoundException if a comparison row names a rule set absent from the
            // catalog.
            var descriptors = app.GetRequiredService<IRuleSetCatalog>().GetAll().ToDictionary(d => d.RuleSetId);
            var entries = rows.Select(r => new RuleSetComparisonPdfEntry(
                r.RuleSetId, r.DisplayName, descriptors[r.RuleSetId].Category, descriptors[r.RuleSetId].Description,
                r.YearPillar, r.MonthPillar, r.DayPillar, r.HourPillar, r.Structure, r.Yojin, r.VoidBranches, r.DifferenceMemo)).ToList();
            var result = sp.GetRequiredService<IRuleSetComparisonPdfExporter>().Export(
                new RuleSetComparisonPdfRequest("鈴木太郎", entries, dir));

            var pages = Check(result.OutputPath, result.PageCount);
            Assert.Contains("流派比較レポート", pages[0]);
            var text = string.Concat(pages);
            // Every entry's display name must appear in the concatenated text, so the check holds
            // however the rows are split across pages.
            Assert.All(entries, e => Assert.Contains(e.DisplayName, text));
            Assert.Contains("流派差の解説", text);
        }
        finally { Directory.Delete(dir, true); }
    }

    [Fact]
    public void The_family_matrix_of_six_has_fifteen_pairs()
    {
        var dir = AppServices.TempDir();
        try
        {
            using var sp = PdfText.Services(dir);
            // Six members give 6 × 5 / 2 = 15 unordered pairs, which is the PairCount asserted
            // next.
            var members = Family.Take(6).Select(p => new FamilyMatrixMember(p.DisplayName, AppServices.Chart(p))).ToList();
            var result = sp.GetRequiredService<IFamilyMatrixPdfExporter>().Export(new FamilyMatrixPdfRequest("ご家族", members, dir));

            Assert.Equal(15, result.PairCount);
            var pages = Check(result.OutputPath, result.PageCount);
            Assert.Contains("家族相性マトリクス鑑定書", pages[0]);
            var text = string.Concat(pages);
            Assert.All(members, m => Assert.Contains(m.DisplayName, text));
            Assert.Contains("ペア別", text);
            Assert.Contains("結び・ご利用にあたって", pages[^1]);
        }
        finally { Directory.Delete(dir, true); }
    }

    /// <summary>
    /// Two and seven are the nearest sizes just outside the accepted three to six. Family has
    /// exactly seven profiles, so Take(7) uses all of them.
    /// </summary>
    [Theory]
    [InlineData(2)]
    [InlineData(7)]
    public void A_family_matrix_outside_three_to_six_people_is_refused(int count)
    {
        var dir = AppServices.TempDir();
        try
        {
            using var sp = PdfText.Services(dir);
            var members = Family.Take(count).Select(p => new FamilyMatrixMember(p.DisplayName, AppServices.Chart(p))).ToList();
            // outDir does not exist yet. Asserting it is still absent after the throw shows the
            // size check runs before any output directory is created.
            var outDir = Path.Combine(dir, "out");
            Assert.Throws<ArgumentOutOfRangeException>(() =>
                sp.GetRequiredService<IFamilyMatrixPdfExporter>().Export(new FamilyMatrixPdfRequest("ご家族", members, outDir)));
            Assert.False(Directory.Exists(outDir));
        }
        finally { Directory.Delete(dir, true); }
    }

    [Fact]
    public void The_lecturer_kit_has_a_worksheet_and_an_answer_half()
    {
        var dir = AppServices.TempDir();
        try
        {
            using var sp = PdfText.Services(dir);
            var chart = AppServices.Chart(AppServices.Taro);
            // Local helper that builds every field with its third argument true; the masked-cell
            // count asserted below equals the number of fields built this way.
            LecturerKitFieldDto Field(string label, string answer) => new(label, answer, true);
            var result = sp.GetRequiredService<ILecturerKitPdfExporter>().Export(new LecturerKitPdfRequest(
                "教材用命式", chart.Input.BirthDate, chart.Input.Gender, LecturerKitScope.Full, LecturerKitLevel.Standard,
                Field("日主（日干）", chart.DayStem),
                chart.Pillars.Select(p => Field(p.Position, p.Pillar.Kanji)).ToList(),
                [Field("年干の通変星", chart.YearPillar.StemTenGod ?? "—")],
                [Field("日支の十二運", chart.DayPillar.TwelveStage)],
                Field(chart.Profile.VoidLabel, chart.VoidBranches), Field("身強身弱", chart.Strength.Label), Field("格局", chart.Structure.Name),
                [new LecturerKitHintDto("1", "日主を見る", "日干＝日主", "日柱の天干が本人を表します。")],
                [new LecturerKitQuizDto("1", "日主はどれか", [new("A", chart.DayStem, true), new("B", "—", false)], "A", "日柱の天干です。")],
                dir));

            // Expected count is one day-master field, one field per pillar, and five single fields
            // (stem ten god, twelve stage, void, strength, structure). Hints and quiz items add
            // nothing. With four pillars this would be 1 + 4 + 5 = 10.
            Assert.Equal(1 + chart.Pillars.Count() + 5, result.MaskedCellCount);
            var pages = Check(result.OutputPath, result.PageCount);
            Assert.Contains("ワークシート（受講生用）", pages[0]);
            // Finds the first page with the instructor answer heading. Requiring its index above
            // zero puts the worksheet first, and pages[answerHalf..] limits the structure-name
            // search to the answer half.
            var answerHalf = Array.FindIndex(pages, p => p.Contains("解答編（講師用）"));
            Assert.True(answerHalf > 0);
            Assert.Contains(chart.Structure.Name, string.Concat(pages[answerHalf..]));
            Assert.Contains(pages, p => p.Contains("練習問題 解答"));
        }
        finally { Directory.Delete(dir, true); }
    }
}
