/*
 * Stand-in for WPF-UI's Wpf.Ui.Appearance.ApplicationAccentColorManager.Apply: writes the accent
 * colour and three shades of it into the application's resources under the library's keys, so
 * every control that refers to them by DynamicResource takes the new accent at once. On a dark
 * theme the shades go lighter, on a light theme darker, as the library does.
 */
using System.Windows;
using System.Windows.Media;

namespace Wpf.Ui.Appearance;

public static class ApplicationAccentColorManager
{
    /// <summary>アクセント色をアプリ全体のリソースへ反映する。</summary>
    public static void Apply(Color systemAccent, ApplicationTheme applicationTheme = ApplicationTheme.Light, bool systemGlassColor = false)
    {
        var resources = Application.Current?.Resources;
        if (resources is null) return;

        var dark = applicationTheme == ApplicationTheme.Dark;
        // Glass colours are toned down towards grey, as the library does for system glass.
        var accent = systemGlassColor ? Blend(systemAccent, Colors.Gray, 0.25) : systemAccent;
        var target = dark ? Colors.White : Colors.Black;
        var primary = Blend(accent, target, 0.15);
        var secondary = Blend(accent, target, 0.30);
        var tertiary = Blend(accent, target, 0.45);

        resources["SystemAccentColor"] = accent;
        resources["SystemAccentColorPrimary"] = primary;
        resources["SystemAccentColorSecondary"] = secondary;
        resources["SystemAccentColorTertiary"] = tertiary;
        resources["SystemAccentColorPrimaryBrush"] = Frozen(primary);
        resources["AccentFillColorDefaultBrush"] = Frozen(dark ? primary : secondary);
        resources["AccentTextFillColorPrimaryBrush"] = Frozen(dark ? tertiary : primary);
        resources["TextOnAccentFillColorPrimaryBrush"] = Frozen(dark ? Colors.Black : Colors.White);
    }

    private static Color Blend(Color from, Color to, double amount) => Color.FromRgb(
        (byte)(from.R + (to.R - from.R) * amount),
        (byte)(from.G + (to.G - from.G) * amount),
        (byte)(from.B + (to.B - from.B) * amount));

    private static SolidColorBrush Frozen(Color color)
    {
        var brush = new SolidColorBrush(color);
        brush.Freeze();
        return brush;
    }
}
