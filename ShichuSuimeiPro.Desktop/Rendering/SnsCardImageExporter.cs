/*
 * Exports one share card to disk. The requested size is mapped to pixel dimensions, and
 * SnsCardElementBuilder supplies the element tree, which is laid out off-screen, rendered to a
 * 32-bit bitmap and encoded as PNG under a name from SnsCardFileNaming. The result reports the
 * path, the dimensions and the byte length of the written file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using ShichuSuimeiPro.Application.Operations;

namespace ShichuSuimeiPro.Desktop.Rendering;

/// <summary>
/// 無人モード向けの <see cref="ISnsCardImageExporter"/> 実装。
/// </summary>
/// <remarks>
/// 要求のテンプレ・配色・サイズで <see cref="FrameworkElement"/> を組み立て、
/// <see cref="RenderTargetBitmap"/> へ描画して PNG 保存する。
/// </remarks>
public sealed class SnsCardImageExporter : ISnsCardImageExporter
{
    /// <inheritdoc />
    public SnsCardExportResult Export(SnsCardExportRequest request)
    {
        // Creates the folder if it is absent and leaves an existing folder as it is.
        Directory.CreateDirectory(request.OutputDirectory);

        var (width, height) = SizeOf(request.Size);
        var element = SnsCardElementBuilder.Build(request.ReferenceChart, request.Template, request.Date, request.ColorTheme, request.Profile, width, height);
        var fileName = BuildFileName(request.Template, request.Date, request.Size, request.ColorTheme);
        var path = Path.Combine(request.OutputDirectory, fileName);
        RenderElementToPng(element, path, width, height);
        var info = new FileInfo(path);

        return new SnsCardExportResult(path, width, height, info.Length);
    }

    /// <summary>
    /// Writes seven cards, one for each day from the request's date; the file names differ by date.
    /// </summary>
    public IReadOnlyList<SnsCardExportResult> ExportWeek(SnsCardExportRequest request)
        => Enumerable.Range(0, 7).Select(day => Export(request with { Date = request.Date.AddDays(day) })).ToList();

    /// <summary>
    /// Only Vertical1080x1920 gives the tall size; every other value produces 1080 by 1080.
    /// </summary>
    private static (int width, int height) SizeOf(SnsCardSizeKind size)
        => size == SnsCardSizeKind.Vertical1080x1920
            ? (1080, 1920)
            : (1080, 1080);

    private static string BuildFileName(
        SnsCardTemplateKind template,
        DateOnly date,
        SnsCardSizeKind size,
        SnsCardColorThemeKind colorTheme)
        => SnsCardFileNaming.BuildFileName(template, date, size, colorTheme);

    private static void RenderElementToPng(FrameworkElement element, string outputPath, int width, int height)
    {
        // The element is never placed in a window, so layout must be run by hand before rendering;
        // without it the bitmap would be drawn from an unmeasured element.
        element.Measure(new Size(width, height));
        element.Arrange(new Rect(0, 0, width, height));
        element.UpdateLayout();

        // At 96 DPI one layout unit equals one pixel, so the 1080-unit layout fills the 1080-pixel
        // bitmap exactly.
        var bitmap = new RenderTargetBitmap(width, height, 96, 96, PixelFormats.Pbgra32);
        bitmap.Render(element);

        var encoder = new PngBitmapEncoder();
        encoder.Frames.Add(BitmapFrame.Create(bitmap));
        // File.Create overwrites any file of the same name; the stream is disposed when this
        // method returns, so Export reads the final length afterwards.
        using var stream = File.Create(outputPath);
        encoder.Save(stream);
    }
}
