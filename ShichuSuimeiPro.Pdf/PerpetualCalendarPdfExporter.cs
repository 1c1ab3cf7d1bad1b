/*
 * Builds the perpetual stem-branch calendar of one year as a PDF. Export checks the request, builds
 * the twelve months with PerpetualCalendarBuilder (which rejects years outside 1900-2100) before
 * anything is written, then adds a cover with the year's figures, one table page per month (day,
 * weekday, day/month/year pillars, the solar-term entry and the chart's void days), and a closing
 * page. Size and page count are read back from the written file.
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
/// 干支万年暦（1年分・命式の空亡日入り）PDFエクスポーター。
/// </summary>
public sealed class PerpetualCalendarPdfExporter(ISolarTermProvider solarTerms) : IPerpetualCalendarPdfExporter
{
    /// <summary>
    /// Same family name as the other exporters here; it is passed both to font registration and to
    /// the context.
    /// </summary>
    private const string FontName = "ShichuMincho";

    /// <summary>
    /// Font files are looked up under resources/fonts in the application base directory.
    /// </summary>
    private static readonly string[] BundledFontFiles =
    [
        "ShipporiMincho-Medium.ttf",
        "ShipporiMincho-SemiBold.ttf",
        "ShipporiMincho-Bold.ttf"
    ];

    /// <summary>曜日名（DayOfWeek の並び＝日曜が 0）。</summary>
    private static readonly string[] WeekNames = ["日", "月", "火", "水", "木", "金", "土"];

    /// <inheritdoc />
    public PerpetualCalendarPdfResult Export(PerpetualCalendarPdfRequest request)
    {
        // Only the output directory is checked here; the year is checked by the builder below.
        if (string.IsNullOrWhiteSpace(request.OutputDirectory))
        {
            throw new ArgumentException("Output directory is required.", nameof(request));
        }

        // The builder throws for a year outside its master range, so a rejected year leaves
        // nothing on disk.
        var months = PerpetualCalendarBuilder.ForYear(solarTerms, request.Year, request.Chart);

        // Directory and font setup come after the builder call, so a rejected year creates no
        // directory either.
        Directory.CreateDirectory(request.OutputDirectory);
        PdfFonts.EnsureRegistered(FontName, Path.Combine(AppContext.BaseDirectory, "resources", "fonts"), BundledFontFiles);

        // Unlike the mail and prep sheets, trial state and theme come from the request; the
        // profile falls back to the default brand.
        var ctx = new PdfReportContext(
            request.Profile ?? ShichuBranding.DefaultProfile,
            request.IsTrial,
            FontName,
            ShichuPremiumDesignThemes.Resolve(request.DesignThemeId),
            TrialBadgeLabel: "体験版　SAMPLE",
            TrialSubtitlePrefix: "【体験版・SAMPLE】 ");

        // Counted once over all months and used both on the cover and in the result message, so
        // the two figures agree.
        var voidDays = months.Sum(m => m.Days.Count(d => d.IsVoidDay));
        // Page order is the cover, one page call per month in the builder's order, then the
        // closing page; a month table longer than a sheet flows over further sheets.
        var document = Document.Create(container =>
        {
            AddCoverPage(container, ctx, request, months, voidDays);
            foreach (var month in months)
            {
                AddMonthPage(container, ctx, request, month);
            }

            AddClosingPage(container, ctx, request);
        });

        // The file name joins the chart's display name, local creation time to the second and the
        // year, and goes whole through MakeSafeFileName.
        var filePath = Path.Combine(request.OutputDirectory, MakeSafeFileName(
            $"{request.Chart.Input.DisplayName}_{DateTime.Now:yyyyMMdd_HHmmss}_干支万年暦_{request.Year}年.pdf"));
        document.GeneratePdf(filePath);

        // Page count and byte size are read back from the written file after GeneratePdf returns.
        var pageCount = PdfPageCounter.Count(filePath);
        return new PerpetualCalendarPdfResult(
            filePath,
            new FileInfo(filePath).Length,
            pageCount,
            DateTimeOffset.Now,
            $"{request.Year}年の干支万年暦を作成しました（{request.Chart.Profile.VoidLabel}日 {voidDays} 日）。");
    }

    /// <summary>
    /// Cover: the year, the person, the chart's void branches and the year's counts.
    /// </summary>
    private static void AddCoverPage(IDocumentContainer container, PdfReportContext ctx,
        PerpetualCalendarPdfRequest request, IReadOnlyList<PerpetualCalendarMonth> months, int voidDays)
    {
        var p = ctx.Palette;
        var chart = request.Chart;
        container.Page(page =>
        {
            ConfigurePage(page, ctx);
            page.Content().Column(column =>
            {
                AddHeading(column, ctx, "干支万年暦", $"{request.Year}年　{ctx.Profile.Brand}");

                column.Item().PaddingTop(24).AlignCenter()
                    .Text($"{request.Year}").FontSize(44).Bold().FontColor(p.Navy);
                column.Item().PaddingTop(34).AlignCenter()
                    .Text($"{chart.Input.DisplayName}　様").FontSize(20).Bold().FontColor(p.Navy);
                column.Item().PaddingTop(24).AlignCenter().Width(220)
                    .LineHorizontal(0.8f).LineColor(p.Gold);

                // The label column is fixed at 160 points, and values take the rest of the width.
                column.Item().PaddingTop(18).Table(table =>
                {
                    table.ColumnsDefinition(columns =>
                    {
                        columns.ConstantColumn(160);
                        columns.RelativeColumn();
                    });
                    AddKeyValueRow(table, ctx, "対象", $"{request.Year}年1月1日〜12月31日（年柱は立春、月柱は節入りで切り替え）");
                    AddKeyValueRow(table, ctx, "日柱（命式）", chart.DayPillar.Pillar.Kanji);
                    // Void branches are joined with "・", each rendered by its ToString.
                    AddKeyValueRow(table, ctx, chart.Profile.VoidLabel, string.Join("・", chart.VoidBranches.Select(c => c.ToString())));
                    // Counts the IsSetsuDay days across every month the builder returned.
                    AddKeyValueRow(table, ctx, "節入りの日", $"{months.Sum(m => m.Days.Count(d => d.IsSetsuDay))} 日");
                    AddKeyValueRow(table, ctx, chart.Profile.VoidLabel + "日", $"{voidDays} 日");
                    // The creation date uses the machine's local clock.
                    AddKeyValueRow(table, ctx, "作成日", $"{DateTime.Now:yyyy年M月d日}");
                });

                // The note repeats the profile's void label, so it matches the table header and
                // the closing page.
                column.Item().PaddingTop(16).Background(p.Washi).Border(1).BorderColor(p.Line).Padding(12)
                    .Text($"各月の表は、日ごとの日干支・月干支・年干支と節入りの時刻を示します。" +
                          $"● はご本人の{chart.Profile.VoidLabel}（日支が{chart.VoidBranches}）にあたる日で、行を淡い臙脂で示しています。")
                    .FontSize(9.6f).LineHeight(1.65f);
            });
            AddFooter(page, ctx);
        });
    }

    /// <summary>
    /// One month: a seven-column table, one row per day; void days are shaded, other rows striped.
    /// </summary>
    private static void AddMonthPage(IDocumentContainer container, PdfReportContext ctx,
        PerpetualCalendarPdfRequest request, PerpetualCalendarMonth month)
    {
        var p = ctx.Palette;
        var voidLabel = request.Chart.Profile.VoidLabel;
        // This is the first entry day of the month, or null when the month has none; a null
        // subtitle is passed to AddHeading as is.
        var setsu = month.Days.FirstOrDefault(d => d.IsSetsuDay);
        container.Page(page =>
        {
            ConfigurePage(page, ctx);
            page.Content().Column(column =>
            {
                AddHeading(column, ctx, $"{month.Year}年 {month.Month}月",
                    setsu is null ? null : $"{setsu.SetsuLabel}（{setsu.Date.Day}日）　月干支 {setsu.MonthPillar.Kanji}");

                column.Item().PaddingTop(6).Table(table =>
                {
                    // Six fixed columns take 34+28+56+56+56+40 = 270 points; the solar-term column
                    // gets whatever width remains.
                    table.ColumnsDefinition(columns =>
                    {
                        columns.ConstantColumn(34); // 日
                        columns.ConstantColumn(28); // 曜
                        columns.ConstantColumn(56); // 日干支
                        columns.ConstantColumn(56); // 月干支
                        columns.ConstantColumn(56); // 年干支
                        columns.RelativeColumn();   // 節入り
                        columns.ConstantColumn(40); // 空亡
                    });

                    // QuestPDF repeats the header row at the top of each sheet the table spans.
                    table.Header(header =>
                    {
                        // The last header uses the profile's void label, matching the ● column.
                        foreach (var h in new[] { "日", "曜", "日干支", "月干支", "年干支", "節入り", voidLabel })
                        {
                            header.Cell().Background(p.Navy).Padding(4)
                                .Text(h).FontSize(8.6f).SemiBold().FontColor(Colors.White);
                        }
                    });

                    // Cells fill the seven columns left to right, row by row, so each day must add
                    // exactly seven cells; one more or one fewer shifts every later row.
                    for (var i = 0; i < month.Days.Count; i++)
                    {
                        var day = month.Days[i];
                        // Void days take the pale rose fill whatever their position; other rows
                        // stripe by index, so i = 1 and i = 3 (the 2nd and 4th days) get the washi
                        // tint, while i = 0 and i = 2 are white.
                        var bg = day.IsVoidDay ? "#F2DEE0" : (i % 2 == 1 ? p.Washi : "#FFFFFF");
                        table.Cell().Background(bg).BorderBottom(0.7f).BorderColor(p.Line).Padding(2.6f)
                            .Text($"{day.Date.Day}").FontSize(8.6f);
                        // DayOfWeek casts to 0 for Sunday through 6 for Saturday, matching
                        // WeekNames; only Sunday is set in Enji.
                        table.Cell().Background(bg).BorderBottom(0.7f).BorderColor(p.Line).Padding(2.6f)
                            .Text(WeekNames[(int)day.Date.DayOfWeek]).FontSize(8.6f)
                            .FontColor(day.Date.DayOfWeek == DayOfWeek.Sunday ? p.Enji : p.Ink);
                        table.Cell().Background(bg).BorderBottom(0.7f).BorderColor(p.Line).Padding(2.6f)
                            .Text(day.DayPillar.Kanji).FontSize(9).SemiBold().FontColor(p.Navy);
                        table.Cell().Background(bg).BorderBottom(0.7f).BorderColor(p.Line).Padding(2.6f)
                            .Text(day.MonthPillar.Kanji).FontSize(8.6f);
                        table.Cell().Background(bg).BorderBottom(0.7f).BorderColor(p.Line).Padding(2.6f)
                            .Text(day.YearPillar.Kanji).FontSize(8.6f);
                        // Days without an entry print an empty cell instead of null.
                        table.Cell().Background(bg).BorderBottom(0.7f).BorderColor(p.Line).Padding(2.6f)
                            .Text(day.SetsuLabel ?? "").FontSize(8.2f).FontColor(p.Enji);
                        // Void marker column: ● in Enji for void days, blank otherwise.
                        table.Cell().Background(bg).BorderBottom(0.7f).BorderColor(p.Line).Padding(2.6f)
                            .Text(day.IsVoidDay ? "●" : "").FontSize(8.6f).FontColor(p.Enji);
                    }
                });
            });
            AddFooter(page, ctx);
        });
    }

    /// <summary>
    /// Closing page: a usage note naming the year and the void label, then the profile disclaimer
    /// with a fixed no-copying line appended.
    /// </summary>
    private static void AddClosingPage(IDocumentContainer container, PdfReportContext ctx, PerpetualCalendarPdfRequest request)
    {
        var p = ctx.Palette;
        container.Page(page =>
        {
            ConfigurePage(page, ctx);
            page.Content().Column(column =>
            {
                AddHeading(column, ctx, "ご利用にあたって");
                column.Item().PaddingTop(12)
                    .Text($"本書は{request.Year}年の暦を、節入り（日本時間）を基準に干支で示したものです。" +
                          $"{request.Chart.Profile.VoidLabel}の日は、新しい決断や契約を控えめにする目安としてご覧ください。")
                    .FontSize(10.5f).LineHeight(1.65f);
                column.Item().PaddingTop(18).Text("免責事項").FontSize(11).SemiBold().FontColor(p.Enji);
                // The copy line is added after a newline, so it starts on its own line under the
                // profile's disclaimer.
                column.Item().PaddingTop(4)
                    .Text(ctx.Profile.Disclaimer + "\n・本書の内容を許可なく複製・転載することはご遠慮ください。")
                    .FontSize(9.5f).LineHeight(1.6f);
            });
            AddFooter(page, ctx);
        });
    }
}
