/*
 * Builds the purpose-based day selection report. Export checks the request, scans the days from
 * FromDate with TakujitsuScanner (which clamps the span to 1-93 days), and adds a cover with the
 * mark counts, a table of every scanned day, the reasons for each ◎ day, and a closing page. The
 * purpose is a label only: every purpose is scanned the same way. Size and page count are read back
 * from the written file.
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
/// 目的別択日レポートPDFエクスポーター。
/// </summary>
public sealed class TakujitsuReportPdfExporter : ITakujitsuReportPdfExporter
{
    /// <summary>
    /// Same family name as the other exporters; it is passed to registration and to the context.
    /// </summary>
    private const string FontName = "ShichuMincho";

    private static readonly string[] BundledFontFiles =
    [
        "ShipporiMincho-Medium.ttf",
        "ShipporiMincho-SemiBold.ttf",
        "ShipporiMincho-Bold.ttf"
    ];

    /// <summary>
    /// Indexed by (int)DayOfWeek, with Sunday as 0.
    /// </summary>
    private static readonly string[] WeekNames = ["日", "月", "火", "水", "木", "金", "土"];

    /// <inheritdoc />
    public TakujitsuReportPdfResult Export(TakujitsuReportPdfRequest request)
    {
        // Customer name and output directory are required; the purpose is not checked and goes
        // into labels and the file name as given.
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

        // Profile, trial state and theme all come from the request, with the profile falling back
        // to the default brand.
        var ctx = new PdfReportContext(
            request.Profile ?? ShichuBranding.DefaultProfile,
            request.IsTrial,
            FontName,
            ShichuPremiumDesignThemes.Resolve(request.DesignThemeId),
            TrialBadgeLabel: "体験版　SAMPLE",
            TrialSubtitlePrefix: "【体験版・SAMPLE】 ");

        // Candidates are used as returned; the cover, the day table and the result message all
        // count this same list.
        var candidates = TakujitsuScanner.Scan(request.Chart, request.FromDate, request.Days);
        // Only the exact "◎" mark counts as best; this list drives the reasons page and the ◎
        // figure in the result message.
        var best = candidates.Where(c => c.Mark == "◎").ToList();

        // Four page calls in order, each starting on a new sheet; the day table and the ◎ section
        // flow over extra sheets when long.
        var document = Document.Create(container =>
        {
            AddCoverPage(container, ctx, request, candidates);
            AddDayTablePage(container, ctx, request, candidates);
            AddBestDaysPage(container, ctx, request, best);
            AddClosingPage(container, ctx, request);
        });

        // The file name is the customer, local time to the second, the report name and the
        // purpose, passed whole through MakeSafeFileName.
        var filePath = Path.Combine(request.OutputDirectory, MakeSafeFileName(
            $"{request.CustomerName}_{DateTime.Now:yyyyMMdd_HHmmss}_目的別択日レポート_{request.Purpose}.pdf"));
        document.GeneratePdf(filePath);

        // Size and page count are read back after GeneratePdf.
        var pageCount = PdfPageCounter.Count(filePath);
        return new TakujitsuReportPdfResult(
            filePath,
            new FileInfo(filePath).Length,
            pageCount,
            DateTimeOffset.Now,
            $"「{request.Purpose}」の択日レポートを作成しました（{candidates.Count}日中 ◎ {best.Count}日）。");
    }

    /// <summary>印ごとの色（鑑定書の凡例と同じ）。</summary>
    private static string MarkColor(string mark) => mark switch
    {
        "◎" => "#1F9D57",
        "○" => "#2F77C7",
        "△" => "#D8943B",
        _ => "#6B7280",
    };

    /// <summary>
    /// Cover: the name, the period, a count for each of the three marks and a legend in the mark
    /// colours.
    /// </summary>
    private static void AddCoverPage(IDocumentContainer container, PdfReportContext ctx,
        TakujitsuReportPdfRequest request, IReadOnlyList<TakujitsuCandidate> candidates)
    {
        var p = ctx.Palette;
        // [^1] needs a non-empty list, so this relies on the scan yielding at least one day.
        var last = candidates[^1].Date;
        container.Page(page =>
        {
            ConfigurePage(page, ctx);
            page.Content().Column(column =>
            {
                AddHeading(column, ctx, "目的別択日レポート", $"{request.Purpose}　{ctx.Profile.Brand}");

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
                    AddKeyValueRow(table, ctx, "目的", request.Purpose);
                    // The period runs from the requested start to the last scanned day and shows
                    // candidates.Count, so a span clamped by the scanner is shown as actually
                    // scanned: Days = 120 shows 93 days.
                    AddKeyValueRow(table, ctx, "期間",
                        $"{request.FromDate:yyyy年M月d日}〜{last:yyyy年M月d日}（{candidates.Count}日間）");
                    // Only the three named marks are counted; days with any other mark appear only
                    // in the table, so 30 days with 4 ◎, 10 ○ and 6 △ leave 10 uncounted here.
                    foreach (var mark in new[] { "◎", "○", "△" })
                    {
                        AddKeyValueRow(table, ctx, mark + " の日", $"{candidates.Count(c => c.Mark == mark)} 日");
                    }
                    AddKeyValueRow(table, ctx, "作成日", $"{DateTime.Now:yyyy年M月d日}");
                });

                column.Item().PaddingTop(16).Background(p.Washi).Border(1).BorderColor(p.Line).Padding(12)
                    .Text("各日の干支と命式との合・冲、用神・忌神の巡り、" + request.Chart.Profile.VoidLabel +
                          "を突き合わせ、日ごとの目安を印で示しました。◎ の日には選んだ理由を後のページに記しています。")
                    .FontSize(9.6f).LineHeight(1.65f);

                // The legend spells out the three marks in the same colours MarkColor gives the
                // table and the ◎ headlines.
                column.Item().PaddingTop(12).Row(row =>
                {
                    row.AutoItem().Text("◎ 最良").FontSize(9.5f).FontColor(MarkColor("◎"));
                    row.ConstantItem(14);
                    row.AutoItem().Text("○ 良").FontSize(9.5f).FontColor(MarkColor("○"));
                    row.ConstantItem(14);
                    row.AutoItem().Text("△ 要注意").FontSize(9.5f).FontColor(MarkColor("△"));
                });
            });
            AddFooter(page, ctx);
        });
    }

    /// <summary>
    /// Every scanned day in date order; a long span flows over further sheets with the header
    /// repeated.
    /// </summary>
    private static void AddDayTablePage(IDocumentContainer container, PdfReportContext ctx,
        TakujitsuReportPdfRequest request, IReadOnlyList<TakujitsuCandidate> candidates)
    {
        var p = ctx.Palette;
        container.Page(page =>
        {
            ConfigurePage(page, ctx);
            page.Content().Column(column =>
            {
                AddHeading(column, ctx, "日別一覧", $"{request.Purpose}の目安");
                column.Item().PaddingTop(6).Table(table =>
                {
                    // Three fixed columns take 92+56+30 = 178 points; the headline takes the rest.
                    table.ColumnsDefinition(columns =>
                    {
                        columns.ConstantColumn(92); // 日付
                        columns.ConstantColumn(56); // 日干支
                        columns.ConstantColumn(30); // 印
                        columns.RelativeColumn();   // 見出し
                    });
                    // The header is repeated on each sheet the table spans.
                    table.Header(header =>
                    {
                        foreach (var h in new[] { "日付", "日干支", "印", "見出し" })
                        {
                            header.Cell().Background(p.Navy).Padding(5)
                                .Text(h).FontSize(9).SemiBold().FontColor(Colors.White);
                        }
                    });

                    // Four cells per candidate in column order; if a row adds more or fewer than
                    // four cells, every later row shifts.
                    for (var i = 0; i < candidates.Count; i++)
                    {
                        var c = candidates[i];
                        // Plain striping with no mark-based fill: i = 1, 3, 5 get the washi tint.
                        var bg = i % 2 == 1 ? p.Washi : "#FFFFFF";
                        // The date is printed without the year, followed by the weekday in
                        // parentheses, as M月d日（曜）.
                        table.Cell().Background(bg).BorderBottom(0.7f).BorderColor(p.Line).Padding(4)
                            .Text($"{c.Date:M月d日}（{WeekNames[(int)c.Date.DayOfWeek]}）").FontSize(8.8f);
                        table.Cell().Background(bg).BorderBottom(0.7f).BorderColor(p.Line).Padding(4)
                            .Text(c.Kanji).FontSize(9).SemiBold().FontColor(p.Navy);
                        // The mark colour comes from MarkColor; unknown marks fall to the grey
                        // default.
                        table.Cell().Background(bg).BorderBottom(0.7f).BorderColor(p.Line).Padding(4)
                            .Text(c.Mark).FontSize(10).Bold().FontColor(MarkColor(c.Mark));
                        table.Cell().Background(bg).BorderBottom(0.7f).BorderColor(p.Line).Padding(4)
                            .Text(c.Headline).FontSize(8.6f);
                    }
                });
            });
            AddFooter(page, ctx);
        });
    }

    /// <summary>
    /// One block per ◎ day with its reasons; a block is never split over two sheets.
    /// </summary>
    private static void AddBestDaysPage(IDocumentContainer container, PdfReportContext ctx,
        TakujitsuReportPdfRequest request, IReadOnlyList<TakujitsuCandidate> best)
    {
        var p = ctx.Palette;
        container.Page(page =>
        {
            ConfigurePage(page, ctx);
            page.Content().Column(column =>
            {
                AddHeading(column, ctx, "◎ の日とその理由", $"{request.Purpose}に向く日");
                // When there is no ◎ day, this note stands in for the blocks and points to ○ days
                // instead.
                if (best.Count == 0)
                {
                    column.Item().PaddingTop(14)
                        .Text("この期間に ◎ の日はありません。○ の日から、予定に合う日をお選びください。").FontSize(10);
                }

                foreach (var c in best)
                {
                    // The padding above sits outside the block's background and border, and
                    // ShowEntire keeps each ◎ block together on one sheet.
                    column.Item().PaddingTop(10).ShowEntire().Background(p.Washi).Border(0.8f).BorderColor(p.Line)
                        .Padding(10).Column(box =>
                        {
                            box.Item().Text($"{c.Date:yyyy年M月d日}（{WeekNames[(int)c.Date.DayOfWeek]}）　{c.Kanji}")
                                .FontSize(11).SemiBold().FontColor(p.Navy);
                            // The headline takes the mark colour, which here is the ◎ green, since
                            // best holds only ◎ days.
                            box.Item().PaddingTop(3).Text(c.Headline).FontSize(9.8f).FontColor(MarkColor(c.Mark));
                            // Each reason becomes a bullet line; a day with no reasons shows only
                            // the date line and the headline.
                            foreach (var reason in c.Reasons)
                            {
                                box.Item().PaddingTop(2).Text("・" + reason).FontSize(9.2f);
                            }
                        });
                }
            });
            AddFooter(page, ctx);
        });
    }

    /// <summary>
    /// Closing page: the usage note naming customer and purpose, then the profile disclaimer with
    /// the fixed no-copying line.
    /// </summary>
    private static void AddClosingPage(IDocumentContainer container, PdfReportContext ctx, TakujitsuReportPdfRequest request)
    {
        var p = ctx.Palette;
        container.Page(page =>
        {
            ConfigurePage(page, ctx);
            page.Content().Column(column =>
            {
                AddHeading(column, ctx, "ご利用にあたって");
                column.Item().PaddingTop(12)
                    .Text($"本レポートは、{request.CustomerName} 様の命式と各日の干支との関係から、「{request.Purpose}」の日取りの目安を示したものです。" +
                          "吉凶を断定するものではありません。ご都合や周囲の状況とあわせてお選びください。")
                    .FontSize(10.5f).LineHeight(1.65f);
                column.Item().PaddingTop(18).Text("免責事項").FontSize(11).SemiBold().FontColor(p.Enji);
                // The newline puts the no-copying line on its own line under the profile
                // disclaimer.
                column.Item().PaddingTop(4)
                    .Text(ctx.Profile.Disclaimer + "\n・本書の内容を許可なく複製・転載することはご遠慮ください。")
                    .FontSize(9.5f).LineHeight(1.6f);
            });
            AddFooter(page, ctx);
        });
    }
}
