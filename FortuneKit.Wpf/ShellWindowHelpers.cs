/*
 * Window helpers for the shell: SizeToWorkArea keeps the main window inside the screen's work area
 * (the desktop less the taskbar) and centres it there; RenderToPng draws the window's content at a
 * given size into a PNG file, even when the window has never been shown (used by --render-ui).
 */
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace FortuneKit.Wpf;

/// <summary>シェルウィンドウの補助。</summary>
public static class ShellWindowHelpers
{
    /// <summary>ウィンドウを作業領域に収まる大きさへ縮め、中央に置く。</summary>
    public static void SizeToWorkArea(Window window)
    {
        var area = SystemParameters.WorkArea;
        window.Width = double.IsNaN(window.Width) ? area.Width : Math.Min(window.Width, area.Width);
        window.Height = double.IsNaN(window.Height) ? area.Height : Math.Min(window.Height, area.Height);
        window.Left = area.Left + (area.Width - window.Width) / 2;
        window.Top = area.Top + (area.Height - window.Height) / 2;
        window.WindowStartupLocation = WindowStartupLocation.Manual;
    }

    /// <summary>ウィンドウの中身を指定の大きさで描画し、PNG に書き出す。</summary>
    public static void RenderToPng(Window window, string path, double width, double height)
    {
        if (window.Content is not FrameworkElement content)
            throw new InvalidOperationException("描画する画面がありません。");

        // Lay the content out at the requested size; an unshown window has never done so itself.
        content.Measure(new Size(width, height));
        content.Arrange(new Rect(0, 0, width, height));
        content.UpdateLayout();

        var background = new DrawingVisual();
        using (var dc = background.RenderOpen())
        {
            dc.DrawRectangle(window.Background ?? Brushes.White, null, new Rect(0, 0, width, height));
        }

        var bitmap = new RenderTargetBitmap((int)Math.Ceiling(width), (int)Math.Ceiling(height), 96, 96, PixelFormats.Pbgra32);
        bitmap.Render(background);
        bitmap.Render(content);

        var encoder = new PngBitmapEncoder();
        encoder.Frames.Add(BitmapFrame.Create(bitmap));
        var fullPath = Path.GetFullPath(path);
        Directory.CreateDirectory(Path.GetDirectoryName(fullPath)!);
        using var stream = File.Create(fullPath);
        encoder.Save(stream);
    }
}
