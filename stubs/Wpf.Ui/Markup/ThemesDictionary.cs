/*
 * Stand-in for WPF-UI's Wpf.Ui.Markup.ThemesDictionary (written in App.xaml as
 * <ui:ThemesDictionary Theme="Light"/>): a resource dictionary that, when its Theme is set, fills
 * itself with the theme's colours under the library's brush keys. Only the light and dark palettes
 * are held; HighContrast and Unknown fall back to light.
 */
using System.Windows;
using System.Windows.Media;
using Wpf.Ui.Appearance;

namespace Wpf.Ui.Markup;

public class ThemesDictionary : ResourceDictionary
{
    private ApplicationTheme _theme = ApplicationTheme.Light;

    public ThemesDictionary() => Fill(_theme);

    /// <summary>読み込むテーマ。</summary>
    public ApplicationTheme Theme
    {
        get => _theme;
        set
        {
            _theme = value;
            Fill(value);
        }
    }

    private void Fill(ApplicationTheme theme)
    {
        var dark = theme == ApplicationTheme.Dark;
        Put("ApplicationBackgroundBrush", dark ? "#202020" : "#FAFAFA");
        Put("ControlFillColorDefaultBrush", dark ? "#2D2D2D" : "#FFFFFF");
        Put("ControlStrokeColorDefaultBrush", dark ? "#3D3D3D" : "#E0E0E0");
        Put("TextFillColorPrimaryBrush", dark ? "#FFFFFF" : "#1B1B1B");
        Put("TextFillColorSecondaryBrush", dark ? "#C5C5C5" : "#5F5F5F");
        Put("SystemAccentColorPrimaryBrush", dark ? "#60CDFF" : "#005FB8");
        Put("AccentFillColorDefaultBrush", dark ? "#60CDFF" : "#005FB8");
        Put("TextOnAccentFillColorPrimaryBrush", dark ? "#000000" : "#FFFFFF");
    }

    private void Put(string key, string hex)
    {
        var brush = new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));
        brush.Freeze();
        this[key] = brush;
    }
}
