/*
 * Builds the report for a returning client: what changed since the last check (only when there was
 * one) and which switches lie ahead. The events arrive ready-made (FortuneChangeTimelineBuilder
 * rows); each section lists them grouped by category in the order 大運, 年運, 空亡, 月運, dated
 * within the group. Pages: cover with the counts, the changes, closing. Size and page count are
 * read back from the written file.
 */
using FortuneKit.Pdf;
using static FortuneKit.Pdf.PdfReportComponents;
using ShichuSuimeiPro.Application.Operations;
using ShichuSuimeiPro.Core.Services;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;

namespace ShichuSuimeiPro.Pdf;

/// <summary>
/// リピーター差分レポートPDFエクスポーター。
/// </summary>
public sealed class DiffReportPdfExporter : IDiffReportPdfExporter
{
    /// <summary>
    /// Font family name under which the bundled Shippori Mincho files are registered; the report
    /// context carries it so every page builder uses the same family.
    /// </summary>
    private const string FontName = "ShichuMincho";

    /// <summary>
    /// Font file names looked up in resources/fonts under the application base directory each time
    /// Export runs, before any page is laid out.
    /// </summary>
    private static readonly string[] BundledFontFiles =
    [
        "ShipporiMincho-Medium.ttf",
        "ShipporiMincho-SemiBold.ttf",
        "ShipporiMincho-Bold.ttf"
    ];

    /// <summary>区分の並び（変化の大きいものから）。</summary>
    private static readonly string[] CategoryOrder = ["大運", "年運", "空亡", "月運"];

    /// <inheritdoc />
    public DiffReportPdfResult Export(DiffReportPdfRequest request)
    {
        // Both checks run before any folder or file is touched, so a rejected request leaves the
        // disk unchanged; the customer name is needed for the cover, the closing text and the file
        // name.
        if (string.IsNullOrWhiteSpace(request.CustomerName))
        {
            throw new ArgumentException("Customer name is required.", nameof(request));
        }

        if (string.IsNullOrWhiteSpace(request.OutputDirectory))
        {
            throw new ArgumentException("Output directory is required.", nameof(request));
        }

        // CreateDirectory does nothing when the folder already exists and creates missing parents,
        // and it has to run before GeneratePdf writes into that folder.
        Directory.CreateDirectory(request.OutputDirectory);
        PdfFonts.EnsureRegistered(FontName, Path.Combine(AppContext.BaseDirectory, "resources", "fonts"), BundledFontFiles);

        // A null Profile falls back to ShichuBranding.DefaultProfile; the context bundles profile,
        // trial flag, font, theme palette and trial labels, and is handed to every page builder.
        var ctx = new PdfReportContext(
            request.Profile ?? ShichuBranding.DefaultProfile,
            request.IsTrial,
            FontName,
            ShichuPremiumDesignThemes.Resolve(request.DesignThemeId),
            TrialBadgeLabel: "体験版　SAMPLE",
            TrialSubtitlePrefix: "【体験版・SAMPLE】 ");

        // Events since the last check count only when there was a previous check.
        var since = request.HasPreviousCheck ? request.SinceLastCheckEvents : [];

        // The pages are added in the order cover, changes, closing; the changes page can flow over
        // several sheets when the tables are long, so the document is not fixed at three pages.
        var document = Document.Create(container =>
        {
            AddCoverPage(container, ctx, request, since);
            AddChangesPage(container, ctx, request, since);
            AddClosingPage(container, ctx, request);
        });

        // The customer name and a timestamp down to the second make up the name, and the whole
        // name goes through MakeSafeFileName before it is joined to the folder.
        var filePath = Path.Combine(request.OutputDirectory, MakeSafeFileName(
            $"{request.CustomerName}_{DateTime.Now:yyyyMMdd_HHmmss}_リピーター差分レポート.pdf"));
        document.GeneratePdf(filePath);

        // The page count and the byte length are both read from the file after GeneratePdf
        // returns, so they describe what was actually written.
        var pageCount = PdfPageCounter.Count(filePath);
        // The counts in the message use the filtered since list, so a first visit reports 0
        // changes since last time even when SinceLastCheckEvents holds items.
        return new DiffReportPdfResult(
            filePath,
            new FileInfo(filePath).Length,
            pageCount,
            DateTimeOffset.Now,
            $"リピーター差分レポートを作成しました（前回から {since.Count} 件・今後 {request.UpcomingEvents.Count} 件）。");
    }

    /// <summary>
    /// Cover: title, customer name, a gold rule and a key/value summary table.
    /// </summary>
    private static void AddCoverPage(IDocumentContainer container, PdfReportContext ctx,
        DiffReportPdfRequest request, IReadOnlyList<ChangeEvent> since)
    {
        var p = ctx.Palette;
        container.Page(page =>
        {
            ConfigurePage(page, ctx);
            page.Content().Column(column =>
            {
                // The subtitle date is ToDate, the date of this check, not the creation date shown
                // lower down.
                AddHeading(column, ctx, "リピーター差分レポート", $"{request.ToDate:yyyy年M月d日}　{ctx.Profile.Brand}");

                column.Item().PaddingTop(34).AlignCenter()
                    .Text($"{request.CustomerName}　様").FontSize(20).Bold().FontColor(p.Navy);
                column.Item().PaddingTop(24).AlignCenter().Width(220)
                    .LineHorizontal(0.8f).LineColor(p.Gold);

                column.Item().PaddingTop(18).Table(table =>
                {
                    table.ColumnsDefinition(columns =>
                    {
                        columns.ConstantColumn(160);
                        columns.RelativeColumn();
                    });
                    // On a first visit the date row reads なし（初回） and the count row below is
                    // skipped, so the table has three rows instead of four.
                    AddKeyValueRow(table, ctx, "前回の鑑定日",
                        request.HasPreviousCheck ? $"{request.FromDate:yyyy年M月d日}" : "なし（初回）");
                    if (request.HasPreviousCheck)
                    {
                        AddKeyValueRow(table, ctx, "前回からの切り替わり", $"{since.Count} 件");
                    }
                    AddKeyValueRow(table, ctx, "今後の切り替わり", $"{request.UpcomingEvents.Count} 件");
                    // The creation date is read from the clock while the page is built, separately
                    // from ToDate and from the file-name timestamp.
                    AddKeyValueRow(table, ctx, "作成日", $"{DateTime.Now:yyyy年M月d日}");
                });
            });
            AddFooter(page, ctx);
        });
    }

    private static void AddChangesPage(IDocumentContainer container, PdfReportContext ctx,
        DiffReportPdfRequest request, IReadOnlyList<ChangeEvent> since)
    {
        var p = ctx.Palette;
        container.Page(page =>
        {
            ConfigurePage(page, ctx);
            page.Content().Column(column =>
            {
                // With no previous check the changes table is replaced by a short note; the
                // upcoming section below is printed in both cases.
                if (request.HasPreviousCheck)
                {
                    AddHeading(column, ctx, $"前回（{request.FromDate:yyyy年M月d日}）から今日までの変化");
                    // The empty text is printed by AddEventTable in place of a table when the list
                    // has no events.
                    AddEventTable(column, ctx, since, "前回から今日までに、大運・年運・月運の切り替わりはありません。");
                }
                else
                {
                    AddHeading(column, ctx, "初回のご鑑定");
                    column.Item().PaddingTop(8)
                        .Text("前回の鑑定日の記録がないため、今日からの切り替わりのみを記載しています。")
                        .FontSize(9.6f).FontColor(p.SubInk);
                }

                // Upcoming events sit in their own nested column with a 22pt gap, so their heading
                // and table stay together under the changes section.
                column.Item().PaddingTop(22).Column(upcoming =>
                {
                    AddHeading(upcoming, ctx, "今後の切り替わり", $"{request.ToDate:yyyy年M月d日}以降");
                    AddEventTable(upcoming, ctx, request.UpcomingEvents, "この期間に、大運・年運・月運の切り替わりはありません。");
                });
            });
            AddFooter(page, ctx);
        });
    }

    /// <summary>
    /// One table with a band row per category, then that category's events by date.
    /// </summary>
    private static void AddEventTable(ColumnDescriptor column, PdfReportContext ctx, IReadOnlyList<ChangeEvent> events, string emptyText)
    {
        var p = ctx.Palette;
        // An empty list returns before grouping, so a table consisting only of a header is never
        // drawn.
        if (events.Count == 0)
        {
            column.Item().PaddingTop(8).Text(emptyText).FontSize(10);
            return;
        }

        // OrderBy is stable, so events inside a group keep their incoming order until the date
        // sort below. A category missing from CategoryOrder gets index -1 and sorts ahead of 大運.
        // Example: categories arriving as 月運, 大運, 年運 come out as 大運, 年運, 月運.
        var groups = events
            .GroupBy(e => e.Category)
            .OrderBy(g => Array.IndexOf(CategoryOrder, g.Key))
            .ToList();

        column.Item().PaddingTop(8).Table(table =>
        {
            table.ColumnsDefinition(columns =>
            {
                columns.ConstantColumn(84);
                columns.RelativeColumn(1.2f);
                columns.RelativeColumn(1.4f);
            });
            table.Header(header =>
            {
                foreach (var h in new[] { "日付", "切り替わり", "内容" })
                {
                    header.Cell().Background(p.Navy).Padding(5)
                        .Text(h).FontSize(9).SemiBold().FontColor(Colors.White);
                }
            });

            foreach (var group in groups)
            {
                // The band cell spans all three columns, and each event then adds exactly three
                // cells, so every row stays aligned under the header.
                table.Cell().ColumnSpan(3).Background(p.Washi).BorderBottom(0.7f).BorderColor(p.Line).Padding(4)
                    .Text(group.Key).FontSize(9.4f).SemiBold().FontColor(p.Enji);
                // Dates are sorted only within a group, so across the whole table the dates run in
                // order once per category.
                foreach (var e in group.OrderBy(e => e.Date))
                {
                    table.Cell().BorderBottom(0.7f).BorderColor(p.Line).Padding(4)
                        .Text($"{e.Date:yyyy/M/d}").FontSize(8.8f);
                    table.Cell().BorderBottom(0.7f).BorderColor(p.Line).Padding(4)
                        .Text(e.Title).FontSize(8.8f).SemiBold().FontColor(p.Navy);
                    table.Cell().BorderBottom(0.7f).BorderColor(p.Line).Padding(4)
                        .Text(e.Detail).FontSize(8.4f);
                }
            }
        });
    }

    /// <summary>
    /// Closing page: usage note with the customer name, then the profile disclaimer with a fixed
    /// line against copying.
    /// </summary>
    private static void AddClosingPage(IDocumentContainer container, PdfReportContext ctx, DiffReportPdfRequest request)
    {
        var p = ctx.Palette;
        container.Page(page =>
        {
            ConfigurePage(page, ctx);
            page.Content().Column(column =>
            {
                AddHeading(column, ctx, "ご利用にあたって");
                column.Item().PaddingTop(12)
                    .Text($"本レポートは、{request.CustomerName} 様の大運・年運・月運の切り替わりを日付順にまとめたものです。" +
                          "切り替わりの前後は流れが変わりやすい時期の目安としてご覧ください。")
                    .FontSize(10.5f).LineHeight(1.65f);
                column.Item().PaddingTop(18).Text("免責事項").FontSize(11).SemiBold().FontColor(p.Enji);
                column.Item().PaddingTop(4)
                    .Text(ctx.Profile.Disclaimer + "\n・本書の内容を許可なく複製・転載することはご遠慮ください。")
                    .FontSize(9.5f).LineHeight(1.6f);
            });
            AddFooter(page, ctx);
        });
    }
}
