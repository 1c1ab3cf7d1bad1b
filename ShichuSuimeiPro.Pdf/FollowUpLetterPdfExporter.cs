/*
 * Writes the follow-up centre's "this month's letter" for one customer: the greeting, a box with
 * this month's solar term, pillar and ten god beside the void-year answer, the coming turning
 * points as a table, the closing and the disclaimer. An empty event list still gives a letter,
 * with a line saying no turning point falls in the period.
 */
using FortuneKit.Pdf;
using ShichuSuimeiPro.Application.Operations;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;

namespace ShichuSuimeiPro.Pdf;

/// <summary>
/// フォローセンター「今月のお便り」PDFエクスポーター。
/// </summary>
public sealed class FollowUpLetterPdfExporter : IFollowUpLetterPdfExporter
{
    /// <summary>
    /// Family name used to register the bundled Mincho files and carried in the context for every
    /// text style.
    /// </summary>
    private const string FontName = "ShichuMincho";

    private static readonly string[] BundledFontFiles =
    [
        "ShipporiMincho-Medium.ttf",
        "ShipporiMincho-SemiBold.ttf",
        "ShipporiMincho-Bold.ttf"
    ];

    /// <inheritdoc />
    public FollowUpLetterPdfResult Export(FollowUpLetterPdfRequest request)
    {
        // Both checks run before the folder is created or the fonts are registered, so a rejected
        // request writes nothing.
        if (string.IsNullOrWhiteSpace(request.CustomerName))
        {
            throw new ArgumentException("Customer name is required.", nameof(request));
        }

        if (string.IsNullOrWhiteSpace(request.OutputDirectory))
        {
            throw new ArgumentException("Output directory is required.", nameof(request));
        }

        Directory.CreateDirectory(request.OutputDirectory);
        PdfFonts.EnsureRegistered(FontName, Path.Combine(AppContext.BaseDirectory, "resources", "fonts"), BundledFontFiles);
        // A null DesignThemeId is turned into an empty string before Resolve; a null Profile falls
        // back to ShichuBranding.DefaultProfile.
        var ctx = new PdfReportContext(
            request.Profile ?? ShichuBranding.DefaultProfile,
            request.IsTrial,
            FontName,
            ShichuPremiumDesignThemes.Resolve(request.DesignThemeId ?? ""),
            TrialBadgeLabel: "体験版　SAMPLE",
            TrialSubtitlePrefix: "【体験版・SAMPLE】 ");
        // The palette is read once and shared by the box, the table and the headings below.
        var p = ctx.Palette;

        // Everything sits in one Page whose column flows onto further sheets when it is long,
        // which is why the page count is read back from the file afterwards.
        var document = Document.Create(container => container.Page(page =>
        {
            PdfReportComponents.ConfigurePage(page, ctx);
            page.Content().Column(column =>
            {
                // 宛名はあいさつ文（テンプレート）の頭に入るため、副題にだけ添える。
                PdfReportComponents.AddHeading(column, ctx, "今月のお便り", $"{request.CustomerName}　様　{DateTime.Now:yyyy年M月}　{ctx.Profile.Brand}");
                // The greeting, the closing and the disclaimer are printed exactly as they arrive
                // in the request; nothing here composes them.
                column.Item().PaddingTop(14).Text(request.Greeting).FontSize(10.5f).LineHeight(1.7f);

                column.Item().PaddingTop(14).Background(p.Washi).Border(1).BorderColor(p.Line).Padding(12).Column(box =>
                {
                    box.Item().Text("今月の運気").FontSize(11).SemiBold().FontColor(p.Navy);
                    box.Item().PaddingTop(6).Row(row =>
                    {
                        // Three label/value pairs are laid out as equal-width columns: a small
                        // grey label with a large navy value under it.
                        foreach (var (label, value) in new[] { ("節気", request.ThisMonthTermLabel), ("月の干支", request.ThisMonthPillarKanji), ("月の十神", request.ThisMonthTenGod) })
                        {
                            row.RelativeItem().Column(cell =>
                            {
                                cell.Item().Text(label).FontSize(9.5f).FontColor(p.SubInk);
                                cell.Item().PaddingTop(2).Text(value).FontSize(14).Bold().FontColor(p.Navy);
                            });
                        }
                    });
                    box.Item().PaddingTop(8).Row(row =>
                    {
                        // AutoItem takes only the width of the question text and RelativeItem
                        // takes the rest; the answer is drawn in Enji when the year is void and in
                        // Navy otherwise.
                        row.AutoItem().Text($"今年は{request.VoidLabel}の年か　").FontSize(9.5f).FontColor(p.SubInk);
                        row.RelativeItem().Text(request.ThisYearIsVoid ? "該当あり" : "なし")
                            .FontSize(11).Bold().FontColor(request.ThisYearIsVoid ? p.Enji : p.Navy);
                    });
                });

                column.Item().PaddingTop(14).Text("これからの節目").FontSize(11).SemiBold().FontColor(p.Navy);
                // With no events, a single reassuring line replaces the table, so the letter is
                // still complete.
                if (request.UpcomingEvents.Count == 0)
                {
                    column.Item().PaddingTop(4).Text("この期間に大きな節目はありません。穏やかにお過ごしください。").FontSize(10);
                }
                else
                {
                    column.Item().PaddingTop(6).Table(table =>
                    {
                        table.ColumnsDefinition(cols =>
                        {
                            cols.ConstantColumn(70);
                            cols.ConstantColumn(70);
                            cols.RelativeColumn();
                        });
                        table.Header(header =>
                        {
                            foreach (var h in new[] { "日付", "節目", "内容" })
                            {
                                header.Cell().Background(p.Navy).Padding(5).Text(h).FontSize(9).SemiBold().FontColor(Colors.White);
                            }
                        });
                        // Events are printed in list order without re-sorting. Rows with odd index
                        // get the Washi background, so the second, fourth and later rows are
                        // shaded. Dates are shown without a year.
                        for (var i = 0; i < request.UpcomingEvents.Count; i++)
                        {
                            var e = request.UpcomingEvents[i];
                            var bg = i % 2 == 1 ? p.Washi : "#FFFFFF";
                            table.Cell().Background(bg).BorderBottom(0.7f).BorderColor(p.Line).Padding(5).Text($"{e.Date:M月d日}").FontSize(9.4f);
                            table.Cell().Background(bg).BorderBottom(0.7f).BorderColor(p.Line).Padding(5).Text(e.Kind).FontSize(9.4f).SemiBold().FontColor(p.Navy);
                            // Title and detail share the third cell, joined by a full-width space.
                            table.Cell().Background(bg).BorderBottom(0.7f).BorderColor(p.Line).Padding(5).Text($"{e.Title}　{e.Detail}").FontSize(9.4f);
                        }
                    });
                }

                column.Item().PaddingTop(14).Text(request.Closing).FontSize(10.5f).LineHeight(1.7f);
                column.Item().PaddingTop(16).Text("免責事項").FontSize(11).SemiBold().FontColor(p.Enji);
                // This disclaimer comes from the request, not from the branding profile that the
                // other exporters use.
                column.Item().PaddingTop(4).Text(request.Disclaimer).FontSize(8.4f).LineHeight(1.6f).FontColor(p.SubInk);
            });
            PdfReportComponents.AddFooter(page, ctx);
        }));

        // The customer name and timestamp form the name, and MakeSafeFileName is applied before it
        // is joined to the output folder.
        var filePath = Path.Combine(request.OutputDirectory, PdfReportComponents.MakeSafeFileName(
            $"{request.CustomerName}_{DateTime.Now:yyyyMMdd_HHmmss}_今月のお便り.pdf"));
        document.GeneratePdf(filePath);
        // Length and page count are read from the file just written.
        return new FollowUpLetterPdfResult(
            filePath,
            new FileInfo(filePath).Length,
            PdfPageCounter.Count(filePath),
            DateTimeOffset.Now,
            "今月のお便りを作成しました。");
    }
}
