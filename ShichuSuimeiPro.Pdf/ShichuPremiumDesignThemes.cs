/*
 * Two fixed theme instances are held in static properties and gathered into the PremiumOnly list,
 * which Resolve searches before handing unmatched ids to the shared ReportDesignThemes lookup.
 * Static initializers run top to bottom, so both themes must be declared above the list.
 */
using FortuneKit.Pdf;

namespace ShichuSuimeiPro.Pdf;

/// <summary>
/// プレミアム版限定の <see cref="ReportDesignTheme"/> プリセット。
/// 無料版には同梱しない（ロックアウト原則）。
/// </summary>
public static class ShichuPremiumDesignThemes
{
    /// <summary>
    /// Navy-and-brass theme flagged as a premium build; its id is matched case-insensitively, so
    /// "Konjo-Brass" also resolves here.
    /// </summary>
    public static ReportDesignTheme KonjoBrass { get; } = new(
        id: "konjo-brass",
        displayName: "紺青ブラス（濃紺×真鍮金・プレミアム限定）",
        palette: new PdfPalette(
            Primary: "#09243E",      // 紺青（既定テーマを深めたネイビー）
            Accent: "#9C7A3C",       // 真鍮金（既定の控えめな和金から一段しっとり）
            SecondaryFill: "#143B5C",
            Divider: "#C7CFD8",
            CardBackground: "#E7ECF1",
            BodyText: "#0E1B26",
            SupportText: "#3D5163"),
        fontFamily: string.Empty,
        pageBackgroundColor: "#F3F6F8",
        isPremiumBuild: true);

    /// <summary>
    /// Cream-and-persimmon theme; Resolve("KINARI-KAKI") returns this instance rather than any
    /// shared theme.
    /// </summary>
    public static ReportDesignTheme KinariKaki { get; } = new(
        id: "kinari-kaki",
        displayName: "生成り柿色（クリーム×柿色・プレミアム限定）",
        palette: new PdfPalette(
            Primary: "#8A3B1E",      // 柿色（既定の深い朱から少し柔らかい橙茶へ）
            Accent: "#C97A3D",       // 生成りに映える金茶
            SecondaryFill: "#B5541F",
            Divider: "#E6D9C4",
            CardBackground: "#FBF3E6",
            BodyText: "#3A2A1C",
            SupportText: "#7A6248"),
        fontFamily: string.Empty,
        pageBackgroundColor: "#FCF6EC",
        isPremiumBuild: true);

    /// <summary>
    /// プレミアム限定テーマの一覧。
    /// </summary>
    public static IReadOnlyList<ReportDesignTheme> PremiumOnly { get; } = [KonjoBrass, KinariKaki];

    /// <summary>
    /// テーマ ID から解決する。プレミアム限定テーマを優先し、無い場合のみ共通テーマへフォールバック。
    /// 呼び出し側の課金状態とは独立した「純粋な解決」である点に注意（個別ロックは UI 側の責務）。
    /// </summary>
    public static ReportDesignTheme Resolve(string id)
        => PremiumOnly.FirstOrDefault(t => string.Equals(t.Id, id, StringComparison.OrdinalIgnoreCase))
           ?? ReportDesignThemes.Resolve(id);

    /// <summary>
    /// Compile-time constant kept true, the same value passed as isPremiumBuild to both themes
    /// above.
    /// </summary>
    private const bool IsPremiumBuild = true;
}
