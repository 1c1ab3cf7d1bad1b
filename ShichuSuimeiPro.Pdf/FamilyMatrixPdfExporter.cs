/*
 * Builds one PDF that compares every pair among three to six people, then returns the file's path,
 * size, page count and pair count. Export checks the request, registers the bundled font and puts
 * the theme and trial settings into one shared context. It then computes all pairs and every
 * member's annual rows once, before any page is laid out. Six static page builders use those lists
 * in a fixed order: cover, members, grade matrix, pair details, void calendar and closing. The
 * matrix and the pair details both take their grade from the same averaging helper, so the two
 * pages always agree.
 */
using FortuneKit.Pdf;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;
using ShichuSuimeiPro.Application.Operations;
using ShichuSuimeiPro.Core.Domain;
using ShichuSuimeiPro.Core.Services;

namespace ShichuSuimeiPro.Pdf;

/// <summary>
/// 親子・きょうだい・親友など「親しい複数人（3〜6名）の相性」を1冊の鑑定書にまとめる家族相性マトリクスPDFを生成する。
/// </summary>
public sealed class FamilyMatrixPdfExporter : IFamilyMatrixPdfExporter
{
    /// <summary>
    /// Only Export uses this engine, to build each member's run of annual rows. Every page builder
    /// is static and works only from data computed before the document is created.
    /// </summary>
    private readonly IShichuCalculationEngine engine;

    public FamilyMatrixPdfExporter(IShichuCalculationEngine engine)
    {
        this.engine = engine;
    }

    /// <summary>
    /// Export registers the font under this name before any page is built, and the report context
    /// carries the name so every page draws with the bundled font.
    /// </summary>
    private const string FontName = "ShichuMincho";

    /// <summary>同梱3ウェイトのファイル名。</summary>
    private static readonly string[] BundledFontFiles =
    {
        "ShipporiMincho-Medium.ttf",
        "ShipporiMincho-SemiBold.ttf",
        "ShipporiMincho-Bold.ttf"
    };

    /// <summary>空亡タイムラインの掲載年数（今年から12年間）。</summary>
    private const int TimelineYears = 12;

    /// <summary>ペア詳細の掲載上限。超えた分は「マトリクス参照」の注記で委譲する。</summary>
    private const int MaxPairDetails = 15;

    /// <summary>
    /// The steps run in a fixed order: check, prepare the folder and font, compute the data, lay
    /// out the pages, write the file. The result's page count is read back from the written file
    /// because the pair detail section can run onto more sheets than the number of page calls.
    /// </summary>
    public FamilyMatrixPdfResult Export(FamilyMatrixPdfRequest request)
    {
        if (string.IsNullOrWhiteSpace(request.FamilyName))
            throw new ArgumentException("Family name is required.", nameof(request));
        if (string.IsNullOrWhiteSpace(request.OutputDirectory))
            throw new ArgumentException("Output directory is required.", nameof(request));
        var memberCount = request.Members.Count;
        // The range is inclusive, so two or seven members throw. The matrix, member table and
        // calendar therefore always have three to six rows.
        if (memberCount is < FamilyMatrixLimits.MinMembers or > FamilyMatrixLimits.MaxMembers)
            throw new ArgumentOutOfRangeException(nameof(request),
                $"家族相性マトリクスは{FamilyMatrixLimits.MinMembers}〜{FamilyMatrixLimits.MaxMembers}名に対応しています（{request.Members.Count}名が指定されました）。");

        // This creates the folder if it is missing and does nothing if it already exists, so
        // GeneratePdf below can always write into it.
        Directory.CreateDirectory(request.OutputDirectory);
        PdfFonts.EnsureRegistered(FontName,
            Path.Combine(AppContext.BaseDirectory, "resources", "fonts"),
            BundledFontFiles);

        // A null profile falls back to the default branding, so the closing page always has a
        // profile to read its disclaimer from.
        var preparedProfile = request.Profile ?? ShichuBranding.DefaultProfile;
        var ctx = new PdfReportContext(
            preparedProfile,
            request.IsTrial,
            FontName,
            ShichuPremiumDesignThemes.Resolve(request.DesignThemeId),
            trialWatermark: "体験版\u3000SAMPLE",
            trialTag: "【体験版・SAMPLE】 ");

        var members = request.Members;
        var pairs = BuildPairs(members);
        // The void label and the base year come from the first member only and are used for
        // everyone. Index 0 always exists here because the count check above requires at least
        // three members.
        var voidLabel = members[0].Chart.Profile.VoidLabel;
        var currentYear = members[0].Chart.AnnualBaseYear;
        // Every member's rows are requested with the same start year and length. This keeps each
        // calendar row in line with the columns, which are sized from the first member's rows.
        var timelines = members
            .Select(m => (Name: m.DisplayName, Rows: engine.BuildAnnualFortuneRange(m.Chart, currentYear, TimelineYears)))
            .ToList();

        // Pages print in the order of these calls, so swapping two calls reorders the report.
        var document = Document.Create(container =>
        {
            AddCoverPage(container, ctx, request.FamilyName, members);
            AddMemberOverviewPage(container, ctx, members, voidLabel);
            AddMatrixPage(container, ctx, members, pairs);
            AddPairDetailPages(container, ctx, pairs);
            AddVoidTimelinePage(container, ctx, timelines, currentYear, voidLabel);
            AddClosingPage(container, ctx, request.FamilyName);
        });

        // The name includes the local time down to the second. The whole string goes through
        // MakeSafeFileName because the family name is free user input.
        var fileName = PdfReportComponents.MakeSafeFileName(
            $"{request.FamilyName}_{DateTime.Now:yyyyMMdd_HHmmss}_家族相性マトリクス.pdf");
        var filePath = Path.Combine(request.OutputDirectory, fileName);
        document.GeneratePdf(filePath);

        // The page count is taken from the file rather than counted from the builders, because the
        // pair detail section is a single page call whose blocks spill onto as many sheets as they
        // need.
        var storedPages = PdfPageCounter.Count(filePath);
        var fileSize = new FileInfo(filePath).Length;
        return new FamilyMatrixPdfResult(
            filePath,
            fileSize,
            storedPages,
            pairs.Count,
            DateTimeOffset.Now,
            $"家族相性マトリクスPDF（{members.Count}名・{pairs.Count}組）を作成しました。");
    }

    /// <summary>メンバーを入力順に保ったまま全組み合わせを列挙する（A＝左のメンバー、B＝右のメンバー）。</summary>
    private static List<MemberPair> BuildPairs(IReadOnlyList<FamilyMatrixMember> members)
    {
        // For n members the loops with i < j yield n(n−1)/2 pairs. For example, four members give
        // (0,1), (0,2), (0,3), (1,2), (1,3), (2,3). Each pair is analysed once here, and the
        // matrix and detail pages both reuse that result.
        var pairs = new List<MemberPair>();
        for (var i = 0; i < members.Count; i++)
        {
            for (var j = i + 1; j < members.Count; j++)
            {
                pairs.Add(new MemberPair(i, j, members[i], members[j],
                    CompatibilityAnalyzer.Analyze(members[i].Chart, members[j].Chart)));
            }
        }
        return pairs;
    }

    /// <summary>テーマ別点数の平均点。点数が無い場合は0（記号は「▲」）を返す。</summary>
    private static int OverallScore(CompatibilityResult result)
    {
        // This guard stops Average from throwing on an empty sequence. The returned 0 maps to the
        // lowest grade.
        if (result.Scores.Count == 0) return 0;
        // Math.Round rounds halves to even by default, so an average of 72.5 becomes 72 and 73.5
        // becomes 74. For example, scores 80, 70, 60, 75 and 90 average 75 and print as ○.
        return (int)Math.Round(result.Scores.Average(s => s.Score));
    }

    /// <summary>平均点から評価記号を返す。既存鑑定の5テーマ平均に対する区分をそのまま再利用する。</summary>
    private static string GradeSymbol(int overallScore) => overallScore switch
    {
        >= 80 => "◎",
        >= 65 => "○",
        >= 50 => "△",
        _ => "▲"
    };

    // ---------------------------------------------------------------
    // ページ1：表紙
    // ---------------------------------------------------------------

    private static void AddCoverPage(
        IDocumentContainer container,
        PdfReportContext ctx,
        string familyName,
        IReadOnlyList<FamilyMatrixMember> members)
    {
        var p = ctx.Palette;
        container.Page(page =>
        {
            PdfReportComponents.ConfigurePage(page, ctx);
            page.Content().Column(column =>
            {
                PdfReportComponents.AddHeading(column, ctx, "家族相性マトリクス鑑定書",
                    $"{familyName} 様\u3000ご家族・親しいご関係にある{members.Count}名の相性を一覧できる鑑定書");

                column.Item().PaddingTop(20).Table(table =>
                {
                    // The number and date columns have fixed widths, and the name column takes
                    // whatever width is left.
                    table.ColumnsDefinition(columns =>
                    {
                        columns.ConstantColumn(30);   // No.
                        columns.RelativeColumn();     // お名前
                        columns.ConstantColumn(120);  // 生年月日
                    });
                    table.Header(header =>
                    {
                        foreach (var label in new[] { "No", "お名前", "生年月日" })
                        {
                            header.Cell().Background(p.Navy).Padding(6)
                                .Text(label).FontSize(9.5f).SemiBold().FontColor(Colors.White);
                        }
                    });
                    for (var i = 0; i < members.Count; i++)
                    {
                        var member = members[i];
                        // Odd-indexed rows get the palette's washi colour and even rows white,
                        // which alternates the bands. Every table in this file uses the same rule.
                        var band = i % 2 == 1 ? p.Washi : "#FFFFFF";
                        // Cells fill the table row by row, so each member must add exactly as many
                        // cells as there are columns (three here). A new column needs a matching
                        // cell in this loop, or later cells shift.
                        table.Cell().Background(band).BorderBottom(0.8f).BorderColor(p.Line).Padding(6)
                            .Text((i + 1).ToString()).FontSize(10);
                        table.Cell().Background(band).BorderBottom(0.8f).BorderColor(p.Line).Padding(6)
                            .Text(member.DisplayName).FontSize(11).SemiBold().FontColor(p.Navy);
                        table.Cell().Background(band).BorderBottom(0.8f).BorderColor(p.Line).Padding(6)
                            .Text(member.Chart.Input.BirthDate.ToString("yyyy年M月d日")).FontSize(10);
                    }
                });

                column.Item().PaddingTop(20).Background(p.Washi).Border(1).BorderColor(p.Line).Padding(12)
                    .Text("本書は、ご家族や親しいご関係にある皆さまの間柄を、四柱推命の相性鑑定でまとめてご覧いただくための資料です。"
                        + "どなたかを評価したり比較したりするものではなく、お互いの持ち味を知り、"
                        + "日々の関わり方を見つめ直すヒントとしてご活用ください。")
                    .FontSize(9.8f).LineHeight(1.6f);

                // This date comes from the local clock at layout time, read separately from the
                // timestamp in the file name.
                column.Item().PaddingTop(12)
                    .Text($"作成日　{DateTime.Now:yyyy年M月d日}").FontSize(10).FontColor(p.SubInk);
            });
            PdfReportComponents.AddFooter(page, ctx);
        });
    }

    // ---------------------------------------------------------------
    // ページ2：各人の命式の要約
    // ---------------------------------------------------------------

    private static void AddMemberOverviewPage(
        IDocumentContainer container,
        PdfReportContext ctx,
        IReadOnlyList<FamilyMatrixMember> members,
        string voidLabel)
    {
        var p = ctx.Palette;
        container.Page(page =>
        {
            PdfReportComponents.ConfigurePage(page, ctx);
            page.Content().Column(column =>
            {
                PdfReportComponents.AddHeading(column, ctx, "メンバー一覧", "各人の三柱（年柱・月柱・日柱）・格局・" + voidLabel);

                column.Item().PaddingTop(12).Table(table =>
                {
                    table.ColumnsDefinition(columns =>
                    {
                        columns.RelativeColumn(1.3f); // お名前
                        columns.ConstantColumn(50);   // 年柱
                        columns.ConstantColumn(50);   // 月柱
                        columns.ConstantColumn(50);   // 日柱
                        columns.RelativeColumn(1.1f); // 格局
                        columns.RelativeColumn(1.0f); // 空亡
                    });
                    table.Header(header =>
                    {
                        // The last header is the void label taken from the first member, so the
                        // heading, this header and the footnote all use the same wording.
                        foreach (var label in new[] { "お名前", "年柱", "月柱", "日柱", "格局", voidLabel })
                        {
                            header.Cell().Background(p.Navy).Padding(5)
                                .Text(label).FontSize(8.8f).SemiBold().FontColor(Colors.White);
                        }
                    });
                    for (var i = 0; i < members.Count; i++)
                    {
                        // Six cells per member match the six columns defined above, in the same
                        // order.
                        var chart = members[i].Chart;
                        var band = i % 2 == 1 ? p.Washi : "#FFFFFF";
                        table.Cell().Background(band).BorderBottom(0.8f).BorderColor(p.Line).Padding(5)
                            .Text(members[i].DisplayName).FontSize(9.6f).SemiBold().FontColor(p.Navy);
                        table.Cell().Background(band).BorderBottom(0.8f).BorderColor(p.Line).Padding(5)
                            .Text(chart.YearPillar.Pillar.Kanji).FontSize(9.4f);
                        table.Cell().Background(band).BorderBottom(0.8f).BorderColor(p.Line).Padding(5)
                            .Text(chart.MonthPillar.Pillar.Kanji).FontSize(9.4f);
                        table.Cell().Background(band).BorderBottom(0.8f).BorderColor(p.Line).Padding(5)
                            .Text(chart.DayPillar.Pillar.Kanji).FontSize(9.4f);
                        table.Cell().Background(band).BorderBottom(0.8f).BorderColor(p.Line).Padding(5)
                            .Text(chart.Structure.Name).FontSize(8.8f);
                        table.Cell().Background(band).BorderBottom(0.8f).BorderColor(p.Line).Padding(5)
                            .Text(chart.VoidBranches).FontSize(9).FontColor(p.SubInk);
                    }
                });

                column.Item().PaddingTop(10)
                    .Text("※ 格局は命式の骨格を表す判定です。" + voidLabel + "は生年月日から一意に決まる宿命的な巡りの区分です。")
                    .FontSize(8.4f).FontColor(p.SubInk);
            });
            PdfReportComponents.AddFooter(page, ctx);
        });
    }

    // ---------------------------------------------------------------
    // ページ3：相性マトリクス（対角線は「―」）
    // ---------------------------------------------------------------

    private static void AddMatrixPage(
        IDocumentContainer container,
        PdfReportContext ctx,
        IReadOnlyList<FamilyMatrixMember> members,
        IReadOnlyList<MemberPair> pairs)
    {
        var p = ctx.Palette;
        container.Page(page =>
        {
            PdfReportComponents.ConfigurePage(page, ctx);
            page.Content().Column(column =>
            {
                PdfReportComponents.AddHeading(column, ctx, "相性マトリクス",
                    "総合評価\u3000◎良好・○おおむね良好・△普通・▲要調整（対角線は該当なしの―）");

                column.Item().PaddingTop(12).Table(table =>
                {
                    table.ColumnsDefinition(columns =>
                    {
                        // The first column holds the row names. One equal-width column per member
                        // follows, so the grid is n by n plus the name column.
                        columns.ConstantColumn(78);
                        foreach (var _ in members) columns.RelativeColumn();
                    });
                    table.Header(header =>
                    {
                        // The empty corner cell fills the name column's header, so the member
                        // names line up over their own columns.
                        header.Cell().Background(p.Navy).Padding(5).Text("").FontColor(Colors.White).FontSize(8.6f);
                        foreach (var member in members)
                        {
                            header.Cell().Background(p.Navy).Padding(4).AlignCenter()
                                .Text(member.DisplayName).FontSize(8).SemiBold().FontColor(Colors.White);
                        }
                    });
                    for (var i = 0; i < members.Count; i++)
                    {
                        var band = i % 2 == 1 ? p.Washi : "#FFFFFF";
                        table.Cell().Background(band).BorderBottom(0.8f).BorderColor(p.Line).Padding(5)
                            .Text(members[i].DisplayName).FontSize(9).SemiBold().FontColor(p.Navy);
                        for (var j = 0; j < members.Count; j++)
                        {
                            // A member paired with itself has no result, so the diagonal gets a
                            // dash. The continue skips the pair lookup, which would otherwise find
                            // nothing.
                            if (i == j)
                            {
                                table.Cell().Background(band).BorderBottom(0.8f).BorderColor(p.Line).Padding(5)
                                    .AlignCenter().Text("―").FontSize(11).FontColor(p.SubInk);
                                continue;
                            }
                            // BuildPairs stores only i < j, so this lookup accepts either order.
                            // Cell (2,0) and cell (0,2) therefore show the same pair, and the
                            // matrix is symmetric. Every off-diagonal pair of indexes exists in
                            // the list, so First always finds a match.
                            var pair = pairs.First(pr => (pr.IndexA == i && pr.IndexB == j) || (pr.IndexA == j && pr.IndexB == i));
                            var overall = OverallScore(pair.Result);
                            table.Cell().Background(band).BorderBottom(0.8f).BorderColor(p.Line).Padding(5)
                                .AlignCenter().Text(GradeSymbol(overall)).FontSize(13).Bold().FontColor(p.Navy);
                        }
                    }
                });

                column.Item().PaddingTop(10)
                    .Text("※ 評価記号は既存の1対1相性鑑定（恋愛・結婚・仕事・家族・金銭感覚の5テーマ平均）の区分をそのまま用いています。"
                        + "優劣ではなく、関わり方の目安としてご覧ください。")
                    .FontSize(8.6f).FontColor(p.SubInk);
            });
            PdfReportComponents.AddFooter(page, ctx);
        });
    }

    // ---------------------------------------------------------------
    // ページ4：ペア別詳細（合・冲の成立／テーマ別評価／ひとこと所見）
    // ---------------------------------------------------------------

    private static void AddPairDetailPages(
        IDocumentContainer container,
        PdfReportContext ctx,
        IReadOnlyList<MemberPair> pairs)
    {
        var p = ctx.Palette;
        var shown = pairs.Take(MaxPairDetails).ToList();

        // All pairs share a single page call, and QuestPDF carries the column onto as many further
        // pages as it needs.
        container.Page(page =>
        {
            PdfReportComponents.ConfigurePage(page, ctx);
            page.Content().Column(column =>
            {
                PdfReportComponents.AddHeading(column, ctx, "ペア別\u3000相性の詳しい所見",
                    $"{shown.Count}組・成立している干支関係／テーマ別評価／ひとこと所見");

                foreach (var pair in shown)
                {
                    // ShowEntire keeps each pair's block on one page: if it does not fit, the
                    // whole block moves to the next page instead of splitting.
                    column.Item().PaddingTop(14).ShowEntire().Column(block =>
                    {
                        var overall = OverallScore(pair.Result);
                        block.Item().Background(p.Washi).Border(0.8f).BorderColor(p.Line).Padding(8)
                            .Row(row =>
                            {
                                row.RelativeItem().Text($"{pair.A.DisplayName}\u3000×\u3000{pair.B.DisplayName}")
                                    .FontSize(12).Bold().FontColor(p.Navy);
                                row.AutoItem().Text($"{GradeSymbol(overall)}\u3000平均{overall}点")
                                    .FontSize(12).Bold().FontColor(p.Enji);
                            });

                        var relations = pair.Result.PairRelations;
                        // Only the first three relations are listed, joined by a full-width slash.
                        // An empty list prints a fixed sentence instead.
                        var relationsText = relations.Count == 0
                            ? "際立った合・冲はありません。"
                            : string.Join("／", relations.Take(3).Select(r => $"{r.Category}：{r.Kind}"));
                        block.Item().PaddingTop(5)
                            .Text("成立している干支関係\u3000" + relationsText)
                            .FontSize(8.8f).LineHeight(1.5f).FontColor(p.Ink);

                        block.Item().PaddingTop(6).Table(table =>
                        {
                            table.ColumnsDefinition(columns =>
                            {
                                columns.ConstantColumn(64);
                                columns.ConstantColumn(56);
                                columns.RelativeColumn();
                            });
                            // One row is added per theme score. With no scores the table is empty,
                            // while the header above shows ▲ with 0 points.
                            foreach (var score in pair.Result.Scores)
                            {
                                table.Cell().BorderBottom(0.5f).BorderColor(p.Line).Padding(3)
                                    .Text(score.Theme).FontSize(8.6f).SemiBold();
                                table.Cell().BorderBottom(0.5f).BorderColor(p.Line).Padding(3).AlignCenter()
                                    .Text(score.Grade).FontSize(8.2f).FontColor(p.Navy);
                                table.Cell().BorderBottom(0.5f).BorderColor(p.Line).Padding(3)
                                    .Text(score.Point).FontSize(8.2f).FontColor(p.SubInk);
                            }
                        });

                        block.Item().PaddingTop(6)
                            .Text("五行の補完\u3000" + pair.Result.ElementComplementNote)
                            .FontSize(8.4f).LineHeight(1.5f).FontColor(p.SubInk);
                        block.Item().PaddingTop(2)
                            .Text(pair.Result.VoidOverlapNote)
                            .FontSize(8.4f).LineHeight(1.5f).FontColor(p.SubInk);
                        block.Item().PaddingTop(6)
                            .Text("ひとこと\u3000" + FirstLine(pair.Result.Summary))
                            .FontSize(8.6f).LineHeight(1.5f).FontColor(p.Ink);
                    });
                }

                if (pairs.Count > MaxPairDetails)
                {
                    column.Item().PaddingTop(12)
                        .Text($"※ 組み合わせが多いため、ペア詳細は{MaxPairDetails}組まで掲載しています。"
                            + "全体のご関係は前ページの相性マトリクスをご覧ください。")
                        .FontSize(8.4f).FontColor(p.SubInk);
                }
            });
            PdfReportComponents.AddFooter(page, ctx);
        });
    }

    /// <summary>所見文の先頭行を返す。先頭行が空白のみの場合は所見文全体を返す。</summary>
    private static string FirstLine(string summary)
    {
        // CRLF is normalised first, so "A\r\nB" returns "A" rather than "A\r".
        var normalized = summary.Replace("\r\n", "\n");
        // Split always returns at least one element, so first is never null for a non-null
        // summary.
        var first = normalized.Split('\n').FirstOrDefault();
        // A blank first line falls back to the whole text. For example, "\nB" gives an empty first
        // line, so "\nB" is returned unchanged.
        return string.IsNullOrWhiteSpace(first) ? summary : first;
    }

    // ---------------------------------------------------------------
    // ページ5：空亡カレンダー（誰がいつ空亡に入るかを並列比較する）
    // ---------------------------------------------------------------

    private static void AddVoidTimelinePage(
        IDocumentContainer container,
        PdfReportContext ctx,
        IReadOnlyList<(string Name, IReadOnlyList<AnnualFortuneRow> Rows)> timelines,
        int currentYear,
        string voidLabel)
    {
        var p = ctx.Palette;
        // The column count comes from the first member's row count. It falls back to TimelineYears
        // only when the list is empty, which the member check in Export rules out.
        var years = timelines.Count > 0 ? timelines[0].Rows.Count : TimelineYears;
        container.Page(page =>
        {
            PdfReportComponents.ConfigurePage(page, ctx);
            page.Content().Column(column =>
            {
                PdfReportComponents.AddHeading(column, ctx, "家族の" + voidLabel + "カレンダー",
                    $"{currentYear}年から{years}年間・誰がいつ{voidLabel}かをまとめて確認できる一覧（●が該当年）");

                column.Item().PaddingTop(10).DefaultTextStyle(x => x.LineHeight(1.2f)).Table(table =>
                {
                    table.ColumnsDefinition(columns =>
                    {
                        columns.ConstantColumn(86);
                        // One fixed name column plus one relative column per year, so 12 years
                        // give 13 columns.
                        for (var i = 0; i < years; i++) columns.RelativeColumn();
                    });
                    table.Header(header =>
                    {
                        header.Cell().Background(p.Navy).Padding(4)
                            .Text("お名前").FontSize(7.8f).SemiBold().FontColor(Colors.White);
                        for (var i = 0; i < years; i++)
                        {
                            // Headers count up from currentYear, so with 12 years starting at year
                            // Y the last header is Y+11. The marks underneath come from the rows,
                            // not from these numbers.
                            header.Cell().Background(p.Navy).Padding(3).AlignCenter()
                                .Text((currentYear + i).ToString()).FontSize(7f).FontColor(Colors.White);
                        }
                    });
                    for (var i = 0; i < timelines.Count; i++)
                    {
                        var band = i % 2 == 1 ? p.Washi : "#FFFFFF";
                        table.Cell().Background(band).BorderBottom(0.6f).BorderColor(p.Line).Padding(4)
                            .Text(timelines[i].Name).FontSize(8.4f).SemiBold().FontColor(p.Navy);
                        // Each member adds one cell per annual row, so the grid stays aligned only
                        // while every member's row count equals years.
                        foreach (var row in timelines[i].Rows)
                        {
                            // Non-void years get an empty string so the cell still exists and the
                            // columns stay aligned.
                            var mark = row.IsVoidYear ? "●" : string.Empty;
                            table.Cell().Background(band).BorderBottom(0.6f).BorderColor(p.Line).Padding(3).AlignCenter()
                                .Text(mark).FontSize(9f).FontColor(p.Enji);
                        }
                    }
                });

                column.Item().PaddingTop(8)
                    .Text("※ " + voidLabel + "の年は行動を控える年ではなく、力を蓄え、内面と向き合う時期とされています。"
                        + "ご家族どうしで重なる年・重ならない年を知り、お互いを労わり合う参考にしてください。")
                    .FontSize(8.4f).FontColor(p.SubInk);
            });
            PdfReportComponents.AddFooter(page, ctx);
        });
    }

    // ---------------------------------------------------------------
    // ページ6：結び
    // ---------------------------------------------------------------

    private static void AddClosingPage(IDocumentContainer container, PdfReportContext ctx, string familyName)
    {
        var p = ctx.Palette;
        container.Page(page =>
        {
            PdfReportComponents.ConfigurePage(page, ctx);
            page.Content().Column(column =>
            {
                PdfReportComponents.AddHeading(column, ctx, "結び・ご利用にあたって");

                column.Item().PaddingTop(12)
                    .Text(familyName + " 様のご家族・親しいご関係にある皆さまが、それぞれの持ち味を知り、日々の関わり方を"
                        + "見つめ直すきっかけになれば幸いです。本書の評価は優劣を示すものではなく、"
                        + "お互いを理解し合うためのヒントとしてご活用ください。")
                    .FontSize(10.5f).LineHeight(1.65f);

                column.Item().PaddingTop(18).Text("免責事項").FontSize(11).SemiBold().FontColor(p.Enji);
                // The profile's disclaimer comes first, followed on a new line by a fixed notice
                // about copying.
                column.Item().PaddingTop(4)
                    .Text(ctx.Profile.Disclaimer + "\n" + "・本書の内容を許可なく複製・転載することはご遠慮ください。")
                    .FontSize(9.5f).LineHeight(1.6f);
            });
            PdfReportComponents.AddFooter(page, ctx);
        });
    }

    /// <summary>メンバー2名（A＝左のメンバー、B＝右のメンバー）の相性結果。</summary>
    private sealed record MemberPair(
        int IndexA,
        int IndexB,
        FamilyMatrixMember A,
        FamilyMatrixMember B,
        CompatibilityResult Result);
}
