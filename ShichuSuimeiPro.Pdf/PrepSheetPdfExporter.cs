/*
 * Writes the preparation sheet for one day: one block per appointment in time order, each with
 * the customer, the theme, any warning, the chart summary, the last session, the latest cockpit
 * note and a blank memo box. A block is kept whole on one sheet. A day without appointments still
 * gives a one-page sheet saying so.
 */
using FortuneKit.Pdf;
using ShichuSuimeiPro.Application.Operations;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;

namespace ShichuSuimeiPro.Pdf;

/// <summary>
/// 鑑定準備シートPDFエクスポーター。
/// </summary>
public sealed class PrepSheetPdfExporter : IPrepSheetPdfExporter
{
    private const string FontName = "ShichuMincho";

    /// <summary>
    /// Three weights, looked up under resources/fonts in the base directory.
    /// </summary>
    private static readonly string[] BundledFontFiles =
    [
        "ShipporiMincho-Medium.ttf",
        "ShipporiMincho-SemiBold.ttf",
        "ShipporiMincho-Bold.ttf"
    ];

    /// <inheritdoc />
    public PrepSheetPdfResult Export(PrepSheetPdfRequest request)
    {
        // Only the output directory is checked; an empty entry list is allowed and handled below.
        if (string.IsNullOrWhiteSpace(request.OutputDirectory))
        {
            throw new ArgumentException("Output directory is required.", nameof(request));
        }

        Directory.CreateDirectory(request.OutputDirectory);
        PdfFonts.EnsureRegistered(FontName, Path.Combine(AppContext.BaseDirectory, "resources", "fonts"), BundledFontFiles);
        // Branding is always the default profile, non-trial, with an empty theme id; nothing in
        // the request changes it.
        var ctx = new PdfReportContext(
            ShichuBranding.DefaultProfile,
            false,
            FontName,
            ShichuPremiumDesignThemes.Resolve(""),
            TrialBadgeLabel: "体験版　SAMPLE",
            TrialSubtitlePrefix: "【体験版・SAMPLE】 ");
        var p = ctx.Palette;
        // This is ordinal string order, not time order: "09:30" sorts before "10:00", but "9:30"
        // sorts after it because '9' follows '1'. The sorted list feeds the heading count, the
        // blocks and the result message.
        var entries = request.Entries.OrderBy(e => e.TimeText, StringComparer.Ordinal).ToList();

        // A single page call is used, and the blocks flow over as many sheets as they need.
        var document = Document.Create(container => container.Page(page =>
        {
            PdfReportComponents.ConfigurePage(page, ctx);
            page.Content().Column(column =>
            {
                PdfReportComponents.AddHeading(column, ctx, $"{request.TargetDate:yyyy年M月d日} 鑑定準備シート", $"予約 {entries.Count}件");
                if (entries.Count == 0)
                {
                    column.Item().PaddingTop(14).Text("この日の予約はありません。").FontSize(10.5f);
                }

                foreach (var e in entries)
                {
                    column.Item().PaddingTop(14).ShowEntire().Border(1).BorderColor(p.Line).Column(block =>
                    {
                        // Navy band: the time at its natural width, a 14-point gap, then name and
                        // theme in the remaining width.
                        block.Item().Background(p.Navy).Padding(6).Row(row =>
                        {
                            row.AutoItem().Text(e.TimeText).FontSize(12).Bold().FontColor(Colors.White);
                            row.ConstantItem(14);
                            row.RelativeItem().Text($"{e.CustomerName}　様　／　{e.Theme}").FontSize(11).SemiBold().FontColor(Colors.White);
                        });
                        // The warning band appears only when Warning is non-null; an empty string
                        // still prints the band with just "※ ".
                        if (e.Warning is not null)
                        {
                            block.Item().Background("#F2DEE0").Padding(5).Text("※ " + e.Warning).FontSize(9.4f).FontColor(p.Enji);
                        }

                        block.Item().Padding(6).Table(table =>
                        {
                            table.ColumnsDefinition(cols =>
                            {
                                cols.ConstantColumn(90);
                                cols.RelativeColumn();
                            });
                            // Chart lines share one cell, one per line; an empty list prints a
                            // dash so the row is not blank.
                            PdfReportComponents.AddKeyValueRow(table, ctx, "命式の要点", e.ChartLines.Count == 0 ? "—" : string.Join("\n", e.ChartLines));
                            PdfReportComponents.AddKeyValueRow(table, ctx, "前回の鑑定", e.LastSession);
                            PdfReportComponents.AddKeyValueRow(table, ctx, "最新のメモ", e.LatestNote);
                        });
                        block.Item().PaddingLeft(6).Text("当日のメモ").FontSize(9).FontColor(p.SubInk);
                        // A fixed 60-point box, left empty for notes written on the day.
                        block.Item().Padding(6).Border(1).BorderColor(p.Line).Height(60).Text(string.Empty).FontSize(9);
                    });
                }
            });
            PdfReportComponents.AddFooter(page, ctx);
        }));

        // The file name starts with the target date, then the local creation time to the second.
        var filePath = Path.Combine(request.OutputDirectory, PdfReportComponents.MakeSafeFileName(
            $"{request.TargetDate:yyyyMMdd}_{DateTime.Now:yyyyMMdd_HHmmss}_鑑定準備シート.pdf"));
        document.GeneratePdf(filePath);
        // The page count is read from the written file.
        return new PrepSheetPdfResult(
            filePath,
            PdfPageCounter.Count(filePath),
            $"{request.TargetDate:yyyy年M月d日}の鑑定準備シートを作成しました（予約 {entries.Count}件）。");
    }
}
