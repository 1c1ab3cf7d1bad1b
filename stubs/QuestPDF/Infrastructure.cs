// Stand-in for the QuestPDF library's members this project calls, written here on SkiaSharp.
// The slots a fluent chain fills, the text style handed down through them, and the image settings.
namespace QuestPDF.Infrastructure;

/// <summary>One slot of the layout: each fluent call puts one element in it and hands on the slot inside.</summary>
public interface IContainer;

/// <summary>The document being composed; pages are added with Page.</summary>
public interface IDocumentContainer;

/// <summary>A table cell slot; ColumnSpan widens it over several columns.</summary>
public interface ITableCellContainer : IContainer;

/// <summary>
/// Text style. Unset values come from the surrounding DefaultTextStyle; LineHeight is a multiple of
/// the font size.
/// </summary>
public sealed record TextStyle
{
    internal string? Family { get; init; }
    internal float? Size { get; init; }
    internal string? Color { get; init; }
    internal int? Weight { get; init; }
    internal float? LineHeightFactor { get; init; }

    public TextStyle FontFamily(string family) => this with { Family = family };
    public TextStyle FontSize(float size) => this with { Size = size };
    public TextStyle FontColor(string color) => this with { Color = color };
    public TextStyle LineHeight(float? factor) => this with { LineHeightFactor = factor };

    /// <summary>This style's values, the parent's where this one has none.</summary>
    internal TextStyle Over(TextStyle parent) => new()
    {
        Family = Family ?? parent.Family,
        Size = Size ?? parent.Size,
        Color = Color ?? parent.Color,
        Weight = Weight ?? parent.Weight,
        LineHeightFactor = LineHeightFactor ?? parent.LineHeightFactor,
    };
}

/// <summary>Settings of GenerateImages: resolution in dots per inch and the image format.</summary>
public sealed class ImageGenerationSettings
{
    public int RasterDpi { get; set; } = 72;
    public ImageFormat ImageFormat { get; set; }
    public ImageCompressionQuality ImageCompressionQuality { get; set; }
}

public enum ImageFormat
{
    Png,
}

public enum ImageCompressionQuality
{
    High,
}
