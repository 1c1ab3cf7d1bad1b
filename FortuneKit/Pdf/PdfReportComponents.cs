/*
 * Builds the page parts every report shares with QuestPDF: page setup with a trial watermark, a
 * footer with page numbers, headings, key/value rows, grouped table pages, narrative pages split
 * at 【heading】 lines, a closing page and a cover. Each page builder calls ConfigurePage first and
 * AddFooter last inside its container.Page callback. Colours, font and trial texts all come from
 * the PdfReportContext. Narrative and closing pages both parse the reading text with Sections and
 * draw each section with AddSection. The extension class at the end forwards to these static
 * methods.
 */
using FortuneKit.Application.Operations;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;

namespace FortuneKit.Pdf;

/// <summary>
/// 各帳票が共有する紙面の部品（頁設定・フッター・見出し・項目表・本文・表紙・結び）。
/// 体験版では各頁に透かしを重ね、見出しの副題・フッター・免責文の頭に体験版の印を付ける。
/// </summary>
public static class PdfReportComponents
{
    /// <summary>表紙の文言（題・添え書き・印の一字・副題・注記）。</summary>
    public sealed record ClassicCoverContent(string Title, string Line1, string Line2, string Subtitle, string Note);

    /// <summary>
    /// The Windows characters are listed explicitly because GetInvalidFileNameChars depends on the
    /// platform and can return fewer on other systems. Duplicates in the array do no harm to
    /// Contains.
    /// </summary>
    private static readonly char[] InvalidFileNameChars =
        [.. Path.GetInvalidFileNameChars(), '\\', '/', ':', '*', '?', '"', '<', '>', '|'];

    /// <summary>ファイル名に使えない文字（Windows の禁止文字を含む）を「_」に置き換える。</summary>
    public static string MakeSafeFileName(string name)
        => string.Concat(name.Select(c => InvalidFileNameChars.Contains(c) || char.IsControl(c) ? '_' : c));

    /// <summary>A4・余白・紙色・本文の書体。体験版は各頁に透かしを重ねる。</summary>
    public static void ConfigurePage(PageDescriptor page, PdfReportContext ctx)
    {
        var p = ctx.Palette;
        page.Size(PageSizes.A4);
        page.Margin(42);
        page.PageColor(ctx.Theme.PageBackgroundColor);
        // The body font is the context's FontFamily, which is the theme's own font when the theme
        // names one.
        page.DefaultTextStyle(x => x.FontFamily(ctx.FontFamily).FontSize(10.5f).FontColor(p.Ink));
        // The mark is placed in the page foreground, so it lies over the content on every page.
        // With the default palette the colour becomes #338E2F3C: alpha 0x33 is 51 of 255, about
        // 20%.
        if (ctx.IsTrial)
        {
            // 臙脂を薄く（#AARRGGBB）
            page.Foreground().AlignMiddle().AlignCenter()
                .Text(ctx.TrialMark).FontSize(56).Bold().FontColor("#33" + p.Enji.TrimStart('#'));
        }
    }

    /// <summary>罫線の下に屋号と頁番号（n / 総頁）。</summary>
    public static void AddFooter(PageDescriptor page, PdfReportContext ctx)
    {
        var p = ctx.Palette;
        // The footer draws a rule first. Below it is a row where the brand fills the free width
        // and the page counter takes only the width of its text.
        page.Footer().PaddingTop(8).Column(column =>
        {
            column.Item().LineHorizontal(0.6f).LineColor(p.Line);
            column.Item().PaddingTop(4).Row(row =>
            {
                // In the trial, the tag is joined directly to the brand with no separator added
                // here.
                row.RelativeItem().Text((ctx.IsTrial ? ctx.TrialTag : string.Empty) + ctx.Profile.Brand)
                    .FontSize(8).FontColor(p.SubInk);
                row.AutoItem().Text(text =>
                {
                    // QuestPDF fills in CurrentPageNumber and TotalPages at layout time, giving
                    // text such as 3 / 12.
                    text.CurrentPageNumber().FontSize(8).FontColor(p.SubInk);
                    text.Span(" / ").FontSize(8).FontColor(p.SubInk);
                    text.TotalPages().FontSize(8).FontColor(p.SubInk);
                });
            });
        });
    }

    /// <summary>章の見出し（臙脂の帯・題・副題・金の罫）。</summary>
    public static void AddHeading(ColumnDescriptor column, PdfReportContext ctx, string title, string? subtitle = null)
    {
        var p = ctx.Palette;
        // In the trial the tag is added even when there is no subtitle, so the tag alone becomes
        // the subtitle line. With neither a tag nor a subtitle, the subtitle line is left out.
        var sub = ctx.IsTrial ? ctx.TrialTag + subtitle : subtitle;
        column.Item().Row(row =>
        {
            // A 5-point filled column forms the colour bar, followed by a 10-point empty gap
            // before the title.
            row.ConstantItem(5).Background(p.Enji);
            row.ConstantItem(10);
            row.RelativeItem().Column(inner =>
            {
                inner.Item().Text(title).FontSize(18).Bold().FontColor(p.Navy);
                if (!string.IsNullOrWhiteSpace(sub))
                    inner.Item().PaddingTop(3).Text(sub).FontSize(10).FontColor(p.SubInk);
            });
        });
        column.Item().PaddingTop(8).LineHorizontal(1).LineColor(p.Gold);
    }

    /// <summary>2 列表の 1 行（項目名・値）。</summary>
    public static void AddKeyValueRow(TableDescriptor table, PdfReportContext ctx, string key, string? value)
    {
        var p = ctx.Palette;
        // Key cells get the card background while value cells stay on the page colour. A null
        // value prints as an empty cell.
        table.Cell().Background(p.Washi).BorderBottom(0.7f).BorderColor(p.Line).Padding(6)
            .Text(key).FontSize(10).SemiBold().FontColor(p.Navy);
        table.Cell().BorderBottom(0.7f).BorderColor(p.Line).Padding(6)
            .Text(value ?? string.Empty).FontSize(10.5f).FontColor(p.Ink);
    }

    /// <summary>明細のうち groups に属する行を、グループの順に表で載せる頁（収まらなければ次の紙へ続く）。</summary>
    public static void AddGroupTablePage(
        IDocumentContainer container,
        PdfReportContext ctx,
        string title,
        string subtitle,
        IReadOnlyList<ReadingLineDto> lines,
        string[] groups)
    {
        var p = ctx.Palette;
        container.Page(page =>
        {
            ConfigurePage(page, ctx);
            page.Content().Column(column =>
            {
                AddHeading(column, ctx, title, subtitle);
                var any = false;
                foreach (var group in groups)
                {
                    // Rows keep their order from lines and match groups by exact string equality.
                    // A group with no rows is skipped, together with its subheading.
                    var rows = lines.Where(l => l.Group == group).ToList();
                    if (rows.Count == 0) continue;
                    any = true;
                    // Group subheadings appear only when more than one group was requested. With a
                    // single group, the page heading is enough.
                    if (groups.Length > 1)
                        column.Item().PaddingTop(14).Text(group).FontSize(12).SemiBold().FontColor(p.Navy);
                    column.Item().PaddingTop(8).Table(table =>
                    {
                        table.ColumnsDefinition(c =>
                        {
                            // The label column is a fixed 110 points. The rest is split 1.2 : 1.8,
                            // that is 40% for the value and 60% for the note.
                            c.ConstantColumn(110);
                            c.RelativeColumn(1.2f);
                            c.RelativeColumn(1.8f);
                        });
                        // QuestPDF repeats the table header at the top of each sheet the table
                        // flows onto.
                        table.Header(header =>
                        {
                            foreach (var h in new[] { "項目", "内容", "補足" })
                                header.Cell().Background(p.Navy).Padding(5).Text(h).FontSize(9.5f).SemiBold().FontColor(Colors.White);
                        });
                        for (var i = 0; i < rows.Count; i++)
                        {
                            // Odd indexes (the second, fourth and later rows) get the card colour,
                            // which stripes the table.
                            var bg = i % 2 == 1 ? p.Washi : Colors.White;
                            table.Cell().Background(bg).BorderBottom(0.7f).BorderColor(p.Line).Padding(5)
                                .Text(rows[i].Label).FontSize(9.5f).SemiBold().FontColor(p.Navy);
                            table.Cell().Background(bg).BorderBottom(0.7f).BorderColor(p.Line).Padding(5)
                                .Text(rows[i].Value).FontSize(9.5f).FontColor(p.Ink);
                            table.Cell().Background(bg).BorderBottom(0.7f).BorderColor(p.Line).Padding(5)
                                .Text(rows[i].Note).FontSize(9f).LineHeight(1.5f).FontColor(p.SubInk);
                        }
                    });
                }
                // any stays false when no line belongs to any requested group, including when
                // groups is empty. A placeholder then replaces the empty body.
                if (!any)
                    column.Item().PaddingTop(14).Text("該当データなし（鑑定実行後に出力されます）").FontSize(10).FontColor(p.SubInk);
            });
            AddFooter(page, ctx);
        });
    }

    /// <summary>
    /// 鑑定文を【見出し】ごとの節に分けて載せる頁。headings を渡すと、その順に、各語で始まる見出しの節だけを載せる
    /// （「総合所見」は「総合所見（恋愛運）」に当たる）。null なら全文。
    /// </summary>
    public static void AddReadingNarrativePages(
        IDocumentContainer container,
        PdfReportContext ctx,
        string readingText,
        string title,
        string subtitle,
        string[]? headings = null)
    {
        var sections = Sections(readingText);
        if (headings is not null)
        {
            // Each requested heading collects every section whose heading starts with it, in the
            // order of headings. Distinct drops a section that two prefixes both match and keeps
            // its first place, e.g. ["総合", "総合所見"]. Sections without a heading never match.
            sections = headings
                .SelectMany(h => sections.Where(s => s.Heading?.StartsWith(h, StringComparison.Ordinal) == true))
                .Distinct()
                .ToList();
        }
        // All sections go into one page descriptor. QuestPDF carries overflow onto further sheets
        // with the same setup and footer.
        container.Page(page =>
        {
            ConfigurePage(page, ctx);
            page.Content().Column(column =>
            {
                AddHeading(column, ctx, title, subtitle);
                foreach (var section in sections) AddSection(column, ctx, section);
            });
            AddFooter(page, ctx);
        });
    }

    /// <summary>結びの頁：鑑定文の heading の節、鑑定者、免責事項。</summary>
    public static void AddClosingPage(IDocumentContainer container, PdfReportContext ctx, string readingText, string heading)
    {
        var p = ctx.Palette;
        // Only the first section whose heading starts with heading is used. If none matches, the
        // page still shows the heading, the practitioner card and the disclaimer.
        var section = Sections(readingText).FirstOrDefault(s => s.Heading?.StartsWith(heading, StringComparison.Ordinal) == true);
        container.Page(page =>
        {
            ConfigurePage(page, ctx);
            page.Content().Column(column =>
            {
                AddHeading(column, ctx, heading);
                // The heading is cleared so that AddSection does not draw it again under the page
                // heading just drawn.
                if (section is not null) AddSection(column, ctx, section with { Heading = null });
                column.Item().PaddingTop(24).Background(p.Washi).Border(1).BorderColor(p.Line).Padding(12).Column(card =>
                {
                    card.Item().Text("鑑定").FontSize(9).FontColor(p.SubInk);
                    card.Item().PaddingTop(2).Text(ctx.Profile.Brand).FontSize(13).SemiBold().FontColor(p.Navy);
                    // A blank practitioner name leaves the card with only its label and the brand.
                    if (!string.IsNullOrWhiteSpace(ctx.Profile.PractitionerName))
                        card.Item().PaddingTop(2).Text(ctx.Profile.PractitionerName).FontSize(10.5f).FontColor(p.Ink);
                });
                column.Item().PaddingTop(18).Text("免責事項").FontSize(11).SemiBold().FontColor(p.Enji);
                // In the trial, the tag is put directly in front of the disclaimer text.
                column.Item().PaddingTop(4).Text((ctx.IsTrial ? ctx.TrialTag : string.Empty) + ctx.Profile.Disclaimer)
                    .FontSize(9.5f).LineHeight(1.6f).FontColor(p.SubInk);
            });
            AddFooter(page, ctx);
        });
    }

    /// <summary>表紙：題・印の一字・副題・お名前（敬称付きで渡されたら足さない）・テーマと流派・ロゴ（あれば）・屋号。</summary>
    public static void AddClassicCoverPage(
        IDocumentContainer container,
        PdfReportContext ctx,
        string customerName,
        string? theme,
        string ruleSetName,
        ClassicCoverContent content)
    {
        var p = ctx.Palette;
        container.Page(page =>
        {
            ConfigurePage(page, ctx);
            page.Content().PaddingTop(36).Column(column =>
            {
                column.Item().AlignCenter().Text(content.Title).FontSize(24).Bold().FontColor(p.Navy);
                column.Item().PaddingTop(10).AlignCenter().Text(content.Line1).FontSize(11).FontColor(p.SubInk);
                // A 120-point square with a 2-point border frames the single character of Line2,
                // centred both ways.
                column.Item().PaddingTop(36).AlignCenter().Width(120).Height(120).Border(2).BorderColor(p.Enji)
                    .AlignMiddle().AlignCenter().Text(content.Line2).FontSize(64).Bold().FontColor(p.Enji);
                column.Item().PaddingTop(36).AlignCenter().Text(content.Subtitle).FontSize(15).SemiBold().FontColor(p.Navy);
                column.Item().PaddingTop(28).AlignCenter().Text(customerName.EndsWith('様') ? customerName : $"{customerName}　様").FontSize(22).Bold().FontColor(p.Navy);
                column.Item().PaddingTop(8).AlignCenter().Width(260).LineHorizontal(0.8f).LineColor(p.Gold);
                column.Item().PaddingTop(24).AlignCenter().Width(320).Table(table =>
                {
                    table.ColumnsDefinition(c =>
                    {
                        c.ConstantColumn(100);
                        c.RelativeColumn();
                    });
                    AddKeyValueRow(table, ctx, "鑑定テーマ", theme);
                    AddKeyValueRow(table, ctx, "使用流派", ruleSetName);
                    // The date is the local date at the time the document is composed, written as
                    // year, month and day without leading zeros.
                    AddKeyValueRow(table, ctx, "作成日", DateTime.Now.ToString("yyyy年M月d日"));
                });
                // File.Exists also returns false for a null or empty path, so the cover then
                // simply has no logo. A logo that is present is scaled to a 90-point width.
                if (File.Exists(ctx.Profile.LogoPath))
                    column.Item().PaddingTop(28).AlignCenter().Width(90).Image(ctx.Profile.LogoPath);
                column.Item().PaddingTop(28).AlignCenter().Text(ctx.Profile.Brand).FontSize(13).SemiBold().FontColor(p.Navy);
                column.Item().PaddingTop(14).AlignCenter().Text(content.Note).FontSize(9).FontColor(p.SubInk);
            });
            AddFooter(page, ctx);
        });
    }

    /// <summary>
    /// Heading is null for the text before the first 【】 line. Paragraphs holds trimmed lines that
    /// are not empty.
    /// </summary>
    private sealed record Section(string? Heading, List<string> Paragraphs);

    /// <summary>【…】だけの行を見出しとして節に分ける（最初の見出しより前は見出しなしの節）。</summary>
    private static List<Section> Sections(string text)
    {
        var sections = new List<Section>();
        Section? current = null;
        foreach (var raw in text.Replace("\r\n", "\n").Split('\n'))
        {
            var line = raw.Trim();
            // Length > 2 requires at least one character between the brackets, so a line of just
            // 【】 becomes a paragraph instead.
            if (line.Length > 2 && line[0] == '【' && line[^1] == '】')
            {
                // The brackets are removed: 【総合所見】 gives the heading 総合所見, and a new, empty
                // section becomes current.
                sections.Add(current = new Section(line[1..^1], []));
                continue;
            }
            // Blank lines are dropped, so each remaining line becomes its own paragraph.
            if (line.Length == 0) continue;
            // Text before any heading opens a single section without a heading. It is created only
            // when needed, so a text that starts with a heading gets none.
            if (current is null) sections.Add(current = new Section(null, []));
            current.Paragraphs.Add(line);
        }
        return sections;
    }

    private static void AddSection(ColumnDescriptor column, PdfReportContext ctx, Section section)
    {
        var p = ctx.Palette;
        // A section without a heading draws only its paragraphs.
        if (section.Heading is not null)
        {
            column.Item().PaddingTop(16).Row(row =>
            {
                row.ConstantItem(4).Background(p.Gold);
                row.ConstantItem(8);
                row.RelativeItem().Text(section.Heading).FontSize(12.5f).SemiBold().FontColor(p.Navy);
            });
        }
        foreach (var paragraph in section.Paragraphs)
            column.Item().PaddingTop(6).Text(paragraph).FontSize(10.2f).LineHeight(1.7f).FontColor(p.Ink);
    }
}

/// <summary>
/// 頁設定・フッター・見出し・項目行を拡張メソッドの形（page.ConfigurePage(ctx) など）でも呼べるようにする。
/// using static では拡張メソッドを静的メソッドとして呼べないため、本体は PdfReportComponents の静的メソッドに置く。
/// </summary>
public static class PdfReportComponentExtensions
{
    public static void ConfigurePage(this PageDescriptor page, PdfReportContext ctx) => PdfReportComponents.ConfigurePage(page, ctx);
    public static void AddFooter(this PageDescriptor page, PdfReportContext ctx) => PdfReportComponents.AddFooter(page, ctx);
    public static void AddHeading(this ColumnDescriptor column, PdfReportContext ctx, string title, string? subtitle = null)
        => PdfReportComponents.AddHeading(column, ctx, title, subtitle);
    public static void AddKeyValueRow(this TableDescriptor table, PdfReportContext ctx, string key, string? value)
        => PdfReportComponents.AddKeyValueRow(table, ctx, key, value);
}
