/*
 * Binding converters that turn a bool, an enum value or a count into Visibility, and an integer
 * level into one of four background brushes; all are one-way and throw from ConvertBack. The
 * inverse converter treats only a boxed true as true, so null or any non-bool gives Visible. Enum
 * matching compares the string forms of value and parameter ordinally, so a value Weekly matches
 * the parameter "Weekly" but not "weekly", and null on either side collapses. The zero-count
 * converter accepts only a boxed int, so a long zero or null collapses. The level converter maps
 * 1, 2 and 3 to Rising, Strong and Adjust, and everything else, including 0 and non-int values, to
 * Normal.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using ShichuSuimeiPro.Application.Operations;

namespace ShichuSuimeiPro.Desktop.Converters;

/// <summary>真偽を反転して <see cref="Visibility"/> に変換する（真のとき Collapsed）。</summary>
public sealed class InverseBoolToVisibilityConverter : IValueConverter
{
    /// <inheritdoc />
    public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        => value is true ? Visibility.Collapsed : Visibility.Visible;

    /// <inheritdoc />
    public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        => throw new NotSupportedException();
}

/// <summary>値と parameter の文字列表現が一致する場合に <see cref="Visibility.Visible"/>。</summary>
public sealed class EnumEqualsToVisibilityConverter : IValueConverter
{
    /// <inheritdoc />
    public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        => value is not null && parameter is not null && string.Equals(value.ToString(), parameter.ToString(), StringComparison.Ordinal)
            ? Visibility.Visible : Visibility.Collapsed;

    /// <inheritdoc />
    public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        => throw new NotSupportedException();
}

/// <summary>0件（＝変更なし）のときだけ<see cref="Visibility.Visible"/>。</summary>
public sealed class ZeroCountToVisibilityConverter : IValueConverter
{
    /// <inheritdoc />
    public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        => value is int count && count == 0 ? Visibility.Visible : Visibility.Collapsed;

    /// <inheritdoc />
    public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        => throw new NotSupportedException();
}

/// <summary>運気レベル（0/1/2/3）を背景用の <see cref="Brush"/> へ変換する。</summary>
public sealed class ThemeLevelToBrushConverter : IValueConverter
{
    /// <summary>
    /// The brushes are static, so every converter instance and every bound element share the same
    /// four objects.
    /// </summary>
    private static readonly SolidColorBrush Normal = new(Color.FromRgb(0xFF, 0xFF, 0xFF));
    private static readonly SolidColorBrush Rising = new(Color.FromRgb(0xEE, 0xF2, 0xFF));
    private static readonly SolidColorBrush Strong = new(Color.FromRgb(0xC7, 0xD2, 0xFE));
    private static readonly SolidColorBrush Adjust = new(Color.FromRgb(0xFF, 0xF3, 0xE0));

    /// <inheritdoc />
    public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        => value is int level
            ? level switch
            {
                ThemeScoreCalculator.LevelRising => Rising,
                ThemeScoreCalculator.LevelStrong => Strong,
                ThemeScoreCalculator.LevelAdjust => Adjust,
                _ => Normal,
            }
            : Normal;

    /// <inheritdoc />
    public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        => throw new NotSupportedException();
}
