/*
 * Validates the request, then lines up the requested year's monthly fortune rows by calendar month
 * 1 to 12 and derives a MonthDetail for each. A MonthDetail holds the relation hits against the
 * natal pillars, a headline chosen from those hits, the nayin-to-day-master note, the climate fit
 * and a void flag. The two parallel twelve-slot lists, where a month without data is null, feed
 * every page builder, so the cover counts, the overview table and the month pages all show the
 * same figures. Pages are appended in a fixed order: cover, year overview, months 1 to 12, then
 * closing. The PDF is written to the output directory and then measured for its page count and
 * byte size.
 */
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;
using FortuneKit.Pdf;
using static FortuneKit.Pdf.PdfReportComponents;
using ShichuSuimeiPro.Application.Operations;
using ShichuSuimeiPro.Core.Domain;
using ShichuSuimeiPro.Core.Services;
using ShichuSuimeiPro.Text;
using QuestColors = QuestPDF.Helpers.Colors;

namespace ShichuSuimeiPro.Pdf;

/// <summary>
/// 年指定の「月運深掘りレポート」PDF。
/// 暦月ごと（節入り基準）に月運の干支・十神・命式との位相判定・納音と日主の関係・調候との
/// 適合度を解説する。月運そのものの十干十二支（<see cref="MonthlyDeepReportPdfRequest.MonthlyFortunes"/>）と
/// 人の命式（<see cref="MonthlyDeepReportPdfRequest.PersonChart"/>）を突き合わせる。
/// </summary>
public sealed class MonthlyDeepReportPdfExporter : IMonthlyDeepReportPdfExporter
{
    /// <summary>
    /// Family name that the bundled font files are registered under and that the context passes to
    /// every page, so both uses must stay the same string.
    /// </summary>
    private const string FontName = "ShichuMincho";

    /// <summary>
    /// Three weights of one face, looked up in resources/fonts under the application's base
    /// directory and registered together under FontName.
    /// </summary>
    private static readonly string[] BundledFontFiles =
    {
        "ShipporiMincho-Medium.ttf",
        "ShipporiMincho-SemiBold.ttf",
        "ShipporiMincho-Bold.ttf",
    };

    /// <summary>
    /// Produces the report file and returns its path, byte size, page count, creation time and a
    /// summary message. An empty name, directory or fortune list throws ArgumentException before
    /// any folder, font or file work.
    /// </summary>
    public MonthlyDeepReportPdfResult Export(MonthlyDeepReportPdfRequest request)
    {
        if (string.IsNullOrWhiteSpace(request.CustomerName))
            throw new ArgumentException("Customer name is required.", nameof(request));
        if (string.IsNullOrWhiteSpace(request.OutputDirectory))
            throw new ArgumentException("Output directory is required.", nameof(request));
        // Only an empty list is rejected. A list missing some months is accepted, and those months
        // become null slots that render as placeholders.
        if (request.MonthlyFortunes.Count == 0)
            throw new ArgumentException("Monthly fortunes are required.", nameof(request));

        // Creates the folder when it is absent and does nothing when it exists, so the later write
        // always has a target directory.
        Directory.CreateDirectory(request.OutputDirectory);
        PdfFonts.EnsureRegistered(FontName, Path.Combine(AppContext.BaseDirectory, "resources", "fonts"),
            BundledFontFiles);

        var theme = ShichuPremiumDesignThemes.Resolve(request.DesignThemeId);
        // Falls back to the default branding profile when the request carries none. The trial flag
        // and both trial strings go to the shared report components through this context.
        var ctx = new PdfReportContext(request.Profile ?? ShichuBranding.DefaultProfile,
            request.IsTrial, FontName, theme, TrialWatermark: "体験版　SAMPLE", TrialFileMarker: "【体験版・SAMPLE】 ");
        var chart = request.PersonChart;

        // 各暦月の月運行（12か月）を年頭から並べ、月ごとに命式との位相を算出しておく
        var monthRows = Enumerable.Range(1, 12)
            .Select(m => MonthlyFortuneCalendar.RowForCalendarMonth(request.MonthlyFortunes, request.Year, m))
            .ToList();
        // Index m - 1 holds month m in both lists. A null row yields a null detail, so the lists
        // stay aligned, and the page builders rely on this when they read monthRows[m - 1] and
        // monthDetails[m - 1] together.
        var monthDetails = monthRows
            .Select(row => row is null ? null : BuildMonthDetail(chart, row))
            .ToList();

        // The call order here is the page order in the PDF. Each Add method appends its own page.
        var document = Document.Create(container =>
        {
            AddCoverPage(container, ctx, request, monthDetails);
            AddYearOverviewPage(container, ctx, request, monthRows, monthDetails);
            for (var m = 1; m <= 12; m++)
                AddMonthPage(container, ctx, request, m, monthRows[m - 1], monthDetails[m - 1]);
            AddClosingPage(container, ctx, request);
        });

        // The name joins the customer name, the local time down to the second, the report title
        // and the year. MakeSafeFileName is then applied to the whole string.
        var filePath = Path.Combine(request.OutputDirectory,
            MakeSafeFileName($"{request.CustomerName}_{DateTime.Now:yyyyMMdd_HHmmss}_月運深掘りレポート_{request.Year}年.pdf"));
        document.GeneratePdf(filePath);

        // The count is read back from the written file rather than assumed to be fifteen, because
        // content that does not fit can flow onto further pages.
        var pageCount = PdfPageCounter.Count(filePath);
        var fileBytes = new FileInfo(filePath).Length;
        // Uses the same IsVoidBranch test as BuildMonthDetail, so this count equals the void-month
        // count shown on the cover.
        var voidMonths = monthRows.Count(r => r is not null && Sexagenary.IsVoidBranch(chart.VoidBranches, r.Pillar.Branch));
        return new MonthlyDeepReportPdfResult(
            filePath, fileBytes, pageCount, DateTimeOffset.Now,
            $"{request.Year}年の月運深掘りレポートを作成しました（{chart.Profile.VoidLabel}の月 {voidMonths} か月）。");
    }

    /// <summary>
    /// Compares one month's pillar with every natal pillar and bundles every figure the pages print
    /// for that month. It runs once per available month in Export, so no page recomputes anything.
    /// </summary>
    private static MonthDetail BuildMonthDetail(ChartResult chart, MonthlyFortuneRow month)
    {
        // 命式側は各柱、月運側は月運の干支として突き合わせる
        var natalPillars = chart.Pillars
            .Select(p => (p.Position, p.Pillar.Stem, p.Pillar.Branch))
            .ToArray();
        // Each natal pillar is passed as a (position, stem, branch) tuple, and the month side is
        // labelled with the fixed name given here. The returned hits supply Category for the
        // headline and Kind, Members and Note for the detail box.
        var hits = StemBranchRelations.DetectAgainst(natalPillars, "月運", month.Pillar.Stem, month.Pillar.Branch);

        // The headline depends only on which hit categories are present, not on how many hits
        // there are.
        var headline = PhaseHeadline(hits);

        // 納音（月運干支）と日主の関係
        var nayinName = Sexagenary.NayinName(month.Pillar.Index);
        // Name and element both come from the month pillar's sexagenary index, so two months with
        // the same pillar always get the same nayin.
        var nayinElement = Sexagenary.NayinElement(month.Pillar.Index);
        var dayStem = chart.DayPillar.Pillar.Stem;
        var dayElement = Sexagenary.StemElement(dayStem);
        // The month's nayin element goes first and the day element second, and NayinRelationNote
        // reads the relation labels in that direction.
        var nayinRelation = Sexagenary.ElementRelation(nayinElement, dayElement);
        var nayinNote = NayinRelationNote(nayinRelation, nayinElement, dayElement, dayStem);

        // 調候との適合度（月運の地支で判定）
        var climateQuality = ClimateAnalyzer.PeriodQuality(month.Pillar.Branch, chart.Climate);

        // A month is void when its branch is among the chart's void branches.
        var isVoidMonth = Sexagenary.IsVoidBranch(chart.VoidBranches, month.Pillar.Branch);

        return new MonthDetail(hits, headline, nayinName, nayinElement, nayinRelation, nayinNote,
            climateQuality, isVoidMonth);
    }

    /// <summary>
    /// Picks one headline by fixed priority: heaven-earth clash, then fuyin, then clash, then any
    /// of the three combinations, then punishment, harm or break, and otherwise a calm default. For
    /// example, hits in categories 冲 and 干合 give the clash headline because 冲 is checked first, and
    /// an empty list gives the calm default.
    /// </summary>
    private static string PhaseHeadline(IReadOnlyList<RelationHit> hits)
    {
        // Categories are compared as exact ordinal strings, so any category not spelled like these
        // literals falls through to the default.
        var kinds = hits.Select(h => h.Category).ToHashSet(StringComparer.Ordinal);
        if (kinds.Contains("天剋地冲"))
            return "大きな転機・刷新の月（反吟）";
        if (kinds.Contains("伏吟"))
            return "停滞・繰り返し・見直しの月（伏吟）";
        if (kinds.Contains("冲"))
            return "変動・環境が動きやすい月";
        if (kinds.Contains("干合") || kinds.Contains("支合") || kinds.Contains("三合"))
            return "縁・結び・好機の月";
        if (kinds.Contains("刑") || kinds.Contains("害") || kinds.Contains("破"))
            return "摩擦・調整の月（足元を固める）";
        return "命式との大きな合冲は目立たない、穏やかな月";
    }

    /// <summary>
    /// Turns the relation label into one sentence. Any label other than the four listed falls into
    /// the last arm, which describes the day master controlling the nayin element.
    /// </summary>
    private static string NayinRelationNote(string relation, string nayinElement, string dayElement, string dayStem)
    {
        // For example, a day stem of 甲 with element 木 gives the label 日主（甲・木）, and that label is
        // inserted into every sentence.
        var dayLabel = $"日主（{dayStem}・{dayElement}）";
        return relation switch
        {
            "比和" => $"月運の納音の{nayinElement}は{dayLabel}と同じ気で、日主の持ち味がそのまま重なりやすい月とされます。",
            "相生・生じる" => $"月運の納音の{nayinElement}が{dayLabel}を生じる関係（相生）で、周囲からの助けや学びを受け取りやすい月とされます。",
            "相生・生じられる" => $"{dayLabel}が月運の納音の{nayinElement}を生じる関係（相生）で、日主の力を外へ向けて発揮しやすい月とされます。",
            "相剋・剋す" => $"月運の納音の{nayinElement}が{dayLabel}を剋す関係（相剋）で、責任や課題と向き合う場面が増えやすい月とされます。",
            _ => $"{dayLabel}が月運の納音の{nayinElement}を剋す関係（相剋）で、日主から働きかけて成果を形にしやすい月とされます。",
        };
    }

    /// <summary>
    /// The figures come from the precomputed details. A null month counts in neither figure, while
    /// the denominator printed beside each figure stays twelve.
    /// </summary>
    private static void AddCoverPage(IDocumentContainer container, PdfReportContext ctx,
        MonthlyDeepReportPdfRequest request, IReadOnlyList<MonthDetail?> monthDetails)
    {
        var p = ctx.Palette;
        var chart = request.PersonChart;
        var voidMonths = monthDetails.Count(d => d is not null && d.IsVoidMonth);
        // A month counts as phased when it has at least one hit of any category, including those
        // that only get the friction headline.
        var phaseMonths = monthDetails.Count(d => d is not null && d.PhaseHits.Count > 0);

        container.Page(page =>
        {
            ConfigurePage(page, ctx);
            page.Content().Column(column =>
            {
                AddHeading(column, ctx, "月運深掘りレポート", $"{request.Year}年　{ctx.Profile.Brand}");

                column.Item().PaddingTop(24f).AlignCenter()
                    .Text($"{request.Year}").FontSize(44).Bold().FontColor(p.Navy);
                column.Item().PaddingTop(4f).AlignCenter()
                    .Text("年の月運を1か月ずつ深掘り").FontSize(12).FontColor(p.SubInk);
                column.Item().PaddingTop(34f).AlignCenter()
                    .Text(request.CustomerName + "　様").FontSize(20).Bold().FontColor(p.Navy);
                column.Item().PaddingTop(24f).AlignCenter().Width(220f)
                    .LineHorizontal(0.8f).LineColor(p.Gold);

                // Two columns: a fixed 160-point key column and a value column that takes the rest
                // of the width.
                column.Item().PaddingTop(18f).Table(table =>
                {
                    table.ColumnsDefinition(columns =>
                    {
                        columns.ConstantColumn(160f);
                        columns.RelativeColumn();
                    });
                    AddKeyValueRow(table, ctx, "対象", $"{request.Year}年1月〜12月（暦月・節入り基準で月運を割り当て）");
                    AddKeyValueRow(table, ctx, "収録内容",
                        "月運の干支・十神・命式との位相判定・納音と日主の関係・調候との適合度");
                    AddKeyValueRow(table, ctx, "命式との位相が成立する月", $"{phaseMonths} か月／12か月");
                    AddKeyValueRow(table, ctx, chart.Profile.VoidLabel + "の月", $"{voidMonths} か月／12か月");
                    // The local clock is read when the page is composed, which is separate from
                    // the reading taken for the file name.
                    AddKeyValueRow(table, ctx, "作成日", $"{DateTime.Now:yyyy年M月d日}");
                });

                column.Item().PaddingTop(16f).Background(p.Washi).Border(1)
                    .BorderColor(p.Line).Padding(12f)
                    .Text("本レポートは、月運（節入り基準）の干支と命式との関係を、大運・年運と同じ判定基準で" +
                          "1か月ごとに整理したものです。吉凶を断定するものではなく、月ごとの過ごし方の目安として" +
                          "ご活用ください。")
                    .FontSize(9.6f).LineHeight(1.65f);
            });
            AddFooter(page, ctx);
        });
    }

    /// <summary>
    /// Builds one table row per calendar month from the same two aligned lists. A missing month
    /// shows dashes in its data cells.
    /// </summary>
    private static void AddYearOverviewPage(IDocumentContainer container, PdfReportContext ctx,
        MonthlyDeepReportPdfRequest request, IReadOnlyList<MonthlyFortuneRow?> monthRows,
        IReadOnlyList<MonthDetail?> monthDetails)
    {
        var p = ctx.Palette;
        var voidLabel = request.PersonChart.Profile.VoidLabel;

        container.Page(page =>
        {
            ConfigurePage(page, ctx);
            page.Content().Column(column =>
            {
                AddHeading(column, ctx, "年間概観", $"{request.Year}年の12か月一覧（節入り基準）");

                column.Item().PaddingTop(10f).Table(table =>
                {
                    table.ColumnsDefinition(columns =>
                    {
                        columns.ConstantColumn(34f); // 月
                        columns.ConstantColumn(50f); // 節気
                        columns.ConstantColumn(42f); // 干支
                        columns.ConstantColumn(48f); // 十神
                        columns.ConstantColumn(30f); // 空亡
                        columns.RelativeColumn(1.1f); // 命式との位相
                        columns.RelativeColumn(1.1f); // 調候との適合度
                    });

                    table.Header(header =>
                    {
                        // The void column's header uses the profile's VoidLabel rather than a
                        // fixed word, matching the label used in the legend below.
                        foreach (var h in new[] { "月", "節気", "干支", "十神", voidLabel, "命式との位相", "調候との適合度" })
                        {
                            header.Cell().Background(p.Navy).Padding(4f)
                                .Text(h).FontColor(QuestColors.White).FontSize(8.2f).SemiBold();
                        }
                    });

                    for (var m = 1; m <= 12; m++)
                    {
                        var row = monthRows[m - 1];
                        var detail = monthDetails[m - 1];
                        // A void month gets a fixed highlight colour that overrides the stripe.
                        // Otherwise even months use the palette's Washi colour and odd months
                        // white, so month 4 not void is Washi, month 5 is white, and a void month
                        // 4 is highlighted.
                        var fill = (detail is not null && detail.IsVoidMonth) ? "#F2DEE0" : (m % 2 == 0 ? p.Washi : "#FFFFFF");
                        // QuestPDF fills table cells left to right, so these seven cells must
                        // match the seven columns defined above, in the same order, for each month
                        // to stay on one row.
                        table.Cell().Background(fill).BorderBottom(0.7f).BorderColor(p.Line)
                            .Padding(4f).Text($"{m}月").FontSize(8.4f);
                        table.Cell().Background(fill).BorderBottom(0.7f).BorderColor(p.Line)
                            .Padding(4f).Text(row?.TermLabel ?? "—").FontSize(7.8f);
                        table.Cell().Background(fill).BorderBottom(0.7f).BorderColor(p.Line)
                            .Padding(4f).Text(row?.Pillar.Kanji ?? "—").FontSize(8.8f).SemiBold().FontColor(p.Navy);
                        table.Cell().Background(fill).BorderBottom(0.7f).BorderColor(p.Line)
                            .Padding(4f).Text(row?.StemTenGod ?? "—").FontSize(7.8f);
                        // The marker appears only for void months. Other months, including null
                        // ones, get an empty cell.
                        table.Cell().Background(fill).BorderBottom(0.7f).BorderColor(p.Line)
                            .Padding(4f).Text(detail is not null && detail.IsVoidMonth ? "●" : "").FontSize(8.4f).FontColor(p.Enji);
                        table.Cell().Background(fill).BorderBottom(0.7f).BorderColor(p.Line)
                            .Padding(4f).Text(detail?.PhaseHeadline ?? "—").FontSize(7.6f);
                        table.Cell().Background(fill).BorderBottom(0.7f).BorderColor(p.Line)
                            .Padding(4f).Text(detail?.ClimateQuality ?? "—").FontSize(7.6f);
                    }
                });

                // Explains the ● marker with the same profile label used in the header.
                column.Item().PaddingTop(10f).Text(
                        $"● は{voidLabel}に該当する月です。「命式との位相」「調候との適合度」の詳細は各月のページに記載しています。")
                    .FontSize(8.6f).FontColor(p.SubInk);
            });
            AddFooter(page, ctx);
        });
    }

    /// <summary>
    /// monthIndex is 1-based and only used in the heading. A month with no row or no detail gets
    /// just the heading and a notice.
    /// </summary>
    private static void AddMonthPage(IDocumentContainer container, PdfReportContext ctx,
        MonthlyDeepReportPdfRequest request, int monthIndex, MonthlyFortuneRow? month, MonthDetail? detail)
    {
        var p = ctx.Palette;
        var chart = request.PersonChart;

        container.Page(page =>
        {
            ConfigurePage(page, ctx);
            page.Content().Column(column =>
            {
                AddHeading(column, ctx, $"{request.Year}年 {monthIndex}月の深掘り",
                    month is null ? "月運データなし" : $"{month.TermLabel}　{month.Pillar.Kanji}（{month.StemTenGod}）");

                // Export makes detail null exactly when month is null. Checking both here lets the
                // rest of the page use them without null checks.
                if (month is null || detail is null)
                {
                    column.Item().PaddingTop(14f).Text("この月の月運データを取得できませんでした。").FontSize(10f);
                    return;
                }

                column.Item().PaddingTop(10f).Row(row =>
                {
                    row.RelativeItem().Column(left =>
                    {
                        left.Item().Text("この月の十神").FontSize(9.5f).FontColor(p.SubInk);
                        left.Item().PaddingTop(2f).Text(month.StemTenGod)
                            .FontSize(15f).Bold().FontColor(p.Navy);
                    });
                    row.RelativeItem().Column(right =>
                    {
                        right.Item().Text(chart.Profile.VoidLabel + "の月か").FontSize(9.5f).FontColor(p.SubInk);
                        right.Item().PaddingTop(2f).Text(detail.IsVoidMonth ? "該当あり" : "なし")
                            .FontSize(15f).Bold().FontColor(detail.IsVoidMonth ? p.Enji : p.Navy);
                    });
                });

                // Shows the row's own Note when it has text, and otherwise a generic void sentence
                // built from the profile's label.
                if (detail.IsVoidMonth)
                {
                    column.Item().PaddingTop(6f).Text(string.IsNullOrWhiteSpace(month.Note)
                            ? chart.Profile.VoidLabel + "に該当する月です。"
                            : month.Note)
                        .FontSize(9.4f).FontColor(p.SubInk);
                }

                // 命式との位相判定
                column.Item().PaddingTop(14f)
                    .Text("命式との位相判定（月運干支×命式）").FontSize(11f).SemiBold().FontColor(p.Navy);
                column.Item().PaddingTop(3f)
                    .Text(detail.PhaseHeadline).FontSize(9.8f).SemiBold().FontColor(p.Enji);
                // With no hits, a fixed sentence replaces the detail box, while the calm headline
                // above is still shown.
                if (detail.PhaseHits.Count == 0)
                {
                    column.Item().PaddingTop(4f)
                        .Text("この月の月運干支と命式の年月日（時柱を含む場合は時柱も）との間に、強い合・冲は成立していません。")
                        .FontSize(9.6f);
                }
                else
                {
                    column.Item().PaddingTop(4f).Background(p.Washi).Border(0.8f).BorderColor(p.Line)
                        .Padding(10f).Column(box =>
                        {
                            // Each hit becomes one bullet in the form Kind（Members）：Note。
                            foreach (var hit in detail.PhaseHits)
                            {
                                box.Item().PaddingTop(2f)
                                    .Text($"・{hit.Kind}（{hit.Members}）：{hit.Note}。")
                                    .FontSize(9.2f);
                            }
                        });
                }

                // 納音と日主の関係
                column.Item().PaddingTop(12f)
                    .Text("納音（月運干支）と日主の関係").FontSize(11f).SemiBold().FontColor(p.Navy);
                column.Item().PaddingTop(4f)
                    .Text(detail.NayinName + "（" + detail.NayinElement + "）")
                    .FontSize(13f).Bold().FontColor(p.Navy);
                column.Item().PaddingTop(3f)
                    .Text(detail.NayinNote).FontSize(9.4f).LineHeight(1.6f);

                // 調候との適合度
                column.Item().PaddingTop(12f)
                    .Text("調候との適合度").FontSize(11f).SemiBold().FontColor(p.Navy);
                column.Item().PaddingTop(4f)
                    .Text(detail.ClimateQuality).FontSize(10.5f).Bold().FontColor(p.Navy);
                // These climate verdicts come from the natal chart and repeat unchanged on every
                // month page. Only ClimateQuality above differs from month to month.
                column.Item().PaddingTop(3f)
                    .Text($"命式の調候（寒暖燥湿）は{chart.Climate.WarmColdVerdict}・{chart.Climate.DryWetVerdict}で、" +
                          $"必要な五行は{chart.Climate.NeededElement}です。")
                    .FontSize(9.4f).LineHeight(1.6f).FontColor(p.SubInk);
            });
            AddFooter(page, ctx);
        });
    }

    /// <summary>
    /// Final page: a summary naming the customer and year, the profile's disclaimer, and a fixed
    /// reproduction notice.
    /// </summary>
    private static void AddClosingPage(IDocumentContainer container, PdfReportContext ctx,
        MonthlyDeepReportPdfRequest request)
    {
        var p = ctx.Palette;

        container.Page(page =>
        {
            ConfigurePage(page, ctx);
            page.Content().Column(column =>
            {
                AddHeading(column, ctx, "ご利用にあたって", null);
                column.Item().PaddingTop(12f)
                    .Text(
                        $"本レポートは、{request.CustomerName} 様の{request.Year}年の月運（節入り基準）と命式との位相判定・納音・調候との適合度を、" +
                        "大運・年運と同じ判定基準で月単位に展開したものです。占い全般の性質上、将来を保証するものではありません。" +
                        "日々の過ごし方の目安としてご活用ください。")
                    .FontSize(10.5f).LineHeight(1.65f);
                column.Item().PaddingTop(18f).Text("免責事項").FontSize(11f).SemiBold().FontColor(p.Enji);
                // The reproduction notice is appended after a newline, so it always starts on its
                // own line below the profile text.
                column.Item().PaddingTop(4f)
                    .Text(ctx.Profile.Disclaimer + "\n・本書の内容を許可なく複製・転載することはご遠慮ください。")
                    .FontSize(9.5f).LineHeight(1.6f);
            });
            AddFooter(page, ctx);
        });
    }

    /// <summary>
    /// Per-month result built once by BuildMonthDetail and read by the cover, the overview and the
    /// month pages. NayinRelation is stored but only NayinNote is printed.
    /// </summary>
    private sealed record MonthDetail(
        IReadOnlyList<RelationHit> PhaseHits,
        string PhaseHeadline,
        string NayinName,
        string NayinElement,
        string NayinRelation,
        string NayinNote,
        string ClimateQuality,
        bool IsVoidMonth);
}
