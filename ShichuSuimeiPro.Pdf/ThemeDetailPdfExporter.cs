/*
 * Builds the PDF for one theme (wealth, health, relationship or career): a cover with the theme's
 * ◎ and △ years, the chart's profile for the theme (ThemeScoreCalculator.BuildProfile), a per-year
 * table of marks and reasons with the theme's own disclaimer, and a closing page. The overall theme
 * has no profile and, like a request with no years or more than 20, gets a result with an empty
 * OutputPath and a message, and nothing is written.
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
/// テーマ別個別（金運・健康・恋愛結婚・仕事転職）PDFエクスポーター。
/// </summary>
public sealed class ThemeDetailPdfExporter(IShichuCalculationEngine engine) : IThemeDetailPdfExporter
{
    /// <summary>
    /// Family name under which the bundled Mincho faces are registered with PdfFonts;
    /// PdfReportContext carries it to the page helpers.
    /// </summary>
    private const string FontName = "ShichuMincho";

    /// <summary>
    /// Font files that EnsureRegistered looks up in resources/fonts under the application's base
    /// directory.
    /// </summary>
    private static readonly string[] BundledFontFiles =
    [
        "ShipporiMincho-Medium.ttf",
        "ShipporiMincho-SemiBold.ttf",
        "ShipporiMincho-Bold.ttf"
    ];

    /// <inheritdoc />
    public ThemeDetailPdfResult Export(ThemeDetailPdfRequest request)
    {
        // Missing required fields are caller errors and throw. The theme and year-count checks
        // below return a result with zero size and zero pages instead, and they run before any
        // calculation or directory creation.
        if (string.IsNullOrWhiteSpace(request.CustomerName))
        {
            throw new ArgumentException("Customer name is required.", nameof(request));
        }

        if (string.IsNullOrWhiteSpace(request.OutputDirectory))
        {
            throw new ArgumentException("Output directory is required.", nameof(request));
        }

        if (request.Theme == ThemeKind.Overall)
        {
            return new ThemeDetailPdfResult("", 0, 0, DateTimeOffset.Now,
                "総合運は個別PDFの対象外です。金運・健康・恋愛結婚・仕事転職から選んでください。");
        }

        // The range is shared with LifeMapPdfExporter.MaxYears, so changing that constant changes
        // what both exporters accept. The message quotes the count that was actually given.
        if (request.Years.Count is < 1 or > LifeMapPdfExporter.MaxYears)
        {
            return new ThemeDetailPdfResult("", 0, 0, DateTimeOffset.Now,
                $"年数は1〜{LifeMapPdfExporter.MaxYears}年で指定してください（指定: {request.Years.Count}年）。");
        }

        var label = ThemeScoreCalculator.DisplayName(request.Theme);
        // These annual rows are used twice: they are scored here, and AddYearTablePage renders one
        // table row for each of them.
        var annuals = ThemeLevelMarks.AnnualsFor(engine, request.Chart, request.Years);
        // Compute is given only the requested theme, and the Where keeps only that theme's rows,
        // so the later lookups by year see a single theme's scores.
        var scores = ThemeScoreCalculator.Compute(request.Chart, annuals, [request.Theme])
            .Where(s => s.Theme == request.Theme)
            .ToList();
        // The profile supplies only the cover's highlight box, with its highlight and summary
        // text.
        var profile = ThemeScoreCalculator.BuildProfile(request.Chart, request.Theme);

        // The directory is created only after every check has passed, so a rejected request leaves
        // the file system untouched.
        Directory.CreateDirectory(request.OutputDirectory);
        // Fonts are registered before the document is built and generated, so FontName can be
        // resolved when the pages are laid out.
        PdfFonts.EnsureRegistered(FontName, Path.Combine(AppContext.BaseDirectory, "resources", "fonts"), BundledFontFiles);

        // One context is shared by all three pages. A request without a profile falls back to the
        // default branding, and the trial labels apply only when IsTrial is set.
        var ctx = new PdfReportContext(
            request.Profile ?? ShichuBranding.DefaultProfile,
            request.IsTrial,
            FontName,
            ShichuPremiumDesignThemes.Resolve(request.DesignThemeId),
            TrialBadgeLabel: "体験版　SAMPLE",
            TrialSubtitlePrefix: "【体験版・SAMPLE】 ");

        // The period label takes the first and last annual rows as its ends. It is used on the
        // cover, in the closing text and in the file name.
        var span = $"{annuals[0].Year}〜{annuals[^1].Year}年";
        // Pages are added in a fixed order: cover, year table, then closing.
        var document = Document.Create(container =>
        {
            AddCoverPage(container, ctx, request, label, scores, profile, span);
            AddYearTablePage(container, ctx, request, label, annuals, scores);
            AddClosingPage(container, ctx, request, label, span);
        });

        // The file name joins the customer name, a local timestamp to the second, the theme label
        // and the span. The name goes through MakeSafeFileName before it is combined with the
        // directory.
        var filePath = Path.Combine(request.OutputDirectory, MakeSafeFileName(
            $"{request.CustomerName}_{DateTime.Now:yyyyMMdd_HHmmss}_テーマ別_{label}_{span}.pdf"));
        // The PDF is written to disk first. The page count and size below are then read back from
        // the written file, not from the layout.
        document.GeneratePdf(filePath);

        var pageCount = PdfPageCounter.Count(filePath);
        return new ThemeDetailPdfResult(
            filePath,
            new FileInfo(filePath).Length,
            pageCount,
            DateTimeOffset.Now,
            $"{label}のテーマ別PDF（{span}）を作成しました。");
    }

    /// <summary>テーマ固有の免責文（健康・恋愛結婚は専用、ほかは共通）。</summary>
    private static string DisclaimerFor(ThemeKind theme) => theme switch
    {
        ThemeKind.Health => ThemeScoreCalculator.HealthDisclaimerText,
        ThemeKind.Relationship => ThemeScoreCalculator.RelationshipDisclaimerText,
        _ => ThemeScoreCalculator.DisclaimerText,
    };

    /// <summary>
    /// The cover lists the years for the two notable levels from the filtered scores and puts the
    /// theme profile in a boxed note below them.
    /// </summary>
    private static void AddCoverPage(IDocumentContainer container, PdfReportContext ctx, ThemeDetailPdfRequest request,
        string label, IReadOnlyList<ThemeYearScore> scores, ThemeScoreCalculator.ThemeProfile profile, string span)
    {
        var p = ctx.Palette;
        // Lists the years whose score has the given level, joined with "・", in score order. For
        // example, strong levels in years A and B give "A・B"; when no year has the level, it shows
        // a dash.
        string YearsAt(int level)
        {
            var years = scores.Where(s => s.Level == level).Select(s => $"{s.Year}").ToList();
            return years.Count == 0 ? "—" : string.Join("・", years);
        }

        container.Page(page =>
        {
            ConfigurePage(page, ctx);
            page.Content().Column(column =>
            {
                AddHeading(column, ctx, $"テーマ別ライフマップ　{label}", $"{span}　{ctx.Profile.Brand}");

                column.Item().PaddingTop(30).AlignCenter()
                    .Text($"{request.CustomerName}　様").FontSize(20).Bold().FontColor(p.Navy);
                column.Item().PaddingTop(20).AlignCenter().Width(220)
                    .LineHorizontal(0.8f).LineColor(p.Gold);

                // Two-column key/value table: a fixed 160-point key column, with the value column
                // taking the rest of the width.
                column.Item().PaddingTop(16).Table(table =>
                {
                    table.ColumnsDefinition(columns =>
                    {
                        columns.ConstantColumn(160);
                        columns.RelativeColumn();
                    });
                    AddKeyValueRow(table, ctx, "テーマ", label);
                    AddKeyValueRow(table, ctx, "期間", span);
                    // Only the strong and adjust levels are listed on the cover, so normal years
                    // appear only on the year table page.
                    AddKeyValueRow(table, ctx, "◎ ワクワクの年", YearsAt(ThemeScoreCalculator.LevelStrong));
                    AddKeyValueRow(table, ctx, "△ 整えるの年", YearsAt(ThemeScoreCalculator.LevelAdjust));
                    // The creation date is formatted from the local clock separately from the
                    // file-name timestamp, so the two are read at different moments.
                    AddKeyValueRow(table, ctx, "作成日", $"{DateTime.Now:yyyy年M月d日}");
                });

                column.Item().PaddingTop(16).Background(p.Washi).Border(1).BorderColor(p.Line).Padding(12).Column(box =>
                {
                    box.Item().Text("命式の注目ポイント").FontSize(11).SemiBold().FontColor(p.Navy);
                    box.Item().PaddingTop(4).Text(profile.HighlightText).FontSize(10).SemiBold().FontColor(p.Enji);
                    box.Item().PaddingTop(6).Text(profile.SummaryText).FontSize(9.6f).LineHeight(1.65f);
                });
            });
            AddFooter(page, ctx);
        });
    }

    /// <summary>
    /// Builds one table row per annual row, not per score, so every requested year appears even if
    /// it has no score.
    /// </summary>
    private static void AddYearTablePage(IDocumentContainer container, PdfReportContext ctx, ThemeDetailPdfRequest request,
        string label, IReadOnlyList<AnnualFortuneRow> annuals, IReadOnlyList<ThemeYearScore> scores)
    {
        var p = ctx.Palette;
        container.Page(page =>
        {
            ConfigurePage(page, ctx);
            page.Content().Column(column =>
            {
                AddHeading(column, ctx, $"{label}の年ごとの流れ", ThemeLevelMarks.Legend);
                column.Item().PaddingTop(8).Table(table =>
                {
                    table.ColumnsDefinition(columns =>
                    {
                        columns.ConstantColumn(44); // 年
                        columns.ConstantColumn(34); // 年齢
                        columns.ConstantColumn(42); // 年干支
                        columns.ConstantColumn(70); // 判定
                        columns.RelativeColumn();   // 理由
                    });
                    table.Header(header =>
                    {
                        foreach (var h in new[] { "年", "年齢", "年干支", "判定", "理由" })
                        {
                            header.Cell().Background(p.Navy).Padding(5)
                                .Text(h).FontSize(9).SemiBold().FontColor(Colors.White);
                        }
                    });

                    for (var i = 0; i < annuals.Count; i++)
                    {
                        var a = annuals[i];
                        // When no score exists for a year, it is shown at the normal level with an
                        // empty reason.
                        var s = scores.FirstOrDefault(x => x.Year == a.Year);
                        var level = s?.Level ?? ThemeScoreCalculator.LevelNormal;
                        // Rows are zebra-striped: index 0 is white, index 1 washi, index 2 white,
                        // and so on.
                        var bg = i % 2 == 1 ? p.Washi : "#FFFFFF";
                        table.Cell().Background(bg).BorderBottom(0.7f).BorderColor(p.Line).Padding(4)
                            .Text($"{a.Year}").FontSize(8.8f);
                        table.Cell().Background(bg).BorderBottom(0.7f).BorderColor(p.Line).Padding(4)
                            .Text($"{a.Age}歳").FontSize(8.8f);
                        table.Cell().Background(bg).BorderBottom(0.7f).BorderColor(p.Line).Padding(4)
                            .Text(a.Pillar.Kanji).FontSize(9).SemiBold().FontColor(p.Navy);
                        table.Cell().Background(bg).BorderBottom(0.7f).BorderColor(p.Line).Padding(4)
                            .Text($"{ThemeLevelMarks.Mark(level)} {ThemeLevelMarks.Label(level)}").FontSize(8.8f)
                            .FontColor(ThemeLevelMarks.Color(level));
                        table.Cell().Background(bg).BorderBottom(0.7f).BorderColor(p.Line).Padding(4)
                            .Text(s?.ReasonText ?? "").FontSize(8.4f);
                    }
                });

                // When IsAllNormal holds, a notice is added under the table, so a table of only
                // normal marks does not stand without explanation.
                if (ThemeScoreCalculator.IsAllNormal(scores))
                {
                    column.Item().PaddingTop(8).Text(ThemeScoreCalculator.NoMovementNoticeText(label)).FontSize(9.4f);
                }

                // The theme's disclaimer is shown here and appears again in the closing page text.
                column.Item().PaddingTop(10).Background(p.Washi).Border(0.8f).BorderColor(p.Line).Padding(10)
                    .Text(DisclaimerFor(request.Theme)).FontSize(9).LineHeight(1.6f);
            });
            AddFooter(page, ctx);
        });
    }

    /// <summary>
    /// The closing page states what the report covers, followed by the theme's disclaimer, then the
    /// brand profile's general disclaimer with a fixed no-reproduction line.
    /// </summary>
    private static void AddClosingPage(IDocumentContainer container, PdfReportContext ctx, ThemeDetailPdfRequest request,
        string label, string span)
    {
        var p = ctx.Palette;
        container.Page(page =>
        {
            ConfigurePage(page, ctx);
            page.Content().Column(column =>
            {
                AddHeading(column, ctx, "ご利用にあたって");
                column.Item().PaddingTop(12)
                    .Text($"本書は、{request.CustomerName} 様の{span}の年運と大運から、{label}の流れを年ごとに示したものです。" +
                          DisclaimerFor(request.Theme))
                    .FontSize(10.5f).LineHeight(1.65f);
                column.Item().PaddingTop(18).Text("免責事項").FontSize(11).SemiBold().FontColor(p.Enji);
                // The newline puts the fixed line on its own line below the profile's disclaimer
                // text.
                column.Item().PaddingTop(4)
                    .Text(ctx.Profile.Disclaimer + "\n・本書の内容を許可なく複製・転載することはご遠慮ください。")
                    .FontSize(9.5f).LineHeight(1.6f);
            });
            AddFooter(page, ctx);
        });
    }
}
