/*
 * Builds Four Pillars reading reports with QuestPDF, either writing one PDF file to a folder or
 * turning the same document into PNG page images for preview. Both entry points check the request,
 * register the bundled Mincho font family and build a PdfReportContext, then call BuildDocument,
 * which picks a builder by report kind. The summary, annual-fortune and compatibility builders add
 * a fixed sequence of pages. The standard and lifetime builders first make a list of keyed chapter
 * descriptors, then reorder or drop them using the stored layout settings. They render those
 * chapters after the cover, followed by an optional author page and the closing page. Most pages
 * are filled from request.SummaryLines by group name, and charts come from request.ChartSvgs by
 * position: 0 radar, 1 luck curve, 2 relation wheel.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using FortuneKit.Application.Operations;
using FortuneKit.Pdf;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;
using ShichuSuimeiPro.Application.Operations;

namespace ShichuSuimeiPro.Pdf;

/// <summary>
/// 四柱推命の PDF レポート生成（QuestPDF 版・章構成）。
/// 章（標準版）:
///  0. 表紙
///  1. 基本情報と計算条件
///  2. 命式・干支関係・神殺
///  3. 五行と身強身弱
///  4. 五行の勢い・空亡・人生の四季（総合鑑定のみ）
///  5. 領域リーディング（年柱・月柱・日柱・時柱）
///  6. 六親・性格の構造・健康（該当テーマ時のみ。総合鑑定では常設）
///  7. 命式チャート（五行レーダー・大運運勢曲線）
///  8. 命式相関図
///  9. 本文（散文の読物）
/// 10. 大運 → 11. 後天運の作用・開運 → 12. 年運
/// 13. 空亡ガイド（大運10期・向こう2年＋二重空亡）
/// 14. 日運カレンダー
/// </summary>
public sealed class SimplePdfReportExporter : IReadingReportExporter, IReadingReportPreviewer
{
    // QuestPDF に登録するバンドル和文フォント（resources/fonts 配下の TTF）のファミリー名。
    private const string FontName = "ShichuMincho";
    private const bool IsPremiumBuild = true; // プレミアム版

    /// <summary>
    /// The three weight files are passed with FontName to PdfFonts.EnsureRegistered before any
    /// document is built, from the resources/fonts folder beside the application binaries.
    /// </summary>
    private static readonly string[] BundledFontFiles =
    {
        "ShipporiMincho-Medium.ttf",
        "ShipporiMincho-SemiBold.ttf",
        "ShipporiMincho-Bold.ttf",
    };

    /// <summary>
    /// Optional source of chapter order and author-page text. When it is null, both entry points
    /// get no layout settings, so standard and lifetime reports keep their default chapter order
    /// and no author page is added.
    /// </summary>
    private readonly IReportLayoutStore? _layoutStore;

    /// <summary>
    /// Passing no store is allowed and gives the default layout described on _layoutStore.
    /// </summary>
    public SimplePdfReportExporter(IReportLayoutStore? layoutStore = null)
    {
        _layoutStore = layoutStore;
    }

    /// <summary>
    /// Runs synchronously and returns an already completed task; the token is checked once, before
    /// the output folder is created, and not during rendering. A missing Profile falls back to
    /// ShichuBranding.DefaultProfile. The result carries the written path, the file length read
    /// back from disk and a message built from the report title.
    /// </summary>
    public Task<ReportExportResultDto> ExportAsync(
        ReportExportRequest request,
        CancellationToken cancellationToken = default)
    {
        // The customer name starts the file name and is passed to the cover and basic-info pages,
        // so a blank name stops the export before any folder or file is touched.
        if (string.IsNullOrWhiteSpace(request.CustomerName))
            throw new ArgumentException("Customer name is required.", nameof(request));
        // Checked only here; the preview path returns images in memory and has no such
        // requirement.
        if (string.IsNullOrWhiteSpace(request.OutputDirectory))
            throw new ArgumentException("Output directory is required.", nameof(request));

        cancellationToken.ThrowIfCancellationRequested();
        _ = request.Kind; // 9プラン化に伴い種別によるプレミアム分岐は現状不要だが列挙を網羅

        // Creates the folder, including missing parent folders, so GeneratePdf can write into it;
        // an existing folder is left as it is.
        Directory.CreateDirectory(request.OutputDirectory);

        // The title is used in both the file name and the success message. Standard and any value
        // not listed share the default standard title, matching the default branch in
        // BuildDocument.
        var title = request.Kind switch
        {
            ReportExportKind.Summary => "要約版鑑定書",
            ReportExportKind.AnnualFortune => "年運レポート",
            ReportExportKind.Compatibility => "相性鑑定書",
            ReportExportKind.Lifetime => "一生鑑定書",
            _ => "標準版鑑定書",
        };
        // The name joins the customer name, the local time to the second and the title before
        // MakeSafeFileName processes it. Two exports of the same kind for the same customer within
        // one second therefore produce the same name.
        var safeName = PdfReportComponents.MakeSafeFileName(
            $"{request.CustomerName}_{DateTime.Now:yyyyMMdd_HHmmss}_{title}.pdf");
        var outputPath = Path.Combine(request.OutputDirectory, safeName);

        // Fonts must be registered before BuildDocument runs, since every page uses ctx's font
        // family. The folder is resolved against AppContext.BaseDirectory, not the current working
        // directory.
        var fontDirectory = Path.Combine(AppContext.BaseDirectory, "resources", "fonts");
        PdfFonts.EnsureRegistered(FontName, fontDirectory, BundledFontFiles);
        // 体験版（IsTrial）は「体験版・SAMPLE」の透かし付きで描画する。
        var ctx = new PdfReportContext(
            request.Profile ?? ShichuBranding.DefaultProfile,
            request.IsTrial,
            FontName,
            ShichuPremiumDesignThemes.Resolve(request.DesignThemeId),
            TrialPlaceholder: "体験版　SAMPLE",
            WatermarkText: "【体験版・SAMPLE】 ");

        // Layout settings are fetched on every export rather than kept in this instance, so a
        // layout saved between two exports applies to the second one.
        var layoutSettings = LoadLayoutSettings();
        // Settings go to BuildDocument, but only the standard and lifetime builders read them.
        var document = BuildDocument(request, ctx, layoutSettings);
        // Writes the whole file in one call; an error during layout or writing is thrown out of
        // ExportAsync before any result is built.
        document.GeneratePdf(outputPath);

        // The reported size is read back from the file just written, not estimated from the
        // document.
        var size = new FileInfo(outputPath).Length;
        return Task.FromResult(new ReportExportResultDto(
            outputPath, size, DateTimeOffset.Now, $"{title}（PDF）を作成しました。"));
    }

    /// <summary>
    /// Returns null when no store was given, and callers treat null as the default chapter order
    /// with no author page.
    /// </summary>
    private ReportLayoutSettings? LoadLayoutSettings() => _layoutStore?.Load();

    /// <summary>
    /// 選ばれた鑑定種別に応じて PDF のドキュメントを構築する（書き出しとプレビューで共用）。
    /// </summary>
    private static Document BuildDocument(ReportExportRequest request, PdfReportContext ctx, ReportLayoutSettings? layoutSettings) => request.Kind switch
    {
        ReportExportKind.Summary => BuildSummary(request, ctx),
        ReportExportKind.AnnualFortune => BuildAnnualFortune(request, ctx),
        ReportExportKind.Compatibility => BuildCompatibility(request, ctx),
        ReportExportKind.Lifetime => BuildLifetime(request, ctx, layoutSettings),
        _ => BuildStandard(request, ctx, layoutSettings),
    };

    /// <summary>
    /// プレビュー用のページ画像レンダリング。選ばれた鑑定種別の本文で描画します
    /// （PDF と透かし・紙面が一致）。
    /// </summary>
    public Task<IReadOnlyList<byte[]>> RenderPagesAsync(
        ReportExportRequest request,
        CancellationToken cancellationToken = default)
    {
        // Output directory is not checked here because images stay in memory; the name is still
        // needed for the cover and basic-info text.
        if (string.IsNullOrWhiteSpace(request.CustomerName))
            throw new ArgumentException("Customer name is required.", nameof(request));
        // As in ExportAsync, cancellation is only observed here, before font registration and
        // rendering.
        cancellationToken.ThrowIfCancellationRequested();

        _ = request.Kind; // 9プラン化に伴い種別によるプレミアム分岐は現状不要だが列挙を網羅

        // Font registration and the context arguments repeat those in ExportAsync exactly; any
        // difference between the two would make the preview differ from the PDF.
        var fontDirectory = Path.Combine(AppContext.BaseDirectory, "resources", "fonts");
        PdfFonts.EnsureRegistered(FontName, fontDirectory, BundledFontFiles);
        // プレビューも PDF と同じく「体験版と通常版」の差で判定する。
        var ctx = new PdfReportContext(
            request.Profile ?? ShichuBranding.DefaultProfile,
            request.IsTrial,
            FontName,
            ShichuPremiumDesignThemes.Resolve(request.DesignThemeId),
            TrialPlaceholder: "体験版　SAMPLE",
            WatermarkText: "【体験版・SAMPLE】 ");
        // Each page becomes one PNG at 150 DPI.
        var settings = new ImageGenerationSettings
        {
            RasterDpi = 150,
            ImageFormat = ImageFormat.Png,
            ImageCompressionQuality = ImageCompressionQuality.High,
        };
        // Same BuildDocument call as the export, with freshly loaded layout settings, so page
        // order and the author page match what the PDF would contain.
        var document = BuildDocument(request, ctx, LoadLayoutSettings());
        // The list holds one byte array per page in document order.
        var images = document.GenerateImages(settings).ToList();
        return Task.FromResult<IReadOnlyList<byte[]>>(images);
    }

    /// <summary>年運レポート：大運・年運・月運の運気の流れに絞る。</summary>
    private static Document BuildAnnualFortune(ReportExportRequest request, PdfReportContext ctx)
    {
        // Layout settings are not consulted for this kind, so the page order is fixed: cover,
        // basic info, luck-decade table, year and month table, narrative, day calendar when
        // present, and closing.
        var lines = request.SummaryLines;
        return Document.Create(container =>
        {
            AddCoverPage(container, request, ctx, "年運レポート");
            AddBasicInfoPage(container, request, ctx);
            // Each table page gets the full SummaryLines together with the group names it should
            // show.
            PdfReportComponents.AddGroupTablePage(container, ctx, "大運", "10年ごとの運勢の流れ",
                lines, new[] { "大運" });
            PdfReportComponents.AddGroupTablePage(container, ctx, "年運・月運", "年・月ごとの運勢の流れ",
                lines, new[] { "年運", "月運" });
            // Passes the four headings for the annual narrative; the summary and compatibility
            // reports pass their own lists, and the standard narrative chapter passes none.
            PdfReportComponents.AddReadingNarrativePages(container, ctx, request.ReadingText, "運勢の読み解き", "時の流れに沿った運気と開運の指針",
                new[] { "人生全体の運気の流れ", "現在の運気", "今年・来年の運勢", "開運の指針" });
            // Adds no page when the request has no day-calendar SVG, so the narrative can be
            // followed directly by the closing page.
            AddDayCalendarPage(container, request, ctx);
            // Every report kind ends with this closing page under the same heading.
            PdfReportComponents.AddClosingPage(container, ctx, request.ReadingText, "総合所見");
        });
    }

    /// <summary>相性鑑定書：二人の四柱と相性（干支関係・五行補完）に絞る。</summary>
    private static Document BuildCompatibility(ReportExportRequest request, PdfReportContext ctx)
    {
        // Unlike the other kinds, there is no basic-info page, and layout settings are ignored.
        var lines = request.SummaryLines;
        // When PremiumReadingLibrary is enabled, a day-stem compatibility heading is inserted
        // after the relations heading; otherwise the other eight headings keep the same order.
        var narrativeHeadings = ShichuSuimeiPro.Text.Library.PremiumReadingLibrary.Enabled
            ? new[] { "総合所見", "命式", "干支関係", "日干の相性", "恋愛", "結婚", "仕事", "家族", "金銭" }
            : new[] { "総合所見", "命式", "干支関係", "恋愛", "結婚", "仕事", "家族", "金銭" };
        return Document.Create(container =>
        {
            AddCoverPage(container, request, ctx, "相性鑑定書");
            // A single table page covers both charts, their relations and the theme scores.
            PdfReportComponents.AddGroupTablePage(container, ctx, "二人の命式と干支関係", "四柱・干支関係・テーマ別スコア",
                lines, new[] { "命式", "干支関係", "相性スコア" });
            PdfReportComponents.AddReadingNarrativePages(container, ctx, request.ReadingText, "相性の読み解き",
                "二人の命式が織りなす関係性",
                narrativeHeadings);
            PdfReportComponents.AddClosingPage(container, ctx, request.ReadingText, "総合所見");
        });
    }

    /// <summary>
    /// 章の並びをレイアウト設定に従って組み替えます。設定の順に有効な章を並べ、
    /// 設定に現れない章は標準順で後ろに追記します（無効にした章は出しません）。
    /// 設定が無ければ標準順のまま。表紙・自由ページ・結びは対象外です。
    /// </summary>
    private static List<ChapterDescriptor> ApplyChapterLayout(
        List<ChapterDescriptor> all,
        IReadOnlyList<ReportChapterSetting>? settings)
    {
        // With no settings or an empty list, the input list itself is returned, not a copy, so the
        // default order is used unchanged.
        if (settings is null || settings.Count == 0) return all;
        // Keys must be unique within all, because ToDictionary throws on a duplicate and that
        // would fail the whole build.
        var byKey = all.ToDictionary(d => d.Key);
        // seen records every key met in the settings, enabled or not, so disabled chapters are
        // also kept out of the second pass.
        var seen = new HashSet<string>();
        var ordered = new List<ChapterDescriptor>();
        foreach (var s in settings)
        {
            // Only the first setting for a key counts, and later duplicates are skipped. seen.Add
            // runs before the Enabled test, so a disabled key is still marked as seen.
            if (!seen.Add(s.Key) || !s.Enabled) continue;
            // Setting keys with no matching chapter, such as a chapter the theme left out of the
            // standard list, are ignored.
            if (byKey.TryGetValue(s.Key, out var d)) ordered.Add(d);
        }
        // Chapters the settings never mention are appended in default order. Example: all =
        // A,B,C,D and settings = C on, A off, X on, C off. The first pass gives C, and the second
        // pass adds B and D. A stays hidden and the result is C,B,D.
        foreach (var d in all)
        {
            if (seen.Add(d.Key)) ordered.Add(d);
        }
        return ordered;
    }

    /// <summary>
    /// 結びの直前に、鑑定者が執筆した自由なページ（タイトルと本文）を 1 ページ挿入します。
    /// タイトル／本文のどちらかが空ならページを出しません（プレビューと PDF の整合）。
    /// 本文は改行ごとに段落化します（1 ページに収まらない分は QuestPDF が自動でページ送り）。
    /// </summary>
    private static void AppendCustomChapterIfPresent(
        IDocumentContainer container,
        PdfReportContext ctx,
        ReportLayoutSettings? layoutSettings)
    {
        // Without layout settings there is no author page.
        if (layoutSettings is null) return;
        // A null title or body is treated as empty, and surrounding whitespace is removed before
        // the emptiness test.
        var title = (layoutSettings.CustomChapterTitle ?? "").Trim();
        var body = (layoutSettings.CustomChapterBody ?? "").Trim();
        // Both parts are required: a title with a blank body, or a body with no title, gives no
        // page in either the PDF or the preview.
        if (title.Length == 0 || body.Length == 0) return;
        AddCustomChapterPage(container, ctx, title, body);
    }

    /// <summary>
    /// 標準版鑑定書：表紙＋各章（レイアウト設定の順）＋自由ページ＋結び。
    /// </summary>
    private static Document BuildStandard(ReportExportRequest request, PdfReportContext ctx, ReportLayoutSettings? layoutSettings)
    {
        // The descriptor list depends on the theme, so the layout can only reorder or hide
        // chapters that this theme produced.
        var chapters = BuildStandardChapterDescriptors(request, ctx);
        // Uses StandardChapters, which is kept separate from the lifetime layout list.
        var ordered = ApplyChapterLayout(chapters, layoutSettings?.StandardChapters);
        return Document.Create(container =>
        {
            // The cover always comes first and cannot be moved by the layout.
            AddCoverPage(container, request, ctx, "標準版　総合鑑定");
            foreach (var chapter in ordered)
            {
                // Each Render call adds zero or more pages. The chart, relation-wheel and
                // day-calendar chapters add none when their SVG input is missing, even if the
                // layout enables them.
                chapter.Render(container);
            }
            // The author page always follows the chapters and comes before the closing page,
            // whatever the chapter order.
            AppendCustomChapterIfPresent(container, ctx, layoutSettings);
            PdfReportComponents.AddClosingPage(container, ctx, request.ReadingText, "総合所見");
        });
    }

    /// <summary>
    /// 標準版の各章（標準順）を返します。
    /// </summary>
    private static List<ChapterDescriptor> BuildStandardChapterDescriptors(ReportExportRequest request, PdfReportContext ctx)
    {
        // Every table chapter below captures the same SummaryLines list and filters it by its own
        // group names when rendered.
        var lines = request.SummaryLines;
        // テーマ未指定または「総合」を含む場合は総合鑑定として全章を入れ、
        // 個別テーマでは一部の章を省く。
        var theme = request.Theme ?? "";
        // isHolistic is true for a blank theme or a theme containing 総合. It adds the
        // elemental-momentum chapter and makes the family and health chapter always present.
        bool isHolistic = string.IsNullOrWhiteSpace(theme) || theme.Contains("総合");

        // These four chapters, and every chapter added without a condition below, appear for every
        // theme.
        var chapters = new List<ChapterDescriptor>
        {
            new("basic-info", c => AddBasicInfoPage(c, request, ctx)),
            new("mingshiki", c => PdfReportComponents.AddGroupTablePage(c, ctx, "命式", "四柱・蔵干・通変星・十二運",
                lines, new[] { "命式", "蔵干" })),
            new("ganshi-shinsatsu", c => PdfReportComponents.AddGroupTablePage(c, ctx, "干支関係・神殺", "干合・支合・冲刑害破と吉神凶殺",
                lines, new[] { "干支関係", "神殺" })),
            new("gogyou-shinjaku", c => PdfReportComponents.AddGroupTablePage(c, ctx, "五行と身強身弱", "五行バランスと命式の強弱",
                lines, new[] { "五行", "判定" })),
        };
        if (isHolistic)
        {
            chapters.Add(new("gogyou-ikioi", c => PdfReportComponents.AddGroupTablePage(c, ctx, "五行の勢い・空亡・人生の四季", "旺相休囚死／空亡の応用／宮位による人生の四季",
                lines, new[] { "五行の勢い", "空亡の応用", "人生の四季" })));
        }
        chapters.Add(new("domain-reading", c => AddDomainReadingPage(c, request, ctx)));
        // Example: the theme 恋愛運 is not holistic, so gogyou-ikioi is skipped but rokushin is kept.
        // The theme 仕事運 skips both and yields 13 chapters instead of 15.
        if (isHolistic || theme.Contains("恋愛") || theme.Contains("結婚") || theme.Contains("健康"))
        {
            chapters.Add(new("rokushin", c => PdfReportComponents.AddGroupTablePage(c, ctx, "六親・性格・健康", "家族の縁／通変星バランス／五行と臓腑",
                lines, new[] { "六親", "性格構造", "健康" })));
        }
        // The chart chapter needs at least one SVG, and the relation-wheel chapter after it needs
        // three.
        chapters.Add(new("chart", c => AddChartPage(c, request, ctx)));
        chapters.Add(new("relation-wheel", c => AddRelationWheelPage(c, request, ctx)));
        // The standard narrative passes no heading list, unlike the summary, annual and
        // compatibility reports.
        chapters.Add(new("narrative", c => PdfReportComponents.AddReadingNarrativePages(c, ctx, request.ReadingText, "鑑定本文", "命式が物語る、性質・才能・運気のすべて")));
        chapters.Add(new("daiun", c => PdfReportComponents.AddGroupTablePage(c, ctx, "大運", "10年ごとの運勢の流れ",
            lines, new[] { "大運" })));
        chapters.Add(new("daiun-sayou", c => PdfReportComponents.AddGroupTablePage(c, ctx, "後天運の作用・開運", "大運・年運の作用／開運ナビ／調候",
            lines, new[] { "運勢の作用", "開運ナビ", "調候" })));
        chapters.Add(new("nenun", c => PdfReportComponents.AddGroupTablePage(c, ctx, "年運", "年ごとの運勢の流れ",
            lines, new[] { "年運", "月運" })));
        // The void guide always adds a page, even when its groups are empty.
        chapters.Add(new("kubou-full-guide", c => AddKubouFullGuidePage(c, request, ctx)));
        // The last default chapter; it adds no page when the request has no calendar SVG.
        chapters.Add(new("day-calendar", c => AddDayCalendarPage(c, request, ctx)));
        return chapters;
    }

    /// <summary>
    /// 一生鑑定書（生涯大運全展開）：標準版の各章に、大運総覧と生涯10期の全展開を加えて構成する。
    /// </summary>
    private static Document BuildLifetime(ReportExportRequest request, PdfReportContext ctx, ReportLayoutSettings? layoutSettings)
    {
        // Unlike the standard report, the chapter set here does not depend on the theme.
        var chapters = BuildLifetimeChapterDescriptors(request, ctx);
        // Reads LifetimeChapters, so a lifetime layout is kept apart from the standard one even
        // though the keys are shared.
        var ordered = ApplyChapterLayout(chapters, layoutSettings?.LifetimeChapters);
        return Document.Create(container =>
        {
            // Only the cover subtitle differs from the standard report.
            AddCoverPage(container, request, ctx, "一生鑑定書　生涯大運全展開");
            foreach (var chapter in ordered)
            {
                chapter.Render(container);
            }
            AppendCustomChapterIfPresent(container, ctx, layoutSettings);
            PdfReportComponents.AddClosingPage(container, ctx, request.ReadingText, "総合所見");
        });
    }

    /// <summary>一生鑑定書の各章（標準版の全章＋大運総覧・大運各期）を標準順で返す。</summary>
    private static List<ChapterDescriptor> BuildLifetimeChapterDescriptors(ReportExportRequest request, PdfReportContext ctx)
    {
        var lines = request.SummaryLines;
        // Seventeen descriptors: the fifteen standard chapters regardless of theme, plus the luck
        // overview and the one-page-per-period chapters at the end. The keys match those of the
        // standard list.
        return new List<ChapterDescriptor>(17)
        {
            new("basic-info", c => AddBasicInfoPage(c, request, ctx)),
            new("mingshiki", c => PdfReportComponents.AddGroupTablePage(c, ctx, "命式", "四柱・蔵干・通変星・十二運",
                lines, new[] { "命式", "蔵干" })),
            new("ganshi-shinsatsu", c => PdfReportComponents.AddGroupTablePage(c, ctx, "干支関係・神殺", "干合・支合・冲刑害破と吉神凶殺",
                lines, new[] { "干支関係", "神殺" })),
            new("gogyou-shinjaku", c => PdfReportComponents.AddGroupTablePage(c, ctx, "五行と身強身弱", "五行バランスと命式の強弱",
                lines, new[] { "五行", "判定" })),
            new("gogyou-ikioi", c => PdfReportComponents.AddGroupTablePage(c, ctx, "五行の勢い・空亡・人生の四季", "旺相休囚死／空亡の応用／宮位による人生の四季",
                lines, new[] { "五行の勢い", "空亡の応用", "人生の四季" })),
            new("domain-reading", c => AddDomainReadingPage(c, request, ctx)),
            new("rokushin", c => PdfReportComponents.AddGroupTablePage(c, ctx, "六親・性格・健康", "家族の縁／通変星バランス／五行と臓腑",
                lines, new[] { "六親", "性格構造", "健康" })),
            new("chart", c => AddChartPage(c, request, ctx)),
            new("relation-wheel", c => AddRelationWheelPage(c, request, ctx)),
            new("narrative", c => PdfReportComponents.AddReadingNarrativePages(c, ctx, request.ReadingText, "鑑定本文", "命式が物語る、性質・才能・運気のすべて")),
            new("daiun", c => PdfReportComponents.AddGroupTablePage(c, ctx, "大運", "10年ごとの運勢の流れ",
                lines, new[] { "大運" })),
            new("daiun-sayou", c => PdfReportComponents.AddGroupTablePage(c, ctx, "後天運の作用・開運", "大運・年運の作用／開運ナビ／調候",
                lines, new[] { "運勢の作用", "開運ナビ", "調候" })),
            new("nenun", c => PdfReportComponents.AddGroupTablePage(c, ctx, "年運", "年ごとの運勢の流れ",
                lines, new[] { "年運", "月運" })),
            new("kubou-full-guide", c => AddKubouFullGuidePage(c, request, ctx)),
            new("day-calendar", c => AddDayCalendarPage(c, request, ctx)),
            new("luck-overview", c => AddLifetimeLuckOverviewPage(c, request, ctx)),
            new("luck-periods", c => AddLifetimeLuckPeriodPages(c, request, ctx)),
        };
    }

    /// <summary>鑑定者が書いた自由ページ（見出し＋段落）を描きます。</summary>
    private static void AddCustomChapterPage(IDocumentContainer container, PdfReportContext ctx, string title, string body)
    {
        // Palette colours come from the resolved design theme in ctx.
        var p = ctx.Palette;
        container.Page(page =>
        {
            PdfReportComponents.ConfigurePage(page, ctx);
            page.Content().Column(column =>
            {
                PdfReportComponents.AddHeading(column, ctx, title, "鑑定士からのメッセージ");
                // CRLF is turned into LF first so Windows line breaks split cleanly. Blank lines
                // are dropped and each line is trimmed, so one input line becomes one paragraph;
                // for example "a\r\n\r\n b" gives "a" and "b".
                var paragraphs = body.Replace("\r\n", "\n").Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
                // Called from AppendCustomChapterIfPresent, the body is non-blank after trimming,
                // so at least one paragraph results. The single-block branch covers a body that
                // yields none.
                if (paragraphs.Length == 0)
                {
                    column.Item().PaddingTop(14).Text(body).FontSize(10.2f).LineHeight(1.62f).FontColor(p.Ink);
                }
                else
                {
                    foreach (var paragraph in paragraphs)
                    {
                        // Each paragraph gets the same 14-point gap above it.
                        column.Item().PaddingTop(14).Text(paragraph).FontSize(10.2f).LineHeight(1.62f).FontColor(p.Ink);
                    }
                }
            });
            // Footer is added on every page type so page furniture stays consistent.
            PdfReportComponents.AddFooter(page, ctx);
        });
    }

    /// <summary>大運総覧（生涯10期）の章。</summary>
    private static void AddLifetimeLuckOverviewPage(IDocumentContainer container, ReportExportRequest request, PdfReportContext ctx)
    {
        // Takes rows of group 大運総覧 in SummaryLines order; that order sets the period numbers.
        // AddLifetimeLuckPeriodPages uses the same filter, so period n here matches page n there.
        var overviewRows = request.SummaryLines.Where(l => l.Group == "大運総覧").ToList();
        var p = ctx.Palette;
        container.Page(page =>
        {
            PdfReportComponents.ConfigurePage(page, ctx);
            page.Content().Column(column =>
            {
                PdfReportComponents.AddHeading(column, ctx, "大運総覧", "生涯10期・大運の一覧と運勢曲線");
                column.Item().PaddingTop(12).Table(table =>
                {
                    table.ColumnsDefinition(c =>
                    {
                        // Period, age and year columns have fixed widths, and the ten-god column
                        // takes the remaining width.
                        c.ConstantColumn(52);
                        c.ConstantColumn(80);
                        c.ConstantColumn(120);
                        c.RelativeColumn();
                    });
                    table.Header(header =>
                    {
                        foreach (var h in new[] { "期", "年齢", "西暦・干支", "十神・十二運" })
                        {
                            header.Cell().Background(p.Navy).Padding(5).Text(h).FontSize(9.5f).SemiBold().FontColor(QuestPDF.Helpers.Colors.White);
                        }
                    });
                    // With no rows, the header is still drawn and one cell spanning all four
                    // columns explains that data appears after a reading.
                    if (overviewRows.Count == 0)
                    {
                        table.Cell().ColumnSpan(4).BorderBottom(1).BorderColor(p.Line).Padding(6).Text("該当データなし（鑑定実行後に出力されます）").FontSize(9.5f);
                    }
                    for (var index = 0; index < overviewRows.Count; index++)
                    {
                        var row = overviewRows[index];
                        // Striping applies only when ctx.PremiumInnerPages is set. Odd indexes,
                        // meaning the second, fourth and later rows, get Washi and the rest are
                        // white.
                        var background = ctx.PremiumInnerPages && index % 2 == 1 ? p.Washi : "#FFFFFF";
                        // Period numbers are 1-based and come from list position, not from the row
                        // content. The label holds the age range, the value the year and
                        // stem-branch, and the note the ten god and twelve stage.
                        table.Cell().Background(background).BorderBottom(1).BorderColor(p.Line).Padding(5).Text($"第{index + 1}期").FontSize(9.5f);
                        table.Cell().Background(background).BorderBottom(1).BorderColor(p.Line).Padding(5).Text(row.Label).FontSize(9.5f);
                        table.Cell().Background(background).BorderBottom(1).BorderColor(p.Line).Padding(5).Text(row.Value).FontSize(9.5f).SemiBold();
                        table.Cell().Background(background).BorderBottom(1).BorderColor(p.Line).Padding(5).Text(row.Note).FontSize(9f).FontColor(p.Navy);
                    }
                });
                var images = request.ChartSvgs;
                // Reuses the luck-curve SVG at index 1, the same image the chart chapter shows;
                // nothing is drawn when there are fewer than two SVGs.
                if (images is { Count: > 1 })
                {
                    column.Item().PaddingTop(18).Text("大運の運勢曲線（十二運の強弱・現在を強調）").FontSize(12).SemiBold().FontColor(p.Navy);
                    column.Item().PaddingTop(6).Background(p.Washi).Border(1).BorderColor(p.Line).Padding(12)
                        .Svg(images[1]);
                }
            });
            PdfReportComponents.AddFooter(page, ctx);
        });
    }

    /// <summary>生涯10期の全展開（1期ごとに 1 ページ）。</summary>
    private static void AddLifetimeLuckPeriodPages(IDocumentContainer container, ReportExportRequest request, PdfReportContext ctx)
    {
        // Every detail group is filtered once, before the loop, and each period page reads from
        // these lists.
        var lines = request.SummaryLines;
        var overviewRows = lines.Where(l => l.Group == "大運総覧").ToList();
        var explainRows = lines.Where(l => l.Group == "大運期解説").ToList();
        var daiunVoidRows = lines.Where(l => l.Group == "大運期空亡").ToList();
        var daiunNayinRows = lines.Where(l => l.Group == "大運期納音").ToList();
        var daiunClimateRows = lines.Where(l => l.Group == "大運期調候").ToList();
        var interactionRows = lines.Where(l => l.Group == "大運期作用").ToList();
        var themeRows = lines.Where(l => l.Group == "大運期分野傾向").ToList();
        var yearRows = lines.Where(l => l.Group == "大運期年運").ToList();
        var tenGodDeepRows = lines.Where(l => l.Group == "大運期十神深読み").ToList();
        var stageDeepRows = lines.Where(l => l.Group == "大運期十二運深読み").ToList();
        var p = ctx.Palette;

        // One page per overview row; with no overview rows, this chapter adds no pages at all.
        for (var index = 0; index < overviewRows.Count; index++)
        {
            var overview = overviewRows[index];
            var rangeLabel = overview.Label;
            // The parsed ages feed both the heading and the year filter. An unparsable label
            // yields 0 to 0, so only year rows labelled 0 would match.
            var (startAge, endAge) = ParseAgeRange(rangeLabel);
            // Explanation, void, nayin, climate and interaction rows are matched to a period by
            // position only, so the nth row of each group belongs to the nth period. A group
            // shorter than the overview leaves later periods without that section.
            var explain = index < explainRows.Count ? explainRows[index] : null;
            var voidRow = index < daiunVoidRows.Count ? daiunVoidRows[index] : null;
            var nayinRow = index < daiunNayinRows.Count ? daiunNayinRows[index] : null;
            var climateRow = index < daiunClimateRows.Count ? daiunClimateRows[index] : null;
            var interaction = index < interactionRows.Count ? interactionRows[index] : null;
            // Field themes are matched by label prefix, so a row labelled '35-44歳｜仕事' belongs to
            // the period labelled '35-44歳'. The two deep-reading rows below need an exact label
            // match, and only the first match is used.
            var themesForPeriod = themeRows.Where(r => r.Label.StartsWith(rangeLabel + "｜", StringComparison.Ordinal)).ToList();
            var tenGodDeep = tenGodDeepRows.FirstOrDefault(r => r.Label == rangeLabel);
            var stageDeep = stageDeepRows.FirstOrDefault(r => r.Label == rangeLabel);
            // Year rows carry an age as their label. A row is kept when that age parses as an
            // invariant-culture integer within the inclusive range, so in 35 to 44 both 35 and 44
            // are included.
            var yearsForPeriod = yearRows.Where(r =>
                int.TryParse(r.Label, System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out var age)
                && age >= startAge && age <= endAge).ToList();

            container.Page(page =>
            {
                PdfReportComponents.ConfigurePage(page, ctx);
                page.Content().Column(column =>
                {
                    // The heading shows the parsed ages rather than the raw label, and the
                    // subtitle joins the overview value and note with a middle dot.
                    PdfReportComponents.AddHeading(column, ctx, $"大運各期　第{index + 1}期（{startAge}〜{endAge}歳）",
                        overview.Value + "・" + overview.Note);

                    // ① 本質の解説
                    if (explain is not null && !string.IsNullOrWhiteSpace(explain.Note))
                    {
                        // The explanation box appears only when its note is non-blank, while the
                        // void, nayin and climate blocks below appear whenever their row exists,
                        // even if its text is empty.
                        column.Item().PaddingTop(10).Background(p.Washi).Border(1).BorderColor(p.Line).Padding(10)
                            .Text(explain.Note).FontSize(10f).LineHeight(1.6f).FontColor(p.Ink);
                    }

                    // Each of the three blocks below shows a fixed 90-point caption, the value in
                    // bold, and the note underneath in a smaller muted size.
                    if (voidRow is not null)
                    {
                        column.Item().PaddingTop(10).Row(row =>
                        {
                            row.ConstantItem(90).Text("空亡（旬空）の該当").FontSize(9.5f).FontColor(p.SubInk);
                            row.RelativeItem().Text(voidRow.Value).FontSize(10.5f).SemiBold().FontColor(p.Navy);
                        });
                        column.Item().PaddingTop(3).Text(voidRow.Note).FontSize(9).FontColor(p.SubInk);
                    }
                    if (nayinRow is not null)
                    {
                        column.Item().PaddingTop(10).Row(row =>
                        {
                            row.ConstantItem(90).Text("納音").FontSize(9.5f).FontColor(p.SubInk);
                            row.RelativeItem().Text(nayinRow.Value).FontSize(10.5f).SemiBold().FontColor(p.Navy);
                        });
                        column.Item().PaddingTop(3).Text(nayinRow.Note).FontSize(9).LineHeight(1.55f).FontColor(p.SubInk);
                    }
                    if (climateRow is not null)
                    {
                        column.Item().PaddingTop(10).Row(row =>
                        {
                            row.ConstantItem(90).Text("調候（季節）").FontSize(9.5f).FontColor(p.SubInk);
                            row.RelativeItem().Text(climateRow.Value).FontSize(10.5f).SemiBold().FontColor(p.Navy);
                        });
                        column.Item().PaddingTop(3).Text(climateRow.Note).FontSize(9).LineHeight(1.55f).FontColor(p.SubInk);
                    }

                    // ③ 命式との作用
                    if (interaction is not null)
                    {
                        // The interaction section is shown whenever that period has a row.
                        column.Item().PaddingTop(12).Text("命式との作用").FontSize(11).SemiBold().FontColor(p.Navy);
                        // Value and note are joined with a Japanese full stop into one paragraph.
                        column.Item().PaddingTop(4).Text(interaction.Value + "。" + interaction.Note).FontSize(10).LineHeight(1.6f).FontColor(p.Ink);
                    }

                    // ④ 分野別の傾向
                    if (themesForPeriod.Count > 0)
                    {
                        column.Item().PaddingTop(12).Text("分野別の傾向").FontSize(11).SemiBold().FontColor(p.Navy);
                        foreach (var theme in themesForPeriod)
                        {
                            var themeName = theme.Label;
                            // Strips the period prefix up to the first full-width bar, so
                            // '35-44歳｜仕事' shows '仕事'; a label without the bar is shown whole.
                            var barIndex = theme.Label.IndexOf('｜');
                            if (barIndex >= 0) themeName = theme.Label[(barIndex + 1)..];
                            column.Item().PaddingTop(5).Row(row =>
                            {
                                // The field name sits in a fixed 46-point column, so longer names
                                // wrap inside it.
                                row.ConstantItem(46).Text(themeName).FontSize(9.5f).SemiBold().FontColor(p.Enji);
                                row.RelativeItem().Text(theme.Value).FontSize(9.5f).LineHeight(1.5f).FontColor(p.Ink);
                            });
                        }
                    }

                    // 十神・十二運の深読み
                    if (tenGodDeep is not null && !string.IsNullOrWhiteSpace(tenGodDeep.Note))
                    {
                        // Each deep reading appears only when its note is non-blank; its value is
                        // appended to the section title.
                        column.Item().PaddingTop(12).Text($"十神の深読み　{tenGodDeep.Value}").FontSize(11).SemiBold().FontColor(p.Navy);
                        column.Item().PaddingTop(5).Text(tenGodDeep.Note).FontSize(9.4f).LineHeight(1.6f).FontColor(p.Ink);
                    }
                    if (stageDeep is not null && !string.IsNullOrWhiteSpace(stageDeep.Note))
                    {
                        column.Item().PaddingTop(12).Text($"十二運の深読み　{stageDeep.Value}").FontSize(11).SemiBold().FontColor(p.Navy);
                        column.Item().PaddingTop(5).Text(stageDeep.Note).FontSize(9.4f).LineHeight(1.6f).FontColor(p.Ink);
                    }

                    // ⑤ 年運一覧
                    if (yearsForPeriod.Count > 0)
                    {
                        column.Item().PaddingTop(12).Text("この期間の年運一覧").FontSize(11).SemiBold().FontColor(p.Navy);
                        column.Item().PaddingTop(5).Table(table =>
                        {
                            table.ColumnsDefinition(c =>
                            {
                                c.ConstantColumn(40);
                                c.ConstantColumn(110);
                                c.RelativeColumn();
                            });
                            table.Header(header =>
                            {
                                foreach (var h in new[] { "年齢", "西暦・干支", "十神・十二運" })
                                {
                                    header.Cell().Background(p.Navy).Padding(4).Text(h).FontSize(8.6f).SemiBold().FontColor(QuestPDF.Helpers.Colors.White);
                                }
                            });
                            for (var yearIndex = 0; yearIndex < yearsForPeriod.Count; yearIndex++)
                            {
                                var row = yearsForPeriod[yearIndex];
                                // Striping here is applied always, unlike the overview and void
                                // tables, which depend on PremiumInnerPages.
                                var background = yearIndex % 2 == 1 ? p.Washi : "#FFFFFF";
                                // The age label is shown with 歳 appended.
                                table.Cell().Background(background).BorderBottom(0.7f).BorderColor(p.Line).Padding(4).Text(row.Label + "歳").FontSize(8.6f);
                                table.Cell().Background(background).BorderBottom(0.7f).BorderColor(p.Line).Padding(4).Text(row.Value).FontSize(8.8f).SemiBold().FontColor(p.Navy);
                                table.Cell().Background(background).BorderBottom(0.7f).BorderColor(p.Line).Padding(4).Text(row.Note).FontSize(8.3f).FontColor(p.SubInk);
                            }
                        });
                    }

                    // Every period page ends with the profile's disclaimer.
                    column.Item().PaddingTop(14).Text(ctx.Profile.Disclaimer).FontSize(8.2f).FontColor(p.SubInk);
                });
                PdfReportComponents.AddFooter(page, ctx);
            });
        }
    }

    /// <summary>「35-44歳」形式のラベルを (35, 44) に変換する（解釈できなければ (0, 0)）。</summary>
    private static (int Start, int End) ParseAgeRange(string label)
    {
        // Example: '35-44歳' drops 歳, splits on the hyphen and trims to '35' and '44', giving (35,
        // 44). A label using a wave dash or a full-width hyphen, or with more than one hyphen,
        // does not give two parts and returns (0, 0).
        var parts = label.Replace("歳", "").Split('-', StringSplitOptions.TrimEntries);
        if (parts.Length == 2
            && int.TryParse(parts[0], System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out var s)
            && int.TryParse(parts[1], System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out var e))
        {
            return (s, e);
        }
        return (0, 0);
    }


    /// <summary>要約版鑑定書：命式と五行、本質の読み解きに絞る。</summary>
    private static Document BuildSummary(ReportExportRequest request, PdfReportContext ctx)
    {
        // Layout settings are not consulted for this kind, so the page order is always cover, one
        // table page, narrative and closing.
        var lines = request.SummaryLines;
        return Document.Create(container =>
        {
            AddCoverPage(container, request, ctx, "要約版　鑑定書");
            // All four groups share one table page instead of the separate chapters used in the
            // standard report.
            PdfReportComponents.AddGroupTablePage(container, ctx, "命式と五行", "四柱・蔵干・五行・判定",
                lines, new[] { "命式", "蔵干", "五行", "判定" });
            PdfReportComponents.AddReadingNarrativePages(container, ctx, request.ReadingText, "本質と活かし方",
                "あなたの軸となる性質と開運の指針",
                new[] { "総合所見", "あなたという人", "性格の核", "才能と適性", "開運の指針" });
            PdfReportComponents.AddClosingPage(container, ctx, request.ReadingText, "総合所見");
        });
    }

    /// <summary>
    /// 表紙を PdfReportComponents.AddClassicCoverPage で描く（副題は鑑定種別）。
    /// </summary>
    private static void AddCoverPage(
        IDocumentContainer container,
        ReportExportRequest request,
        PdfReportContext ctx,
        string subtitle)
    {
        // Only the subtitle varies between report kinds. The title lines and note are fixed, and
        // the theme and rule-set name come from the request.
        PdfReportComponents.AddClassicCoverPage(
            container,
            ctx,
            request.CustomerName,
            request.Theme,
            request.RuleSetName,
            new PdfReportComponents.ClassicCoverContent(
                Title: "四　柱　推　命　鑑　定　書",
                Line1: "―　命式が照らす、あなたの本質と運気　―",
                Line2: "命",
                Subtitle: subtitle,
                Note: "本書は四柱推命に基づく鑑定の参考資料です。"));
    }

    /// <summary>基本情報と計算条件のページ。</summary>
    private static void AddBasicInfoPage(IDocumentContainer container, ReportExportRequest request, PdfReportContext ctx)
    {
        var p = ctx.Palette;
        container.Page(page =>
        {
            PdfReportComponents.ConfigurePage(page, ctx);
            page.Content().Column(column =>
            {
                // The heading is passed no subtitle.
                PdfReportComponents.AddHeading(column, ctx, "基本情報と計算条件", null);
                column.Item().PaddingTop(14).Table(table =>
                {
                    table.ColumnsDefinition(c =>
                    {
                        c.ConstantColumn(120);
                        c.RelativeColumn();
                    });
                    // The honorific 様 is always appended to the name.
                    PdfReportComponents.AddKeyValueRow(table, ctx, "お名前", request.CustomerName + " 様");
                    PdfReportComponents.AddKeyValueRow(table, ctx, "鑑定テーマ", request.Theme);
                    PdfReportComponents.AddKeyValueRow(table, ctx, "使用流派", request.RuleSetName);
                    // The old-calendar row appears only when that text is non-blank; the other
                    // rows are always present, even when Theme or RuleSetName is empty.
                    if (!string.IsNullOrWhiteSpace(request.BirthOldCalendar))
                    {
                        PdfReportComponents.AddKeyValueRow(table, ctx, "生年月日（旧暦）", request.BirthOldCalendar);
                    }
                    // The calendar basis is fixed text and is not taken from the request.
                    PdfReportComponents.AddKeyValueRow(table, ctx, "暦の基準", "十二節入り（節入りマスター準拠・JST）");
                    // The creation date is taken from the local clock when the page is built,
                    // without leading zeros on month and day.
                    PdfReportComponents.AddKeyValueRow(table, ctx, "作成日", DateTime.Now.ToString("yyyy年M月d日"));
                });
                // The explanatory box is the same for every request.
                column.Item().PaddingTop(20).Background(p.Washi).Border(1).BorderColor(p.Line).Padding(12)
                    .Text("四柱推命は、生年月日と出生時刻から年・月・日・時の四つの柱を立て、干支・蔵干・通変星・十二運などの組合せで性質と運気の流れを読み解く東洋の命術です。流派により計算条件が異なるため、本書では上記の流派設定で計算しています。")
                    .FontSize(10.5f).LineHeight(1.5f);
            });
            PdfReportComponents.AddFooter(page, ctx);
        });
    }

    private static void AddChartPage(IDocumentContainer container, ReportExportRequest request, PdfReportContext ctx)
    {
        var images = request.ChartSvgs;
        // Needs at least one SVG; with none, the chart chapter adds no page even when the layout
        // enables it.
        if (images is not { Count: > 0 })
        {
            return;
        }
        var p = ctx.Palette;
        container.Page(page =>
        {
            PdfReportComponents.ConfigurePage(page, ctx);
            page.Content().Column(column =>
            {
                PdfReportComponents.AddHeading(column, ctx, "命式チャート", "五行バランスと大運の運勢曲線");
                column.Item().PaddingTop(14).Text("五行バランス（レーダー）")
                    .FontSize(12).SemiBold().FontColor(p.Navy);
                // The radar at index 0 is centred in a 280-point-wide box.
                column.Item().PaddingTop(6).Background(p.Washi).Border(1).BorderColor(p.Line).Padding(12).AlignCenter().Width(280)
                    .Svg(images[0]);
                // The luck curve at index 1 is drawn full width, only when a second SVG exists.
                if (images.Count > 1)
                {
                    column.Item().PaddingTop(18).Text("大運の運勢曲線（十二運の強弱・現在を強調）")
                        .FontSize(12).SemiBold().FontColor(p.Navy);
                    column.Item().PaddingTop(6).Background(p.Washi).Border(1).BorderColor(p.Line).Padding(12)
                        .Svg(images[1]);
                }
                column.Item().PaddingTop(12).Text("※ 図は命式から自動生成したものです。詳しい数値は命式表・大運表をご参照ください。")
                    .FontSize(9).FontColor(p.Navy);
            });
            PdfReportComponents.AddFooter(page, ctx);
        });
    }

    /// <summary>日運カレンダー（SVG）と凡例のページ。カレンダーが無ければ出しません。</summary>
    private static void AddDayCalendarPage(IDocumentContainer container, ReportExportRequest request, PdfReportContext ctx)
    {
        // A null or blank SVG string means no page, so this chapter may add nothing to the annual,
        // standard or lifetime reports.
        if (string.IsNullOrWhiteSpace(request.DayCalendarSvg))
        {
            return;
        }
        var p = ctx.Palette;
        container.Page(page =>
        {
            PdfReportComponents.ConfigurePage(page, ctx);
            page.Content().Column(column =>
            {
                // A missing calendar title falls back to a generic subtitle.
                PdfReportComponents.AddHeading(column, ctx, "日運カレンダー", request.DayCalendarTitle ?? "各日の干支・通変星・吉凶の目安");
                column.Item().PaddingTop(12).Background(p.Washi).Border(1).BorderColor(p.Line).Padding(10)
                    .Svg(request.DayCalendarSvg);
                // The legend colours are fixed values written here, not taken from the design
                // theme palette.
                column.Item().PaddingTop(10).Row(row =>
                {
                    row.AutoItem().Text("◎ 最良").FontSize(9.5f).FontColor("#1F9D57");
                    row.ConstantItem(16);
                    row.AutoItem().Text("○ 良").FontSize(9.5f).FontColor("#2F77C7");
                    row.ConstantItem(16);
                    row.AutoItem().Text("△ 要注意").FontSize(9.5f).FontColor("#D8943B");
                    row.ConstantItem(16);
                    row.AutoItem().Text("・ 平").FontSize(9.5f).FontColor("#6B7280");
                });
                column.Item().PaddingTop(8).Text("※ 命式の各柱と各日の日干支の合・冲・刑・害・破、空亡、用神・忌神の巡りから算出した個人化の目安です（四柱推命の枠内。九星気学の吉方位等は含みません）。")
                    .FontSize(9).FontColor(p.Navy);
            });
            PdfReportComponents.AddFooter(page, ctx);
        });
    }

    /// <summary>命式相関図（十二支の円環）と凡例のページ。相関図が無ければ出しません。</summary>
    private static void AddRelationWheelPage(IDocumentContainer container, ReportExportRequest request, PdfReportContext ctx)
    {
        var images = request.ChartSvgs;
        // The first two SVGs may be present without this one, in which case only the chart chapter
        // produces a page.
        if (images is not { Count: > 2 })
        {
            return; // 3枚目の SVG（相関図）がある場合のみ描く
        }
        var p = ctx.Palette;
        container.Page(page =>
        {
            PdfReportComponents.ConfigurePage(page, ctx);
            page.Content().Column(column =>
            {
                PdfReportComponents.AddHeading(column, ctx, "命式相関図", "十二支の円環に見る、命式・大運・年運の結びつき");
                // The wheel at index 2 is centred in a 320-point-wide box.
                column.Item().PaddingTop(12).Background(p.Washi).Border(1).BorderColor(p.Line).Padding(10).AlignCenter().Width(320)
                    .Svg(images[2]);

                // The swatch legend is split over two rows with fixed colours: relation kinds
                // first, then current-luck links.
                column.Item().PaddingTop(14).Row(row =>
                {
                    row.AutoItem().Width(16).Height(10).Background("#22A06B");
                    row.ConstantItem(6);
                    row.AutoItem().Text("支合・三合・方合（結びつき）").FontSize(8.8f).FontColor(p.SubInk);
                    row.ConstantItem(14);
                    row.AutoItem().Width(16).Height(10).Background("#E0504F");
                    row.ConstantItem(6);
                    row.AutoItem().Text("冲（変動）").FontSize(8.8f).FontColor(p.SubInk);
                    row.ConstantItem(14);
                    row.AutoItem().Width(16).Height(10).Background("#8A8F98");
                    row.ConstantItem(6);
                    row.AutoItem().Text("刑・害・破（摩擦・調整）").FontSize(8.8f).FontColor(p.SubInk);
                });
                column.Item().PaddingTop(6).Row(row =>
                {
                    row.AutoItem().Width(16).Height(10).Background("#4F46E5");
                    row.ConstantItem(6);
                    row.AutoItem().Text("現在の大運との関係").FontSize(8.8f).FontColor(p.SubInk);
                    row.ConstantItem(14);
                    row.AutoItem().Width(16).Height(10).Background("#D8943B");
                    row.ConstantItem(6);
                    row.AutoItem().Text("現在の年運との関係").FontSize(8.8f).FontColor(p.SubInk);
                });

                column.Item().PaddingTop(12).Text("命式の年支・月支・日支・時支（強調枠）と、成立している干合・支合・三合・方合・冲・刑・害・破を弦で示しています。"
                    + "現在の大運・年運の支があれば外側に薄い色で追加し、命式との関係も別の色の弦で描いています。")
                    .FontSize(9.5f).LineHeight(1.6f).FontColor(p.Ink);
                column.Item().PaddingTop(8).Text("※ 本図は関係性を分かりやすく示すための独自の可視化であり、特定流派固有の図法ではありません。")
                    .FontSize(9).FontColor(p.Navy);
            });
            PdfReportComponents.AddFooter(page, ctx);
        });
    }

    /// <summary>領域リーディングの章（四柱を人生の領域として読む表）。</summary>
    private static void AddDomainReadingPage(
        IDocumentContainer container, ReportExportRequest request, PdfReportContext ctx)
    {
        // A single table page built from the one group 領域リーディング, with a subtitle that maps each
        // pillar to its life domain.
        PdfReportComponents.AddGroupTablePage(container, ctx, "領域リーディング（四柱が示す人生の領域）",
            "年柱=祖先・幼少期／月柱=父母兄弟・青年期／日柱=自分・配偶者宮／時柱=子供・晩年期（既存の十神・十二運を領域の視点で再構成）",
            request.SummaryLines, new[] { "領域リーディング" });
    }

    /// <summary>空亡（旬空）完全ガイドの章（概要・大運と年運の該当表・二重空亡の年）。</summary>
    private static void AddKubouFullGuidePage(IDocumentContainer container, ReportExportRequest request, PdfReportContext ctx)
    {
        var lines = request.SummaryLines;
        // Four groups feed the page, which is always added, even when all are empty, showing only
        // the heading and the closing note.
        var overview = lines.Where(l => l.Group == "空亡ガイド概要").ToList();
        var dayunRows = lines.Where(l => l.Group == "空亡ガイド大運").ToList();
        var annualRows = lines.Where(l => l.Group == "空亡ガイド年運").ToList();
        var doubleVoidRows = lines.Where(l => l.Group == "空亡ガイド二重空亡").ToList();
        var p = ctx.Palette;

        container.Page(page =>
        {
            PdfReportComponents.ConfigurePage(page, ctx);
            page.Content().Column(column =>
            {
                PdfReportComponents.AddHeading(column, ctx, "空亡（旬空）完全ガイド", "ご本人の空亡グループの詳解・命式内の該当と解空・大運と向こう2年の年運の空亡該当");

                // Each overview row becomes three lines: label heading, value in Enji, and note as
                // body text.
                foreach (var row in overview)
                {
                    column.Item().PaddingTop(12).Text(row.Label).FontSize(11).SemiBold().FontColor(p.Navy);
                    column.Item().PaddingTop(3).Text(row.Value).FontSize(11).SemiBold().FontColor(p.Enji);
                    column.Item().PaddingTop(4).Text(row.Note).FontSize(9.8f).LineHeight(1.6f).FontColor(p.Ink);
                }

                // The table is drawn when either the luck-decade or the annual list has rows.
                if (dayunRows.Count > 0 || annualRows.Count > 0)
                {
                    column.Item().PaddingTop(16).Text("大運10期・向こう2年の年運の空亡該当").FontSize(12).SemiBold().FontColor(p.Navy);
                    column.Item().PaddingTop(6).Table(table =>
                    {
                        table.ColumnsDefinition(c =>
                        {
                            c.ConstantColumn(60);
                            c.ConstantColumn(120);
                            c.ConstantColumn(70);
                            c.RelativeColumn();
                        });
                        table.Header(header =>
                        {
                            foreach (var h in new[] { "区分", "時期", "干支", "該当" })
                            {
                                header.Cell().Background(p.Navy).Padding(5).Text(h).FontSize(9.5f).SemiBold().FontColor(QuestPDF.Helpers.Colors.White);
                            }
                        });
                        // Luck-decade rows come first, then annual rows, each tagged with its kind
                        // for the first column; the stripe index runs across both lists, so
                        // striping does not restart.
                        var allRows = dayunRows.Select(r => ("大運", r)).Concat(annualRows.Select(r => ("年運", r))).ToList();
                        for (var index = 0; index < allRows.Count; index++)
                        {
                            var (kind, row) = allRows[index];
                            var background = ctx.PremiumInnerPages && index % 2 == 1 ? p.Washi : "#FFFFFF";
                            table.Cell().Background(background).BorderBottom(1).BorderColor(p.Line).Padding(5).Text(kind).FontSize(9.5f);
                            table.Cell().Background(background).BorderBottom(1).BorderColor(p.Line).Padding(5).Text(row.Label).FontSize(9.5f);
                            table.Cell().Background(background).BorderBottom(1).BorderColor(p.Line).Padding(5).Text(row.Value).FontSize(9.5f).SemiBold();
                            // A note exactly equal to 該当なし is drawn muted, and any other text,
                            // including an empty note, is highlighted in Enji.
                            table.Cell()
                                .Background(background)
                                .BorderBottom(1)
                                .BorderColor(p.Line)
                                .Padding(5)
                                .Text(row.Note)
                                .FontSize(9.5f)
                                .FontColor(row.Note != "該当なし" ? p.Enji : p.SubInk);
                        }
                    });
                }

                // This section, with its explanation of double void, appears only when such rows
                // exist.
                if (doubleVoidRows.Count > 0)
                {
                    column.Item().PaddingTop(16).Text("二重空亡の年").FontSize(12).SemiBold().FontColor(p.Navy);
                    column.Item().PaddingTop(4).Text("現在の大運の支と、その期間内の年運の支の両方が空亡に該当する年です。大運・年運どちらか一方だけが該当する場合は含みません。")
                        .FontSize(9).LineHeight(1.55f).FontColor(p.SubInk);
                    foreach (var row in doubleVoidRows)
                    {
                        column.Item().PaddingTop(6).Row(row2 =>
                        {
                            row2.ConstantItem(140).Text(row.Label).FontSize(10).SemiBold().FontColor(p.Navy);
                            // When the value is the dash '—', only the note is shown; otherwise
                            // value and note are joined by a full-width space.
                            row2.RelativeItem().Text(row.Value == "—" ? row.Note : $"{row.Value}　{row.Note}").FontSize(9.8f).FontColor(p.Ink);
                        });
                    }
                }

                // The closing note is added on every call, whatever data is present.
                column.Item().PaddingTop(10).Text("※ 空亡は命式（生年月日）から算出した基準に、大運・年運の干支が該当するかどうかを示したものです。特定の吉凶を断定するものではありません。")
                    .FontSize(9).FontColor(p.Navy);
            });
            PdfReportComponents.AddFooter(page, ctx);
        });
    }

    /// <summary>章のキーと描画処理の組。</summary>
    private sealed record ChapterDescriptor(string Key, Action<IDocumentContainer> Render);
}
