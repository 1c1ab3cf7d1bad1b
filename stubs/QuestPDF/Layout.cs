// Stand-in for the QuestPDF library's members this project calls, written here on SkiaSharp.
// The element tree that the fluent calls build. Laying an element out at a width gives a Box of
// known height; a box that does not fit in the space left on a sheet is split into the part that
// fits and the rest, which goes on the next sheet.
using QuestPDF.Infrastructure;
using SkiaSharp;
using Svg.Skia;

namespace QuestPDF.Elements;

/// <summary>The text style in force and the page numbers, handed down while laying out.</summary>
internal readonly record struct LayoutContext(TextStyle Style, int PageNumber, int TotalPages);

internal abstract class Element
{
    internal abstract Box Layout(float width, LayoutContext ctx);

    /// <summary>The width the content wants, at most max.</summary>
    internal abstract float Natural(float max, LayoutContext ctx);
}

/// <summary>A slot holding at most one element; Owner is the element whose inside it is.</summary>
internal class Container : Element, IContainer
{
    internal Element? Child;
    internal Element? Owner;

    internal T Set<T>(T element) where T : Element => (T)(Child = element);
    internal override Box Layout(float width, LayoutContext ctx) => Child?.Layout(width, ctx) ?? new EmptyBox(width, 0);
    internal override float Natural(float max, LayoutContext ctx) => Child?.Natural(max, ctx) ?? 0;
}

internal sealed class TableCell : Container, ITableCellContainer
{
    internal int Span = 1;
}

/// <summary>An element that wraps the one slot inside it.</summary>
internal abstract class Wrapper : Element
{
    internal readonly Container Inner = new();
    protected Wrapper() => Inner.Owner = this;
    internal override float Natural(float max, LayoutContext ctx) => Inner.Natural(max, ctx);
}

internal sealed class PaddingElement(float left, float top, float right, float bottom) : Wrapper
{
    internal override Box Layout(float width, LayoutContext ctx) =>
        new PaddingBox(Inner.Layout(Math.Max(0, width - left - right), ctx), left, top, right, bottom);
    internal override float Natural(float max, LayoutContext ctx) => Inner.Natural(Math.Max(0, max - left - right), ctx) + left + right;
}

internal sealed class BackgroundElement(string color) : Wrapper
{
    internal override Box Layout(float width, LayoutContext ctx) => new BackgroundBox(Inner.Layout(width, ctx), SKColor.Parse(color));
}

internal sealed class BorderElement(float left, float top, float right, float bottom) : Wrapper
{
    internal string Color = "#000000";
    internal override Box Layout(float width, LayoutContext ctx) =>
        new BorderBox(Inner.Layout(width, ctx), [left, top, right, bottom], SKColor.Parse(Color));
}

/// <summary>AlignCenter shrinks the content to its own width and centres it; AlignMiddle centres it vertically.</summary>
internal sealed class AlignElement(bool center, bool middle) : Wrapper
{
    internal override Box Layout(float width, LayoutContext ctx) =>
        new AlignBox(Inner.Layout(center ? Inner.Natural(width, ctx) : width, ctx), width, center, middle);
}

internal sealed class SizeElement(float? width, float? height) : Wrapper
{
    internal override Box Layout(float available, LayoutContext ctx)
    {
        // A set width larger than the space on offer is cut down to that space here, while in
        // QuestPDF a Width that does not fit makes the content unplaceable, which ends in a layout
        // exception.
        var box = Inner.Layout(width is { } w ? Math.Min(w, available) : available, ctx);
        // A set height is taken as is: content taller than it is still drawn in full past the box,
        // and the box is never split. In QuestPDF, content that does not fit its Height constraint
        // is reported as a layout exception.
        return height is { } h ? new FixedBox(box, h) : box;
    }
    internal override float Natural(float max, LayoutContext ctx) => width is { } w ? Math.Min(w, max) : Inner.Natural(max, ctx);
}

internal sealed class ShowEntireElement : Wrapper
{
    internal override Box Layout(float width, LayoutContext ctx) => new ShowEntireBox(Inner.Layout(width, ctx));
}

internal sealed class StyleElement(Func<TextStyle, TextStyle> change) : Wrapper
{
    internal override Box Layout(float width, LayoutContext ctx) => Inner.Layout(width, ctx with { Style = change(ctx.Style) });
    internal override float Natural(float max, LayoutContext ctx) => Inner.Natural(max, ctx with { Style = change(ctx.Style) });
}

internal sealed class ColumnElement : Element
{
    internal readonly List<Container> Items = [];
    internal override Box Layout(float width, LayoutContext ctx) => new StackBox([.. Items.Select(i => i.Layout(width, ctx))], width);
    internal override float Natural(float max, LayoutContext ctx) => Items.Count == 0 ? 0 : Items.Max(i => i.Natural(max, ctx));
}

internal enum ItemKind { Relative, Constant, Auto }

internal sealed class RowElement : Element
{
    internal readonly List<(ItemKind Kind, float Size, Container Slot)> Items = [];

    internal override Box Layout(float width, LayoutContext ctx)
    {
        var widths = new float[Items.Count];
        var left = width;
        for (var i = 0; i < Items.Count; i++)
        {
            var (kind, size, slot) = Items[i];
            if (kind == ItemKind.Relative) continue;
            widths[i] = kind == ItemKind.Constant ? size : slot.Natural(Math.Max(0, left), ctx);
            left -= widths[i];
        }
        var shares = Items.Where(i => i.Kind == ItemKind.Relative).Sum(i => i.Size);
        var cells = new List<(float, Box)>();
        var x = 0f;
        for (var i = 0; i < Items.Count; i++)
        {
            if (Items[i].Kind == ItemKind.Relative) widths[i] = Math.Max(0, left) * Items[i].Size / shares;
            cells.Add((x, Items[i].Slot.Layout(widths[i], ctx)));
            x += widths[i];
        }
        return new RowBox(cells, width);
    }

    internal override float Natural(float max, LayoutContext ctx) =>
        Math.Min(max, Items.Sum(i => i.Kind == ItemKind.Constant ? i.Size : i.Slot.Natural(max, ctx)));
}

internal sealed class TableElement : Element
{
    internal readonly List<(bool Constant, float Size)> Columns = [];
    internal readonly List<TableCell> HeaderCells = [];
    internal readonly List<TableCell> Cells = [];

    internal override Box Layout(float width, LayoutContext ctx)
    {
        var fixedWidth = Columns.Where(c => c.Constant).Sum(c => c.Size);
        var shares = Columns.Where(c => !c.Constant).Sum(c => c.Size);
        var widths = Columns.Select(c => c.Constant ? c.Size : Math.Max(0, width - fixedWidth) * c.Size / shares).ToArray();
        return new TableBox(Rows(HeaderCells, widths, width, ctx), Rows(Cells, widths, width, ctx), width);
    }

    /// <summary>Cells fill the columns left to right, then the next row.</summary>
    private static List<RowBox> Rows(List<TableCell> cells, float[] widths, float width, LayoutContext ctx)
    {
        var rows = new List<RowBox>();
        var row = new List<(float, Box)>();
        var column = 0;
        foreach (var cell in cells)
        {
            var span = Math.Clamp(cell.Span, 1, widths.Length - column);
            var x = widths.Take(column).Sum();
            row.Add((x, cell.Layout(widths.Skip(column).Take(span).Sum(), ctx)));
            column += span;
            if (column < widths.Length) continue;
            rows.Add(new RowBox(row, width));
            row = [];
            column = 0;
        }
        if (row.Count > 0) rows.Add(new RowBox(row, width));
        return rows;
    }

    internal override float Natural(float max, LayoutContext ctx) => max;
}

/// <summary>Something drawn at the full width with a height from its own proportions (SVG, image, line).</summary>
internal sealed class DrawElement(Func<float, float> heightAt, float naturalWidth, Action<SKCanvas, SKRect> draw) : Element
{
    internal override Box Layout(float width, LayoutContext ctx) => new DrawBox(width, heightAt(width), draw);
    internal override float Natural(float max, LayoutContext ctx) => Math.Min(max, naturalWidth);

    internal static DrawElement Svg(string markup)
    {
        var svg = new SKSvg();
        var picture = svg.FromSvg(markup);
        var bounds = picture?.CullRect ?? SKRect.Empty;
        if (picture is null || bounds.Width <= 0) return new DrawElement(_ => 0, 0, (_, _) => { });
        return new DrawElement(w => w * bounds.Height / bounds.Width, bounds.Width, (canvas, r) =>
        {
            _ = svg; // the picture lives as long as the SKSvg that made it
            canvas.Save();
            canvas.Translate(r.Left, r.Top);
            canvas.Scale(r.Width / bounds.Width);
            canvas.Translate(-bounds.Left, -bounds.Top);
            canvas.DrawPicture(picture);
            canvas.Restore();
        });
    }

    internal static DrawElement Image(string filePath)
    {
        var image = SKImage.FromEncodedData(filePath) ?? throw new ArgumentException("Not an image file.", nameof(filePath));
        return new DrawElement(w => w * image.Height / image.Width, image.Width,
            (canvas, r) => canvas.DrawImage(image, r, new SKSamplingOptions(SKFilterMode.Linear)));
    }
}

internal sealed class LineElement(float thickness) : Element
{
    internal string Color = "#000000";
    internal override Box Layout(float width, LayoutContext ctx) => new DrawBox(width, thickness, (canvas, r) =>
    {
        using var paint = new SKPaint { Color = SKColor.Parse(Color), StrokeWidth = thickness, IsAntialias = true };
        canvas.DrawLine(r.Left, r.Top + thickness / 2, r.Right, r.Top + thickness / 2, paint);
    });
    internal override float Natural(float max, LayoutContext ctx) => max;
}

/// <summary>A laid-out element. Draw may be given more height than Height (a table row's tallest cell).</summary>
internal abstract class Box(float width, float height)
{
    internal const float Tolerance = 0.01f;
    internal float Width { get; } = width;
    internal float Height { get; } = height;

    internal abstract void Draw(SKCanvas canvas, float x, float y, float height);

    /// <summary>
    /// The part that fits in space (null when nothing does) and the rest (null when all fits).
    /// With force, some part is always taken, so every sheet moves the content on.
    /// </summary>
    internal virtual (Box? Head, Box? Tail) Split(float space, bool force) =>
        Height <= space + Tolerance || force ? (this, null) : (null, this);
}

internal sealed class EmptyBox(float width, float height) : Box(width, height)
{
    internal override void Draw(SKCanvas canvas, float x, float y, float height) { }
}

internal sealed class DrawBox(float width, float height, Action<SKCanvas, SKRect> draw) : Box(width, height)
{
    internal override void Draw(SKCanvas canvas, float x, float y, float height) => draw(canvas, SKRect.Create(x, y, Width, Height));
}

/// <summary>A box around one child that splits with it, each part getting the same decoration.</summary>
internal abstract class WrapBox(Box child, float width, float height) : Box(width, height)
{
    internal Box Child { get; } = child;
    protected abstract Box Wrap(Box child);

    internal override (Box? Head, Box? Tail) Split(float space, bool force)
    {
        if (Height <= space + Tolerance) return (this, null);
        var (head, tail) = Child.Split(space - (Height - Child.Height), force);
        return (head is null ? null : Wrap(head), tail is null ? null : Wrap(tail));
    }
}

internal sealed class PaddingBox(Box child, float left, float top, float right, float bottom)
    : WrapBox(child, child.Width + left + right, child.Height + top + bottom)
{
    protected override Box Wrap(Box child) => new PaddingBox(child, left, top, right, bottom);
    internal override void Draw(SKCanvas canvas, float x, float y, float height) =>
        Child.Draw(canvas, x + left, y + top, height - top - bottom);
}

internal sealed class BackgroundBox(Box child, SKColor color) : WrapBox(child, child.Width, child.Height)
{
    protected override Box Wrap(Box child) => new BackgroundBox(child, color);
    internal override void Draw(SKCanvas canvas, float x, float y, float height)
    {
        using var paint = new SKPaint { Color = color };
        canvas.DrawRect(x, y, Width, height, paint);
        Child.Draw(canvas, x, y, height);
    }
}

/// <summary>Borders are drawn inside the edges and take no room.</summary>
internal sealed class BorderBox(Box child, float[] sides, SKColor color) : WrapBox(child, child.Width, child.Height)
{
    protected override Box Wrap(Box child) => new BorderBox(child, sides, color);
    internal override void Draw(SKCanvas canvas, float x, float y, float height)
    {
        Child.Draw(canvas, x, y, height);
        using var paint = new SKPaint { Color = color };
        var (left, top, right, bottom) = (sides[0], sides[1], sides[2], sides[3]);
        if (left > 0) canvas.DrawRect(x, y, left, height, paint);
        if (top > 0) canvas.DrawRect(x, y, Width, top, paint);
        if (right > 0) canvas.DrawRect(x + Width - right, y, right, height, paint);
        if (bottom > 0) canvas.DrawRect(x, y + height - bottom, Width, bottom, paint);
    }
}

internal sealed class AlignBox(Box child, float width, bool center, bool middle) : WrapBox(child, width, child.Height)
{
    protected override Box Wrap(Box child) => new AlignBox(child, Width, center, middle);
    internal override void Draw(SKCanvas canvas, float x, float y, float height) => Child.Draw(canvas,
        center ? x + (Width - Child.Width) / 2 : x,
        middle ? y + (height - Child.Height) / 2 : y,
        middle ? Child.Height : height);
}

/// <summary>A fixed height: drawn at that height and moved whole.</summary>
internal sealed class FixedBox(Box child, float height) : Box(child.Width, height)
{
    internal override void Draw(SKCanvas canvas, float x, float y, float height) => child.Draw(canvas, x, y, height);
}

/// <summary>Moves whole to the next sheet when it does not fit; one taller than a sheet is split after all.</summary>
internal sealed class ShowEntireBox(Box child) : Box(child.Width, child.Height)
{
    internal override void Draw(SKCanvas canvas, float x, float y, float height) => child.Draw(canvas, x, y, height);
    /// <summary>
    /// Content taller than a whole sheet is split here after all. In QuestPDF, ShowEntire content
    /// that cannot fit even on an empty page raises a layout exception instead of being broken up.
    /// </summary>
    internal override (Box? Head, Box? Tail) Split(float space, bool force) =>
        Height <= space + Tolerance ? (this, null) : force ? child.Split(space, true) : (null, this);
}

/// <summary>Children one below the other.</summary>
internal sealed class StackBox(List<Box> children, float width) : Box(width, children.Sum(c => c.Height))
{
    internal override void Draw(SKCanvas canvas, float x, float y, float height)
    {
        foreach (var child in children)
        {
            child.Draw(canvas, x, y, child.Height);
            y += child.Height;
        }
    }

    internal override (Box? Head, Box? Tail) Split(float space, bool force)
    {
        var head = new List<Box>();
        var used = 0f;
        for (var i = 0; i < children.Count; i++)
        {
            if (used + children[i].Height <= space + Tolerance)
            {
                head.Add(children[i]);
                used += children[i].Height;
                continue;
            }
            var (part, rest) = children[i].Split(space - used, force && used <= Tolerance);
            if (part is not null) head.Add(part);
            List<Box> tail = [.. rest is null ? [] : new[] { rest }, .. children.Skip(i + 1)];
            return (head.Count == 0 ? null : new StackBox(head, Width), tail.Count == 0 ? null : new StackBox(tail, Width));
        }
        return (this, null);
    }
}

/// <summary>Children side by side, each stretched to the tallest; a row splits only where every child can.</summary>
internal sealed class RowBox(List<(float X, Box Box)> cells, float width) : Box(width, cells.Count == 0 ? 0 : cells.Max(c => c.Box.Height))
{
    internal override void Draw(SKCanvas canvas, float x, float y, float height)
    {
        foreach (var (left, box) in cells) box.Draw(canvas, x + left, y, height);
    }

    internal override (Box? Head, Box? Tail) Split(float space, bool force)
    {
        if (Height <= space + Tolerance) return (this, null);
        var heads = new List<(float, Box)>();
        var tails = new List<(float, Box)>();
        foreach (var (left, box) in cells)
        {
            var (head, tail) = box.Split(space, force);
            if (head is null) return (null, this);
            heads.Add((left, head));
            tails.Add((left, tail ?? new EmptyBox(box.Width, 0)));
        }
        return (new RowBox(heads, Width), tails.All(t => t.Item2.Height == 0) ? null : new RowBox(tails, Width));
    }
}

/// <summary>Table rows; the header rows start every part of a table split over sheets.</summary>
internal sealed class TableBox(List<RowBox> header, List<RowBox> rows, float width)
    : Box(width, header.Sum(r => r.Height) + rows.Sum(r => r.Height))
{
    internal override void Draw(SKCanvas canvas, float x, float y, float height)
    {
        foreach (var row in header.Concat(rows))
        {
            row.Draw(canvas, x, y, row.Height);
            y += row.Height;
        }
    }

    internal override (Box? Head, Box? Tail) Split(float space, bool force)
    {
        if (Height <= space + Tolerance) return (this, null);
        var left = space - header.Sum(r => r.Height);
        var head = new List<RowBox>();
        for (var i = 0; i < rows.Count; i++)
        {
            if (rows[i].Height <= left + Tolerance)
            {
                head.Add(rows[i]);
                left -= rows[i].Height;
                continue;
            }
            var (part, rest) = rows[i].Split(left, force && head.Count == 0);
            if (part is RowBox r) head.Add(r);
            if (head.Count == 0) return (null, this);
            List<RowBox> tail = [.. rest is RowBox t ? new[] { t } : [], .. rows.Skip(i + 1)];
            return (new TableBox(header, head, Width), tail.Count == 0 ? null : new TableBox(header, tail, Width));
        }
        return (this, null);
    }
}
