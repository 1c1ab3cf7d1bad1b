// Stand-in for the QuestPDF library's members this project calls, written here on SkiaSharp.
// Text: spans of styled text wrapped into lines. Japanese may break between any two characters
// (not before closing marks such as 、。」 nor after opening ones such as 「（), Latin at spaces;
// "\n" starts a new line.
using System.Text;
using QuestPDF.Drawing;
using QuestPDF.Infrastructure;
using SkiaSharp;

namespace QuestPDF.Elements;

/// <summary>
/// Spans become strings from the layout context: fixed text, the page number or the total pages,
/// each styled with its own values over the context's default style. Lines splits each span at
/// "\n", cuts each paragraph into break units, and fills lines one unit at a time. A unit fits if
/// it is no wider than the remaining space once its trailing spaces are left out, and a unit wider
/// than the whole line is cut between characters. A line is as tall as its tallest style's line
/// height. TextBox draws the lines from top to bottom, and Split keeps as many whole lines as fit
/// the given space, at least one when forced.
/// </summary>
internal enum SpanKind { Text, PageNumber, TotalPages }

internal sealed class TextSpan(string text, SpanKind kind)
{
    internal TextStyle Style = new();
    internal string Resolve(LayoutContext ctx) => kind switch
    {
        SpanKind.PageNumber => ctx.PageNumber.ToString(),
        SpanKind.TotalPages => ctx.TotalPages.ToString(),
        _ => text,
    };
}

internal sealed class TextElement : Element
{
    private const string NoStart = "、。，．・：；？！）」』】〕〉》ー々ぁぃぅぇぉっゃゅょァィゥェォッャュョ!),.:;?";
    private const string NoEnd = "（「『【〔〈《(";

    internal readonly List<TextSpan> Spans = [];

    internal override Box Layout(float width, LayoutContext ctx) => new TextBox(Lines(width, ctx), width);

    internal override float Natural(float max, LayoutContext ctx) =>
        Math.Min(max, Lines(float.MaxValue, ctx).Max(l => l.Width));

    private sealed record Piece(string Text, ResolvedStyle Style, float Width);

    private sealed class Line
    {
        internal readonly List<Piece> Pieces = [];
        internal float Width;
        internal float Height;
        internal float Ascent;
        internal float Descent;

        internal void Add(Piece piece)
        {
            Pieces.Add(piece);
            Width += piece.Width;
            Extend(piece.Style);
        }

        internal void Extend(ResolvedStyle style)
        {
            var (ascent, descent) = Fonts.Metrics(style);
            Height = Math.Max(Height, style.LineHeight);
            Ascent = Math.Max(Ascent, ascent);
            Descent = Math.Max(Descent, descent);
        }
    }

    private static bool Breakable(int c) => c >= 0x2E80 || c is >= 0x2010 and <= 0x2027 || c is >= 0x2190 and <= 0x2BFF;

    /// <summary>The paragraph cut where a line may break; each unit keeps its trailing spaces.</summary>
    private static List<string> Units(string paragraph)
    {
        var units = new List<string>();
        var unit = new StringBuilder();
        var previous = -1;
        foreach (var rune in paragraph.EnumerateRunes())
        {
            var c = rune.Value;
            var breakHere = previous >= 0 && c != ' '
                && !(c < 0x10000 && NoStart.Contains((char)c)) && !(previous < 0x10000 && NoEnd.Contains((char)previous))
                && (previous == ' ' || Breakable(c) || Breakable(previous));
            if (breakHere)
            {
                units.Add(unit.ToString());
                unit.Clear();
            }
            unit.Append(rune.ToString());
            previous = c;
        }
        if (unit.Length > 0) units.Add(unit.ToString());
        return units;
    }

    private List<Line> Lines(float width, LayoutContext ctx)
    {
        var lines = new List<Line>();
        var line = new Line();
        foreach (var span in Spans)
        {
            var style = ResolvedStyle.From(span.Style.Over(ctx.Style));
            var paragraphs = span.Resolve(ctx).Replace("\r\n", "\n").Split('\n');
            for (var p = 0; p < paragraphs.Length; p++)
            {
                if (p > 0)
                {
                    lines.Add(line);
                    line = new Line();
                }
                line.Extend(style);
                foreach (var unit in Units(paragraphs[p]))
                {
                    var piece = new Piece(unit, style, Fonts.Measure(unit, style));
                    var fit = Fonts.Measure(unit.TrimEnd(), style);
                    if (line.Pieces.Count > 0 && line.Width + fit > width + Box.Tolerance)
                    {
                        lines.Add(line);
                        line = new Line();
                        line.Extend(style);
                    }
                    if (fit <= width + Box.Tolerance)
                    {
                        line.Add(piece);
                        continue;
                    }
                    // A word wider than the line is cut between characters.
                    foreach (var rune in unit.EnumerateRunes())
                    {
                        var ch = new Piece(rune.ToString(), style, Fonts.Measure(rune.ToString(), style));
                        if (line.Pieces.Count > 0 && line.Width + ch.Width > width + Box.Tolerance)
                        {
                            lines.Add(line);
                            line = new Line();
                            line.Extend(style);
                        }
                        line.Add(ch);
                    }
                }
            }
        }
        lines.Add(line);
        return lines;
    }

    private sealed class TextBox(List<Line> lines, float width) : Box(width, lines.Sum(l => l.Height))
    {
        internal override void Draw(SKCanvas canvas, float x, float y, float height)
        {
            foreach (var line in lines)
            {
                // The glyphs sit in the middle of the line's height.
                var baseline = y + (line.Height - line.Ascent - line.Descent) / 2 + line.Ascent;
                var left = x;
                foreach (var piece in line.Pieces)
                {
                    Fonts.Draw(canvas, piece.Text, left, baseline, piece.Style);
                    left += piece.Width;
                }
                y += line.Height;
            }
        }

        internal override (Box? Head, Box? Tail) Split(float space, bool force)
        {
            var count = 0;
            for (var used = 0f; count < lines.Count && used + lines[count].Height <= space + Tolerance; count++)
                used += lines[count].Height;
            if (count == lines.Count) return (this, null);
            if (count == 0 && !force) return (null, this);
            count = Math.Max(count, 1);
            return (new TextBox(lines[..count], Width), count == lines.Count ? null : new TextBox(lines[count..], Width));
        }
    }
}
