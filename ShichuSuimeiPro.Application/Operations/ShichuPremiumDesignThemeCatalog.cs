/*
 * Fixed identifiers and Japanese display names for the two premium-only design themes; the ids are
 * lowercase hyphenated strings.
 */
namespace ShichuSuimeiPro.Application.Operations;

/// <summary>プレミアム限定の上位デザインテーマ。</summary>
public static class ShichuPremiumDesignThemeCatalog
{
    public const string KonjoBrassId = "konjo-brass";
    public const string KonjoBrassDisplayName = "紺青ブラス（濃紺×真鍮金・プレミアム限定）";

    public const string KinariKakiId = "kinari-kaki";
    public const string KinariKakiDisplayName = "生成り柿色（クリーム×柿色・プレミアム限定）";
}
