// Stand-in for the QuestPDF library's members this project calls, written here on SkiaSharp.
// Pages and the document: each Page call's content flows over as many sheets as it needs, with the
// page's footer and foreground on every sheet; GeneratePdf writes the sheets through
// SkiaSharp's PDF backend (fonts embedded, text extractable) and GenerateImages renders them as PNG.
using QuestPDF.Elements;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;
using SkiaSharp;

namespace QuestPDF.Fluent;

public sealed class PageDescriptor
{
    internal PageSize PageSize = PageSizes.A4;
    internal float MarginValue;
    internal string? Color;
    internal TextStyle Style = new();
    internal readonly Container ContentSlot = new(), FooterSlot = new(), ForegroundSlot = new();

    public void Size(PageSize size) => PageSize = size;
    public void Margin(float value) => MarginValue = value;
    public void PageColor(string color) => Color = color;
    public void DefaultTextStyle(Func<TextStyle, TextStyle> handler) => Style = handler(Style);
    public IContainer Content() => ContentSlot;
    public IContainer Footer() => FooterSlot;
    /// <summary>Drawn over the content area of every sheet.</summary>
    public IContainer Foreground() => ForegroundSlot;
}

public static class PageExtensions
{
    public static void Page(this IDocumentContainer document, Action<PageDescriptor> handler)
    {
        var page = new PageDescriptor();
        handler(page);
        ((Document.Pages)document).List.Add(page);
    }
}

public sealed class Document
{
    private readonly Action<IDocumentContainer> _compose;
    private Document(Action<IDocumentContainer> compose) => _compose = compose;

    public static Document Create(Action<IDocumentContainer> handler) => new(handler);

    internal sealed class Pages : IDocumentContainer
    {
        internal readonly List<PageDescriptor> List = [];
    }

    private sealed record Sheet(PageDescriptor Page, Box Content, float FooterHeight);

    /// <summary>Lays every page out and cuts its content into sheets.</summary>
    private List<Sheet> Paginate()
    {
        var pages = new Pages();
        _compose(pages);
        var sheets = new List<Sheet>();
        foreach (var page in pages.List)
        {
            var width = page.PageSize.Width - 2 * page.MarginValue;
            // Page numbers are not known yet; the footer is measured with three digits.
            var probe = new LayoutContext(page.Style, 888, 888);
            var footer = page.FooterSlot.Layout(width, probe).Height;
            var space = page.PageSize.Height - 2 * page.MarginValue - footer;
            Box? rest = page.ContentSlot.Layout(width, probe);
            do
            {
                var (head, tail) = rest.Split(space, true);
                sheets.Add(new Sheet(page, head!, footer));
                rest = tail;
            }
            while (rest is not null);
        }
        return sheets;
    }

    private static void Draw(SKCanvas canvas, Sheet sheet, int number, int total)
    {
        var page = sheet.Page;
        var (m, w, h) = (page.MarginValue, page.PageSize.Width - 2 * page.MarginValue, page.PageSize.Height);
        var ctx = new LayoutContext(page.Style, number, total);
        if (page.Color is not null)
        {
            using var paint = new SKPaint { Color = SKColor.Parse(page.Color) };
            canvas.DrawRect(0, 0, page.PageSize.Width, h, paint);
        }
        sheet.Content.Draw(canvas, m, m, sheet.Content.Height);
        page.FooterSlot.Layout(w, ctx).Draw(canvas, m, h - m - sheet.FooterHeight, sheet.FooterHeight);
        page.ForegroundSlot.Layout(w, ctx).Draw(canvas, m, m, h - 2 * m);
    }

    /// <summary>Writes the document as a PDF file, replacing any file at the path.</summary>
    public void GeneratePdf(string filePath)
    {
        var sheets = Paginate();
        using var stream = File.Create(filePath);
        using var pdf = SKDocument.CreatePdf(stream);
        for (var i = 0; i < sheets.Count; i++)
        {
            var size = sheets[i].Page.PageSize;
            Draw(pdf.BeginPage(size.Width, size.Height), sheets[i], i + 1, sheets.Count);
            pdf.EndPage();
        }
        pdf.Close();
    }

    /// <summary>One PNG image per sheet at the settings' resolution.</summary>
    public IEnumerable<byte[]> GenerateImages(ImageGenerationSettings settings)
    {
        var sheets = Paginate();
        var scale = settings.RasterDpi / 72f;
        var images = new List<byte[]>();
        for (var i = 0; i < sheets.Count; i++)
        {
            var size = sheets[i].Page.PageSize;
            using var surface = SKSurface.Create(new SKImageInfo((int)Math.Ceiling(size.Width * scale), (int)Math.Ceiling(size.Height * scale)));
            surface.Canvas.Clear(SKColors.White);
            surface.Canvas.Scale(scale);
            Draw(surface.Canvas, sheets[i], i + 1, sheets.Count);
            using var image = surface.Snapshot();
            using var data = image.Encode(SKEncodedImageFormat.Png, 100);
            images.Add(data.ToArray());
        }
        return images;
    }
}
