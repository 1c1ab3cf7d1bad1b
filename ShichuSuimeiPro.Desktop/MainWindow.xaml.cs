/*
 * Shows one screen at a time in PageHost, following the view model's SelectedScreen. The
 * constructor subscribes to property changes, so each later SelectedScreen change calls
 * ShowScreen, which resolves a view and then sets its tab. Views are built on first request and
 * kept in _views, so a screen keeps its state across navigation. Tab requests for the practice and
 * compatibility screens are stored in fields, so they apply now if that view is visible and again
 * whenever it is shown later.
 */
using System.ComponentModel;
using System.Windows;
using Wpf.Ui.Controls;
using ShichuSuimeiPro.Desktop.Views;
using ShichuSuimeiPro.Presentation.Navigation;
using ShichuSuimeiPro.Presentation.ViewModels;

namespace ShichuSuimeiPro.Desktop;

public partial class MainWindow : FluentWindow
{
    private readonly ShellViewModel _viewModel;
    /// <summary>
    /// Cache keyed by the resolved screen, not the requested one, so all six chart sub-screens
    /// share the single entry under AppScreen.ChartWorkbench.
    /// </summary>
    private readonly Dictionary<AppScreen, FrameworkElement> _views = new();
    /// <summary>
    /// Last tab index passed to RequestPracticeTab; it starts at 0 and is reapplied every time
    /// PracticeView is shown.
    /// </summary>
    private int _practiceTab;
    private int _compatibilityTab;

    public static bool UsesNativeWpfUi => true;

    public static bool UsesResponsiveWpfLayout => true;

    public MainWindow(ShellViewModel viewModel)
    {
        // Must run before ShowScreen, because PageHost only exists once the markup is loaded here.
        InitializeComponent();
        _viewModel = viewModel;
        DataContext = viewModel;
        viewModel.PropertyChanged += ViewModelOnPropertyChanged;
        // The initial screen is shown directly, because no PropertyChanged is raised for the value
        // already set.
        ShowScreen(viewModel.SelectedScreen);
        SizeToWorkArea();
    }
    
    private void SizeToWorkArea() => global::FortuneKit.Wpf.ShellWindowHelpers.SizeToWorkArea(this);

    private void ViewModelOnPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(ShellViewModel.SelectedScreen)) ShowScreen(_viewModel.SelectedScreen);
    }

    private void ShowScreen(AppScreen screen)
    {
        var view = ResolveView(screen);
        PageHost.Content = view;
        // Chart sub-screens reuse one ChartView, so the tab is chosen here on every visit rather
        // than once at creation.
        if (view is ChartView chart) chart.SelectTabFor(screen);
        if (view is RuleSetView ruleSet) ruleSet.SelectTabFor(screen);
        if (view is PracticeView practice) practice.SelectTab(_practiceTab);
        if (view is CompatibilityView compatibility) compatibility.SelectTab(_compatibilityTab);
    }

    /// <summary>稽古画面を指定タブで開く。</summary>
    public void RequestPracticeTab(int index)
    {
        _practiceTab = index;
        // Only a visible PracticeView switches at once; otherwise ShowScreen applies the stored
        // index on the next visit.
        if (PageHost.Content is PracticeView view) view.SelectTab(index);
    }

    /// <summary>相性画面を指定タブで開く。</summary>
    public void RequestCompatibilityTab(int index)
    {
        _compatibilityTab = index;
        if (PageHost.Content is CompatibilityView view) view.SelectTab(index);
    }

    private FrameworkElement ResolveView(AppScreen screen)
    {
        // Example: RelationWheel resolves to ChartWorkbench and MasterDataManagement to
        // RuleSetSettings, so each finds the same cached view as its parent screen.
        var key = screen is AppScreen.ChartDetails or AppScreen.AdvancedTechniques or AppScreen.FortuneInsights
                  or AppScreen.PersonReading or AppScreen.SeasonalStages or AppScreen.RelationWheel
                    ? AppScreen.ChartWorkbench
                    : screen is AppScreen.MasterDataManagement
                        ? AppScreen.RuleSetSettings
                        : screen;

        if (_views.TryGetValue(key, out var existing)) return existing;

        // A screen without its own arm gets a DashboardView cached under that screen's key, so it
        // is a separate instance from the real dashboard.
        var created = key switch
        {
            AppScreen.FirstRunDiagnostics => (FrameworkElement)new FirstRunView(),
            AppScreen.ManualActivation => new global::FortuneKit.Wpf.Views.ActivationView(),
            AppScreen.Dashboard => new DashboardView(),
            AppScreen.CustomerManagement => new CustomersView(),
            AppScreen.IntakeExecution => new IntakeView(),
            AppScreen.ChartWorkbench => new ChartView(),
            AppScreen.Learning => new LearningView(),
            AppScreen.FortuneCycles => new FortuneView(),
            AppScreen.RuleSetComparison => new ComparisonView(),
            AppScreen.Compatibility => new CompatibilityView(),
            AppScreen.ReadingTextEditor => new EditorView(),
            AppScreen.PdfReport => new PdfView(),
            AppScreen.RuleSetSettings => new RuleSetView(),
            AppScreen.Practice => new PracticeView(),
            AppScreen.AiAssistant => new global::FortuneKit.Wpf.Views.AiAssistantView(),
            AppScreen.SocialPost => new global::FortuneKit.Wpf.Views.SocialPostView(),
            AppScreen.Settings => new SettingsView(),
            AppScreen.ReportStudio => new ReportStudioView(),
            AppScreen.PerpetualCalendar => new PerpetualCalendarView(),
            AppScreen.LiveCockpit => new LiveCockpitView(),
            AppScreen.MailReadingPack => new MailReadingPackView(),
            AppScreen.PresentationMode => new PresentationModeView(),
            AppScreen.ThemeLifeMap => new ThemeLifeMapView(),
            AppScreen.ThemeWealth => new ThemeWealthView(),
            AppScreen.ThemeHealth => new ThemeHealthView(),
            AppScreen.ThemeRelationship => new ThemeRelationshipView(),
            AppScreen.ThemeCareer => new ThemeCareerView(),
            _ => new DashboardView()
        };
        _views[key] = created;
        return created;
    }

    /// <summary>
    /// 画面をPNGに書き出す。
    /// </summary>
    public void RenderToPng(string outputPath, double width = 1600, double height = 920)
    {
        global::FortuneKit.Wpf.ShellWindowHelpers.RenderToPng(this, outputPath, width, height);
    }
}
