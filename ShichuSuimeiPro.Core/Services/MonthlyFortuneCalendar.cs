/*
 * Maps civil calendar months onto month numbers where February is 1 and January is 12, then uses
 * that number together with the year to pick one row of the monthly fortune table.
 */
namespace ShichuSuimeiPro.Core.Services;

using ShichuSuimeiPro.Core.Domain;

/// <summary>
/// 月運の暦月（1〜12）— <b>小寒 → 次年小寒</b> の月ブロックに対応させる。
/// </summary>
public static class MonthlyFortuneCalendar
{
    /// <summary>12節の日本語名（小寒-起点、順序は小寒→大雪）。</summary>
    public static readonly string[] TermNameByCalendarMonth =
    [
        "小寒", "立春", "啓蟄", "清明", "立夏", "芒種", "小暑", "立秋", "白露", "寒露", "立冬", "大雪"
    ];

    /// <summary>
    /// 暦月(1〜12、1=1月)を表算出で使う月番号(月建ベース)に変換する。
    /// 2月=1, 3月=2, …, 12月=11, 1月=12。
    /// </summary>
    public static int MonthNumberForCalendarMonth(int calendarMonth) =>
        calendarMonth switch
        {
            >= 2 and <= 12 => calendarMonth - 1,
            1 => 12,
            _ => throw new ArgumentOutOfRangeException(nameof(calendarMonth), "暦月は1〜12で指定してください。")
        };

    /// <summary>表示年と暦月(1〜12)から該当行を1つ見つける。</summary>
    public static MonthlyFortuneRow? RowForCalendarMonth(IReadOnlyList<MonthlyFortuneRow> rows, int year, int month)
    {
        // Checked here because MonthNumberForCalendarMonth throws on out-of-range months; this
        // lookup returns null for them instead.
        if (month is < 1 or > 12) return null;
        var monthNumber = MonthNumberForCalendarMonth(month);
        // Example: year 2025 and month 1 give month number 12, so the first row with Year 2025 and
        // MonthNumber 12 is returned. The result is null when no row matches, and only the first
        // of any duplicates is used.
        return rows.FirstOrDefault(r => r.Year == year && r.MonthNumber == monthNumber);
    }
}
