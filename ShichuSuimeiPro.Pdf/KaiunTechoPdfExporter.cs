/*
 * Builds a yearly planner PDF for one client with QuestPDF and writes it to the requested folder.
 * Export checks the request, registers the bundled fonts, and resolves theme and branding into a
 * shared PdfReportContext. It also maps the twelve calendar months to fortune rows once, and both
 * the summary table and the month pages read those rows, so they always agree. The page builders
 * then add pages in a fixed order: cover, usage guide, year summary, January to December, and
 * closing notes. Once the file is written, its size and page count are read back from disk into
 * the result.
 */
using System.Linq;
using FortuneKit.Pdf;
using ShichuSuimeiPro.Application.Operations;
using ShichuSuimeiPro.Core.Services;
using ShichuSuimeiPro.Text;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;

namespace ShichuSuimeiPro.Pdf;

/// <summary>
/// 年間開運手帳（月カレンダー付き）PDFエクスポーター。
/// </summary>
public sealed class KaiunTechoPdfExporter : IKaiunTechoPdfExporter
{
    /// <summary>
    /// Family name under which the bundled font files are registered; the same name is passed into
    /// PdfReportContext so every page uses it.
    /// </summary>
    private const string FontName = "ShichuMincho";

    /// <summary>
    /// Font file names, looked up in resources/fonts under the application base directory, all
    /// registered together under FontName.
    /// </summary>
    private static readonly string[] BundledFontFiles =
    [
        "ShipporiMincho-Medium.ttf",
        "ShipporiMincho-SemiBold.ttf",
        "ShipporiMincho-Bold.ttf"
    ];

    /// <inheritdoc />
    public KaiunTechoPdfResult Export(KaiunTechoPdfRequest request)
    {
        // All checks run before any directory, font or file work, so a rejected request leaves
        // nothing on disk. A whitespace-only name or folder fails the same way as an empty one.
        if (string.IsNullOrWhiteSpace(request.CustomerName))
        {
            throw new ArgumentException("Customer name is required.", nameof(request));
        }

        if (string.IsNullOrWhiteSpace(request.OutputDirectory))
        {
            throw new ArgumentException("Output directory is required.", nameof(request));
        }

        // Only an empty list is rejected. A list that lacks some months still passes, and those
        // months render with dashes and no hint text.
        if (request.MonthlyFortunes.Count == 0)
        {
            throw new ArgumentException("Monthly fortunes are required.", nameof(request));
        }

        // Creates the folder and any missing parents when absent; an existing folder is left as it
        // is.
        Directory.CreateDirectory(request.OutputDirectory);

        var fontDirectory = Path.Combine(AppContext.BaseDirectory, "resources", "fonts");
        // Must run before Document.Create, since every page built below refers to the font by
        // FontName.
        PdfFonts.EnsureRegistered(FontName, fontDirectory, BundledFontFiles);

        // ctx is built once and shared by every page builder, so all pages get the same palette,
        // footer, trial marking and font. A null Profile falls back to the default branding.
        var designTheme = ShichuPremiumDesignThemes.Resolve(request.DesignThemeId);
        var ctx = new PdfReportContext(
            request.Profile ?? ShichuBranding.DefaultProfile,
            request.IsTrial,
            FontName,
            designTheme,
            TrialBadgeLabel: "体験版　SAMPLE",
            TrialSubtitlePrefix: "【体験版・SAMPLE】 ");

        // Index 0 holds January and index 11 holds December, which is why later lookups use m - 1.
        // A month with no matching fortune comes back as null rather than being skipped, so the
        // list always has 12 entries.
        var monthRows = Enumerable.Range(1, 12)
            .Select(m => MonthlyFortuneCalendar.RowForCalendarMonth(request.MonthlyFortunes, request.Year, m))
            .ToList();

        // Pages appear in the order they are added here. If each page fits on one sheet, that
        // gives 16 pages: cover, guide, summary, twelve months and closing.
        var document = Document.Create(container =>
        {
            AddCoverPage(container, ctx, request);
            AddUsagePage(container, ctx);
            AddYearSummaryPage(container, ctx, request, monthRows);

            for (var m = 1; m <= 12; m++)
            {
                // SVGs are matched to months by position. With only 10 supplied, November and
                // December get null, and their pages leave out the calendar box; any SVGs past the
                // twelfth are ignored.
                var svg = m - 1 < request.MonthCalendarSvgs.Count ? request.MonthCalendarSvgs[m - 1] : null;
                AddMonthPage(container, ctx, request, monthRows[m - 1], m, svg);
            }

            AddClosingPage(container, ctx, request);
        });

        // The timestamp, precise to the second, keeps repeated exports for the same client and
        // year from sharing a name. The whole name goes through MakeSafeFileName because it
        // contains the customer name.
        var fileName = PdfReportComponents.MakeSafeFileName(
            $"{request.CustomerName}_{DateTime.Now:yyyyMMdd_HHmmss}_年間開運手帳_{request.Year}年.pdf");
        var filePath = Path.Combine(request.OutputDirectory, fileName);
        document.GeneratePdf(filePath);

        // The page count is read from the written file rather than assumed, since long content can
        // push a page onto further sheets.
        var pageCount = PdfPageCounter.Count(filePath);
        var fileInfo = new FileInfo(filePath);
        return new KaiunTechoPdfResult(
            filePath,
            fileInfo.Length,
            pageCount,
            DateTimeOffset.Now,
            $"{request.Year}年の年間開運手帳を作成しました。");
    }

    /// <summary>
    /// Cover page: a heading, the year in large type, the client's name with an honorific, a gold
    /// rule and the creation date. The date is read from the clock while the page is built,
    /// separately from the timestamp in the file name.
    /// </summary>
    private static void AddCoverPage(IDocumentContainer container, PdfReportContext ctx, KaiunTechoPdfRequest request)
    {
        var p = ctx.Palette;
        container.Page(page =>
        {
            PdfReportComponents.ConfigurePage(page, ctx);
            page.Content().Column(column =>
            {
                PdfReportComponents.AddHeading(column, ctx, "年間開運手帳", $"{request.Year}年　{ctx.Profile.Brand}");

                column.Item().PaddingTop(30).AlignCenter()
                    .Text($"{request.Year}")
                    .FontSize(48)
                    .Bold()
                    .FontColor(p.Navy);

                column.Item().PaddingTop(6).AlignCenter()
                    .Text("年の手帳")
                    .FontSize(13)
                    .FontColor(p.SubInk);

                column.Item().PaddingTop(40).AlignCenter()
                    .Text($"{request.CustomerName}　様")
                    .FontSize(20)
                    .Bold()
                    .FontColor(p.Navy);

                column.Item().PaddingTop(30).AlignCenter()
                    .Width(220)
                    .LineHorizontal(0.8f)
                    .LineColor(p.Gold);

                column.Item().PaddingTop(16).AlignCenter()
                    .Text($"作成日　{DateTime.Now:yyyy年M月d日}")
                    .FontSize(10)
                    .FontColor(p.SubInk);
            });
            PdfReportComponents.AddFooter(page, ctx);
        });
    }

    /// <summary>
    /// Fixed guide page with no request data; its legend explains the ◎ ○ △ ・ marks and the ● mark
    /// that the summary table uses for void months.
    /// </summary>
    private static void AddUsagePage(IDocumentContainer container, PdfReportContext ctx)
    {
        var p = ctx.Palette;
        container.Page(page =>
        {
            PdfReportComponents.ConfigurePage(page, ctx);
            page.Content().Column(column =>
            {
                PdfReportComponents.AddHeading(column, ctx, "この手帳の使い方");

                column.Item().PaddingTop(14).Text(
                    "この手帳は、1年間の運気の流れをおおまかにつかみ、日々のメモに活かしていただくためのものです。" +
                    "各月のページには、その月の日別の干支・目安の吉凶と、月の十神（節入り基準の月運）から見た" +
                    "過ごし方のヒントを記しています。" +
                    "断定的な吉凶ではなく、無理をしすぎないための目安としてご覧ください。")
                    .FontSize(10.5f)
                    .LineHeight(1.7f);

                column.Item()
                    .PaddingTop(16)
                    .Background(p.Washi)
                    .Border(1)
                    .BorderColor(p.Line)
                    .Padding(12)
                    .Column(box =>
                    {
                        box.Item().Text("表記の見方")
                            .FontSize(11)
                            .SemiBold()
                            .FontColor(p.Navy);
                        box.Item().PaddingTop(6).Text("◎ 最良の目安　○ 良い目安　△ 要注意（現状維持・見直しに向く日）　・ 平常の日")
                            .FontSize(9.6f);
                        box.Item().PaddingTop(4).Text("● ご本人の空亡（旬空）日・月（新規の決断・契約は控えめに）")
                            .FontSize(9.6f);
                    });

                column.Item().PaddingTop(16).Text(
                    "各ページ下段には、メモ欄を設けています。予定や気づきを書き込んでご活用ください。")
                    .FontSize(10)
                    .FontColor(p.SubInk);
            });
            PdfReportComponents.AddFooter(page, ctx);
        });
    }

    /// <summary>
    /// Year summary: the year pillar with its ten-god and twelve-stage labels, beside the void-year
    /// answer, then a 12-row table built from monthRows. voidLabel comes from the chart profile and
    /// serves as both a caption and the last column heading.
    /// </summary>
    private static void AddYearSummaryPage(
        IDocumentContainer container,
        PdfReportContext ctx,
        KaiunTechoPdfRequest request,
        IReadOnlyList<Core.Domain.MonthlyFortuneRow?> monthRows)
    {
        var p = ctx.Palette;
        var yf = request.YearFortune;
        var voidLabel = request.PersonChart.Profile.VoidLabel;

        container.Page(page =>
        {
            PdfReportComponents.ConfigurePage(page, ctx);
            page.Content().Column(column =>
            {
                PdfReportComponents.AddHeading(column, ctx, $"{request.Year}年の年間サマリー", "年運と、月ごとの運気の流れ");

                column.Item().PaddingTop(10).Row(row =>
                {
                    row.RelativeItem().Column(left =>
                    {
                        left.Item().Text("年運（年柱）").FontSize(10).FontColor(p.SubInk);
                        left.Item().PaddingTop(2).Text(yf.Pillar.Kanji)
                            .FontSize(20).Bold().FontColor(p.Navy);
                        left.Item().PaddingTop(2).Text($"{yf.StemTenGod}／{yf.TwelveStage}")
                            .FontSize(10);
                    });

                    row.RelativeItem().Column(right =>
                    {
                        right.Item().Text($"{voidLabel}の年か").FontSize(10).FontColor(p.SubInk);
                        right.Item().PaddingTop(2)
                            .Text(yf.IsVoidYear ? "該当あり" : "なし")
                            .FontSize(20).Bold()
                            .FontColor(yf.IsVoidYear ? p.Enji : p.Navy);
                        // The note appears only for a void year with non-blank text; otherwise the
                        // right column ends after the answer.
                        if (yf.IsVoidYear && !string.IsNullOrWhiteSpace(yf.Note))
                        {
                            right.Item().PaddingTop(2).Text(yf.Note)
                                .FontSize(9.5f).FontColor(p.SubInk);
                        }
                    });
                });

                column.Item().PaddingTop(18).Text("月運一覧（節入り基準）")
                    .FontSize(11).SemiBold().FontColor(p.Navy);

                column.Item().PaddingTop(6).Table(table =>
                {
                    // Four fixed widths plus one relative column that takes the remaining width.
                    // The header and each month below must add exactly five cells, in this order,
                    // for the rows to stay aligned.
                    table.ColumnsDefinition(cols =>
                    {
                        cols.ConstantColumn(50);
                        cols.ConstantColumn(90);
                        cols.ConstantColumn(70);
                        cols.ConstantColumn(90);
                        cols.RelativeColumn();
                    });

                    table.Header(header =>
                    {
                        foreach (var h in new[] { "月", "節気", "干支", "十神", voidLabel })
                        {
                            header.Cell()
                                .Background(p.Navy)
                                .Padding(5)
                                .Text(h)
                                .FontSize(9)
                                .SemiBold()
                                .FontColor(QuestPDF.Helpers.Colors.White);
                        }
                    });

                    for (var m = 1; m <= 12; m++)
                    {
                        var row = monthRows[m - 1];
                        // A month counts as void when its branch is among the chart's void
                        // branches; a null row is never void.
                        var isVoid = row is not null && Sexagenary.IsVoidBranch(request.PersonChart.VoidBranches, row.Pillar.Branch);
                        // Void shading takes priority over striping. Otherwise even months get
                        // Washi and odd months white: February (2 % 2 == 0) is Washi, March is
                        // white.
                        var rowBg = isVoid ? "#F2DEE0" : (m % 2 == 0 ? p.Washi : "#FFFFFF");

                        table.Cell().Background(rowBg).BorderBottom(0.7f).BorderColor(p.Line).Padding(5)
                            .Text($"{m}月").FontSize(9.4f);
                        table.Cell().Background(rowBg).BorderBottom(0.7f).BorderColor(p.Line).Padding(5)
                            .Text(row?.TermLabel ?? "—").FontSize(9.0f);
                        table.Cell().Background(rowBg).BorderBottom(0.7f).BorderColor(p.Line).Padding(5)
                            .Text(row?.Pillar.Kanji ?? "—").FontSize(9.6f).SemiBold().FontColor(p.Navy);
                        table.Cell().Background(rowBg).BorderBottom(0.7f).BorderColor(p.Line).Padding(5)
                            .Text(row?.StemTenGod ?? "—").FontSize(9.0f);
                        // The cell is still added when empty, so the next month's cells start in
                        // the first column.
                        table.Cell().Background(rowBg).BorderBottom(0.7f).BorderColor(p.Line).Padding(5)
                            .Text(isVoid ? "●" : "").FontSize(9.0f).FontColor(p.Enji);
                    }
                });
            });
            PdfReportComponents.AddFooter(page, ctx);
        });
    }

    /// <summary>
    /// One month page. month is null when no fortune row was found for that calendar month, and the
    /// page then shows placeholders instead of failing.
    /// </summary>
    private static void AddMonthPage(
        IDocumentContainer container,
        PdfReportContext ctx,
        KaiunTechoPdfRequest request,
        Core.Domain.MonthlyFortuneRow? month,
        int monthIndex,
        string? calendarSvg)
    {
        var p = ctx.Palette;
        // Computed once outside the page lambda because the void answer, its colour and the hint
        // text all depend on it.
        var isVoidMonth = month is not null && Sexagenary.IsVoidBranch(request.PersonChart.VoidBranches, month.Pillar.Branch);

        container.Page(page =>
        {
            PdfReportComponents.ConfigurePage(page, ctx);
            page.Content().Column(column =>
            {
                PdfReportComponents.AddHeading(column, ctx, $"{monthIndex}月", month is null ? "月運データなし" : $"{month.TermLabel}　{month.Pillar.Kanji}");

                if (calendarSvg is not null)
                {
                    column.Item()
                        .PaddingTop(8)
                        .Background(p.Washi)
                        .Border(1)
                        .BorderColor(p.Line)
                        .Padding(8)
                        .Svg(calendarSvg);
                }

                column.Item().PaddingTop(12).Row(row =>
                {
                    row.RelativeItem().Column(left =>
                    {
                        left.Item().Text("この月の十神").FontSize(9.5f).FontColor(p.SubInk);
                        left.Item().PaddingTop(2)
                            .Text(month?.StemTenGod ?? "—")
                            .FontSize(13).Bold().FontColor(p.Navy);
                    });

                    row.RelativeItem().Column(right =>
                    {
                        right.Item().Text($"{request.PersonChart.Profile.VoidLabel}の月か")
                            .FontSize(9.5f).FontColor(p.SubInk);
                        right.Item().PaddingTop(2)
                            .Text(isVoidMonth ? "該当あり" : "なし")
                            .FontSize(13).Bold()
                            .FontColor(isVoidMonth ? p.Enji : p.Navy);
                    });
                });

                // The hint is written only when data exists, since BuildMonthlyNote reads fields
                // of a non-null row.
                if (month is not null)
                {
                    column.Item().PaddingTop(10).Text("この月の過ごし方のヒント")
                        .FontSize(10.5f).SemiBold().FontColor(p.Navy);
                    column.Item().PaddingTop(4).Text(BuildMonthlyNote(request.PersonChart, month, isVoidMonth))
                        .FontSize(9.6f).LineHeight(1.6f);
                }

                column.Item().PaddingTop(14).Text("メモ")
                    .FontSize(10).SemiBold().FontColor(p.Navy);

                // Empty text with a fixed height reserves a 90-point writing box that prints
                // blank.
                column.Item().PaddingTop(4)
                    .Border(1)
                    .BorderColor(p.Line)
                    .Height(90)
                    .Padding(6)
                    .Text(string.Empty)
                    .FontSize(9);
            });

            PdfReportComponents.AddFooter(page, ctx);
        });
    }

    /// <summary>
    /// Builds the hint as "{ten god}（{group}）が巡る月。" followed by that group's reading from
    /// LuckByGroup. An unknown group adds nothing after the full stop instead of throwing. For a
    /// void month, a sentence naming the void label and the chart's group reading is added after a
    /// space.
    /// </summary>
    private static string BuildMonthlyNote(Core.Domain.ChartResult chart, Core.Domain.MonthlyFortuneRow month, bool isVoidMonth)
    {
        var group = Sexagenary.TenGodGroup(month.StemTenGod);
        var luck = ReadingMaster.LuckByGroup.TryGetValue(group, out var text) ? text : "";
        var baseText = $"{month.StemTenGod}（{group}）が巡る月。{luck}";
        if (isVoidMonth)
        {
            baseText += $" この月は{chart.Profile.VoidLabel}のめぐりでもあります。{chart.VoidFortuneGuide.GroupReading}";
        }

        return baseText;
    }

    /// <summary>
    /// Closing page: a 420-point blank note box, then the branding disclaimer, followed on a new
    /// line by a fixed notice asking readers not to copy the contents.
    /// </summary>
    private static void AddClosingPage(IDocumentContainer container, PdfReportContext ctx, KaiunTechoPdfRequest request)
    {
        var p = ctx.Palette;
        container.Page(page =>
        {
            PdfReportComponents.ConfigurePage(page, ctx);
            page.Content().Column(column =>
            {
                PdfReportComponents.AddHeading(column, ctx, "巻末メモ");
                column.Item().PaddingTop(10)
                    .Border(1)
                    .BorderColor(p.Line)
                    .Height(420)
                    .Padding(10)
                    .Text(string.Empty)
                    .FontSize(10);

                column.Item().PaddingTop(16).Text("免責事項")
                    .FontSize(11).SemiBold().FontColor(p.Enji);
                column.Item().PaddingTop(4).Text(
                    ctx.Profile.Disclaimer + "\n" +
                    "・本書の内容を許可なく複製・転載することはご遠慮ください。")
                    .FontSize(9.5f).LineHeight(1.6f);
            });

            PdfReportComponents.AddFooter(page, ctx);
        });
    }
}
