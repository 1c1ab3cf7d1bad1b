/*
 * Brushes for the chart: shared fields for ink, muted text, grid lines and accents, plus lookups
 * that map a five-element kanji or a relation category to a brush. Element and Relation build a
 * new brush on every call, while an unknown key returns the shared Muted field. The four 合
 * categories reuse the hex string of 木, and 冲 reuses that of 火.
 */
using System.Windows.Media;

namespace ShichuSuimeiPro.Desktop.Controls;

/// <summary>
/// 命式表で使う配色定義。
/// 五行・関係思想タグの色味をまとめて持つ。
/// </summary>
internal static class ChartColors
{
    public static readonly Brush Ink = New("#1F2430");
    public static readonly Brush Muted = New("#6B7280");
    public static readonly Brush Grid = New("#E6E8EF");
    public static readonly Brush Accent = New("#4F46E5");
    public static readonly Brush AccentSoft = New("#C7D2FE");

    public static Brush New(string hex)
        => new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));

    /// <summary>五行に対応する色味。</summary>
    public static Brush Element(string element)
        => element switch
        {
            "木" => New("#22A06B"),
            "火" => New("#E0504F"),
            "土" => New("#D8943B"),
            "金" => New("#8A8F98"),
            "水" => New("#3B82C4"),
            _ => Muted,
        };

    /// <summary>関係思想タグのカテゴリに対応する色味。</summary>
    public static Brush Relation(string category)
        => category switch
        {
            "干合" or "支合" or "三合" or "方合" => New("#22A06B"),
            "冲" => New("#E0504F"),
            "刑" => New("#D8943B"),
            "害" => New("#9333EA"),
            "破" => New("#3B82C4"),
            _ => Muted,
        };
}
