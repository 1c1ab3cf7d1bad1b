/*
 * Builds one PDF teaching kit from a single request. It checks the request, registers the bundled
 * fonts and builds one shared rendering context. It then runs the same four page builders twice:
 * first with reveal off for the student worksheet, then with reveal on for the lecturer's answer
 * half. Every builder reads its data from the request and its colours from the context palette,
 * and the hint and quiz builders add no page when their lists are empty. After the file is
 * written, its page count and size are read back from disk and returned with the masked-field
 * count.
 */
using FortuneKit.Pdf;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;
using ShichuSuimeiPro.Application.Operations;

namespace ShichuSuimeiPro.Pdf;

/// <summary>
/// 講師キットPDFのQuestPDF出力。
/// 穴埋め命式＋ヒントプリント＋4択小テストを、ワークシート版（空白）と解答編（塗りつぶし）
/// に展開し、1冊のPDFで出力する。
/// </summary>
public sealed class LecturerKitPdfExporter : ILecturerKitPdfExporter
{
    /// <summary>
    /// Alias under which the bundled font files are registered; the context hands this same name to
    /// every page, so the registration and the text styling must agree on it.
    /// </summary>
    private const string FontName = "ShichuMincho";

    /// <summary>
    /// These files are looked up under resources/fonts beside the application's base directory, so
    /// they must be deployed there.
    /// </summary>
    private static readonly string[] BundledFontFiles =
    [
        "ShipporiMincho-Medium.ttf",
        "ShipporiMincho-SemiBold.ttf",
        "ShipporiMincho-Bold.ttf",
    ];

    /// <summary>講師キットの利用条件文言。</summary>
    private const string UsageNote = "※ 本教材は受講生への配布可。教材そのものの転売はご遠慮ください。";

    /// <summary>
    /// Throws ArgumentException before anything touches the disk when the output directory is blank
    /// or there are no pillar fields. The other field lists may be empty, and their sections are
    /// then left out.
    /// </summary>
    public LecturerKitPdfResult Export(LecturerKitPdfRequest request)
    {
        if (string.IsNullOrWhiteSpace(request.OutputDirectory))
        {
            throw new ArgumentException("Output directory is required.", nameof(request));
        }

        if (request.PillarFields.Count == 0)
        {
            throw new ArgumentException("Pillar fields are required.", nameof(request));
        }

        // CreateDirectory does nothing when the folder already exists, so repeated exports into
        // the same folder work.
        Directory.CreateDirectory(request.OutputDirectory);
        // Must run before GeneratePdf lays out any text in FontName.
        PdfFonts.EnsureRegistered(
            FontName,
            Path.Combine(AppContext.BaseDirectory, "resources", "fonts"),
            BundledFontFiles);

        // A null profile falls back to the default branding. Every page builder reads its palette,
        // font and trial settings from this one context, so both halves share the same look.
        var ctx = new PdfReportContext(
            request.Profile ?? ShichuBranding.DefaultProfile,
            request.IsTrial,
            FontName,
            ShichuPremiumDesignThemes.Resolve(request.DesignThemeId),
            TrialBadge: "体験版　SAMPLE",
            DisclaimerPrefix: "【体験版・SAMPLE】 ");

        // Any scope value other than the two named ones, including unknown enum values, is
        // labelled as the full range.
        var scopeLabel = request.Scope switch
        {
            LecturerKitScope.PillarsOnly => "四柱のみ",
            LecturerKitScope.IncludeTenGodAndStaff => "通変星まで",
            _ => "全部",
        };
        // Only Intermediate gets the intermediate label; every other level is labelled beginner,
        // and the cover's level note is chosen from this label text.
        var levelLabel = request.Level == LecturerKitLevel.Intermediate ? "中級" : "初級";
        // Counted once, so the two covers, the result and the summary message all report the same
        // number.
        var maskedCount = CountMasked(request);

        // 配布用ワークシート → 解答編の順。
        var doc = Document.Create(container =>
        {
            // The call order is the page order of the booklet, and each builder appends its own
            // pages to the container.
            AddCoverPage(container, ctx, request, scopeLabel, levelLabel, maskedCount, isAnswerHalf: false);
            AddFieldsPage(container, ctx, request, reveal: false);
            AddHintPage(container, ctx, request, reveal: false);
            AddQuizPage(container, ctx, request, reveal: false);

            // The answer half calls the same builders with the same request, so its pages mirror
            // the worksheet; only the reveal and isAnswerHalf flags differ.
            AddCoverPage(container, ctx, request, scopeLabel, levelLabel, maskedCount, isAnswerHalf: true);
            AddFieldsPage(container, ctx, request, reveal: true);
            AddHintPage(container, ctx, request, reveal: true);
            AddQuizPage(container, ctx, request, reveal: true);
        });

        // The timestamp down to the second keeps repeated exports of the same chart from sharing a
        // name unless they fall in the same second. The whole name, including the request's
        // material label, is passed through MakeSafeFileName.
        var fileName = PdfReportComponents.MakeSafeFileName(
            $"{request.MaterialLabel}_{request.Birth:yyyyMMdd}_{scopeLabel}_{levelLabel}_{DateTime.Now:yyyyMMdd_HHmmss}_講師キット.pdf");
        var path = Path.Combine(request.OutputDirectory, fileName);
        doc.GeneratePdf(path);

        // The page count is read from the written file rather than computed, because the hint and
        // quiz pages are optional and long content can flow onto extra pages.
        var pageCount = PdfPageCounter.Count(path);
        var length = new FileInfo(path).Length;
        return new LecturerKitPdfResult(
            path,
            length,
            pageCount,
            maskedCount,
            DateTimeOffset.Now,
            $"講師キットPDF（{scopeLabel}・{levelLabel}・穴埋め{maskedCount}箇所・{pageCount}頁）を作成しました。");
    }

    /// <summary>穴埋め箇所の総数。日主・四柱・通変星・十二運＋（任意）空亡・身強身弱・格局。</summary>
    private static int CountMasked(LecturerKitPdfRequest request)
    {
        // Example: a masked day master, two masked pillar fields, empty ten-god and stage lists,
        // and only StrengthField masked among the optional fields give 1 + 2 + 0 + 0 + 1 = 4.
        var count = (request.DayMasterField.IsMasked ? 1 : 0)
            + request.PillarFields.Count(f => f.IsMasked)
            + request.TenGodFields.Count(f => f.IsMasked)
            + request.StageFields.Count(f => f.IsMasked);
        // The property pattern fails on null, so an absent optional field adds zero.
        count += request.VoidField is { IsMasked: true } ? 1 : 0;
        count += request.StrengthField is { IsMasked: true } ? 1 : 0;
        count += request.StructureField is { IsMasked: true } ? 1 : 0;
        return count;
    }

    /// <summary>
    /// Draws one cover page. isAnswerHalf switches the subtitle, drops the name and date blanks,
    /// and swaps the instruction text in the shaded box.
    /// </summary>
    private static void AddCoverPage(
        IDocumentContainer container,
        PdfReportContext ctx,
        LecturerKitPdfRequest request,
        string scopeLabel,
        string levelLabel,
        int maskedCount,
        bool isAnswerHalf)
    {
        var p = ctx.Palette;

        container.Page(page =>
        {
            page.ConfigurePage(ctx);
            page.Content().Column(column =>
            {
                column.AddHeading(ctx, "四柱推命　講師キット", isAnswerHalf ? "解答編（講師用）" : "ワークシート（受講生用）");

                column.Item().PaddingTop(20).Table(table =>
                {
                    table.ColumnsDefinition(columns =>
                    {
                        columns.ConstantColumn(110);
                        columns.RelativeColumn();
                    });

                    table.AddKeyValueRow(ctx, "教材ラベル", request.MaterialLabel);
                    table.AddKeyValueRow(ctx, "出題範囲", scopeLabel);
                    // The note is picked by comparing against the beginner label string, so it
                    // must stay in step with the label text chosen in Export.
                    table.AddKeyValueRow(ctx, "穴埋めレベル", levelLabel + (levelLabel == "初級" ? "（日主のみ伏せる）" : "（主要値を伏せる）"));
                    table.AddKeyValueRow(ctx, "穴埋め箇所数", $"{maskedCount}箇所");
                    // The date is read at render time, separately from the file-name timestamp, so
                    // near midnight the two can differ.
                    table.AddKeyValueRow(ctx, "作成日", $"{DateTime.Now:yyyy年M月d日}");
                });

                if (!isAnswerHalf)
                {
                    column.Item().PaddingTop(28).Text("氏名　＿＿＿＿＿＿＿＿＿＿＿＿＿＿＿＿＿＿").FontSize(11);
                    column.Item().PaddingTop(10).Text("受講日　　　　年　　月　　日").FontSize(11);
                }

                column.Item()
                    .PaddingTop(30)
                    .Background(p.Washi)
                    .Border(1)
                    .BorderColor(p.Line)
                    .Padding(10)
                    .Text(isAnswerHalf
                        ? "この解答編は講師の採点用です。受講生にお渡しの際は、答え合わせの段階でご利用ください。"
                        : "命式の空欄（＿）を、ヒントと練習問題を参考に埋めてください。空欄以外の値は手がかりとしてそのまま使えます。")
                    .FontSize(9.6f)
                    .LineHeight(1.6f);

                column.Item().PaddingTop(16).Text(UsageNote).FontSize(8.6f).FontColor(p.SubInk);
            });

            page.AddFooter(ctx);
        });
    }

    /// <summary>
    /// The day master and pillar tables always appear. The ten-god, stage and extra sections appear
    /// only when they have fields, so empty lists simply leave those headings out.
    /// </summary>
    private static void AddFieldsPage(
        IDocumentContainer container,
        PdfReportContext ctx,
        LecturerKitPdfRequest request,
        bool reveal)
    {
        var p = ctx.Palette;

        container.Page(page =>
        {
            page.ConfigurePage(ctx);
            page.Content().Column(column =>
            {
                column.AddHeading(
                    ctx,
                    "命式　穴埋めシート",
                    $"生年月日 {request.Birth:yyyy年M月d日}　性別 {GenderLabel(request.Gender)}" + (reveal ? "（解答）" : ""));

                column.Item().PaddingTop(14).Text("日主（日干）　―　身強身弱・用神など、すべての判断の起点").FontSize(11.5f).SemiBold().FontColor(p.Navy);
                // The single day master field is wrapped in a one-element collection so it shares
                // the same table layout.
                column.Item().PaddingTop(6).Element(e => AddFieldTable(e, ctx, [request.DayMasterField], reveal));

                column.Item().PaddingTop(18).Text("四柱（年柱・月柱・日柱・時柱）").FontSize(11.5f).SemiBold().FontColor(p.Navy);
                column.Item().PaddingTop(6).Element(e => AddFieldTable(e, ctx, request.PillarFields, reveal));

                if (request.TenGodFields.Count > 0)
                {
                    column.Item().PaddingTop(18).Text("通変星").FontSize(11.5f).SemiBold().FontColor(p.Navy);
                    column.Item().PaddingTop(6).Element(e => AddFieldTable(e, ctx, request.TenGodFields, reveal));
                }

                if (request.StageFields.Count > 0)
                {
                    column.Item().PaddingTop(18).Text("十二運").FontSize(11.5f).SemiBold().FontColor(p.Navy);
                    column.Item().PaddingTop(6).Element(e => AddFieldTable(e, ctx, request.StageFields, reveal));
                }

                // Gathers the three optional fields in a fixed order (void, strength, structure)
                // and skips the null ones, so the section shows only the fields that were
                // supplied.
                var extras = new List<LecturerKitFieldDto>();
                if (request.VoidField is { } v) extras.Add(v);
                if (request.StrengthField is { } s) extras.Add(s);
                if (request.StructureField is { } st) extras.Add(st);
                if (extras.Count > 0)
                {
                    column.Item().PaddingTop(18).Text("空亡・身強身弱・格局").FontSize(11.5f).SemiBold().FontColor(p.Navy);
                    column.Item().PaddingTop(6).Element(e => AddFieldTable(e, ctx, extras, reveal));
                }
            });

            page.AddFooter(ctx);
        });
    }

    /// <summary>
    /// Renders a two-column label/value table. In both halves the label is always visible; only the
    /// value cell depends on masking and reveal.
    /// </summary>
    private static void AddFieldTable(
        IContainer container,
        PdfReportContext ctx,
        IReadOnlyList<LecturerKitFieldDto> fields,
        bool reveal)
    {
        var p = ctx.Palette;

        container.Table(table =>
        {
            table.ColumnsDefinition(columns =>
            {
                columns.ConstantColumn(110);
                columns.RelativeColumn();
            });

            table.Header(header =>
            {
                header.Cell().Background(p.Navy).Padding(5).Text("項目").FontSize(9.5f).SemiBold().FontColor(Colors.White);
                header.Cell().Background(p.Navy).Padding(5).Text("値").FontSize(9.5f).SemiBold().FontColor(Colors.White);
            });

            for (var i = 0; i < fields.Count; i++)
            {
                var field = fields[i];
                // Rows alternate by index: odd rows get the washi background and even rows white.
                // For example, the third field has i = 2 and is white.
                var band = i % 2 == 1 ? p.Washi : "#FFFFFF";

                table.Cell()
                    .Background(band)
                    .BorderBottom(0.8f)
                    .BorderColor(p.Line)
                    .Padding(6)
                    .Text(field.Label)
                    .FontSize(10)
                    .SemiBold();

                // Unmasked values print as clues in both halves. Masked values print as a blank on
                // the worksheet and as the answer in enji on the answer half, which marks what was
                // hidden.
                var showMask = field.IsMasked && !reveal;
                table.Cell()
                    .Background(band)
                    .BorderBottom(0.8f)
                    .BorderColor(p.Line)
                    .Padding(6)
                    .Text(showMask ? "　　＿＿＿＿＿＿　　" : field.Answer)
                    .FontSize(10.5f)
                    .SemiBold()
                    .FontColor(field.IsMasked && reveal ? p.Enji : p.Ink);
            }
        });
    }

    /// <summary>
    /// Adds no page at all when there are no hint steps, in either half.
    /// </summary>
    private static void AddHintPage(
        IDocumentContainer container,
        PdfReportContext ctx,
        LecturerKitPdfRequest request,
        bool reveal)
    {
        if (request.HintSteps.Count == 0)
        {
            return;
        }

        var p = ctx.Palette;

        container.Page(page =>
        {
            page.ConfigurePage(ctx);
            page.Content().Column(column =>
            {
                column.AddHeading(
                    ctx,
                    reveal ? "計算のなぜ　解説" : "計算のなぜ　ヒント",
                    reveal ? "各ステップの式・値と、やさしい解説" : "式や値はワークシート側では伏せています。まず自分で導いてみましょう");

                foreach (var step in request.HintSteps)
                {
                    // ShowEntire keeps each step block together, moving it to the next page
                    // instead of splitting it.
                    column.Item().PaddingTop(12).ShowEntire().Column(block =>
                    {
                        block.Item().Text($"{step.No}．{step.Title}").FontSize(11).SemiBold().FontColor(p.Navy);

                        if (reveal)
                        {
                            // The formula appears only on the answer half, matching the worksheet
                            // subtitle that says formulas and values are hidden.
                            block.Item().PaddingTop(3).Background(p.Washi).Padding(6).Text(step.Formula).FontSize(9.6f).SemiBold().FontColor(p.Enji);
                        }

                        block.Item().PaddingTop(4).Text(step.Explanation).FontSize(9.5f).FontColor(p.Ink).LineHeight(1.6f);
                    });
                }
            });

            page.AddFooter(ctx);
        });
    }

    /// <summary>
    /// Adds no page when the quiz is empty. Otherwise it lists every question with its choices, and
    /// on the answer half it marks the correct ones and adds the explanations.
    /// </summary>
    private static void AddQuizPage(
        IDocumentContainer container,
        PdfReportContext ctx,
        LecturerKitPdfRequest request,
        bool reveal)
    {
        if (request.Quiz.Count == 0)
        {
            return;
        }

        var p = ctx.Palette;

        container.Page(page =>
        {
            page.ConfigurePage(ctx);
            page.Content().Column(column =>
            {
                // The question count in the subtitle comes from the list length, not from the
                // question numbers.
                column.AddHeading(ctx, reveal ? "練習問題　解答" : "練習問題", $"{request.Quiz.Count}問　4択形式");

                foreach (var q in request.Quiz)
                {
                    column.Item().PaddingTop(12).ShowEntire().Column(block =>
                    {
                        block.Item().Text($"問{q.No}．{q.Question}").FontSize(10.6f).SemiBold().FontColor(p.Navy);

                        foreach (var choice in q.Choices)
                        {
                            // The worksheet never marks a choice. On the answer half, every choice
                            // flagged correct gets the marker, so a question with several flagged
                            // choices shows several.
                            var isCorrect = reveal && choice.IsCorrect;
                            block.Item().PaddingTop(2).PaddingLeft(10).Text($"{choice.Label}　{choice.Text}{(isCorrect ? "　←正解" : "")}")
                                .FontSize(9.8f)
                                .FontColor(isCorrect ? p.Enji : p.Ink);
                        }

                        if (reveal)
                        {
                            block.Item().PaddingTop(4).Text($"解説　{q.Explanation}").FontSize(9).FontColor(p.SubInk).LineHeight(1.55f);
                        }
                    });
                }
            });

            page.AddFooter(ctx);
        });
    }

    /// <summary>
    /// Any value other than Male and Female, including unknown enum values, gets the unknown-gender
    /// label.
    /// </summary>
    private static string GenderLabel(FortuneKit.Domain.Gender gender) => gender switch
    {
        FortuneKit.Domain.Gender.Male => "男性",
        FortuneKit.Domain.Gender.Female => "女性",
        _ => "性別不明",
    };
}
