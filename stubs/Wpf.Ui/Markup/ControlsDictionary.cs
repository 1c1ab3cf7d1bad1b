/*
 * Stand-in for WPF-UI's Wpf.Ui.Markup.ControlsDictionary (written in App.xaml as
 * <ui:ControlsDictionary/>): a resource dictionary of implicit control styles. The real one
 * restyles every control; this one gives the common controls the theme's colours and a little
 * padding, all through DynamicResource so a theme or accent change shows at once.
 */
using System.Windows;
using System.Windows.Controls;

namespace Wpf.Ui.Markup;

public class ControlsDictionary : ResourceDictionary
{
    public ControlsDictionary()
    {
        Add(typeof(Button), Themed(typeof(Button), "AccentFillColorDefaultBrush", "TextOnAccentFillColorPrimaryBrush", new Thickness(12, 4, 12, 4)));
        Add(typeof(TextBox), Themed(typeof(TextBox), "ControlFillColorDefaultBrush", "TextFillColorPrimaryBrush", new Thickness(4, 2, 4, 2)));
        Add(typeof(ComboBox), Themed(typeof(ComboBox), null, "TextFillColorPrimaryBrush", new Thickness(4, 2, 4, 2)));
        Add(typeof(DataGrid), Themed(typeof(DataGrid), "ControlFillColorDefaultBrush", "TextFillColorPrimaryBrush", null));
    }

    private static Style Themed(System.Type type, string? backgroundKey, string foregroundKey, Thickness? padding)
    {
        var style = new Style(type);
        if (backgroundKey is not null)
            style.Setters.Add(new Setter(Control.BackgroundProperty, new DynamicResourceExtension(backgroundKey)));
        style.Setters.Add(new Setter(Control.ForegroundProperty, new DynamicResourceExtension(foregroundKey)));
        if (padding is { } p)
            style.Setters.Add(new Setter(Control.PaddingProperty, p));
        return style;
    }
}
