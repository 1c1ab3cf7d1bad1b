/*
 * Exports each calendar, takujitsu, diff, life-map and theme-detail PDF for one fixed chart and
 * checks page counts, result messages and the text that pdftotext extracts. The container uses
 * solar terms from the bundled CSV, the calculation engine and the five exporters. Each test
 * builds and disposes its own provider and writes into fresh temp folders. Expected content is
 * recomputed with the domain builders (PerpetualCalendarBuilder, TakujitsuScanner,
 * FortuneChangeTimelineBuilder, ThemeScoreCalculator) and compared with the PDF text. Rejected
 * requests must either throw or return an empty path without writing any file.
 */
using System.Diagnostics;
using FortuneKit.Domain;
using Microsoft.Extensions.DependencyInjection;
using ShichuSuimeiPro.Application.Operations;
using ShichuSuimeiPro.Core.Domain;
using ShichuSuimeiPro.Core.Services;
using ShichuSuimeiPro.Tests.Application;

namespace ShichuSuimeiPro.Tests.Pdf;

/// <summary>
/// The calendar, takujitsu, diff, life map and theme exporters, registered and called as
/// App.ConfigureServices and its CLI handlers (007) do, from a chart the engine computed; the text
/// is read back with pdftotext.
/// </summary>
public class CalendarAndThemePdfTests
{
    /// <summary>
    /// Computed once and shared by every test in the class.
    /// </summary>
    private static readonly ChartResult Chart = AppServices.Chart(AppServices.Hanako, 2026);

    private static ServiceProvider Services()
    {
        var services = new ServiceCollection();
        // The terms file is read from the resources/masters folder copied beside the test
        // assembly.
        services.AddSingleton<ISolarTermProvider>(_ => CsvSolarTermProvider.LoadOrFallback(
            Path.Combine(AppContext.BaseDirectory, "resources", "masters", "solar_terms_setsu_jst_1900_2100.csv")));
        services.AddSingleton<IShichuCalculationEngine, ShichuCalculationEngine>();
        services.AddSingleton<IPerpetualCalendarPdfExporter, ShichuSuimeiPro.Pdf.PerpetualCalendarPdfExporter>();
        services.AddSingleton<ITakujitsuReportPdfExporter, ShichuSuimeiPro.Pdf.TakujitsuReportPdfExporter>();
        services.AddSingleton<IDiffReportPdfExporter, ShichuSuimeiPro.Pdf.DiffReportPdfExporter>();
        services.AddSingleton<ILifeMapPdfExporter, ShichuSuimeiPro.Pdf.LifeMapPdfExporter>();
        services.AddSingleton<IThemeDetailPdfExporter, ShichuSuimeiPro.Pdf.ThemeDetailPdfExporter>();
        return services.BuildServiceProvider();
    }

    private static string PdfText(string path)
    {
        using var process = Process.Start(new ProcessStartInfo("pdftotext", ["-enc", "UTF-8", path, "-"])
        {
            RedirectStandardOutput = true,
        })!;
        // Standard output is read to the end before WaitForExit, so a full pipe buffer cannot
        // block pdftotext while the test waits for it to exit.
        var text = process.StandardOutput.ReadToEnd();
        process.WaitForExit();
        // pdftotext gives the ideographic space as a plain one.
        return text.Replace('\u3000', ' ');
    }

    [Fact]
    public void Perpetual_calendar_has_a_page_per_month_with_day_pillars_setsu_and_void_days()
    {
        using var sp = Services();
        var dir = AppServices.TempDir();
        var result = sp.GetRequiredService<IPerpetualCalendarPdfExporter>()
            .Export(new PerpetualCalendarPdfRequest(2026, dir, Chart, ShichuBranding.DefaultProfile));

        // That is twelve month pages plus two more, one of which is the cover mentioned below.
        Assert.Equal(14, result.PageCount);
        var text = PdfText(result.OutputPath);
        Assert.Contains("2026年 2月", text);
        Assert.Contains("立春", text);
        // The pillar of the year's last day must appear, which shows the calendar runs to
        // December.
        Assert.Contains(ShichuCalculationEngine.DayPillar(new DateOnly(2026, 12, 31)).Kanji, text);
        // Void days are counted with the calendar builder over the same terms, year and chart,
        // then compared with the ● marks in the text.
        var voidDays = PerpetualCalendarBuilder.ForYear(sp.GetRequiredService<ISolarTermProvider>(), 2026, Chart)
            .Sum(m => m.Days.Count(d => d.IsVoidDay));
        Assert.True(voidDays > 0);
        // One ● per void day, plus the one in the cover's explanation.
        Assert.Equal(voidDays + 1, text.Count(c => c == '●'));

        // 1899 is before the first year in the terms file's name. The exporter must throw before
        // it creates the output folder.
        var outside = Path.Combine(dir, "outside");
        Assert.Throws<ArgumentOutOfRangeException>(() => sp.GetRequiredService<IPerpetualCalendarPdfExporter>()
            .Export(new PerpetualCalendarPdfRequest(1899, outside, Chart)));
        Assert.False(Directory.Exists(outside));
    }

    [Fact]
    public void Takujitsu_report_lists_every_day_and_gives_the_reasons_of_the_best_days()
    {
        using var sp = Services();
        var exporter = sp.GetRequiredService<ITakujitsuReportPdfExporter>();
        var from = new DateOnly(2026, 3, 1);
        var result = exporter.Export(new TakujitsuReportPdfRequest(
            Chart.Input.DisplayName, "開業・契約", from, 30, Chart, AppServices.TempDir(), ShichuBranding.DefaultProfile));

        // The scan repeats the 30 days from the start date that the export covered, and its ◎ days
        // are the best days.
        var days = TakujitsuScanner.Scan(Chart, from, 30);
        var best = days.Where(d => d.Mark == "◎").ToList();
        Assert.NotEmpty(best);
        Assert.Contains($"30日中 ◎ {best.Count}日", result.Message);
        // Thirty listed days plus the reasons give a page count that varies, so only a range is
        // fixed.
        Assert.InRange(result.PageCount, 4, 6);
        var text = PdfText(result.OutputPath);
        Assert.Contains("開業・契約", text);
        // Every scanned day must appear in M月d日 form.
        Assert.All(days, d => Assert.Contains($"{d.Date:M月d日}", text));
        Assert.Contains(best[0].Reasons[0], text);

        // A name of only whitespace is rejected.
        Assert.Throws<ArgumentException>(() => exporter.Export(new TakujitsuReportPdfRequest(
            " ", "開業・契約", from, 30, Chart, AppServices.TempDir())));
    }

    [Fact]
    public void Diff_report_shows_the_changes_since_the_last_check_only_when_there_was_one()
    {
        using var sp = Services();
        var engine = sp.GetRequiredService<IShichuCalculationEngine>();
        var exporter = sp.GetRequiredService<IDiffReportPdfExporter>();
        var today = new DateOnly(2026, 1, 20);
        var from = new DateOnly(2025, 1, 10);
        // "since" covers the last check up to today, and "upcoming" covers the next six months.
        // Both are passed to each export below.
        var since = FortuneChangeTimelineBuilder.Build(engine, Chart, from, today);
        var upcoming = FortuneChangeTimelineBuilder.Build(engine, Chart, today, today.AddMonths(6));

        // --export-diff-pdf --from
        var result = exporter.Export(new DiffReportPdfRequest(
            Chart.Input.DisplayName, from, today, true, since, upcoming, AppServices.TempDir(), ShichuBranding.DefaultProfile));
        var text = PdfText(result.OutputPath);
        Assert.Contains("前回（2025年1月10日）から今日までの変化", text);
        Assert.Contains(since.First(e => e.Category == "年運").Title, text);
        Assert.Contains(upcoming[^1].Title, text);
        // The report with a previous check is expected to take three pages.
        Assert.Equal(3, result.PageCount);

        // --export-batch: no previous check, the events of the coming six months
        var batch = exporter.Export(new DiffReportPdfRequest(
            Chart.Input.DisplayName, today, today, false, since, upcoming, AppServices.TempDir()));
        // The flag is false and from equals today. Although "since" is still passed, its yearly
        // event must be absent and the message must count 0 past events, so the flag decides.
        var batchText = PdfText(batch.OutputPath);
        Assert.Contains("初回のご鑑定", batchText);
        Assert.DoesNotContain(since.First(e => e.Category == "年運").Title, batchText);
        Assert.Contains($"前回から 0 件・今後 {upcoming.Count} 件", batch.Message);
    }

    [Fact]
    public void Life_map_grids_the_five_themes_over_the_years_and_refuses_more_than_twenty()
    {
        using var sp = Services();
        var engine = sp.GetRequiredService<IShichuCalculationEngine>();
        var exporter = sp.GetRequiredService<ILifeMapPdfExporter>();
        // Twenty years, the most the exporter accepts.
        var years = Enumerable.Range(Chart.AnnualBaseYear, 20).ToList();
        var result = exporter.Export(new LifeMapPdfRequest(Chart.Input.DisplayName, Chart, years, AppServices.TempDir(),
            ShichuBranding.DefaultProfile, false, null));

        var text = PdfText(result.OutputPath);
        // Cover, grid, reasons (kept whole per theme, so over more sheets), closing.
        Assert.True(result.PageCount >= 4);
        // pdftotext ends each page with a form feed, so the number of '\f' equals the page count.
        Assert.Equal(text.Count(c => c == '\f'), result.PageCount);
        Assert.All(ThemeScoreCalculator.AllThemes, t => Assert.Contains(ThemeScoreCalculator.DisplayName(t), text));
        // The range's last year if the base year is 2026 (2026 + 19).
        Assert.Contains("2045", text);
        var scores = ThemeScoreCalculator.Compute(Chart, engine.BuildAnnualFortuneRange(Chart, years[0], 20));
        // The first strong-level year is expected with the ◎ ワクワク label.
        var moving = scores.First(s => s.Level == ThemeScoreCalculator.LevelStrong);
        Assert.Contains($"{moving.Year}年 ◎ ワクワク", text);
        Assert.Contains(ThemeScoreCalculator.RelationshipDisclaimerText, text);

        // Both 0 and 21 years fall outside 1 to 20. Each must return an empty path, a message
        // naming the range, and no file in its folder.
        foreach (var count in new[] { 0, 21 })
        {
            var dir = AppServices.TempDir();
            var refused = exporter.Export(new LifeMapPdfRequest(Chart.Input.DisplayName, Chart,
                Enumerable.Range(2026, count).ToList(), dir));
            Assert.Equal("", refused.OutputPath);
            Assert.Contains("1〜20年", refused.Message);
            Assert.Empty(Directory.GetFiles(dir));
        }
    }

    /// <summary>
    /// Wealth carries the general disclaimer and health its own.
    /// </summary>
    [Theory]
    [InlineData(ThemeKind.Wealth, ThemeScoreCalculator.DisclaimerText)]
    [InlineData(ThemeKind.Health, ThemeScoreCalculator.HealthDisclaimerText)]
    public void Theme_detail_holds_the_profile_every_year_and_the_themes_disclaimer(ThemeKind theme, string disclaimer)
    {
        using var sp = Services();
        var exporter = sp.GetRequiredService<IThemeDetailPdfExporter>();
        var years = Enumerable.Range(Chart.AnnualBaseYear, 10).ToList();
        var result = exporter.Export(new ThemeDetailPdfRequest(Chart.Input.DisplayName, Chart, theme, years,
            AppServices.TempDir(), ShichuBranding.DefaultProfile, false, "konjo-brass"));

        Assert.Equal(3, result.PageCount);
        // Newlines are removed because the highlight text wraps at different places in the PDF.
        var text = PdfText(result.OutputPath).Replace("\n", "");
        Assert.Contains(ThemeScoreCalculator.DisplayName(theme), text);
        Assert.Contains(ThemeScoreCalculator.BuildProfile(Chart, theme).HighlightText.Replace("\n", ""), text);
        Assert.Contains($"{years[^1]}", text);
        Assert.Contains(disclaimer, text);

        // The Overall theme is refused with an empty output path.
        var refused = exporter.Export(new ThemeDetailPdfRequest(Chart.Input.DisplayName, Chart, ThemeKind.Overall, years, AppServices.TempDir()));
        Assert.Equal("", refused.OutputPath);
    }

    [Fact]
    public void Premium_batch_reads_the_kinds_and_skips_nameless_and_repeated_customers()
    {
        // A null value gives the default kinds in this order. Parsing ignores case, drops unknown
        // names and repeats, and keeps the order of first appearance.
        Assert.Equal([PremiumBatchKind.Techo, PremiumBatchKind.Diff, PremiumBatchKind.Monthly], PremiumBatchKinds.Parse(null));
        Assert.Equal([PremiumBatchKind.Monthly, PremiumBatchKind.Techo], PremiumBatchKinds.Parse("monthly, TECHO,bogus,monthly"));

        var birth = new DateOnly(1990, 5, 15);
        // C2's blank name is skipped, and C3 repeats C1's name, date, time and gender so it is
        // skipped too. C4 differs only by having no birth time and is kept. The two skipped
        // entries include the repeated name.
        var selection = PremiumBatchPlanner.SelectTargets(
        [
            ("C1", "山田花子", birth, new TimeOnly(10, 30), Gender.Female),
            ("C2", " ", birth, null, Gender.Male),
            ("C3", "山田花子", birth, new TimeOnly(10, 30), Gender.Female),
            ("C4", "山田花子", birth, null, Gender.Female),
        ]);
        Assert.Equal(["C1", "C4"], selection.Targets.Select(t => t.CustomerId));
        Assert.Equal(2, selection.SkippedNames.Count);
        Assert.Contains("山田花子", selection.SkippedNames);
    }
}
