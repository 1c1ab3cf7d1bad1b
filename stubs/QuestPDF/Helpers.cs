// Stand-in for the QuestPDF library's members this project calls, written here on SkiaSharp.
// Named colours and paper sizes (in points, 1/72 inch).
namespace QuestPDF.Helpers;

public static class Colors
{
    public const string White = "#FFFFFF";
}

public sealed record PageSize(float Width, float Height);

public static class PageSizes
{
    /// <summary>210 × 297 mm.</summary>
    public static PageSize A4 { get; } = new(595.28f, 841.89f);
}
