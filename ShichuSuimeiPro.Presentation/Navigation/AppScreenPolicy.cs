/*
 * Decides whether a screen may be opened under the current edition. When AppEdition.IsPremium is
 * true every screen passes and the set is not even consulted; otherwise only screens outside
 * PremiumOnlyScreens pass.
 */
namespace ShichuSuimeiPro.Presentation.Navigation;

/// <summary>Premium 機能画面は Premium エディション以外では開けない。</summary>
public static class AppScreenPolicy
{
    /// <summary>
    /// Any AppScreen missing from this set opens in every edition, so a new premium screen must be
    /// added here to be blocked.
    /// </summary>
    public static readonly IReadOnlySet<AppScreen> PremiumOnlyScreens =
        new HashSet<AppScreen>
        {
            AppScreen.ThemeLifeMap, // 人生マップ
            AppScreen.ThemeWealth,
            AppScreen.ThemeHealth,
            AppScreen.ThemeRelationship,
            AppScreen.ThemeCareer,
            AppScreen.RelationWheel, // 関係アプリ
            AppScreen.ReportStudio,
            AppScreen.PerpetualCalendar,
            AppScreen.LiveCockpit,
            AppScreen.MailReadingPack, // 講座シナリオ
            AppScreen.PresentationMode, // プレゼンテーション・鑑定者モード
        };

    /// <summary>画面遷移ガード: 現在のエディション種別で開ける画面か。</summary>
    public static bool IsAllowed(AppScreen screen) => AppEdition.IsPremium || !PremiumOnlyScreens.Contains(screen);
}
