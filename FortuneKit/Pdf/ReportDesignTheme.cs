/*
 * Defines the report colour set, the design theme that combines it with a font and a page colour,
 * and the theme list with lookup by ID. PdfPalette stores colours under role names and exposes the
 * Japanese-named aliases that the page builders read. ReportDesignThemes holds one built-in theme
 * and resolves IDs against it.
 */
namespace FortuneKit.Pdf;

/// <summary>
/// 帳票の配色（すべて #RRGGBB）。役割名で組み、和名で読む：
/// Navy=基調色、Gold=差し色の金、Enji=強調の面、Line=罫線、Washi=カード地、Ink=本文、SubInk=補足文。
/// </summary>
public sealed record PdfPalette(
    string Primary,
    string Accent,
    string SecondaryFill,
    string Divider,
    string CardBackground,
    string BodyText,
    string SupportText)
{
    /// <summary>
    /// Each alias only returns its role property, so a palette copied with a changed Primary also
    /// changes Navy.
    /// </summary>
    public string Navy => Primary;
    public string Gold => Accent;
    public string Enji => SecondaryFill;
    public string Line => Divider;
    public string Washi => CardBackground;
    public string Ink => BodyText;
    public string SubInk => SupportText;
}

/// <summary>
/// PDF のデザインテーマ。fontFamily が空なら呼び出し側のフォントを使う。
/// isPremiumBuild のテーマは内頁を上位仕様（表の縞模様など）で描く。
/// </summary>
public sealed class ReportDesignTheme(
    string id,
    string displayName,
    PdfPalette palette,
    string fontFamily,
    string pageBackgroundColor,
    bool isPremiumBuild)
{
    /// <summary>
    /// The properties are read-only copies of the constructor parameters and are set once when the
    /// theme is built.
    /// </summary>
    public string Id { get; } = id;
    public string DisplayName { get; } = displayName;
    public PdfPalette Palette { get; } = palette;
    public string FontFamily { get; } = fontFamily;
    public string PageBackgroundColor { get; } = pageBackgroundColor;
    public bool IsPremiumBuild { get; } = isPremiumBuild;
}

/// <summary>共通のデザインテーマ一覧と、ID からの解決（未指定・不明な ID は既定テーマ）。</summary>
public static class ReportDesignThemes
{
    /// <summary>既定テーマ（紺×控えめな和金）。</summary>
    public static ReportDesignTheme Default { get; } = new(
        id: "standard",
        displayName: "標準（紺×和金）",
        palette: new PdfPalette(
            Primary: "#1F3A5F",      // 紺
            Accent: "#B39B62",       // 控えめな和金
            SecondaryFill: "#8E2F3C", // 臙脂
            Divider: "#D6D0C4",
            CardBackground: "#F6F2E9", // 和紙
            BodyText: "#1E2630",
            SupportText: "#5B6570"),
        fontFamily: string.Empty,
        pageBackgroundColor: "#FFFFFF",
        isPremiumBuild: false);

    /// <summary>どの版でも選べるテーマ。</summary>
    public static IReadOnlyList<ReportDesignTheme> All { get; } = [Default];

    /// <summary>
    /// The comparison ignores case, so STANDARD also finds the default theme. A null, empty or
    /// unknown ID returns Default.
    /// </summary>
    public static ReportDesignTheme Resolve(string? id)
        => All.FirstOrDefault(t => string.Equals(t.Id, id, StringComparison.OrdinalIgnoreCase)) ?? Default;
}
