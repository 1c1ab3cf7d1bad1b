// Stand-in for the QuestPDF library's members this project calls, written here on SkiaSharp.
// The fluent calls: each puts an element into the slot it is called on and hands on the slot
// inside that element (or a descriptor for the element's parts).
using QuestPDF.Elements;
using QuestPDF.Infrastructure;

namespace QuestPDF.Fluent;

public sealed class ColumnDescriptor
{
    internal readonly ColumnElement Column = new();

    public IContainer Item()
    {
        var slot = new Container();
        Column.Items.Add(slot);
        return slot;
    }
}

public sealed class RowDescriptor
{
    internal readonly RowElement Row = new();

    /// <summary>
    /// Relative items are always added with weight 1 here, unlike QuestPDF, whose RelativeItem
    /// takes an optional size that weights its share of the width.
    /// </summary>
    private Container Add(ItemKind kind, float size)
    {
        var slot = new Container();
        Row.Items.Add((kind, size, slot));
        return slot;
    }

    /// <summary>Shares the width left by constant and auto items equally with the other relative items.</summary>
    public IContainer RelativeItem() => Add(ItemKind.Relative, 1);
    public IContainer ConstantItem(float size) => Add(ItemKind.Constant, size);
    /// <summary>As wide as its content.</summary>
    public IContainer AutoItem() => Add(ItemKind.Auto, 0);
}

public sealed class TableColumnsDefinitionDescriptor
{
    internal readonly TableElement Table;
    internal TableColumnsDefinitionDescriptor(TableElement table) => Table = table;

    public void ConstantColumn(float width) => Table.Columns.Add((true, width));
    public void RelativeColumn(float size = 1) => Table.Columns.Add((false, size));
}

public sealed class TableCellDescriptor
{
    private readonly List<TableCell> _cells;
    internal TableCellDescriptor(List<TableCell> cells) => _cells = cells;

    public ITableCellContainer Cell()
    {
        var cell = new TableCell();
        _cells.Add(cell);
        return cell;
    }
}

public sealed class TableDescriptor
{
    internal readonly TableElement Table = new();

    public void ColumnsDefinition(Action<TableColumnsDefinitionDescriptor> handler) => handler(new(Table));
    /// <summary>Header rows, repeated at the top of every sheet the table runs over.</summary>
    public void Header(Action<TableCellDescriptor> handler) => handler(new(Table.HeaderCells));
    public ITableCellContainer Cell() => new TableCellDescriptor(Table.Cells).Cell();
}

public sealed class TextSpanDescriptor
{
    internal readonly TextSpan Span;
    internal TextSpanDescriptor(TextSpan span) => Span = span;

    private TextSpanDescriptor With(Func<TextStyle, TextStyle> change)
    {
        Span.Style = change(Span.Style);
        return this;
    }

    public TextSpanDescriptor FontSize(float size) => With(s => s.FontSize(size));
    public TextSpanDescriptor FontColor(string color) => With(s => s.FontColor(color));
    public TextSpanDescriptor LineHeight(float? factor) => With(s => s.LineHeight(factor));
    public TextSpanDescriptor SemiBold() => With(s => s with { Weight = 600 });
    public TextSpanDescriptor Bold() => With(s => s with { Weight = 700 });
}

public sealed class TextDescriptor
{
    internal readonly TextElement Text = new();

    private TextSpanDescriptor Add(string text, SpanKind kind)
    {
        var span = new TextSpan(text, kind);
        Text.Spans.Add(span);
        return new TextSpanDescriptor(span);
    }

    public TextSpanDescriptor Span(string? text) => Add(text ?? "", SpanKind.Text);
    public TextSpanDescriptor CurrentPageNumber() => Add("", SpanKind.PageNumber);
    public TextSpanDescriptor TotalPages() => Add("", SpanKind.TotalPages);
}

public sealed class LineDescriptor
{
    private readonly LineElement _line;
    internal LineDescriptor(LineElement line) => _line = line;

    public LineDescriptor LineColor(string color)
    {
        _line.Color = color;
        return this;
    }
}

public static class ElementExtensions
{
    private static Container Slot(IContainer container) => (Container)container;
    private static IContainer Wrap(IContainer container, Wrapper element) => Slot(container).Set(element).Inner;

    public static void Column(this IContainer container, Action<ColumnDescriptor> handler)
    {
        var descriptor = new ColumnDescriptor();
        handler(descriptor);
        Slot(container).Set(descriptor.Column);
    }

    public static void Row(this IContainer container, Action<RowDescriptor> handler)
    {
        var descriptor = new RowDescriptor();
        handler(descriptor);
        Slot(container).Set(descriptor.Row);
    }

    public static void Table(this IContainer container, Action<TableDescriptor> handler)
    {
        var descriptor = new TableDescriptor();
        handler(descriptor);
        Slot(container).Set(descriptor.Table);
    }

    public static ITableCellContainer ColumnSpan(this ITableCellContainer cell, uint columns)
    {
        ((TableCell)cell).Span = (int)columns;
        return cell;
    }

    public static TextSpanDescriptor Text(this IContainer container, string? text)
    {
        var descriptor = new TextDescriptor();
        Slot(container).Set(descriptor.Text);
        return descriptor.Span(text);
    }

    public static void Text(this IContainer container, Action<TextDescriptor> content)
    {
        var descriptor = new TextDescriptor();
        content(descriptor);
        Slot(container).Set(descriptor.Text);
    }

    public static IContainer Padding(this IContainer container, float value) => Wrap(container, new PaddingElement(value, value, value, value));
    public static IContainer PaddingTop(this IContainer container, float value) => Wrap(container, new PaddingElement(0, value, 0, 0));
    public static IContainer PaddingLeft(this IContainer container, float value) => Wrap(container, new PaddingElement(value, 0, 0, 0));
    public static IContainer Background(this IContainer container, string color) => Wrap(container, new BackgroundElement(color));
    public static IContainer Border(this IContainer container, float value) => Wrap(container, new BorderElement(value, value, value, value));
    public static IContainer BorderBottom(this IContainer container, float value) => Wrap(container, new BorderElement(0, 0, 0, value));

    /// <summary>Colours the border that the preceding Border or BorderBottom drew.</summary>
    public static IContainer BorderColor(this IContainer container, string color)
    {
        if (Slot(container).Owner is BorderElement border) border.Color = color;
        return container;
    }

    public static IContainer AlignCenter(this IContainer container) => Wrap(container, new AlignElement(true, false));
    public static IContainer AlignMiddle(this IContainer container) => Wrap(container, new AlignElement(false, true));
    public static IContainer Width(this IContainer container, float value) => Wrap(container, new SizeElement(value, null));
    public static IContainer Height(this IContainer container, float value) => Wrap(container, new SizeElement(null, value));
    /// <summary>Keeps the content on one sheet: when it does not fit in what is left, it starts the next sheet.</summary>
    public static IContainer ShowEntire(this IContainer container) => Wrap(container, new ShowEntireElement());
    public static IContainer DefaultTextStyle(this IContainer container, Func<TextStyle, TextStyle> handler) => Wrap(container, new StyleElement(handler));
    public static void Element(this IContainer container, Action<IContainer> handler) => handler(container);

    /// <summary>Draws SVG markup (not a path) at the full width, keeping its proportions.</summary>
    public static void Svg(this IContainer container, string svg) => Slot(container).Set(DrawElement.Svg(svg));

    /// <summary>Draws an image file at the full width, keeping its proportions.</summary>
    public static void Image(this IContainer container, string filePath) => Slot(container).Set(DrawElement.Image(filePath));

    public static LineDescriptor LineHorizontal(this IContainer container, float thickness) =>
        new(Slot(container).Set(new LineElement(thickness)));
}
