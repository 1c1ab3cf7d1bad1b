/*
 * Holds the main window's state: the injected use cases and services, the observable fields that
 * the screens bind to, and the edition-dependent values that decide what the user may see.
 * ApplyTrialRestrictions is the edition gate and runs again on every activation change. It
 * rebuilds the navigation and rule-set lists in place, moves the selected rule set and a trial
 * birth date back into the allowed set, and raises change notifications for the computed edition
 * properties. The last computed chart and compatibility results are kept as shared state.
 * Assigning a different chart through LastChart is what triggers a presenter refresh.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using FortuneKit.Application.Customers;
using FortuneKit.Application.Operations;
using FortuneKit.Application.Practice;
using FortuneKit.Application.Startup;
using FortuneKit.Licensing;
using FortuneKit.Presentation.Services;
using FortuneKit.Presentation.ViewModels;
using ShichuSuimeiPro.Application.Batch;
using ShichuSuimeiPro.Application.Operations;
using ShichuSuimeiPro.Application.RuleSets;
using ShichuSuimeiPro.Application.Readings;
using ShichuSuimeiPro.Core.Domain;
using ShichuSuimeiPro.Core.Services;
using ShichuSuimeiPro.Presentation.Models;
using ShichuSuimeiPro.Presentation.Navigation;

namespace ShichuSuimeiPro.Presentation.ViewModels;

public partial class ShellViewModel : FortuneShellViewModelBase
{
    /// <summary>
    /// Fixed at 5, and as a const its value is compiled into any caller that reads it.
    /// </summary>
    public const int TrialCustomerLimit = 5;
    /// <summary>
    /// The use-case and service fields are readonly, so they can only be assigned during
    /// construction and stay the same for the view model's lifetime.
    /// </summary>
    private readonly GetUserRuleSetUseCase _getUserRuleSet;
    private readonly SaveUserRuleSetUseCase _saveUserRuleSet;
    private readonly GetRuleSetsUseCase _getRuleSets;
    private readonly InitializeCustomerStoreUseCase _initializeCustomerStore;
    private readonly SearchCustomersUseCase _searchCustomers;
    private readonly CreateCustomerUseCase _createCustomer;
    private readonly CreateReadingSessionUseCase _createReadingSession;
    private readonly ExecuteReadingUseCase _executeReading;
    private readonly ExportPdfReportUseCase _exportPdf;
    private readonly IReadingReportPreviewer _previewer;
    private readonly DeleteCustomerUseCase _deleteCustomer;
    private readonly IConfirmationDialog _confirmationDialog;
    private readonly PolishReadingTextUseCase _polishText;
    private readonly InitializePracticeStoreUseCase _initializePractice;
    private readonly CreateAppointmentUseCase _createAppointment;
    private readonly ListAppointmentsUseCase _listAppointments;
    private readonly GetRevenueSummaryUseCase _getRevenue;
    private readonly GetMonthlyRevenueUseCase _getMonthlyRevenue;
    private readonly IShichuCalculationEngine _engine;
    private readonly ListReadingSessionsUseCase _listReadingSessions;
    private readonly BatchReadingUseCase _batchReading;
    private readonly ICompatibilityReadingTextGenerator _compatibilityTextGenerator;
    private readonly ISolarTermProvider _solarTerms;
    private readonly ITextReportExporter _textReportExporter;
    private readonly IIcsExporter _icsExporter;

    /// <summary>
    /// Backing field for LastChart. Writing it directly skips SetProperty, and with it both the
    /// change notification and the presenter refresh.
    /// </summary>
    private ChartResult? _lastChart;
    /// <summary>
    /// The latest compatibility result, kept together with the two charts it was computed from.
    /// </summary>
    private CompatibilityResult? _lastCompatibility;
    private ChartResult? _lastCompatibilityChartA;
    private ChartResult? _lastCompatibilityChartB;
    private string? _dependentSubjectKey;

    /// <summary>命式Canvasが「直近の鑑定」と異なる（生年月日文字列の解釈失敗等）とき true。PDF・Presenter・AI はここを参照する。</summary>
    [ObservableProperty]
    private bool _isChartStale;

    /// <summary>命式が未生成・病識表示（例：生年月日の形式）用。</summary>
    [ObservableProperty]
    private string? _chartStaleMessage;

    /// <summary>
    /// Shown when the current input cannot produce a chart, and it tells the user the displayed
    /// chart is the earlier one. It pairs with IsChartStale and states the 1900–2100 year range the
    /// user must enter.
    /// </summary>
    private const string ChartStaleInputMessage =
        "入力内容から命式を計算できません。生年月日（1900〜2100年）・出生時刻の形式をご確認ください。表示中の命式は直前の内容です。";

    /// <summary>
    /// Used when an export is requested while the displayed chart does not match the current input.
    /// </summary>
    private const string ChartStaleExportBlockedMessage =
        "入力内容を確認してから出力してください（表示中の命式は直前の内容です）。";

    /// <summary>
    /// Used when a trial user reaches a product-only feature, and points them to the license
    /// setting.
    /// </summary>
    private const string TrialFeatureBlockedMessage =
        "体験版ではこの機能はご利用いただけません。PDF鑑定書・相性鑑定は製品版の機能です（設定→ライセンスで認証できます）。";

    [ObservableProperty] private CustomerListItem? _selectedCompatibilityCustomerB;
    [ObservableProperty] private string _intakeDisplayName = "";
    /// <summary>
    /// Free text that TryParseDate interprets. In the trial edition, ApplyTrialRestrictions
    /// overwrites it with the policy default date when it cannot be parsed or is outside the
    /// allowed range.
    /// </summary>
    [ObservableProperty] private string _intakeBirthDateText = "";
    /// <summary>空欄なら12:00（正午）として計算する。</summary>
    [ObservableProperty] private string? _intakeBirthTimeText;
    [ObservableProperty] private string _intakeGenderText = "";
    [ObservableProperty] private string? _intakeBirthPlace;
    /// <summary>鑑定テーマ。選択肢（ReadingThemeOptions）の先頭の総合鑑定から始まる。</summary>
    [ObservableProperty] private string? _readingTheme = "総合鑑定";
    [ObservableProperty] private string _previewText = "";

    /// <summary>鑑定文CanvasのTextBoxに紐付く編集バッファ。再鑑定ボタンを押すまで<see cref="LatestReading"/>には反映しない。</summary>
    [ObservableProperty] private string _readingEditorText = "";

    [ObservableProperty] private string _kanjiQuery = "";
    [ObservableProperty] private string _kanjiRange = "";
    [ObservableProperty] private string _mailDraftText = "";
    [ObservableProperty] private string _jsonExportStatus = "";
    [ObservableProperty] private string _groupSummary = "";
    [ObservableProperty] private string _revenueSummaryText = "";
    [ObservableProperty] private string _newAppointmentName = "";
    [ObservableProperty] private string _newAppointmentDate = "";
    [ObservableProperty] private string _newAppointmentFee = "";
    [ObservableProperty] private string _newAppointmentTheme = "";
    [ObservableProperty] private string _auspiciousMonthText = "";
    /// <summary>
    /// Null until a chart is computed; RefreshPresenter rebuilds it from LastChart.
    /// </summary>
    [ObservableProperty]
    private ChartPresenter? _presenter;

    [ObservableProperty]
    private NavItem? _selectedNavItem;

    /// <summary>
    /// The user rule-set options are kept as Japanese display strings from RuleSetAxisLabels. The
    /// defaults are the labels of the standard profile; LoadUserRuleSet replaces them.
    /// </summary>
    [ObservableProperty] private string _userYearBoundary = RuleSetAxisLabels.LabelOf(RuleSetAxisLabels.YearBoundary, CalculationProfile.Standard.YearBoundary);
    [ObservableProperty] private string _userDayBoundary = RuleSetAxisLabels.LabelOf(RuleSetAxisLabels.DayBoundary, CalculationProfile.Standard.DayBoundary);
    [ObservableProperty] private string _userTimeAdjustment = RuleSetAxisLabels.LabelOf(RuleSetAxisLabels.TimeAdjustment, CalculationProfile.Standard.TimeAdjustment);
    [ObservableProperty] private string _userHiddenStem = RuleSetAxisLabels.LabelOf(RuleSetAxisLabels.HiddenStem, CalculationProfile.Standard.HiddenStem);
    [ObservableProperty] private string _userTenGodLabel = RuleSetAxisLabels.LabelOf(RuleSetAxisLabels.TenGodLabels, CalculationProfile.Standard.TenGodLabels);
    [ObservableProperty] private string _userLuckDirection = RuleSetAxisLabels.LabelOf(RuleSetAxisLabels.LuckDirection, CalculationProfile.Standard.LuckDirection);
    [ObservableProperty] private string _userLuckStart = RuleSetAxisLabels.LabelOf(RuleSetAxisLabels.LuckStart, CalculationProfile.Standard.LuckStart);
    [ObservableProperty] private string _userStrength = RuleSetAxisLabels.LabelOf(RuleSetAxisLabels.Strength, CalculationProfile.Standard.Strength);
    [ObservableProperty] private string _userStructure = RuleSetAxisLabels.LabelOf(RuleSetAxisLabels.Structure, CalculationProfile.Standard.Structure);
    [ObservableProperty] private string _userShinsatsu = RuleSetAxisLabels.LabelOf(RuleSetAxisLabels.Shinsatsu, CalculationProfile.Standard.Shinsatsu);
    [ObservableProperty] private string _userVoidDisplay = RuleSetAxisLabels.LabelOf(RuleSetAxisLabels.VoidDisplay, CalculationProfile.Standard.VoidDisplay);
    /// <summary>
    /// Status label for the user's rule set, starting as the standard-settings text.
    /// </summary>
    [ObservableProperty] private string _userRuleSetStatus = "標準設定";

    /// <summary>旧暦入力欄に表示する値を生年月日から自動設定する。</summary>
    [ObservableProperty] private string _birthOldCalendarText = "";
    /// <summary>
    /// Separate year, month and day fields plus a leap-month flag for entering a date in the old
    /// calendar. OldCalConvertStatus reports the conversion result.
    /// </summary>
    [ObservableProperty] private string _oldCalInputYear = "";
    [ObservableProperty] private string _oldCalInputMonth = "";
    [ObservableProperty] private string _oldCalInputDay = "";
    [ObservableProperty] private bool _oldCalInputIsLeap;
    [ObservableProperty] private string _oldCalConvertStatus = "";

    private bool _isSyncingNav;

    /// <summary>
    /// Begins with two newlines and a divider line, so it stands apart when appended after other
    /// text in the trial edition.
    /// </summary>
    private const string TrialTextFooterNotice =
        "\n\n────────\n※体験版では、命式と鑑定文の閲覧までをお試しいただけます。PDF鑑定書・大運/年運・相性鑑定・高度技法・顧客管理は製品版の機能です。";

    /// <summary>
    /// Busy flag and status text for the preview operation, available for the UI to bind to.
    /// </summary>
    [ObservableProperty]
    private bool _isPreviewBusy;

    [ObservableProperty]
    private string? _previewStatus;

    private string? _previewKind;

    /// <summary>
    /// Text state for the date judgement, long-term, batch CSV and reading-history features.
    /// </summary>
    [ObservableProperty] private string? _longTermYears;
    [ObservableProperty] private string? _longTermStatus;
    [ObservableProperty] private string? _readingHistoryStatus;

    private string? _readingSubjectKey;

    /// <summary>
    /// Input text and status messages for the office text export, the ICS calendar export and the
    /// calendar view.
    /// </summary>
    [ObservableProperty] private string? _officeTextExportStatus;
    [ObservableProperty] private string? _icsFromDateText;
    [ObservableProperty] private string? _icsDaysText;
    [ObservableProperty] private string? _icsExportStatus;
    [ObservableProperty] private string? _calendarStatus;

    /// <summary>
    /// Takes the services App.ConfigureServices registers. The sub-view-models and lists are built
    /// before anything is loaded, because loading sets properties whose change hooks reach them.
    /// The first loads (user rule set, customers, practice) run here, then the edition and trial
    /// restrictions, and last the startup screen.
    /// </summary>
    public ShellViewModel(
        GetUserRuleSetUseCase getUserRuleSet,
        SaveUserRuleSetUseCase saveUserRuleSet,
        GetRuleSetsUseCase getRuleSets,
        InitializeCustomerStoreUseCase initializeCustomerStore,
        SearchCustomersUseCase searchCustomers,
        CreateCustomerUseCase createCustomer,
        CreateReadingSessionUseCase createReadingSession,
        ExecuteReadingUseCase executeReading,
        ExportPdfReportUseCase exportPdf,
        IReadingReportPreviewer previewer,
        DeleteCustomerUseCase deleteCustomer,
        IConfirmationDialog confirmationDialog,
        PolishReadingTextUseCase polishText,
        InitializePracticeStoreUseCase initializePractice,
        CreateAppointmentUseCase createAppointment,
        ListAppointmentsUseCase listAppointments,
        GetRevenueSummaryUseCase getRevenue,
        GetMonthlyRevenueUseCase getMonthlyRevenue,
        IShichuCalculationEngine engine,
        ListReadingSessionsUseCase listReadingSessions,
        BatchReadingUseCase batchReading,
        ICompatibilityReadingTextGenerator compatibilityTextGenerator,
        ISolarTermProvider solarTerms,
        ITextReportExporter textReportExporter,
        IIcsExporter icsExporter,
        IReportLayoutStore reportLayoutStore,
        ICockpitNoteStore cockpitNoteStore,
        IMailTemplateStore mailTemplateStore,
        IMailReadingPdfExporter mailReadingPdfExporter,
        IPractitionerProfileStore profileStore,
        GetLicenseStatusUseCase getLicenseStatus,
        ActivateLicenseUseCase activateLicense,
        CreateManualActivationRequestUseCase createActivationRequest,
        RunFirstDiagnosticsUseCase runFirstDiagnostics,
        GetStartupRouteUseCase getStartupRoute,
        IAppStateStore appState,
        AskAiAssistantUseCase askAi,
        GenerateSocialPostUseCase generateSocialPost,
        CreateBackupUseCase createBackup,
        RestoreBackupUseCase restoreBackup,
        ISaveLocationPicker saveLocationPicker)
        : base(getLicenseStatus, activateLicense, createActivationRequest, runFirstDiagnostics, getStartupRoute, appState,
            askAi, generateSocialPost, createBackup, restoreBackup, profileStore, saveLocationPicker)
    {
        _getUserRuleSet = getUserRuleSet;
        _saveUserRuleSet = saveUserRuleSet;
        _getRuleSets = getRuleSets;
        _initializeCustomerStore = initializeCustomerStore;
        _searchCustomers = searchCustomers;
        _createCustomer = createCustomer;
        _createReadingSession = createReadingSession;
        _executeReading = executeReading;
        _exportPdf = exportPdf;
        _previewer = previewer;
        _deleteCustomer = deleteCustomer;
        _confirmationDialog = confirmationDialog;
        _polishText = polishText;
        _initializePractice = initializePractice;
        _createAppointment = createAppointment;
        _listAppointments = listAppointments;
        _getRevenue = getRevenue;
        _getMonthlyRevenue = getMonthlyRevenue;
        _engine = engine;
        _listReadingSessions = listReadingSessions;
        _batchReading = batchReading;
        _compatibilityTextGenerator = compatibilityTextGenerator;
        _solarTerms = solarTerms;
        _textReportExporter = textReportExporter;
        _icsExporter = icsExporter;

        ReportStudio = new ReportStudioViewModel(reportLayoutStore);
        LiveCockpit = new LiveCockpitViewModel(engine, cockpitNoteStore, confirmationDialog);
        MailReadingPack = new MailReadingPackViewModel(executeReading, mailTemplateStore, mailReadingPdfExporter, profileStore);
        Presentation = new PresentationModeViewModel();
        // ライフマップの年セルから、そのテーマの画面を年を選んだ状態で開く。
        ThemeLifeMap = new ThemeLifeMapViewModel(engine) { OpenThemeYear = NavigateToThemeDetailYear };
        ThemeWealth = new ThemeDetailViewModel(ThemeKind.Wealth, engine);
        ThemeHealth = new ThemeDetailViewModel(ThemeKind.Health, engine);
        ThemeRelationship = new ThemeDetailViewModel(ThemeKind.Relationship, engine);
        ThemeCareer = new ThemeDetailViewModel(ThemeKind.Career, engine);
        Learning = new LearningViewModel();

        NavItems = [];
        NavItems.CollectionChanged += OnNavItemsChanged;
        Customers = [];
        RuleSets = [];
        QualityWarnings = [];
        RuleSetComparisonRows = [];
        GenderOptions = ["男", "女"];
        ReadingThemeOptions = ["総合鑑定", "恋愛", "結婚", "仕事", "転職", "健康", "金運"];
        UserYearBoundaryOptions = RuleSetAxisLabels.Labels(RuleSetAxisLabels.YearBoundary);
        UserDayBoundaryOptions = RuleSetAxisLabels.Labels(RuleSetAxisLabels.DayBoundary);
        UserTimeAdjustmentOptions = RuleSetAxisLabels.Labels(RuleSetAxisLabels.TimeAdjustment);
        UserHiddenStemOptions = RuleSetAxisLabels.Labels(RuleSetAxisLabels.HiddenStem);
        UserTenGodLabelOptions = RuleSetAxisLabels.Labels(RuleSetAxisLabels.TenGodLabels);
        UserLuckDirectionOptions = RuleSetAxisLabels.Labels(RuleSetAxisLabels.LuckDirection);
        UserLuckStartOptions = RuleSetAxisLabels.Labels(RuleSetAxisLabels.LuckStart);
        UserStrengthOptions = RuleSetAxisLabels.Labels(RuleSetAxisLabels.Strength);
        UserStructureOptions = RuleSetAxisLabels.Labels(RuleSetAxisLabels.Structure);
        UserShinsatsuOptions = RuleSetAxisLabels.Labels(RuleSetAxisLabels.Shinsatsu);
        UserVoidDisplayOptions = RuleSetAxisLabels.Labels(RuleSetAxisLabels.VoidDisplay);
        // このエディションで開ける画面だけをナビに出す（ChartDetails・MasterDataManagement は親画面の中、
        // 初回診断・手動認証はナビの外）。
        EditionNavItems = AllNavItems.Where(n => AppScreenPolicy.IsAllowed(n.Screen)).ToList();

        LoadUserRuleSet();
        LoadCustomers();
        LoadPractice();
        ApplyTrialRestrictions();
        // 製品版は入力欄が空で始まるため、命式がなければ先頭の顧客を選んで命式を作る（画面で選ぶのと同じ）。
        if (LastChart is null && Customers.Count > 0) SelectedCustomer = Customers[0];
        ApplyStartupRoute();
    }

    /// <summary>製品版のナビ項目の並び（画面の表示順）。</summary>
    private static IReadOnlyList<NavItem> AllNavItems =>
    [
        new(AppScreen.Dashboard, "ダッシュボード", "🏠"),
        new(AppScreen.CustomerManagement, "顧客管理", "👥"),
        new(AppScreen.IntakeExecution, "鑑定実行", "💻"),
        new(AppScreen.ChartWorkbench, "命式", "📊"),
        new(AppScreen.AdvancedTechniques, "高度技法", "🧭"),
        new(AppScreen.FortuneInsights, "運勢・開運", "🍀"),
        new(AppScreen.PersonReading, "六親・性格・健康", "👪"),
        new(AppScreen.SeasonalStages, "五行の勢い・空亡", "🌗"),
        new(AppScreen.RelationWheel, "命式相関図", "🔗"),
        new(AppScreen.FortuneCycles, "大運・年運", "📈"),
        new(AppScreen.RuleSetComparison, "流派比較", "⚖️"),
        new(AppScreen.Compatibility, "相性鑑定", "💞"),
        new(AppScreen.ThemeLifeMap, "ライフマップ", "🗺️"),
        new(AppScreen.ThemeWealth, "金運", "💰"),
        new(AppScreen.ThemeHealth, "健康・体調", "🌿"),
        new(AppScreen.ThemeRelationship, "恋愛・結婚", "💍"),
        new(AppScreen.ThemeCareer, "仕事・転職", "💼"),
        new(AppScreen.ReadingTextEditor, "鑑定文", "📝"),
        new(AppScreen.PdfReport, "PDF出力", "📄"),
        new(AppScreen.ReportStudio, "鑑定書スタジオ", "🗂️"),
        new(AppScreen.MailReadingPack, "メール鑑定パック", "✉️"),
        new(AppScreen.LiveCockpit, "ライブ鑑定", "🎙️"),
        new(AppScreen.PresentationMode, "プレゼンモード", "🖥️"),
        new(AppScreen.PerpetualCalendar, "干支万年暦", "🗓️"),
        new(AppScreen.Practice, "予約・売上", "📅"),
        new(AppScreen.Learning, "学習", "🎓"),
        new(AppScreen.RuleSetSettings, "流派・マスタ", "🛠️"),
        new(AppScreen.AiAssistant, "AIアシスタント", "🤖"),
        new(AppScreen.SocialPost, "SNS投稿", "📣"),
        new(AppScreen.Settings, "設定", "⚙️"),
    ];

    /// <summary>鑑定書スタジオ ViewModel。</summary>
    public ReportStudioViewModel ReportStudio { get; }

    /// <summary>リアルタイム鑑定台 ViewModel。</summary>
    public LiveCockpitViewModel LiveCockpit { get; }

    /// <summary>メール鑑定文パック ViewModel。</summary>
    public MailReadingPackViewModel MailReadingPack { get; }

    /// <summary>プレゼン全画面モード ViewModel。</summary>
    public PresentationModeViewModel Presentation { get; }

    // ── ライフマップ ──
    public ThemeLifeMapViewModel ThemeLifeMap { get; }
    /// <summary>
    /// The four theme detail panels share one view-model type and differ only by instance.
    /// </summary>
    public ThemeDetailViewModel ThemeWealth { get; }
    public ThemeDetailViewModel ThemeHealth { get; }
    public ThemeDetailViewModel ThemeRelationship { get; }
    public ThemeDetailViewModel ThemeCareer { get; }

    /// <summary>製品エディション名（ウィンドウタイトル等に表示）。</summary>
    public override string ProductName => IsTrial ? "四柱推命鑑定ソフト 体験版"
        : AppEdition.Kind switch
        {
            FortuneEditionKind.Premium => "四柱推命プロプレミアム鑑定ソフト",
            FortuneEditionKind.Learning => "四柱推命 学習ソフト",
            FortuneEditionKind.Standard => "四柱推命鑑定ソフト 標準版",
            _ => "四柱推命プロ鑑定ソフト",
        };

    /// <summary>ブランドロゴ下のエディション表示。</summary>
    public string EditionTagline => IsTrial ? "Trial Edition" : AppEdition.Kind switch
    {
        FortuneEditionKind.Premium => "Professional Premium Edition",
        FortuneEditionKind.Learning => "Learning Edition",
        FortuneEditionKind.Standard => "Standard Edition",
        _ => "Professional Edition",
    };

    /// <summary>プロ以上・標準版の機能（高度技法・大運/年運・今日の運勢・週表・顧客管理）の表示可否。体験版はfalse。</summary>
    public bool ShowProFeatures => (AppEdition.IsProLevel || AppEdition.IsStandard) && !IsTrial;

    /// <summary>プロ限定タブの表示可否。</summary>
    public bool IsProEdition => AppEdition.IsProLevel;

    /// <summary>プレミアム限定配色テーマを末尾に加えたPDFデザインテーマ一覧。</summary>
    public IReadOnlyList<ReportDesignThemeInfo> PdfDesignThemeOptions =>
        AppEdition.IsPremium
            ? [.. DesignThemeOptions,
               new ReportDesignThemeInfo("konjo-brass", "紺青ブラス（濃紺×真鍮金・プレミアム限定）"),
               new ReportDesignThemeInfo("kinari-kaki", "生成り柿色（クリーム×柿色・プレミアム限定）")]
            : DesignThemeOptions;

    /// <summary>体験版かどうか（XAMLのDataTrigger等でエディション別骨格を表示するために公開）。</summary>
    public bool IsTrialEdition => IsTrial;

    /// <summary>PDF鑑定書出力の表示可否。ナビ項目にPDF鑑定書があるときtrue。</summary>
    public bool ShowPdfReport => NavItems.Any(n => n.Screen == AppScreen.PdfReport);

    /// <summary>体験版の案内文（サイドバー下部に常時表示）。</summary>
    public string TrialNotice => "体験版：命式と鑑定文の閲覧のみご利用いただけます。PDF出力・相性鑑定・顧客管理・保存・AIアシスタントは製品版の機能です。" + FortuneKit.Licensing.TrialInputPolicy.RangeNotice;

    /// <summary>
    /// Cleared and refilled in place by ApplyTrialRestrictions rather than replaced, so bound
    /// controls keep the same collection instance. ShowPdfReport is derived from its contents.
    /// </summary>
    public ObservableCollection<NavItem> NavItems { get; }
    public LearningViewModel Learning { get; }
    public ObservableCollection<CustomerListItem> Customers { get; }
    /// <summary>
    /// Holds only the rule sets the current edition allows, and is rebuilt on every activation
    /// change.
    /// </summary>
    public ObservableCollection<RuleSetViewItem> RuleSets { get; }
    public ObservableCollection<string> QualityWarnings { get; }

    /// <summary>流派比較ビューの表示用データ。標準として計算し、差分のある独自設定だけ併記する。</summary>
    public ObservableCollection<RuleSetComparisonRowDto> RuleSetComparisonRows { get; }

    /// <summary>製品版のナビ項目。</summary>
    private IReadOnlyList<NavItem> EditionNavItems { get; set; }

    /// <summary>体験版のナビ項目（鑑定実行 → 命式 → 鑑定文 → 設定）。</summary>
    private static IReadOnlyList<NavItem> TrialNavItems =>
    [
        new(AppScreen.IntakeExecution, "鑑定実行", "💻"),
        new(AppScreen.ChartWorkbench, "命式", "📊"),
        new(AppScreen.ReadingTextEditor, "鑑定文", "📝"),
        new(AppScreen.Settings, "設定", "⚙️"),
    ];

    /// <summary>体験版の利用制限。ナビを体験版用に絞り、設定中の流派が利用可能集合外なら先頭へ戻す。</summary>
    private void ApplyTrialRestrictions()
    {
        // IsTrial is read once so the navigation, the rule-set filter and the date check below all
        // act on the same edition state.
        var trial = IsTrial;
        // The trial gets four fixed items. Every other edition gets EditionNavItems.
        NavItems.Clear();
        foreach (var n in trial ? TrialNavItems : EditionNavItems)
        {
            NavItems.Add(n);
        }

        // Trial keeps only "STANDARD_JP". The Standard edition keeps at most the three listed ids.
        // All other editions keep every rule set returned. For example, a Standard user with ten
        // defined rule sets sees at most three rows.
        var all = _getRuleSets.Execute();
        var enabled = trial
            ? all.Where(r => r.RuleSetId == "STANDARD_JP")
            : AppEdition.IsStandard
                ? all.Where(x => x.RuleSetId is "STANDARD_JP" or "TAISAN_KEI" or "TOHA_KEI")
                : all;
        RuleSets.Clear();
        foreach (var r in enabled) RuleSets.Add(new RuleSetViewItem(r.RuleSetId, r.DisplayName, r.Description, r.Editable));
        // If the selected id is not in the rebuilt list, the first entry is selected instead. For
        // example, a trial user left on "TAISAN_KEI" is moved to "STANDARD_JP". When the list is
        // empty, the selection is left unchanged.
        if (RuleSets.Count > 0 && !RuleSets.Any(r => r.RuleSetId == SelectedRuleSetId))
        {
            SelectedRuleSetId = RuleSets[0].RuleSetId;
        }

        // Short-circuit order matters: IsAllowed is only called when parsing succeeded and d holds
        // a real date. Non-trial editions skip the check entirely.
        if (trial && (!TryParseDate(IntakeBirthDateText, out var d) || !TrialInputPolicy.IsAllowed(d)))
        {
            // The date is written back in yyyy/MM/dd form, the same text form the intake field
            // uses.
            IntakeBirthDateText = TrialInputPolicy.DefaultDate.ToString("yyyy/MM/dd");
        }

        // These properties are computed without backing fields, so they must be announced by hand.
        // ShowPdfReport in particular depends on the NavItems list that was just rebuilt.
        OnPropertyChanged(nameof(IsTrialEdition));
        OnPropertyChanged(nameof(ShowProFeatures));
        OnPropertyChanged(nameof(ShowPdfReport));
        OnPropertyChanged(nameof(TrialNotice));
    }

    /// <summary>
    /// Runs on every activation change, so activating a license restores the edition navigation and
    /// rule sets without a restart.
    /// </summary>
    protected override void OnActivationStateChanged() => ApplyTrialRestrictions();
    public override string AssistantIntroText => "アプリの使い方や、四柱推命の用語、表示中の命式についてお答えします。回答はこのPC内のAIが生成し、外部送信はありません。占いの最終的な判断は鑑定結果（計算）が正です。";

    public override string AssistantInputPlaceholder => "質問を入力（例：用神って何？／PDFの保存先を変えたい）";

    /// <summary>
    /// The setter is private, so only this class can replace the chart. RefreshPresenter runs only
    /// when SetProperty reports a changed value, so assigning an equal chart again does not
    /// refresh.
    /// </summary>
    public ChartResult? LastChart
    {
        get => _lastChart;
        private set
        {
            if (SetProperty(ref _lastChart, value))
            {
                RefreshPresenter();
            }
        }
    }

    public CompatibilityResult? LastCompatibility
    {
        get => _lastCompatibility;
        private set => SetProperty(ref _lastCompatibility, value);
    }

    /// <summary>
    /// Plain auto-property, so setting it raises no change notification of its own.
    /// </summary>
    public IReadOnlyList<MonthlyFortuneRow>? MonthlyFortunes { get; private set; }

    /// <summary>
    /// Lets the base class keep the app usable in trial mode instead of requiring activation first.
    /// </summary>
    protected override bool AllowTrialUsage => true;

    /// <summary>
    /// The AI assistant is enabled only once the product is activated.
    /// </summary>
    protected override bool IsAiEnabledForUser => IsActivated;

    /// <summary>
    /// Name of the folder under the user's documents used for this app's files.
    /// </summary>
    protected override string DocumentsFolderName => "ShichuSuimeiPro";

    protected override PractitionerProfile DefaultProfile => ShichuBranding.DefaultProfile;

    /// <summary>
    /// Sends the user to the manual license activation screen.
    /// </summary>
    protected override void NavigateToActivation() => SelectedScreen = AppScreen.ManualActivation;

    /// <summary>
    /// A trial user lands on IntakeExecution, the first trial navigation item. A Learning edition
    /// user lands on the Learning screen, and every other edition opens the Dashboard.
    /// </summary>
    protected override void NavigateToDashboard() => SelectedScreen =
        IsTrial ? AppScreen.IntakeExecution :
        AppEdition.Kind == FortuneEditionKind.Learning ? AppScreen.Learning : AppScreen.Dashboard;

    /// <summary>
    /// Sends the user to the first-run diagnostics screen.
    /// </summary>
    protected override void NavigateToDiagnostics() => SelectedScreen = AppScreen.FirstRunDiagnostics;
}
