/*
 * Writes the mail reading pack as a letter-style PDF: the addressee, the greeting, the draft body
 * with its 【見出し】 lines set as headings, the closing and the disclaimer last. The greeting,
 * closing and disclaimer arrive with their placeholders already filled. One page call flows over
 * as many sheets as the body needs; with SaveAlsoJson the same contents go to a sibling .json.
 */
using System.Text.Json;
using FortuneKit.Pdf;
using ShichuSuimeiPro.Application.Operations;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;

namespace ShichuSuimeiPro.Pdf;

/// <summary>
/// メール鑑定パックの送付用PDFエクスポーター。
/// </summary>
public sealed class MailReadingPdfExporter : IMailReadingPdfExporter
{
    /// <summary>
    /// Family name the bundled Mincho files are registered under; the same constant goes to
    /// PdfFonts.EnsureRegistered and to PdfReportContext, so the text styles resolve to these
    /// files.
    /// </summary>
    private const string FontName = "ShichuMincho";

    /// <summary>
    /// Three weights of one face, looked up in resources/fonts under the application's base
    /// directory.
    /// </summary>
    private static readonly string[] BundledFontFiles =
    [
        "ShipporiMincho-Medium.ttf",
        "ShipporiMincho-SemiBold.ttf",
        "ShipporiMincho-Bold.ttf"
    ];

    /// <inheritdoc />
    public MailReadingPdfResult Export(MailReadingPdfRequest request)
    {
        // Whitespace-only values count as missing, and all three checks run before any directory
        // or file is created; greeting, closing and disclaimer are not checked.
        if (string.IsNullOrWhiteSpace(request.CustomerName))
        {
            throw new ArgumentException("Customer name is required.", nameof(request));
        }

        if (string.IsNullOrWhiteSpace(request.OutputDirectory))
        {
            throw new ArgumentException("Output directory is required.", nameof(request));
        }

        if (string.IsNullOrWhiteSpace(request.BodyText))
        {
            throw new ArgumentException("Body text is required.", nameof(request));
        }

        Directory.CreateDirectory(request.OutputDirectory);
        // Registration comes before GeneratePdf so the font name is known when the text is laid
        // out.
        PdfFonts.EnsureRegistered(FontName, Path.Combine(AppContext.BaseDirectory, "resources", "fonts"), BundledFontFiles);
        // The trial flag is fixed to false and the theme id is empty here, whatever else the
        // request carries; only the profile comes from the request, falling back to the default
        // brand.
        var ctx = new PdfReportContext(
            request.Profile ?? ShichuBranding.DefaultProfile,
            false,
            FontName,
            ShichuPremiumDesignThemes.Resolve(""),
            TrialBadgeLabel: "体験版　SAMPLE",
            TrialSubtitlePrefix: "【体験版・SAMPLE】 ");
        var p = ctx.Palette;

        var document = Document.Create(container => container.Page(page =>
        {
            PdfReportComponents.ConfigurePage(page, ctx);
            page.Content().Column(column =>
            {
                // 宛名はあいさつ文（テンプレート）の頭に入るため、副題にだけ添える。
                PdfReportComponents.AddHeading(column, ctx, "メール鑑定",
                    $"{request.CustomerName}　様　ご相談：{request.ConsultationCategory}　目安 {request.TargetCharCount}字　{ctx.Profile.Brand}");
                column.Item().PaddingTop(14).Text(request.Greeting).FontSize(10.5f).LineHeight(1.7f);

                // CRLF is folded to LF before splitting, and blank or whitespace-only lines are
                // dropped, so space between paragraphs comes from padding rather than empty lines:
                // "【総運】\r\n\r\n本文" gives one heading and one paragraph.
                foreach (var line in request.BodyText.Replace("\r\n", "\n").Split('\n').Where(l => !string.IsNullOrWhiteSpace(l)))
                {
                    // 【見出し】の行は見出しとして、ほかは段落として置く。
                    if (line.StartsWith('【'))
                    {
                        // The 【 test runs on the untrimmed line, so a line indented with spaces
                        // before 【 is set as a paragraph; Trim only changes the printed text.
                        column.Item().PaddingTop(12).Text(line.Trim()).FontSize(11.5f).SemiBold().FontColor(p.Navy);
                    }
                    else
                    {
                        column.Item().PaddingTop(4).Text(line.Trim()).FontSize(10.5f).LineHeight(1.7f);
                    }
                }

                column.Item().PaddingTop(14).Text(request.Closing).FontSize(10.5f).LineHeight(1.7f);
                column.Item().PaddingTop(16).Text("免責事項").FontSize(11).SemiBold().FontColor(p.Enji);
                // The disclaimer is printed as given, in the smallest type and the subdued ink.
                column.Item().PaddingTop(4).Text(request.Disclaimer).FontSize(8.4f).LineHeight(1.6f).FontColor(p.SubInk);
            });
            PdfReportComponents.AddFooter(page, ctx);
        }));

        // The name carries local time to the second, and MakeSafeFileName receives the whole
        // string, customer name and category included.
        var fileName = PdfReportComponents.MakeSafeFileName(
            $"{request.CustomerName}_{DateTime.Now:yyyyMMdd_HHmmss}_メール鑑定_{request.ConsultationCategory}.pdf");
        var filePath = Path.Combine(request.OutputDirectory, fileName);
        document.GeneratePdf(filePath);

        if (request.SaveAlsoJson)
        {
            // ChangeExtension turns the .pdf path into a sibling .json of the same name. CharCount
            // drops only CR and LF, so spaces count: "あい\r\nう" gives 3, and it is set beside
            // TargetCharCount.
            File.WriteAllText(Path.ChangeExtension(filePath, ".json"), JsonSerializer.Serialize(new
            {
                request.CustomerName,
                request.ConsultationCategory,
                request.TargetCharCount,
                CharCount = request.BodyText.Count(c => c != '\n' && c != '\r'),
                request.Greeting,
                request.BodyText,
                request.Closing,
                request.Disclaimer,
            }, new JsonSerializerOptions { WriteIndented = true }));
        }

        // The page count is read back from the written file rather than tracked during layout.
        return new MailReadingPdfResult(filePath, PdfPageCounter.Count(filePath), "メール鑑定PDFを作成しました。");
    }
}
