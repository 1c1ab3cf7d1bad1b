/*
 * Pins the program's culture to the Gregorian calendar. Windows lets a Japanese user pick the
 * Japanese era calendar for ja-JP, which would turn every formatted and parsed date into era years;
 * the calculation and the screens work in Western years, so the culture is cloned with a
 * GregorianCalendar and set for this thread, new threads, and WPF's own formatting language.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Markup;

namespace FortuneKit.Wpf;

/// <summary>アプリのカルチャ設定。</summary>
public static class AppCulture
{
    /// <summary>現在のカルチャをグレゴリオ暦へ固定する。</summary>
    public static void EnsureGregorianCalendar()
    {
        var culture = (CultureInfo)CultureInfo.CurrentCulture.Clone();
        if (culture.DateTimeFormat.Calendar is not GregorianCalendar)
        {
            culture.DateTimeFormat.Calendar = new GregorianCalendar();
        }

        CultureInfo.CurrentCulture = culture;
        CultureInfo.CurrentUICulture = culture;
        CultureInfo.DefaultThreadCurrentCulture = culture;
        CultureInfo.DefaultThreadCurrentUICulture = culture;

        // WPF formats bindings in the element's Language (en-US unless told), so it is set to the
        // same culture once for every element.
        FrameworkElement.LanguageProperty.OverrideMetadata(
            typeof(FrameworkElement),
            new FrameworkPropertyMetadata(XmlLanguage.GetLanguage(culture.IetfLanguageTag)));
    }
}
