/*
 * Tests the reading report exporter and previewer. The Request helper builds one export request
 * per report kind from a fixture chart, generated reading text and fixed table lines, and each
 * test passes it to the export use case, the exporter or the previewer resolved from
 * PdfText.Services. PDF output is read back as page text to check the cover, chapter headings,
 * trial marks and closing disclaimer, while previews are decoded with SkiaSharp to check page size
 * and theme colours. One test saves a custom chapter layout to the layout store before exporting,
 * so the exporter must read that store at export time.
 */
using FortuneKit.Application.Operations;
using FortuneKit.Pdf;
using Microsoft.Extensions.DependencyInjection;
using ShichuSuimeiPro.Application.Operations;
using ShichuSuimeiPro.Application.Readings;
using ShichuSuimeiPro.Core.Services;
using ShichuSuimeiPro.Tests.Application;
using SkiaSharp;

namespace ShichuSuimeiPro.Tests.Pdf;

public class ReadingReportPdfTests
{
    /// <summary>
    /// Fixed table rows shared by every request. The two 大運総覧 rows give the lifetime report its
    /// overview, and a second period whose age range matches the 15〜24 heading asserted for that
    /// kind.
    /// </summary>
    private static readonly IReadOnlyList<ReadingLineDto> Lines =
    [
        new("命式", "日柱", "甲子", "日主は甲"),
        new("五行", "木", "3", "強い"),
        new("大運", "5-14歳", "丙寅", "食神・長生"),
        new("年運", "2026年", "丙午", "食神"),
        new("干支関係", "年支×日支", "子午冲", "変動"),
        new("大運総覧", "5-14歳", "1995年 丙寅", "食神・長生"),
        new("大運総覧", "15-24歳", "2005年 丁卯", "傷官・沐浴"),
    ];

    /// <summary>
    /// Builds its own provider only to generate the reading text, and disposes it on return. The
    /// request holds only strings, lines, SVGs and flags, so it outlives that provider.
    /// </summary>
    private static ReportExportRequest Request(string dir, ReportExportKind kind, string name = "山田花子", bool isTrial = false, string? themeId = null)
    {
        using var sp = AppServices.Build(dir);
        var chart = AppServices.Chart(AppServices.Hanako);
        // Compatibility needs text from the compatibility generator over both charts and their
        // analysis. Every other kind uses the professional generator's delivery text for the 総合
        // theme.
        var text = kind == ReportExportKind.Compatibility
            ? sp.GetRequiredService<ICompatibilityReadingTextGenerator>().Generate(chart, AppServices.Chart(AppServices.Taro),
                CompatibilityAnalyzer.Analyze(chart, AppServices.Chart(AppServices.Taro)))
            : sp.GetRequiredService<IProfessionalReadingTextGenerator>().Generate(chart, "総合").DeliveryText;
        // The chart SVGs and the day-calendar SVG carry only a text label each. The calendar title
        // is the string the Standard case looks for among its headings.
        return new ReportExportRequest(name, "総合鑑定", "標準（日本）", text, Lines, dir, kind, null,
            chartSvgs: [PdfText.Svg("五行"), PdfText.Svg("大運"), PdfText.Svg("相関")], isTrial: isTrial,
            dayCalendarSvg: PdfText.Svg("5月"), dayCalendarTitle: "2026年5月の日運カレンダー", designThemeId: themeId);
    }

    /// <summary>
    /// Each row pairs a report kind with the cover subtitle expected on page one and the headings
    /// that must appear on some page.
    /// </summary>
    [Theory]
    [InlineData(ReportExportKind.Standard, "標準版 総合鑑定", new[] { "命式チャート", "命式相関図", "空亡（旬空）完全ガイド", "2026年5月の日運カレンダー" })]
    [InlineData(ReportExportKind.Summary, "要約版 鑑定書", new[] { "命式と五行", "本質と活かし方" })]
    [InlineData(ReportExportKind.AnnualFortune, "年運レポート", new[] { "年運・月運", "運勢の読み解き", "日運カレンダー" })]
    [InlineData(ReportExportKind.Compatibility, "相性鑑定書", new[] { "二人の命式と干支関係", "相性の読み解き" })]
    [InlineData(ReportExportKind.Lifetime, "一生鑑定書 生涯大運全展開", new[] { "大運総覧", "大運各期 第2期（15〜24歳）" })]
    public async Task Each_report_kind_is_written_as_a_pdf_with_its_chapters(ReportExportKind kind, string coverSubtitle, string[] headings)
    {
        var dir = AppServices.TempDir();
        try
        {
            using var sp = PdfText.Services(dir);
            var result = await sp.GetRequiredService<ExportPdfReportUseCase>().ExecuteAsync(Request(dir, kind));

            var pages = PdfText.Pages(result.OutputPath);
            // The result's own page count is not used here. Instead the extracted pages are
            // compared with the file's page count, and SizeBytes with the file length on disk.
            Assert.Equal(PdfPageCounter.Count(result.OutputPath), pages.Length);
            Assert.Equal(new FileInfo(result.OutputPath).Length, result.SizeBytes);
            Assert.Contains(coverSubtitle, pages[0]);
            Assert.Contains("山田花子 様", pages[0]);
            foreach (var heading in headings) Assert.Contains(pages, p => p.Contains(heading));
            Assert.Contains("免責事項", pages[^1]);
            // A non-trial request must carry no sample mark anywhere.
            Assert.DoesNotContain(pages, p => p.Contains("SAMPLE"));
        }
        finally { Directory.Delete(dir, true); }
    }

    [Fact]
    public async Task A_trial_report_carries_the_sample_mark_on_every_page()
    {
        var dir = AppServices.TempDir();
        try
        {
            using var sp = PdfText.Services(dir);
            var result = await sp.GetRequiredService<IReadingReportExporter>().ExportAsync(Request(dir, ReportExportKind.Summary, isTrial: true));

            var pages = PdfText.Pages(result.OutputPath);
            // Two differently worded marks must both appear on every page, cover and disclaimer
            // page included.
            Assert.All(pages, p => Assert.Contains("【体験版・SAMPLE】", p));
            Assert.All(pages, p => Assert.Contains("体験版 SAMPLE", p));
        }
        finally { Directory.Delete(dir, true); }
    }

    [Fact]
    public async Task A_blank_customer_name_is_refused_before_any_file_is_written()
    {
        var dir = AppServices.TempDir();
        try
        {
            using var sp = PdfText.Services(dir);
            var outDir = Path.Combine(dir, "out");
            // A single space is not empty, so this checks that a whitespace-only name is also
            // rejected.
            var request = Request(outDir, ReportExportKind.Standard, name: " ");
            await Assert.ThrowsAsync<ArgumentException>(() => sp.GetRequiredService<IReadingReportExporter>().ExportAsync(request));
            await Assert.ThrowsAsync<ArgumentException>(() => sp.GetRequiredService<IReadingReportPreviewer>().RenderPagesAsync(request));
            // Both calls must throw before writing anything, so the output folder is never
            // created.
            Assert.False(Directory.Exists(outDir));
        }
        finally { Directory.Delete(dir, true); }
    }

    [Fact]
    public async Task The_preview_renders_the_same_pages_as_png_images()
    {
        var dir = AppServices.TempDir();
        try
        {
            using var sp = PdfText.Services(dir);
            var request = Request(dir, ReportExportKind.AnnualFortune);
            // The same request object goes to the previewer and then to the exporter, so the image
            // count must equal the written PDF's page count.
            var images = await sp.GetRequiredService<IReadingReportPreviewer>().RenderPagesAsync(request);
            var result = await sp.GetRequiredService<IReadingReportExporter>().ExportAsync(request);

            Assert.Equal(PdfPageCounter.Count(result.OutputPath), images.Count);
            // Width is 595.3 / 72 × 150 ≈ 1240.2 px, so either rounding of the fraction is
            // accepted. Height is 841.9 / 72 × 150 ≈ 1753.96 px, which rounds to exactly 1754.
            using var first = SKBitmap.Decode(images[0]);
            // A4 (595.3 x 841.9 pt) at 150 DPI.
            Assert.InRange(first.Width, 1240, 1241);
            Assert.Equal(1754, first.Height);
        }
        finally { Directory.Delete(dir, true); }
    }

    [Theory]
    [InlineData(null, "#FFFFFF", "#1F3A5F")]
    [InlineData("kinari-kaki", "#FCF6EC", "#8A3B1E")]
    [InlineData("Konjo-Brass", "#F3F6F8", "#09243E")]
    public async Task A_design_theme_chosen_by_id_sets_the_page_and_heading_colours(string? themeId, string page, string navy)
    {
        var dir = AppServices.TempDir();
        try
        {
            using var sp = PdfText.Services(dir);
            var images = await sp.GetRequiredService<IReadingReportPreviewer>().RenderPagesAsync(Request(dir, ReportExportKind.Summary, themeId: themeId));

            // images[1] is the first page after the cover. Pixel (10, 10) sits in its top-left
            // margin, so it shows the page background colour.
            using var bitmap = SKBitmap.Decode(images[1]);
            Assert.Equal(SKColor.Parse(page), bitmap.GetPixel(10, 10));
            // The table header row of the 命式 table is filled with the theme's navy.
            var pixels = Enumerable.Range(0, bitmap.Height / 2).Select(y => bitmap.GetPixel(bitmap.Width / 2, y));
            // Scans the vertical centre line over the upper half of the page, so the header row
            // only has to cross that line somewhere above the middle.
            Assert.Contains(SKColor.Parse(navy), pixels);
        }
        finally { Directory.Delete(dir, true); }
    }

    [Fact]
    public async Task The_layout_store_reorders_and_hides_chapters_and_adds_the_author_page()
    {
        var dir = AppServices.TempDir();
        try
        {
            using var sp = PdfText.Services(dir);
            var defaults = ReportLayoutCatalog.CreateDefault();
            // Copies the default chapter list with basic-info switched off, then moves nenun to
            // the front.
            var chapters = defaults.StandardChapters.Select(c => c.Key == "basic-info" ? c with { Enabled = false } : c).ToList();
            var nenun = chapters.Single(c => c.Key == "nenun");
            chapters.Remove(nenun);
            chapters.Insert(0, nenun);
            // Saving must come before the export below, because the exporter from the same
            // provider reads the layout when it exports. The body uses CRLF, with a blank line
            // between its two parts.
            sp.GetRequiredService<IReportLayoutStore>().Save(defaults with
            {
                StandardChapters = chapters,
                CustomChapterTitle = "鑑定士より",
                CustomChapterBody = "一年の歩みを、\r\n\r\n楽しみにしております。",
            });

            var result = await sp.GetRequiredService<IReadingReportExporter>().ExportAsync(Request(dir, ReportExportKind.Standard));

            var pages = PdfText.Pages(result.OutputPath);
            // pages[1] is the first page after the cover, so nenun's heading there shows the
            // reordering took effect. The disabled basic-info heading must appear on no page.
            Assert.Contains("年ごとの運勢の流れ", pages[1]);
            Assert.DoesNotContain(pages, p => p.Contains("基本情報と計算条件"));
            // The custom author chapter sits on the second-to-last page, directly before the
            // closing disclaimer page.
            Assert.Contains("鑑定士より", pages[^2]);
            Assert.Contains("楽しみにしております。", pages[^2]);
            Assert.Contains("免責事項", pages[^1]);
        }
        finally { Directory.Delete(dir, true); }
    }
}
