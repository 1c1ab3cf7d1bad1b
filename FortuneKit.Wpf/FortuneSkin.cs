/*
 * The shared FortuneKit look: a warm paper background with ink-coloured text, laid over the WPF-UI
 * theme. Apply appends the skin to the application's merged dictionaries, after the theme that
 * App.xaml loads, so its brushes win under the theme's own keys. IsActive tells the app that the
 * skin is on, so it can tint the accent to match.
 */
using System.Windows;
using System.Windows.Media;

namespace FortuneKit.Wpf;

/// <summary>FortuneKit 共通スキン。</summary>
public static class FortuneSkin
{
    /// <summary>スキンが適用済みのとき true。</summary>
    public static bool IsActive { get; private set; }

    /// <summary>アプリのリソースへ共通スキンを重ねる。</summary>
    public static void Apply(System.Windows.Application application)
    {
        var skin = new ResourceDictionary
        {
            ["ApplicationBackgroundBrush"] = Brush("#F7F4EE"),
            ["ControlFillColorDefaultBrush"] = Brush("#FFFDF8"),
            ["ControlStrokeColorDefaultBrush"] = Brush("#E6E8EF"),
            ["TextFillColorPrimaryBrush"] = Brush("#1F2430"),
            ["TextFillColorSecondaryBrush"] = Brush("#6B7280"),
        };
        application.Resources.MergedDictionaries.Add(skin);
        IsActive = true;
    }

    private static SolidColorBrush Brush(string hex)
    {
        var brush = new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));
        brush.Freeze();
        return brush;
    }
}
