/*
 * Stand-in for WPF-UI's Wpf.Ui.Appearance.ApplicationTheme: the theme a ThemesDictionary loads and
 * ApplicationAccentColorManager tints for. Same members and values as the library.
 */
namespace Wpf.Ui.Appearance;

public enum ApplicationTheme
{
    Unknown = 0,
    Dark = 1,
    Light = 2,
    HighContrast = 3,
}
