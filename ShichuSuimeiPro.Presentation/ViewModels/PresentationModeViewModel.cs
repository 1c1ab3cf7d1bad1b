/*
 * The full-screen presentation of a reading (premium). The slide tab shows the chart figures of the
 * chosen PresentationTheme (the view draws them from the shell's presenter); the script tab shows
 * the reading text cut into timed chapters by PresentationScriptBuilder for the chosen course length. A stopwatch measures the session; the
 * view calls Tick once a second. As in the live cockpit, a new subject resets the stopwatch, while
 * showing the same person again keeps it.
 */
using System.Collections.ObjectModel;
using System.Diagnostics;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ShichuSuimeiPro.Core.Domain;
using ShichuSuimeiPro.Presentation.Navigation;

namespace ShichuSuimeiPro.Presentation.ViewModels;

/// <summary>原稿の1章（種類・見出し・持ち時間・節）。</summary>
public sealed record ScriptChapter(ScriptChapterKind Kind, string Header, int Minutes, IReadOnlyList<ScriptSection> Sections);

/// <summary>原稿の1節（見出し・本文・最初の一文）。</summary>
public sealed record ScriptSection(string Name, string Body, string FirstSentence);

/// <summary>プレゼン全画面モード（プロプレミアム限定）。</summary>
public sealed partial class PresentationModeViewModel : ObservableObject
{
    private readonly Stopwatch _stopwatch = new();
    private string _readingText = "";
    private string _subjectKey = "";

    public IReadOnlyList<PresentationThemeOption> ThemeOptions { get; } =
    [
        new(PresentationTheme.ChartMap, "命式マップ"),
        new(PresentationTheme.ThisYearFortune, "今年の運勢"),
        new(PresentationTheme.LuckFlow, "大運の流れ"),
        new(PresentationTheme.VoidCalendar, "空亡カレンダー"),
    ];

    [ObservableProperty]
    private PresentationTheme _selectedTheme;

    /// <summary>鑑定時間（分）。原稿の章の持ち時間が変わる。</summary>
    [ObservableProperty]
    private int _courseMinutes = 60;

    partial void OnCourseMinutesChanged(int value) => RefreshScript();

    /// <summary>0 がスライド、1 が原稿。</summary>
    [ObservableProperty]
    private int _selectedTabIndex;

    [ObservableProperty]
    private bool _hasChart;

    [ObservableProperty]
    private string _elapsedLabel = "00:00";

    [ObservableProperty]
    private bool _isTimerRunning;

    public ObservableCollection<ScriptChapter> ScriptChapters { get; } = [];

    public void SetChart(ChartResult? chart, string readingText, string customerId)
    {
        var key = chart is null ? customerId + "|" : $"{customerId}|{chart.Input.DisplayName}|{chart.Input.BirthDate:yyyyMMdd}|{chart.Input.BirthTime:HH:mm}|{chart.Input.Gender}";
        if (!string.Equals(key, _subjectKey, StringComparison.Ordinal)) ResetTimer();
        _subjectKey = key;
        _readingText = readingText ?? "";
        HasChart = chart is not null;
        RefreshScript();
    }

    [RelayCommand]
    private void ShowScriptTab() => SelectedTabIndex = 1;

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
        foreach (var chapter in PresentationScriptBuilder.Build(_readingText, CourseMinutes))
            ScriptChapters.Add(chapter);
    }
}
