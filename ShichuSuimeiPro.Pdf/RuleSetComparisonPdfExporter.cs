/*
 * Builds one PDF that compares the same birth date as computed under several rule sets, using the
 * first entry as the reference. Export checks the request, makes sure the output folder and the
 * bundled font are ready, and builds one shared report context. It then lays out five pages in a
 * fixed order: cover, pillar table, secondary-result table, per-rule-set explanations and
 * disclaimer. It writes the file and reads back its page count and size. Every page helper gets
 * the same context and baseline entry, and the Cell helper highlights any table value whose text
 * differs from the baseline's.
 */
using ShichuSuimeiPro.Application.Operations;
using QuestPDF.Fluent;
using QuestPDF.Infrastructure;
using QuestPDF.Helpers;
using FortuneKit.Pdf;
using static FortuneKit.Pdf.PdfReportComponents;

namespace ShichuSuimeiPro.Pdf;

public sealed class RuleSetComparisonPdfExporter : IRuleSetComparisonPdfExporter
{
    /// <summary>
    /// The same family name is passed to font registration and to the report context, so both stay
    /// tied to this one constant.
    /// </summary>
    private const string FontName = "ShichuMincho";

    /// <summary>
    /// Three weights of one face, looked up under resources/fonts next to the application's base
    /// directory.
    /// </summary>
    private static readonly string[] BundledFontFiles =
    [
        "ShipporiMincho-Medium.ttf",
        "ShipporiMincho-SemiBold.ttf",
        "ShipporiMincho-Bold.ttf",
    ];

    /// <summary>
    /// Background for a cell that differs from the baseline; Cell also switches that cell's text to
    /// the Enji colour.
    /// </summary>
    private const string DiffHighlight = "#F6DE9E";

    /// <summary>
    /// Throws ArgumentException for a blank customer name, a blank output folder or an empty entry
    /// list, before any file or folder is touched.
    /// </summary>
    public RuleSetComparisonPdfResult Export(RuleSetComparisonPdfRequest request)
    {
        if (string.IsNullOrWhiteSpace(request.CustomerName)) throw new ArgumentException("Customer name is required.", nameof(request));
        if (string.IsNullOrWhiteSpace(request.OutputDirectory)) throw new ArgumentException("Output directory is required.", nameof(request));
        // The first entry becomes the baseline below, so an empty list must be rejected here
        // rather than failing on entries[0].
        if (request.Entries.Count == 0) throw new ArgumentException("At least one rule set entry is required.", nameof(request));

        // Creates nested folders as needed and does nothing if the folder already exists.
        Directory.CreateDirectory(request.OutputDirectory);
        // Registers the font before any page is described, so text styled with FontName can find
        // its faces.
        PdfFonts.EnsureRegistered(FontName, Path.Combine(AppContext.BaseDirectory, "resources", "fonts"), BundledFontFiles);

        // Uses the default branding profile when the request carries none; the closing page's
        // disclaimer also comes from this profile.
        var ctx = new PdfReportContext(
            request.Profile ?? ShichuBranding.DefaultProfile,
            request.IsTrial,
            FontName,
            ShichuPremiumDesignThemes.Resolve(request.DesignThemeId),
            "体験版　SAMPLE",
            "【体験版・SAMPLE】 ");
        var entries = request.Entries;
        // Every highlight compares against this first entry, so the caller's ordering decides the
        // reference, and the baseline's own row is never highlighted.
        var baseline = entries[0];

        // Pages are added in this order. A long table can flow onto extra pages, so the finished
        // PDF may have more than five.
        var document = Document.Create(container =>
        {
            AddCoverPage(container, ctx, request, baseline);
            AddPillarPage(container, ctx, entries, baseline);
            AddDifferencePage(container, ctx, entries, baseline);
            AddExplanationPage(container, ctx, entries, baseline);
            AddClosingPage(container, ctx, request);
        });
        // The whole string, including the customer name, goes through MakeSafeFileName. The
        // timestamp has one-second resolution, in the form name_yyyyMMdd_HHmmss_suffix.pdf.
        var fileName = MakeSafeFileName($"{request.CustomerName}_{DateTime.Now:yyyyMMdd_HHmmss}_流派比較レポート.pdf");
        var path = Path.Combine(request.OutputDirectory, fileName);
        document.GeneratePdf(path);
        // The page count is read back from the written file because the number of pages depends on
        // how the content paginated.
        var pageCount = PdfPageCounter.Count(path);
        var fileSize = new FileInfo(path).Length;
        // This timestamp is read after writing and separately from the one in the file name, so
        // the two can differ slightly.
        return new RuleSetComparisonPdfResult(path, fileSize, pageCount, DateTimeOffset.Now, $"流派比較レポート（{entries.Count}流派）を作成しました。");
    }

    /// <summary>
    /// Lays out a cover: a heading, a key-value summary of customer, rule-set count and baseline, a
    /// numbered list of every rule set, and a boxed note on the report's purpose.
    /// </summary>
    private static void AddCoverPage(IDocumentContainer container, PdfReportContext ctx, RuleSetComparisonPdfRequest request, RuleSetComparisonPdfEntry baseline)
    {
        var p = ctx.Palette;
        container.Page(page =>
        {
            ConfigurePage(page, ctx);
            page.Content().Column(column =>
            {
                AddHeading(column, ctx, "流派比較レポート", $"{request.CustomerName} 様　同一の生年月日を{request.Entries.Count}流派で計算した監査資料");

                column.Item().PaddingTop(16).Table(table =>
                {
                    table.ColumnsDefinition(columns =>
                    {
                        columns.ConstantColumn(120);
                        columns.RelativeColumn();
                    });
                    AddKeyValueRow(table, ctx, "お名前", $"{request.CustomerName} 様");
                    AddKeyValueRow(table, ctx, "比較する流派の数", $"{request.Entries.Count} 流派");
                    AddKeyValueRow(table, ctx, "比較の基準", $"{baseline.DisplayName}（{baseline.Category}）");
                    // Creation date comes from the local clock, read separately from the file-name
                    // timestamp.
                    AddKeyValueRow(table, ctx, "作成日", DateTime.Now.ToString("yyyy年M月d日"));
                });

                // The No and category columns are fixed at 28 and 56 points; name and features
                // share the remaining width in a 1.1 to 2.2 ratio.
                column.Item().PaddingTop(10).Table(table =>
                {
                    table.ColumnsDefinition(columns =>
                    {
                        columns.ConstantColumn(28);
                        columns.RelativeColumn(1.1f);
                        columns.ConstantColumn(56);
                        columns.RelativeColumn(2.2f);
                    });
                    // Table header cells repeat at the top of each page if the table breaks across
                    // pages.
                    table.Header(header =>
                    {
                        foreach (var label in new[] { "No", "流派名", "区分", "特徴" })
                            header.Cell().Background(p.Navy).Padding(5).Text(label).FontSize(8.8f).SemiBold().FontColor(Colors.White);
                    });
                    for (var index = 0; index < request.Entries.Count; index++)
                    {
                        var entry = request.Entries[index];
                        // Zebra striping uses Washi on odd indexes: index 0, the baseline, is
                        // white, index 1 is Washi, index 2 is white again.
                        var bg = index % 2 == 1 ? p.Washi : "#FFFFFF";
                        // Row numbers are 1-based, so the baseline is No 1.
                        table.Cell().Background(bg).BorderBottom(0.7f).BorderColor(p.Line).Padding(4).Text($"{index + 1}").FontSize(8.6f);
                        table.Cell().Background(bg).BorderBottom(0.7f).BorderColor(p.Line).Padding(4).Text(entry.DisplayName).FontSize(9f).SemiBold().FontColor(p.Navy);
                        table.Cell().Background(bg).BorderBottom(0.7f).BorderColor(p.Line).Padding(4).Text(entry.Category).FontSize(8.4f).FontColor(p.SubInk);
                        table.Cell().Background(bg).BorderBottom(0.7f).BorderColor(p.Line).Padding(4).Text(entry.Description).FontSize(7.8f).FontColor(p.SubInk);
                    }
                });

                column.Item().PaddingTop(14).Border(1).BorderColor(p.Line).Background(p.Washi).Padding(12).Text("本レポートは、同じ生年月日を複数の流派（計算条件のプリセット）で計算し、結果の違いを比べるための監査資料です。どの流派が優れているかを示すものではなく、四柱推命の各流派が前提とする計算条件の違いをご確認いただくためのものです。").FontSize(9.6f).LineHeight(1.6f);
            });
            AddFooter(page, ctx);
        });
    }

    /// <summary>
    /// Lays out one row per rule set, with each of the four pillars compared against the baseline's
    /// pillar of the same kind.
    /// </summary>
    private static void AddPillarPage(IDocumentContainer container, PdfReportContext ctx, IReadOnlyList<RuleSetComparisonPdfEntry> entries, RuleSetComparisonPdfEntry baseline)
    {
        var p = ctx.Palette;
        container.Page(page =>
        {
            ConfigurePage(page, ctx);
            page.Content().Column(column =>
            {
                AddHeading(column, ctx, "比較表　柱ごとの干支", $"基準＝{baseline.DisplayName}。基準と異なるセルを淡色でハイライトしています");
                column.Item().PaddingTop(10).DefaultTextStyle(x => x.LineHeight(1.3f)).Table(table =>
                {
                    table.ColumnsDefinition(columns =>
                    {
                        columns.RelativeColumn(1.4f);
                        columns.RelativeColumn();
                        columns.RelativeColumn();
                        columns.RelativeColumn();
                        columns.RelativeColumn();
                    });
                    table.Header(header =>
                    {
                        foreach (var label in new[] { "流派", "年柱", "月柱", "日柱", "時柱" })
                            header.Cell().Background(p.Navy).Padding(5).Text(label).FontSize(8.8f).SemiBold().FontColor(Colors.White);
                    });
                    for (var index = 0; index < entries.Count; index++)
                    {
                        var entry = entries[index];
                        var bg = index % 2 == 1 ? p.Washi : "#FFFFFF";
                        table.Cell().Background(bg).BorderBottom(0.7f).BorderColor(p.Line).Padding(5).Text(entry.DisplayName).FontSize(9f).SemiBold().FontColor(p.Navy);
                        // Strings are compared exactly with !=, so any entry, not just the
                        // baseline, whose text matches the baseline's stays unhighlighted; true
                        // centres the text.
                        Cell(table, p, bg, entry.YearPillar, entry.YearPillar != baseline.YearPillar, true);
                        Cell(table, p, bg, entry.MonthPillar, entry.MonthPillar != baseline.MonthPillar, true);
                        Cell(table, p, bg, entry.DayPillar, entry.DayPillar != baseline.DayPillar, true);
                        Cell(table, p, bg, entry.HourPillar, entry.HourPillar != baseline.HourPillar, true);
                    }
                });
                column.Item().PaddingTop(10).Text("※ 年柱の切替（立春／冬至等）、日柱の切替（0時／夜子時等）、時刻補正の有無といった計算条件の違いが、柱の干支の差として現れます。").FontSize(8.4f).FontColor(p.SubInk);
            });
            AddFooter(page, ctx);
        });
    }

    /// <summary>
    /// Lays out a table of structure, yojin and void branches, each highlighted against the
    /// baseline, plus a free-text memo column.
    /// </summary>
    private static void AddDifferencePage(IDocumentContainer container, PdfReportContext ctx, IReadOnlyList<RuleSetComparisonPdfEntry> entries, RuleSetComparisonPdfEntry baseline)
    {
        var p = ctx.Palette;
        container.Page(page =>
        {
            ConfigurePage(page, ctx);
            page.Content().Column(column =>
            {
                AddHeading(column, ctx, "比較表　蔵干・格局・用神・空亡の差分", $"基準＝{baseline.DisplayName}。基準と異なるセルを淡色でハイライトしています");
                column.Item().PaddingTop(10).DefaultTextStyle(x => x.LineHeight(1.3f)).Table(table =>
                {
                    table.ColumnsDefinition(columns =>
                    {
                        columns.RelativeColumn(1.1f);
                        columns.RelativeColumn(1.1f);
                        columns.RelativeColumn(0.9f);
                        columns.RelativeColumn(1.2f);
                        columns.RelativeColumn(1.8f);
                    });
                    table.Header(header =>
                    {
                        foreach (var label in new[] { "流派", "格局", "用神", "空亡", "差分メモ（蔵干等を含む）" })
                            header.Cell().Background(p.Navy).Padding(5).Text(label).FontSize(8.6f).SemiBold().FontColor(Colors.White);
                    });
                    for (var index = 0; index < entries.Count; index++)
                    {
                        var entry = entries[index];
                        var bg = index % 2 == 1 ? p.Washi : "#FFFFFF";
                        table.Cell().Background(bg).BorderBottom(0.7f).BorderColor(p.Line).Padding(5).Text(entry.DisplayName).FontSize(8.8f).SemiBold().FontColor(p.Navy);
                        Cell(table, p, bg, entry.Structure, entry.Structure != baseline.Structure);
                        Cell(table, p, bg, entry.Yojin, entry.Yojin != baseline.Yojin);
                        // Void branches use a smaller 8-point font and stay left-aligned, since
                        // align keeps its default.
                        Cell(table, p, bg, entry.VoidBranches, entry.VoidBranches != baseline.VoidBranches, fontSize: 8f);
                        // The memo is written directly rather than through Cell, so it is never
                        // highlighted, even when it differs from the baseline's memo.
                        table.Cell().Background(bg).BorderBottom(0.7f).BorderColor(p.Line).Padding(5).Text(entry.DifferenceMemo).FontSize(7.8f).FontColor(p.SubInk);
                    }
                });
                column.Item().PaddingTop(10).Text("※ 蔵干（月律分野・二十八元）の取り方の違いは柱の干支そのものを変えないため、差分メモの列にのみ記載しています。格局・用神は蔵干・強弱判定の違いから、空亡は日柱の違いから連動して変わることがあります。").FontSize(8.2f).FontColor(p.SubInk);
            });
            AddFooter(page, ctx);
        });
    }

    /// <summary>
    /// Describes the baseline in one paragraph, then adds one block per other rule set with its
    /// description and difference memo.
    /// </summary>
    private static void AddExplanationPage(IDocumentContainer container, PdfReportContext ctx, IReadOnlyList<RuleSetComparisonPdfEntry> entries, RuleSetComparisonPdfEntry baseline)
    {
        var p = ctx.Palette;
        // Filtering is by RuleSetId, not position, so a later entry sharing the baseline's id is
        // dropped too. With a single entry, no blocks are added.
        var others = entries.Where(e => e.RuleSetId != baseline.RuleSetId).ToList();
        container.Page(page =>
        {
            ConfigurePage(page, ctx);
            page.Content().Column(column =>
            {
                AddHeading(column, ctx, "流派差の解説", "どの計算条件の違いが、それぞれの流派の結果の違いを生んでいるか");
                column.Item().PaddingTop(4).Text($"基準（{baseline.DisplayName}）：{baseline.Description}").FontSize(9.4f).LineHeight(1.6f).FontColor(p.SubInk);
                foreach (var entry in others)
                {
                    // ShowEntire keeps each block on one page, moving it whole to the next page
                    // instead of splitting it.
                    column.Item().PaddingTop(12).ShowEntire().Column(block =>
                    {
                        block.Item().Row(row =>
                        {
                            // A 5-point coloured bar followed by an 8-point gap marks the start of
                            // each block.
                            row.ConstantItem(5).Background(p.Enji);
                            row.ConstantItem(8);
                            row.RelativeItem().Text($"{entry.DisplayName}（{entry.Category}）").FontSize(10.5f).Bold().FontColor(p.Navy);
                        });
                        block.Item().PaddingTop(4).Text(entry.Description).FontSize(9.2f).LineHeight(1.6f).FontColor(p.Ink);
                        block.Item().PaddingTop(3).Text($"基準との差分　{entry.DifferenceMemo}").FontSize(8.6f).FontColor(p.SubInk);
                    });
                }
                column.Item().PaddingTop(16).Background(p.Washi).Border(1).BorderColor(p.Line).Padding(10).Text("上記の説明は、各流派が採用している計算条件（年柱切替・日柱切替・時刻補正・蔵干方式・表記・大運・格局・神殺）の違いに基づくものです。設定軸そのものはすべての流派で共通しており、選ぶ値が異なるために結果が変わります。").FontSize(8.8f).LineHeight(1.6f);
            });
            AddFooter(page, ctx);
        });
    }

    /// <summary>
    /// Lays out a closing page: a heading without a subtitle, a purpose statement naming the
    /// customer, and the disclaimer.
    /// </summary>
    private static void AddClosingPage(IDocumentContainer container, PdfReportContext ctx, RuleSetComparisonPdfRequest request)
    {
        var p = ctx.Palette;
        container.Page(page =>
        {
            ConfigurePage(page, ctx);
            page.Content().Column(column =>
            {
                AddHeading(column, ctx, "免責事項・ご利用にあたって", null);
                column.Item().PaddingTop(12).Text($"本レポートは、{request.CustomerName} 様の同一の生年月日を複数の流派（計算条件のプリセット）で計算し、違いが生じる項目を並べただけの監査資料です。流派の優劣を判定・保証するものではなく、前提の違いをご確認いただくための資料です。").FontSize(10.5f).LineHeight(1.65f);
                column.Item().PaddingTop(18).Text("免責事項").FontSize(11f).SemiBold().FontColor(p.Enji);
                // The profile's disclaimer text is joined with a fixed no-copying line on a new
                // line.
                column.Item().PaddingTop(4).Text(ctx.Profile.Disclaimer + "\n・本書の内容を許可なく複製・転載することはご遠慮ください。").FontSize(9.5f).LineHeight(1.6f);
            });
            AddFooter(page, ctx);
        });
    }

    /// <summary>
    /// Adds one table cell. If isDiff is true, it uses the highlight background and Enji text;
    /// otherwise it uses the zebra colour and normal ink. align centres the text horizontally.
    /// </summary>
    private static void Cell(TableDescriptor table, PdfPalette p, string zebraBg, string value, bool isDiff, bool align = false, float fontSize = 8.6f)
    {
        var background = isDiff ? DiffHighlight : zebraBg;
        // Declared as IContainer and reassigned because AlignCenter returns a new container, and
        // the text must go into the returned one.
        IContainer box = table.Cell().Background(background).BorderBottom(0.7f).BorderColor(p.Line).Padding(5);
        if (align)
            box = box.AlignCenter();
        box.Text(value).FontSize(fontSize).FontColor(isDiff ? p.Enji : p.Ink);
    }
}
