/*
 * The trial accepts only birth dates inside a fixed window; the licensed product accepts any.
 */
using System.Globalization;

namespace FortuneKit.Licensing;

/// <summary>体験版で入力できる生年月日の範囲。</summary>
public static class TrialInputPolicy
{
    public static DateOnly WindowStart { get; } = new(1980, 1, 1);

    public static DateOnly WindowEnd { get; } = new(1989, 12, 31);

    /// <summary>範囲外の入力を戻すときの生年月日。</summary>
    public static DateOnly DefaultDate { get; } = new(1985, 6, 15);

    public static bool IsAllowed(DateOnly date) => date >= WindowStart && date <= WindowEnd;

    public static string OutOfRangeMessage { get; } =
        $"体験版で鑑定できる生年月日は {Range} の範囲です。ライセンス認証ですべての生年月日を鑑定できます（設定→ライセンス）。";

    /// <summary>体験版の案内文の末尾に付ける範囲の説明。</summary>
    public static string RangeNotice { get; } = $"生年月日は {Range} の範囲でお試しいただけます。";

    private static string Range =>
        WindowStart.ToString("yyyy/MM/dd", CultureInfo.InvariantCulture) + "〜" + WindowEnd.ToString("yyyy/MM/dd", CultureInfo.InvariantCulture);
}
