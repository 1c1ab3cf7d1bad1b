/*
 * Pairs each rule-set option enum value with its Japanese label for combo boxes, and converts in
 * both directions. Each axis is a static array whose order fixes the order of the choices and
 * whose first entry is the fallback when a value or label is not found. Labels feeds the choices,
 * LabelOf gives the text to show for a stored value, and Parse turns the chosen text back into a
 * value.
 */
using ShichuSuimeiPro.Core.Domain;

namespace ShichuSuimeiPro.Presentation.Models;

/// <summary>ルールセットの各軸の妥当値と日本語ラベル（ComboBox の候補）。</summary>
public static class RuleSetAxisLabels
{
    /// <summary>
    /// Entry order matters: index 0 of each axis is what LabelOf and Parse fall back to.
    /// </summary>
    public static readonly (YearBoundaryMode Value, string Label)[] YearBoundary =
    [
        (YearBoundaryMode.Risshun, "立春で切替（標準）"),
        (YearBoundaryMode.WinterSolstice, "冬至で切替（研究比較・近似）"),
        (YearBoundaryMode.CalendarYear, "暦年1月1日で切替"),
    ];

    public static readonly (DayBoundaryMode Value, string Label)[] DayBoundary =
    [
        (DayBoundaryMode.Midnight, "0時で日替わり（標準）"),
        (DayBoundaryMode.LateZiNextDay, "23時以降は翌日の日柱"),
        (DayBoundaryMode.ZiSplit, "夜子時（日柱当日・時柱のみ翌日干）"),
    ];

    public static readonly (TimeAdjustmentMode Value, string Label)[] TimeAdjustment =
    [
        (TimeAdjustmentMode.None, "補正なし・JST（標準）"),
        (TimeAdjustmentMode.LongitudeOnly, "経度補正のみ"),
        (TimeAdjustmentMode.TrueSolarTime, "真太陽時（経度＋均時差）"),
    ];

    public static readonly (HiddenStemMode Value, string Label)[] HiddenStem =
    [
        (HiddenStemMode.MonthlySegments, "月律分野（余気・中気・本気／標準）"),
        (HiddenStemMode.MainOnly, "本気のみ"),
    ];

    public static readonly (TenGodLabelMode Value, string Label)[] TenGodLabels =
    [
        (TenGodLabelMode.Standard, "偏官・印綬（標準表記）"),
        (TenGodLabelMode.Classic, "七殺・正印（古典表記）"),
    ];

    public static readonly (LuckDirectionMode Value, string Label)[] LuckDirection =
    [
        (LuckDirectionMode.GenderYearStem, "年干の陰陽×性別（標準）"),
        (LuckDirectionMode.GenderDayStem, "日干の陰陽×性別"),
    ];

    public static readonly (LuckStartMode Value, string Label)[] LuckStart =
    [
        (LuckStartMode.ThreeDaysOneYear, "3日＝1年・端数あり（標準）"),
        (LuckStartMode.RoundToYear, "整数年に丸める"),
    ];

    public static readonly (StrengthMode Value, string Label)[] Strength =
    [
        (StrengthMode.Comprehensive, "総合（得令・得地・得勢／標準）"),
        (StrengthMode.MonthFocused, "月令重視"),
    ];

    public static readonly (StructureMode Value, string Label)[] Structure =
    [
        (StructureMode.TransparencyFirst, "透干優先（標準）"),
        (StructureMode.PrincipalFirst, "本気優先"),
    ];

    public static readonly (ShinsatsuMode Value, string Label)[] Shinsatsu =
    [
        (ShinsatsuMode.None, "使わない"),
        (ShinsatsuMode.Standard, "主要のみ（標準）"),
        (ShinsatsuMode.Extended, "拡張（参考星を含む）"),
    ];

    public static readonly (VoidDisplayMode Value, string Label)[] VoidDisplay =
    [
        (VoidDisplayMode.Kuubou, "空亡（標準）"),
        (VoidDisplayMode.Tenchusatsu, "天中殺"),
    ];

    /// <summary>
    /// Builds a new array in axis order on each call, so a combo box index equals the array index
    /// of that entry.
    /// </summary>
    public static IReadOnlyList<string> Labels<T>((T Value, string Label)[] axis) =>
        axis.Select(x => x.Label).ToArray();

    /// <summary>
    /// If no entry matches, FirstOrDefault yields a default tuple whose Label is null, so the first
    /// label is used. For example, LabelOf(DayBoundary, DayBoundaryMode.ZiSplit) returns the third
    /// label, and an unlisted value returns the first.
    /// </summary>
    public static string LabelOf<T>((T Value, string Label)[] axis, T value) =>
        axis.FirstOrDefault(x => EqualityComparer<T>.Default.Equals(x.Value, value)).Label ?? axis[0].Label;

    /// <summary>
    /// Compares labels by exact ordinal string equality. A null, edited or unknown label therefore
    /// maps to the first value rather than throwing.
    /// </summary>
    public static T Parse<T>((T Value, string Label)[] axis, string label)
    {
        foreach (var (value, l) in axis)
        {
            if (l == label)
            {
                return value;
            }
        }

        // An empty axis array would throw here; every axis declared above has at least two
        // entries.
        return axis[0].Value;
    }
}
