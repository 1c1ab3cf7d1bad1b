/*
 * The full-screen presentation of a reading (premium). It shows one slide per PresentationTheme,
 * built from the chart, and a script tab: the reading text cut into timed chapters by
 * PresentationScriptBuilder for the chosen course length. A stopwatch measures the session; the
 * view calls Tick once a second. As in the live cockpit, a new subject resets the stopwatch, while
 * showing the same person again keeps it.
 */
using System.Collections.ObjectModel;
using System.Diagnostics;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ShichuSuimeiPro.Core.Domain;
using ShichuSuimeiPro.Core.Services;
using ShichuSuimeiPro.Presentation.Navigation;

namespace ShichuSuimeiPro.Presentation.ViewModels;

/// <summary>原稿の1章（種類・見出し・持ち時間・節）。</summary>
public sealed record ScriptChapter(ScriptChapterKind Kind, string Header, int Minutes, IReadOnlyList<ScriptSection> Sections);

/// <summary>原稿の1節（見出し・本文・最初の一文）。</summary>
public sealed record ScriptSection(string Name, string Body, string FirstSentence);

/// <summary>プレゼン全画面モード（プロプレミアム限定）。</summary>
public sealed partial class PresentationModeViewModel : ObservableObject
{
    private readonly IShichuCalculationEngine _engine;
    private readonly Stopwatch _stopwatch = new();
    private ChartResult? _chart;
    private string _readingText = "";
    private string _subjectKey = "";

    public PresentationModeViewModel(IShichuCalculationEngine engine)
    {
        _engine = engine;
    }

    public IReadOnlyList<PresentationThemeOption> ThemeOptions { get; } =
    [
        new(PresentationTheme.ChartMap, "命式マップ"),
        new(PresentationTheme.ThisYearFortune, "今年の運勢"),
        new(PresentationTheme.LuckFlow, "大運の流れ"),
        new(PresentationTheme.VoidCalendar, "空亡カレンダー"),
    ];

    public IReadOnlyList<int> CourseMinutesOptions => PresentationScriptBuilder.AvailableCourseMinutes;

    [ObservableProperty]
    private PresentationTheme _selectedTheme;

    partial void OnSelectedThemeChanged(PresentationTheme value) => RefreshSlide();

    [ObservableProperty]
    private int _selectedCourseMinutes = 60;

    partial void OnSelectedCourseMinutesChanged(int value) => RefreshScript();

    /// <summary>true で原稿タブ、false でスライド。</summary>
    [ObservableProperty]
    private bool _isScriptTab;

    [ObservableProperty]
    private bool _hasChart;

    [ObservableProperty]
    private string _slideTitle = "";

    [ObservableProperty]
    private string _status = "鑑定を実行するとプレゼン資料が表示されます。";

    [ObservableProperty]
    private string _elapsedLabel = "00:00";

    [ObservableProperty]
    private bool _isTimerRunning;

    public ObservableCollection<string> SlideLines { get; } = [];
    public ObservableCollection<ScriptChapter> ScriptChapters { get; } = [];

    public void SetChart(ChartResult? chart, string readingText, string customerId)
    {
        var key = chart is null ? customerId + "|" : $"{customerId}|{chart.Input.DisplayName}|{chart.Input.BirthDate:yyyyMMdd}|{chart.Input.BirthTime:HH:mm}|{chart.Input.Gender}";
        if (!string.Equals(key, _subjectKey, StringComparison.Ordinal)) ResetTimer();
        _subjectKey = key;
        _chart = chart;
        _readingText = readingText ?? "";
        HasChart = chart is not null;
        RefreshSlide();
        RefreshScript();
    }

    [RelayCommand]
    private void ShowScriptTab() => IsScriptTab = true;

    [RelayCommand]
    private void ShowSlidesTab() => IsScriptTab = false;

    [RelayCommand]
    private void StartTimer()
    {
        if (_stopwatch.IsRunning) return;
        _stopwatch.Start();
        IsTimerRunning = true;
        Tick();
    }

    [RelayCommand]
    private void StopTimer()
    {
        _stopwatch.Stop();
        IsTimerRunning = false;
        Tick();
    }

    [RelayCommand]
    private void ResetTimer()
    {
        _stopwatch.Reset();
        IsTimerRunning = false;
        ElapsedLabel = "00:00";
    }

    /// <summary>経過時間の表示を更新する（画面のタイマーから毎秒呼ばれる）。</summary>
    public void Tick()
    {
        var span = TimeSpan.FromSeconds((int)_stopwatch.Elapsed.TotalSeconds);
        ElapsedLabel = span.Hours > 0 ? span.ToString(@"h\:mm\:ss") : span.ToString(@"mm\:ss");
    }

    private void RefreshScript()
    {
        ScriptChapters.Clear();
        if (!AppEdition.IsPremium || string.IsNullOrWhiteSpace(_readingText)) return;
        foreach (var chapter in PresentationScriptBuilder.Build(_readingText, SelectedCourseMinutes))
            ScriptChapters.Add(chapter);
    }

    private void RefreshSlide()
    {
        SlideLines.Clear();
        SlideTitle = ThemeOptions.First(o => o.Theme == SelectedTheme).Label;
        if (!AppEdition.IsPremium)
        {
            Status = "プレゼンモードはプロプレミアム版限定の機能です。";
            return;
        }
        if (_chart is not { } chart)
        {
            Status = "鑑定を実行するとプレゼン資料が表示されます。";
            return;
        }

        var today = DateOnly.FromDateTime(DateTime.Now);
        var voidLabel = chart.Profile.VoidLabel;
        switch (SelectedTheme)
        {
            case PresentationTheme.ChartMap:
                foreach (var p in chart.Pillars)
                    SlideLines.Add($"{p.Position}　{p.Pillar.Kanji}（{p.StemTenGod ?? "—"}・{p.TwelveStage}）{(p.IsVoidBranch ? "・" + voidLabel : "")}");
                SlideLines.Add($"日主　{chart.DayStem}（{Sexagenary.StemElement(chart.DayStem)}）・{chart.Strength.Label}");
                SlideLines.Add($"格局　{chart.Structure.Name}／用神　{chart.Yojin.PrimaryElement}（喜神 {chart.Yojin.FavorableElement}・忌神 {chart.Yojin.UnfavorableElement}）");
                SlideLines.Add($"{voidLabel}　{chart.VoidBranches}");
                break;
            case PresentationTheme.ThisYearFortune:
                var snapshot = LiveCockpitSnapshotBuilder.Build(_engine, chart, today);
                SlideLines.Add($"{snapshot.ThisYear.Year}年　{snapshot.ThisYear.Pillar.Kanji}（{snapshot.ThisYear.StemTenGod}・{snapshot.ThisYear.TwelveStage}）{(snapshot.ThisYear.IsVoidYear ? "・" + voidLabel + "年" : "")}");
                if (snapshot.ThisMonth is { } m) SlideLines.Add($"今月　{m.TermLabel}　{m.Pillar.Kanji}（{m.StemTenGod}）");
                if (snapshot.CurrentLuck is { } l) SlideLines.Add($"大運　{l.Pillar.Kanji}（{l.StartAge}〜{l.EndAge}歳・{l.StemTenGod}・{l.TwelveStage}）");
                SlideLines.Add($"今日　{snapshot.Today.Mark}　{snapshot.Today.Headline}");
                break;
            case PresentationTheme.LuckFlow:
                var age = chart.AnnualBaseYear - chart.Input.BirthDate.Year;
                foreach (var c in chart.LuckCycles)
                    SlideLines.Add($"{c.StartAge}〜{c.EndAge}歳　{c.Pillar.Kanji}（{c.StemTenGod}・{c.TwelveStage}）{(age >= c.StartAge && age <= c.EndAge ? "　◀ 現在" : "")}");
                break;
            case PresentationTheme.VoidCalendar:
                foreach (var y in _engine.BuildAnnualFortuneRange(chart, today.Year, 12).Where(y => y.IsVoidYear))
                    SlideLines.Add($"{y.Year}年　{y.Pillar.Kanji}（{voidLabel}年）");
                var voidDays = AuspiciousDayCalculator.ForMonth(chart, today.Year, today.Month).Where(d => d.IsVoid).Select(d => $"{d.Date.Day}日").ToList();
                SlideLines.Add($"{today.Month}月の{voidLabel}日　{(voidDays.Count == 0 ? "なし" : string.Join("・", voidDays))}");
                break;
        }
        Status = $"{chart.Input.DisplayName} 様　{SlideTitle}";
    }
}
