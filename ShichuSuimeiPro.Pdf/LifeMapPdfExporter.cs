/*
 * Builds the theme life map: the five theme ratings of ThemeScoreCalculator (overall, wealth,
 * health, relationship, career) for each requested year, as a themes x years grid of marks, then
 * the reasons behind every year that moves, the theme disclaimers and a closing page. A request
 * with no years or more than MaxYears gets a result with an empty OutputPath and a message, and
 * nothing is written. Size and page count are read back from the written file.
 */
using FortuneKit.Pdf;
using static FortuneKit.Pdf.PdfReportComponents;
using ShichuSuimeiPro.Application.Operations;
using ShichuSuimeiPro.Core.Domain;
using ShichuSuimeiPro.Core.Services;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;

namespace ShichuSuimeiPro.Pdf;

/// <summary>
/// テーマ別ライフマップPDFエクスポーター。
/// </summary>
public sealed class LifeMapPdfExporter(IShichuCalculationEngine engine) : ILifeMapPdfExporter
{
    /// <summary>1 冊に載せる年数の上限（画面で選べる最大範囲と同じ）。</summary>
    public const int MaxYears = 20;

    /// <summary>
    /// Family name under which the bundled Mincho fonts are registered and which the context passes
    /// to every text style.
    /// </summary>
    private const string FontName = "ShichuMincho";

    /// <summary>
    /// Font files looked up under resources/fonts beside the application base directory.
    /// </summary>
    private static readonly string[] BundledFontFiles =
    [
        "ShipporiMincho-Medium.ttf",
        "ShipporiMincho-SemiBold.ttf",
        "ShipporiMincho-Bold.ttf"
    ];

    /// <inheritdoc />
    public LifeMapPdfResult Export(LifeMapPdfRequest request)
    {
        // Missing name or folder throws, whereas a bad year count below only returns a message;
        // both happen before anything is written.
        if (string.IsNullOrWhiteSpace(request.CustomerName))
        {
            throw new ArgumentException("Customer name is required.", nameof(request));
        }

        if (string.IsNullOrWhiteSpace(request.OutputDirectory))
        {
            throw new ArgumentException("Output directory is required.", nameof(request));
        }

        // Count includes duplicate entries, so [2025, 2025] counts as 2 while AnnualsFor keeps one
        // row for that year. Out of range returns an empty OutputPath with zero size and pages,
        // and no folder is created.
        if (request.Years.Count is < 1 or > MaxYears)
        {
            return new LifeMapPdfResult("", 0, 0, DateTimeOffset.Now,
                $"年数は1〜{MaxYears}年で指定してください（指定: {request.Years.Count}年）。");
        }

        // Annual rows come first, because the scores for every theme and year are computed from
        // them together with the chart.
        var annuals = ThemeLevelMarks.AnnualsFor(engine, request.Chart, request.Years);
        var scores = ThemeScoreCalculator.Compute(request.Chart, annuals, ThemeScoreCalculator.AllThemes);

        // The folder is created only after the year check has passed and the scores have been
        // computed.
        Directory.CreateDirectory(request.OutputDirectory);
        PdfFonts.EnsureRegistered(FontName, Path.Combine(AppContext.BaseDirectory, "resources", "fonts"), BundledFontFiles);

        var ctx = new PdfReportContext(
            request.Profile ?? ShichuBranding.DefaultProfile,
            request.IsTrial,
            FontName,
            ShichuPremiumDesignThemes.Resolve(request.DesignThemeId),
            TrialBadgeLabel: "体験版　SAMPLE",
            TrialSubtitlePrefix: "【体験版・SAMPLE】 ");

        // The span comes from the first and last annual rows, so years 2025 and 2034 give
        // "2025〜2034年". The same text appears on the cover, the grid heading, the closing text,
        // the file name and the message.
        var span = $"{annuals[0].Year}〜{annuals[^1].Year}年";
        // Four page builders run in order: cover, grid, reasons, closing. The reasons page can
        // flow onto extra sheets.
        var document = Document.Create(container =>
        {
            AddCoverPage(container, ctx, request, scores, span);
            AddGridPage(container, ctx, annuals, scores, span);
            AddReasonPage(container, ctx, scores);
            AddClosingPage(container, ctx, request, span);
        });

        var filePath = Path.Combine(request.OutputDirectory, MakeSafeFileName(
            $"{request.CustomerName}_{DateTime.Now:yyyyMMdd_HHmmss}_テーマ別ライフマップ_{span}.pdf"));
        // The page count and length are taken from the file after it is written.
        document.GeneratePdf(filePath);

        var pageCount = PdfPageCounter.Count(filePath);
        return new LifeMapPdfResult(
            filePath,
            new FileInfo(filePath).Length,
            pageCount,
            DateTimeOffset.Now,
            $"テーマ別ライフマップ（{span}）を作成しました。");
    }

    /// <summary>
    /// Cover: customer name, rule, the period and each theme's ◎ years, then the creation date.
    /// </summary>
    private static void AddCoverPage(IDocumentContainer container, PdfReportContext ctx,
        LifeMapPdfRequest request, IReadOnlyList<ThemeYearScore> scores, string span)
    {
        var p = ctx.Palette;
        container.Page(page =>
        {
            ConfigurePage(page, ctx);
            page.Content().Column(column =>
            {
                AddHeading(column, ctx, "テーマ別ライフマップ", $"{span}　{ctx.Profile.Brand}");

                column.Item().PaddingTop(34).AlignCenter()
                    .Text($"{request.CustomerName}　様").FontSize(20).Bold().FontColor(p.Navy);
                column.Item().PaddingTop(24).AlignCenter().Width(220)
                    .LineHorizontal(0.8f).LineColor(p.Gold);

                // One row per theme with its ワクワク years: the highlight years of the map.
                column.Item().PaddingTop(18).Table(table =>
                {
                    table.ColumnsDefinition(columns =>
                    {
                        columns.ConstantColumn(160);
                        columns.RelativeColumn();
                    });
                    AddKeyValueRow(table, ctx, "期間", span);
                    foreach (var theme in ThemeScoreCalculator.AllThemes)
                    {
                        // Only LevelStrong rows count. Their years are joined with ・ in the order
                        // they appear in scores, for example 2026・2029, and a theme with none
                        // shows —.
                        var years = scores.Where(s => s.Theme == theme && s.Level == ThemeScoreCalculator.LevelStrong)
                            .Select(s => $"{s.Year}").ToList();
                        AddKeyValueRow(table, ctx, ThemeScoreCalculator.DisplayName(theme) + "　◎ の年",
                            years.Count == 0 ? "—" : string.Join("・", years));
                    }
                    AddKeyValueRow(table, ctx, "作成日", $"{DateTime.Now:yyyy年M月d日}");
                });
            });
            AddFooter(page, ctx);
        });
    }

    /// <summary>
    /// Themes down, years across: one mark per cell. A theme that never moves gets the ※ mark and
    /// the footnote below the grid.
    /// </summary>
    private static void AddGridPage(IDocumentContainer container, PdfReportContext ctx,
        IReadOnlyList<AnnualFortuneRow> annuals, IReadOnlyList<ThemeYearScore> scores, string span)
    {
        var p = ctx.Palette;
        // Computed once for the whole grid to decide whether the footnote is printed; each row
        // works out its own ※ mark below.
        var anyStill = ThemeScoreCalculator.AllThemes.Any(t => ThemeScoreCalculator.IsAllNormal(scores.Where(s => s.Theme == t).ToList()));
        container.Page(page =>
        {
            ConfigurePage(page, ctx);
            page.Content().Column(column =>
            {
                AddHeading(column, ctx, "ライフマップ", span);
                column.Item().PaddingTop(10).Table(table =>
                {
                    table.ColumnsDefinition(columns =>
                    {
                        // One fixed 78pt label column plus one equal share for each year; with 20
                        // years each year column gets 1/20 of the remaining width, hence the small
                        // header font.
                        columns.ConstantColumn(78);
                        foreach (var _ in annuals)
                        {
                            columns.RelativeColumn();
                        }
                    });
                    table.Header(header =>
                    {
                        header.Cell().Background(p.Navy).Padding(3).Text("テーマ").FontSize(8).SemiBold().FontColor(Colors.White);
                        foreach (var a in annuals)
                        {
                            // Each header cell shows the year and the age on two lines.
                            header.Cell().Background(p.Navy).Padding(2).AlignCenter()
                                .Text($"{a.Year}\n{a.Age}歳").FontSize(6.6f).FontColor(Colors.White);
                        }
                    });

                    for (var i = 0; i < ThemeScoreCalculator.AllThemes.Count; i++)
                    {
                        var theme = ThemeScoreCalculator.AllThemes[i];
                        // Odd-index theme rows are shaded with Washi, alternating down the grid.
                        var bg = i % 2 == 1 ? p.Washi : "#FFFFFF";
                        var rows = scores.Where(s => s.Theme == theme).ToList();
                        var still = ThemeScoreCalculator.IsAllNormal(rows);
                        table.Cell().Background(bg).BorderBottom(0.7f).BorderColor(p.Line).Padding(4)
                            .Text(ThemeScoreCalculator.DisplayName(theme) + (still ? ThemeScoreCalculator.NoMovementRowMark : ""))
                            .FontSize(8.6f).SemiBold().FontColor(p.Navy);
                        foreach (var a in annuals)
                        {
                            // A year with no score row falls back to LevelNormal and shows ●, so
                            // every row still fills all 1 + years cells and stays aligned.
                            var level = rows.FirstOrDefault(s => s.Year == a.Year)?.Level ?? ThemeScoreCalculator.LevelNormal;
                            table.Cell().Background(bg).BorderBottom(0.7f).BorderColor(p.Line).Padding(3).AlignCenter()
                                .Text(ThemeLevelMarks.Mark(level)).FontSize(10).FontColor(ThemeLevelMarks.Color(level));
                        }
                    }
                });

                // The legend is printed after the grid every time; the no-movement footnote only
                // when at least one theme row is still.
                column.Item().PaddingTop(8).Text(ThemeLevelMarks.Legend).FontSize(8.6f).FontColor(p.SubInk);
                if (anyStill)
                {
                    column.Item().PaddingTop(4).Text(ThemeScoreCalculator.NoMovementRowFootnote).FontSize(8.6f).FontColor(p.SubInk);
                }
            });
            AddFooter(page, ctx);
        });
    }

    /// <summary>
    /// Per theme, the years that move with their reasons, kept whole on one sheet; then the
    /// disclaimers of the themes.
    /// </summary>
    private static void AddReasonPage(IDocumentContainer container, PdfReportContext ctx, IReadOnlyList<ThemeYearScore> scores)
    {
        var p = ctx.Palette;
        container.Page(page =>
        {
            ConfigurePage(page, ctx);
            page.Content().Column(column =>
            {
                // Heading for the reasons page, listing only years whose level is not normal.
                AddHeading(column, ctx, "年ごとの理由", "動きのある年（○ ◎ △）");
                foreach (var theme in ThemeScoreCalculator.AllThemes)
                {
                    var label = ThemeScoreCalculator.DisplayName(theme);
                    var rows = scores.Where(s => s.Theme == theme).ToList();
                    // ShowEntire moves a theme's whole block to the next sheet instead of
                    // splitting it between pages.
                    column.Item().PaddingTop(10).ShowEntire().Column(block =>
                    {
                        block.Item().Text(label).FontSize(11).SemiBold().FontColor(p.Navy);
                        if (ThemeScoreCalculator.IsAllNormal(rows))
                        {
                            block.Item().PaddingTop(3).Text(ThemeScoreCalculator.NoMovementNoticeText(label)).FontSize(9.2f);
                        }

                        // Normal years are skipped, so a theme lists only its ○, ◎ and △ years,
                        // each with its mark, label and reason.
                        foreach (var s in rows.Where(s => s.Level != ThemeScoreCalculator.LevelNormal))
                        {
                            block.Item().PaddingTop(2)
                                .Text($"{s.Year}年　{ThemeLevelMarks.Mark(s.Level)} {ThemeLevelMarks.Label(s.Level)}：{s.ReasonText}")
                                .FontSize(9.2f).LineHeight(1.5f);
                        }
                    });
                }

                // The general, health and relationship disclaimers share one shaded box after all
                // the theme blocks.
                column.Item().PaddingTop(16).Background(p.Washi).Border(0.8f).BorderColor(p.Line).Padding(10)
                    .Text(ThemeScoreCalculator.DisclaimerText + "\n" +
                          "健康・体調：" + ThemeScoreCalculator.HealthDisclaimerText + "\n" +
                          "恋愛・結婚：" + ThemeScoreCalculator.RelationshipDisclaimerText)
                    .FontSize(8.8f).LineHeight(1.6f);
            });
            AddFooter(page, ctx);
        });
    }

    /// <summary>
    /// Closing page: what the map covers for this customer and span, then the profile disclaimer
    /// and the copying line.
    /// </summary>
    private static void AddClosingPage(IDocumentContainer container, PdfReportContext ctx, LifeMapPdfRequest request, string span)
    {
        var p = ctx.Palette;
        container.Page(page =>
        {
            ConfigurePage(page, ctx);
            page.Content().Column(column =>
            {
                AddHeading(column, ctx, "ご利用にあたって");
                column.Item().PaddingTop(12)
                    .Text($"本書は、{request.CustomerName} 様の{span}の年運と大運から、総合運と4つのテーマの流れを年ごとに示したものです。" +
                          ThemeScoreCalculator.DisclaimerText)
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

/// <summary>
/// テーマ判定の段階の印と名前（ライフマップ・テーマ別個別の両PDFで共用）。
/// 画面の絵文字（⚪・🔔）は明朝体に無いため ○・△ で示す。
/// </summary>
internal static class ThemeLevelMarks
{
    /// <summary>
    /// The legend text spells out the same four marks and labels that Mark and Label return.
    /// </summary>
    public const string Legend = "● 平常　○ そわそわ（特定の星が巡る）　◎ ワクワク（まとまって強まる）　△ 整える";

    /// <summary>
    /// The default arm covers LevelNormal and any other value, so an unknown level shows as ●.
    /// </summary>
    public static string Mark(int level) => level switch
    {
        ThemeScoreCalculator.LevelRising => "○",
        ThemeScoreCalculator.LevelStrong => "◎",
        ThemeScoreCalculator.LevelAdjust => "△",
        _ => "●",
    };

    /// <summary>
    /// Labels match Mark case by case; any level not listed reads 平常.
    /// </summary>
    public static string Label(int level) => level switch
    {
        ThemeScoreCalculator.LevelRising => "そわそわ",
        ThemeScoreCalculator.LevelStrong => "ワクワク",
        ThemeScoreCalculator.LevelAdjust => "整える",
        _ => "平常",
    };

    /// <summary>
    /// Hex colours passed straight to FontColor in the grid; the grey default matches the ● mark.
    /// </summary>
    public static string Color(int level) => level switch
    {
        ThemeScoreCalculator.LevelRising => "#2F77C7",
        ThemeScoreCalculator.LevelStrong => "#1F9D57",
        ThemeScoreCalculator.LevelAdjust => "#D8943B",
        _ => "#8A8F98",
    };

    /// <summary>The annual rows of the requested years, in year order.</summary>
    public static IReadOnlyList<AnnualFortuneRow> AnnualsFor(IShichuCalculationEngine engine, ChartResult chart, IReadOnlyList<int> years)
    {
        // Export calls this only after checking that there is at least one year, so Min and Max
        // always have a value. Years {2024, 2026, 2030} request 7 rows from 2024 and keep 3, in
        // the order the engine returns them.
        var first = years.Min();
        return engine.BuildAnnualFortuneRange(chart, first, years.Max() - first + 1)
            .Where(a => years.Contains(a.Year))
            .ToList();
    }
}
