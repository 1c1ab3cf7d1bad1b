/*
 * Enumerates every screen the app can navigate to, including the premium-only ones.
 */
namespace ShichuSuimeiPro.Presentation.Navigation;

/// <summary>
/// Only the screens listed in AppScreenPolicy.PremiumOnlyScreens are gated. Adding a premium member
/// here without adding it to that set leaves it open in every edition.
/// </summary>
public enum AppScreen
{
    FirstRunDiagnostics,
    ManualActivation,
    Dashboard,
    CustomerManagement,
    IntakeExecution,
    ChartWorkbench,
    Learning,
    ChartDetails,
    AdvancedTechniques,
    FortuneInsights,
    PersonReading,
    SeasonalStages,
    RelationWheel,
    FortuneCycles,
    RuleSetComparison,
    Compatibility,
    ReadingTextEditor,
    PdfReport,
    RuleSetSettings,
    MasterDataManagement,
    Practice,
    AiAssistant,
    SocialPost,
    Settings,
    ReportStudio, // 言語化レポート統合ビューア（Premium）
    PerpetualCalendar, // 万年暦（Premium）
    LiveCockpit, // 今日の流年動向（Premium）
    MailReadingPack, // 7日間無料講座（Premium）
    PresentationMode, // プレゼンテーション（Premium）
    ThemeLifeMap, // 宿命の人生マップ
    ThemeWealth,
    ThemeHealth,
    ThemeRelationship,
    ThemeCareer,
}
