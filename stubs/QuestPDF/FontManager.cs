// Stand-in for the QuestPDF library's members this project calls, written here on SkiaSharp.
// Registered font faces by family name, and the choice of face for each character: the family's
// face nearest the wanted weight, else a system face that has the character.
using System.Text;
using QuestPDF.Infrastructure;
using SkiaSharp;

namespace QuestPDF.Drawing;

public static class FontManager
{
    /// <summary>Registers the face in the stream under the family name fontName (any weight of it).</summary>
    public static void RegisterFontWithCustomName(string fontName, Stream stream)
    {
        using var data = SKData.Create(stream);
        var face = SKTypeface.FromData(data) ?? throw new ArgumentException("Not a font file.", nameof(stream));
        lock (Fonts.Gate)
        {
            if (!Fonts.Registered.TryGetValue(fontName, out var faces))
                Fonts.Registered[fontName] = faces = [];
            faces.Add(face);
            Fonts.Primary.Clear();
        }
    }
}

/// <summary>A text style with every value decided.</summary>
internal sealed record ResolvedStyle(string? Family, float Size, SKColor Color, int Weight, float LineHeight)
{
    internal static ResolvedStyle From(TextStyle s) => new(
        s.Family, s.Size ?? 12, SKColor.Parse(s.Color ?? "#000000"), s.Weight ?? 400, (s.LineHeightFactor ?? 1.2f) * (s.Size ?? 12));
}

internal static class Fonts
{
    internal static readonly object Gate = new();
    internal static readonly Dictionary<string, List<SKTypeface>> Registered = new(StringComparer.OrdinalIgnoreCase);
    internal static readonly Dictionary<(string?, int), SKTypeface> Primary = [];
    private static readonly Dictionary<(SKTypeface, int, int), SKTypeface> Fallback = [];
    private static readonly Dictionary<(SKTypeface, float, bool), SKFont> FontCache = [];
    private static readonly string[] Japanese = ["ja-JP"];

    private static SKFontStyle Style(int weight) => new((SKFontStyleWeight)weight, SKFontStyleWidth.Normal, SKFontStyleSlant.Upright);

    /// <summary>The family's registered face nearest the weight, else the system family, else a system face with Japanese.</summary>
    private static SKTypeface Face(string? family, int weight)
    {
        if (Primary.TryGetValue((family, weight), out var face)) return face;
        if (family is not null && Registered.TryGetValue(family, out var faces))
            face = faces.MinBy(f => Math.Abs(f.FontWeight - weight));
        face ??= family is null ? null : SKFontManager.Default.MatchFamily(family, Style(weight));
        face ??= SKFontManager.Default.MatchCharacter(family, Style(weight), Japanese, '日') ?? SKTypeface.Default;
        return Primary[(family, weight)] = face;
    }

    private static SKTypeface FaceFor(SKTypeface primary, ResolvedStyle s, int codePoint)
    {
        if (codePoint < 0x20 || Font(primary, s).ContainsGlyph(codePoint)) return primary;
        if (!Fallback.TryGetValue((primary, s.Weight, codePoint), out var face))
            Fallback[(primary, s.Weight, codePoint)] = face =
                SKFontManager.Default.MatchCharacter(primary.FamilyName, Style(s.Weight), Japanese, codePoint) ?? primary;
        return face;
    }

    private static SKFont Font(SKTypeface face, ResolvedStyle s)
    {
        // A face lighter than the wanted bold weight is thickened.
        var embolden = s.Weight >= 600 && face.FontWeight < 600;
        if (!FontCache.TryGetValue((face, s.Size, embolden), out var font))
            FontCache[(face, s.Size, embolden)] = font = new SKFont(face, s.Size)
            {
                Embolden = embolden, Subpixel = true, LinearMetrics = true, Hinting = SKFontHinting.None, Edging = SKFontEdging.Antialias,
            };
        return font;
    }

    /// <summary>The text cut into runs that one face can draw.</summary>
    private static List<(string Text, SKFont Font)> Runs(string text, ResolvedStyle s)
    {
        var primary = Face(s.Family, s.Weight);
        var runs = new List<(string, SKFont)>();
        var run = new StringBuilder();
        SKFont? current = null;
        foreach (var rune in text.EnumerateRunes())
        {
            var font = Font(FaceFor(primary, s, rune.Value), s);
            // A thickened face is written as drawn glyphs, but its blank glyphs as a second copy of the
            // whole embedded font file; blanks look the same unthickened.
            if (font.Embolden && Rune.IsWhiteSpace(rune)) font = Font(font.Typeface, s with { Weight = 400 });
            if (current is not null && font != current)
            {
                runs.Add((run.ToString(), current));
                run.Clear();
            }
            current = font;
            run.Append(rune.ToString());
        }
        if (current is not null) runs.Add((run.ToString(), current));
        return runs;
    }

    internal static float Measure(string text, ResolvedStyle s)
    {
        lock (Gate) return Runs(text, s).Sum(r => r.Font.MeasureText(r.Text));
    }

    /// <summary>Height above the baseline and below it, of the style's main face.</summary>
    internal static (float Ascent, float Descent) Metrics(ResolvedStyle s)
    {
        lock (Gate)
        {
            var m = Font(Face(s.Family, s.Weight), s).Metrics;
            return (-m.Ascent, m.Descent);
        }
    }

    internal static void Draw(SKCanvas canvas, string text, float x, float baseline, ResolvedStyle s)
    {
        using var paint = new SKPaint { Color = s.Color, IsAntialias = true };
        lock (Gate)
        {
            foreach (var (run, font) in Runs(text, s))
            {
                // The run carries its text and clusters, so the PDF says which characters each glyph
                // stands for (a glyph shared by 用 and the radical ⽤ is then read back as 用).
                var glyphs = font.GetGlyphs(run);
                var bytes = Encoding.UTF8.GetBytes(run);
                using var builder = new SKTextBlobBuilder();
                var buffer = builder.AllocateTextRun(font, glyphs.Length, x, baseline, bytes.Length, null);
                glyphs.CopyTo(buffer.Glyphs);
                bytes.CopyTo(buffer.Text);
                var (offset, index) = (0, 0);
                foreach (var rune in run.EnumerateRunes())
                {
                    if (index < glyphs.Length) buffer.Clusters[index++] = (uint)offset;
                    offset += rune.Utf8SequenceLength;
                }
                using var blob = builder.Build();
                if (blob is not null) canvas.DrawText(blob, 0, 0, paint);
                x += font.MeasureText(run);
            }
        }
    }
}
