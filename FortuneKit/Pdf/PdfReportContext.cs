/*
 * Carries what one PDF render needs: the practitioner profile, the trial flag, the font actually
 * used, the design theme and the two trial texts. The constructor folds many optional named
 * arguments into TrialMark and TrialTag by taking the first one that is not null, in a fixed
 * order.
 */
using FortuneKit.Application.Operations;

namespace FortuneKit.Pdf;

/// <summary>
/// 1 冊の PDF を描く間の共通情報（鑑定者プロフィール・体験版か・フォント・デザインテーマ）。
/// 体験版の 2 つの文言は呼び出し側ごとに名前が違うため、どの名前でも受け取る：
/// 1 つ目（trialWatermark ほか）は各頁に重ねる透かし、2 つ目（trialTag ほか）は見出しの副題・フッター・免責文の頭に付ける印。
/// </summary>
public sealed class PdfReportContext
{
    public PdfReportContext(
        PractitionerProfile profile,
        bool isTrial,
        string fontFamily,
        ReportDesignTheme theme,
        string? trialWatermark = null,
        string? trialTag = null,
        string? TrialBadgeLabel = null,
        string? TrialSubtitlePrefix = null,
        string? TrialBadge = null,
        string? DisclaimerPrefix = null,
        string? TrialWatermark = null,
        string? TrialFileMarker = null,
        string? TrialPlaceholder = null,
        string? WatermarkText = null)
    {
        Profile = profile;
        IsTrial = isTrial;
        Theme = theme;
        // The theme's own font wins. The caller's fontFamily is used only when the theme's font is
        // null or empty, as in the default theme.
        FontFamily = string.IsNullOrEmpty(theme.FontFamily) ? fontFamily : theme.FontFamily;
        // The first non-null value wins, e.g. TrialBadge is used ahead of TrialWatermark when
        // trialWatermark and TrialBadgeLabel are null. An empty string counts as given and ends
        // the chain.
        TrialMark = trialWatermark ?? TrialBadgeLabel ?? TrialBadge ?? TrialWatermark ?? TrialPlaceholder ?? string.Empty;
        // This chain follows the same rule. With no text given at all, the tag is empty, and the
        // trial prefixes then add nothing.
        TrialTag = trialTag ?? TrialSubtitlePrefix ?? DisclaimerPrefix ?? TrialFileMarker ?? WatermarkText ?? string.Empty;
    }

    public PractitionerProfile Profile { get; }
    public bool IsTrial { get; }
    public string FontFamily { get; }
    public ReportDesignTheme Theme { get; }
    /// <summary>
    /// The palette is read through the theme each time, so it always matches Theme.
    /// </summary>
    public PdfPalette Palette => Theme.Palette;

    /// <summary>プレミアムテーマでは内頁を上位仕様（表の縞模様）で描く。</summary>
    public bool PremiumInnerPages => Theme.IsPremiumBuild;

    /// <summary>体験版の透かし（例：体験版　SAMPLE）。</summary>
    public string TrialMark { get; }

    /// <summary>体験版の印（例：【体験版・SAMPLE】 ）。</summary>
    public string TrialTag { get; }
}
