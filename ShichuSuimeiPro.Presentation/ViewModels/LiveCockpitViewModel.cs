/*
 * Builds the premium-only live-session screen from a chart and its reading text, and keeps
 * per-customer notes in sync with a note store. SetChart is the entry point. It fills the display
 * lines, takes a dated snapshot through the engine, filters the reading into Sections by the
 * selected theme, and reloads NoteHistory for the current customer. A subject key compares each
 * new chart with the previous one, so the draft, edit target and stopwatch survive a re-display
 * but reset for a different person. The note commands share NoteText, EditingEntryId and
 * SelectedNote. Each command that changes the store reloads the history and then writes its own
 * status.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ShichuSuimeiPro.Application.Operations;
using ShichuSuimeiPro.Core.Domain;
using ShichuSuimeiPro.Core.Services;
using ShichuSuimeiPro.Presentation.Navigation;

namespace ShichuSuimeiPro.Presentation.ViewModels;

/// <summary>
/// ライブ鑑定コックピットの受け皿。対話中の鑑定結果の周囲に置く「表示とツール」を提供する。
/// </summary>
public sealed partial class LiveCockpitViewModel : ObservableObject
{
    private readonly IShichuCalculationEngine _engine;
    private readonly ICockpitNoteStore _noteStore;
    private readonly FortuneKit.Presentation.Services.IConfirmationDialog? _confirmationDialog;
    /// <summary>
    /// Accumulates session time; its whole seconds are written into each saved note.
    /// </summary>
    private readonly Stopwatch _stopwatch = new();
    private ChartResult? _chart;
    private string _readingText = "";
    private string _customerId = "";
    /// <summary>
    /// Identity of the person last shown, built by MakeSubjectKey and compared in SetChart to
    /// decide whether to reset the draft.
    /// </summary>
    private string _subjectKey = "";

    /// <summary>テストで日付を決め打ちできるように持っておく。</summary>
    public Func<DateOnly> NowProvider { get; set; } = () => DateOnly.FromDateTime(DateTime.Now);

    public LiveCockpitViewModel(
        IShichuCalculationEngine engine,
        ICockpitNoteStore noteStore,
        FortuneKit.Presentation.Services.IConfirmationDialog? confirmationDialog = null)
    {
        _engine = engine;
        _noteStore = noteStore;
        _confirmationDialog = confirmationDialog;
        // Labels follow ThemeFilters order, so the first filter is the default selection.
        ThemeLabels = ThemeFilters.Select(t => t.Label).ToList();
        Sections = new ObservableCollection<CockpitReadingSection>();
        NoteHistory = new ObservableCollection<CockpitNoteListItem>();
        // Assigns the backing field rather than the property so the change hook does not run
        // RefreshSections during construction.
        _selectedTheme = ThemeLabels[0];
    }

    public IReadOnlyList<string> ThemeLabels { get; }
    public ObservableCollection<CockpitReadingSection> Sections { get; }
    public ObservableCollection<CockpitNoteListItem> NoteHistory { get; }

    /// <summary>同じお客様の再表示では下書きとタイマーを消さない。別のお客様に切り替わった時だけリセットする。</summary>
    public void SetChart(ChartResult? chart, string customerId, string readingText)
    {
        // Example: a second call with the same customer id and identical birth data yields an
        // equal key, so the draft and timer are kept; a changed birth time gives a new key and
        // triggers the reset below.
        var nextSubjectKey = MakeSubjectKey(chart, customerId);
        if (!string.Equals(_subjectKey, nextSubjectKey, StringComparison.Ordinal))
        {
            ResetTimer();
            NoteText = "";
            EditingEntryId = "";
            SelectedNote = null;
        }
        _subjectKey = nextSubjectKey;
        _chart = chart;
        _customerId = customerId;
        // A null reading is stored as empty, which RefreshSections treats as nothing to show.
        _readingText = readingText ?? "";
        HasChart = chart is not null;

        // Without the premium edition, even a loaded chart shows only the prompt and no sections.
        if (chart is null || !AppEdition.IsPremium)
        {
            SummaryLine = "顧客を選び、鑑定を実行すると要約が表示されます。";
            CustomerName = "";
            BirthLine = "";
            PillarLine = "";
            StructureLine = "";
            VoidLine = "";
            IsVoidNow = false;
            LuckLine = "";
            ThisYearLine = "";
            ThisMonthLine = "";
            TodayLine = "";
            Sections.Clear();
        }
        else
        {
            CustomerName = chart.Input.DisplayName;
            var birthText = $"{chart.Input.BirthDate:yyyy年M月d日}生まれ・{GenderLabel(chart.Input.Gender)}";
            // A missing birth time appends a placeholder note instead of a time.
            BirthLine = birthText + (chart.Input.BirthTime is { } t ? $"\u3000{t:HH:mm}" : "（出生時刻未入力）");
            // The hour pillar is optional, so a chart without one shows three pillars followed by
            // the day stem.
            PillarLine = $"{chart.YearPillar.Pillar.Kanji}・{chart.MonthPillar.Pillar.Kanji}・{chart.DayPillar.Pillar.Kanji}{(chart.HourPillar is null ? "" : "・" + chart.HourPillar.Pillar.Kanji)}（日干 {chart.DayStem}）";
            StructureLine = $"格局：{chart.Structure.Name}／用神：{chart.Yojin.PrimaryElement}（喜神 {chart.Yojin.FavorableElement}・忌神 {chart.Yojin.UnfavorableElement}）";
            VoidLine = chart.Profile.VoidLabel + "：" + chart.VoidBranches;

            // The snapshot is computed for the date given by NowProvider, so the year, month and
            // day lines depend on when SetChart runs.
            var snapshot = LiveCockpitSnapshotBuilder.Build(_engine, chart, NowProvider());
            IsVoidNow = snapshot.ThisYear.IsVoidYear;
            LuckLine = snapshot.CurrentLuck is { } l
                ? $"{l.Pillar.Kanji}の大運（{l.StartAge}〜{l.EndAge}歳・{l.StemTenGod}・{l.TwelveStage}）{(string.IsNullOrEmpty(l.Note) ? "" : "・" + l.Note)}"
                : "大運の情報がありません（性別未入力など）。";
            ThisYearLine = $"{snapshot.ThisYear.Year}年\u3000{snapshot.ThisYear.Pillar.Kanji}（{snapshot.ThisYear.StemTenGod}・{snapshot.ThisYear.TwelveStage}）{(string.IsNullOrEmpty(snapshot.ThisYear.Note) ? "" : "・" + snapshot.ThisYear.Note)}";
            ThisMonthLine = snapshot.ThisMonth is { } m
                ? $"{m.TermLabel}\u3000{m.Pillar.Kanji}（{m.StemTenGod}）{(string.IsNullOrEmpty(m.Note) ? "" : "・" + m.Note)}"
                : "月運の情報がありません。";
            TodayLine = snapshot.Today.Mark + "\u3000" + snapshot.Today.Headline;
            SummaryLine = CustomerName + " 様\u3000" + PillarLine;

            // Only this branch filters sections; the other branch clears them directly.
            RefreshSections();
        }

        // Runs whether or not a chart is present, so the history follows the customer id even
        // before a reading exists.
        RefreshNoteHistory();
    }

    private static string MakeSubjectKey(ChartResult? chart, string customerId)
    {
        if (chart is null)
        {
            // Covers only the customer id, so moving from no chart to a chart for the same
            // customer counts as a new subject and resets.
            return customerId + "|";
        }
        // A null birth time formats as empty text here, so it still produces a stable key.
        return $"{customerId}|{chart.Input.DisplayName}|{chart.Input.BirthDate:yyyyMMdd}|{chart.Input.BirthTime:HH:mm}|{chart.Input.Gender}";
    }

    /// <summary>顧客単位で鑑定メモ履歴をすべて削除する。表示中の顧客なら画面上の履歴と下書きも消す。</summary>
    public void DeleteAllNotes(string customerId)
    {
        if (string.IsNullOrWhiteSpace(customerId))
        {
            return;
        }
        // A store failure is reported and leaves the history on screen, since the notes are still
        // stored.
        try
        {
            _noteStore.DeleteAll(customerId);
        }
        catch (Exception ex)
        {
            NoteStatus = "鑑定メモ履歴の削除に失敗しました: " + ex.Message;
            return;
        }
        // The display is cleared only when the deleted customer is the one currently shown.
        if (string.Equals(_customerId, customerId, StringComparison.Ordinal))
        {
            NoteHistory.Clear();
            SelectedNote = null;
            NoteText = "";
            EditingEntryId = "";
        }
    }

    [RelayCommand]
    private void SelectTheme(string theme)
    {
        SelectedTheme = theme;
    }

    /// <summary>
    /// Also fires when BeginEditSelectedNote restores a note's theme, so the sections follow that
    /// note.
    /// </summary>
    partial void OnSelectedThemeChanged(string value)
    {
        RefreshSections();
    }

    private void RefreshSections()
    {
        Sections.Clear();
        if (!AppEdition.IsPremium || string.IsNullOrWhiteSpace(_readingText))
        {
            return;
        }
        // An unknown label makes FirstOrDefault return the default tuple with null Keywords, which
        // falls back to the first filter's keywords.
        var filter = ThemeFilters.FirstOrDefault(t => t.Label == SelectedTheme).Keywords ?? ThemeFilters[0].Keywords;
        foreach (var (heading, body) in ReadingTextSections.Split(_readingText))
        {
            if (string.IsNullOrWhiteSpace(body))
            {
                continue;
            }
            // A heading matches when it contains any keyword as an ordinal substring; a heading
            // containing a keyword shared by two themes appears under both.
            if (filter.Any(k => heading.Contains(k, StringComparison.Ordinal)))
            {
                Sections.Add(new CockpitReadingSection(heading, body));
            }
        }
    }

    private void RefreshNoteHistory()
    {
        NoteHistory.Clear();
        if (!AppEdition.IsPremium)
        {
            NoteStatus = "ライブ鑑定コックピットはプロプレミアム版限定の機能です。";
            return;
        }
        if (string.IsNullOrWhiteSpace(_customerId))
        {
            NoteStatus = "顧客を選ぶと、その方の鑑定メモ履歴を表示します。";
            return;
        }
        try
        {
            // Newest notes come first.
            foreach (var entry in _noteStore.Load(_customerId).OrderByDescending(e => e.SavedAt))
            {
                // The raw fields are kept alongside the display text so that editing can reuse
                // SavedAt and ElapsedSeconds unchanged.
                NoteHistory.Add(new CockpitNoteListItem(
                    entry.EntryId,
                    entry.SavedAt,
                    entry.Theme,
                    entry.ElapsedSeconds,
                    entry.Text,
                    $"{entry.SavedAt.ToLocalTime():yyyy/MM/dd HH:mm}（{entry.Theme}・{FormatElapsed(entry.ElapsedSeconds)}）\n{entry.Text}"));
            }
            NoteStatus = NoteHistory.Count == 0
                ? "この方の鑑定メモ履歴はまだありません。"
                : $"この方の鑑定メモ履歴 {NoteHistory.Count} 件。";
        }
        catch
        {
            NoteStatus = "鑑定メモ履歴を読み込めませんでした。";
        }
    }

    [RelayCommand]
    private void StartTimer()
    {
        // A second start is ignored; after a stop, Start resumes from the accumulated time instead
        // of zero.
        if (_stopwatch.IsRunning)
        {
            return;
        }
        _stopwatch.Start();
        IsTimerRunning = true;
        // Nothing in this class ticks periodically, so the label changes only when Tick is called.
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
        ElapsedLabel = FormatElapsed(0);
    }

    /// <summary>経過時間の表示を更新する。外部のタイマーやテストからも呼べるように公開している。</summary>
    public void Tick()
    {
        // A stopwatch that is stopped at zero leaves the label as ResetTimer set it.
        if (!_stopwatch.IsRunning && _stopwatch.Elapsed <= TimeSpan.Zero)
        {
            return;
        }
        // Truncates to whole seconds; for example, 75.9 s shows as "01:15".
        ElapsedLabel = FormatElapsed((int)_stopwatch.Elapsed.TotalSeconds);
    }

    [RelayCommand]
    private void SaveNoteToHistory()
    {
        if (!AppEdition.IsPremium)
        {
            NoteStatus = "ライブ鑑定コックピットはプロプレミアム版限定の機能です。";
            return;
        }
        if (string.IsNullOrWhiteSpace(_customerId))
        {
            NoteStatus = "メモを保存する顧客が選択されていません。";
            return;
        }
        if (string.IsNullOrWhiteSpace(NoteText))
        {
            NoteStatus = "保存するメモを入力してください。";
            return;
        }
        try
        {
            // Always creates a new entry, with the current time, the selected theme, the elapsed
            // seconds, the trimmed text and an id of "N-" plus 32 hex digits.
            var entry = new CockpitNoteEntry(
                DateTimeOffset.Now,
                SelectedTheme,
                (int)_stopwatch.Elapsed.TotalSeconds,
                NoteText.Trim(),
                $"N-{Guid.NewGuid():N}");
            _noteStore.Append(_customerId, entry);
            NoteText = "";
            EditingEntryId = "";
            // Clearing the edit target and the timer here means the next note starts fresh. Saving
            // while editing adds a copy rather than changing the original.
            ResetTimer();
            RefreshNoteHistory();
            // Set after RefreshNoteHistory, which would otherwise overwrite this message with the
            // count.
            NoteStatus = $"{CustomerName} 様の鑑定メモを履歴に保存しました（{DateTime.Now:HH:mm}）。";
        }
        catch (Exception ex)
        {
            NoteStatus = "メモの保存に失敗しました: " + ex.Message;
        }
    }

    /// <summary>履歴で選んだメモを本文欄へ戻す。保存済みメモそのものは、更新または
    /// 明示的な削除処理まで変更しない。</summary>
    [RelayCommand]
    private void BeginEditSelectedNote()
    {
        if (SelectedNote is null)
        {
            NoteStatus = "編集するメモを履歴から選択してください。";
            return;
        }

        // The target id is captured now so that a later change of selection does not change which
        // note UpdateSelectedNote writes.
        EditingEntryId = SelectedNote.EntryId;
        SelectedTheme = SelectedNote.Theme;
        NoteText = SelectedNote.Text;
        NoteStatus = "選択したメモを編集中です。修正後に「変更を保存」を押してください。";
    }

    /// <summary>更新対象は編集開始時に記録したメモIDで決め、現在の選択には依存しない。</summary>
    [RelayCommand]
    private void UpdateSelectedNote()
    {
        if (!AppEdition.IsPremium)
        {
            NoteStatus = "ライブ鑑定コックピットはプロプレミアム版限定の機能です。";
            return;
        }
        if (string.IsNullOrWhiteSpace(_customerId) || string.IsNullOrWhiteSpace(EditingEntryId))
        {
            NoteStatus = "先に履歴から編集するメモを選択してください。";
            return;
        }
        if (string.IsNullOrWhiteSpace(NoteText))
        {
            NoteStatus = "メモ本文を空にはできません。";
            return;
        }

        // The lookup uses the loaded history, so the id is not found once the history has been
        // reloaded for another customer.
        var existing = NoteHistory.FirstOrDefault(x => x.EntryId == EditingEntryId);
        if (existing is null)
        {
            NoteStatus = "更新対象のメモが見つかりません。履歴を再読み込みしてください。";
            return;
        }

        try
        {
            // Keeps the original SavedAt, elapsed seconds and id, so only the theme and text
            // change and the note keeps its place in the newest-first list.
            _noteStore.Update(
                _customerId,
                new CockpitNoteEntry(
                    existing.SavedAt,
                    SelectedTheme,
                    existing.ElapsedSeconds,
                    NoteText.Trim(),
                    existing.EntryId));

            NoteText = "";
            EditingEntryId = "";
            RefreshNoteHistory();
            NoteStatus = "鑑定メモの変更を保存しました。";
        }
        catch (Exception ex)
        {
            NoteStatus = "メモの更新に失敗しました: " + ex.Message;
        }
    }

    /// <summary>選択中の保存済みメモだけを削除する。</summary>
    [RelayCommand]
    private void DeleteSelectedNote()
    {
        if (!AppEdition.IsPremium)
        {
            NoteStatus = "ライブ鑑定コックピットはプロプレミアム版限定の機能です。";
            return;
        }
        if (SelectedNote is null)
        {
            NoteStatus = "削除するメモを履歴から選択してください。";
            return;
        }
        // When no dialog is supplied, deletion goes ahead without asking.
        if (_confirmationDialog is not null && !_confirmationDialog.Confirm("鑑定メモの削除", "選択した鑑定メモを削除します。元に戻せません。"))
        {
            return;
        }
        try
        {
            // Deletes by the selected item's id and then clears the draft, even if a different
            // note was being edited.
            _noteStore.Delete(_customerId, SelectedNote.EntryId);
            NoteText = "";
            EditingEntryId = "";
            RefreshNoteHistory();
            NoteStatus = "選択した鑑定メモを削除しました。";
        }
        catch (Exception ex)
        {
            NoteStatus = "メモの削除に失敗しました: " + ex.Message;
        }
    }

    private static string FormatElapsed(int totalSeconds)
    {
        // Negative input is clamped to zero. For example, 3725 s gives "1:02:05" and 75 s gives
        // "01:15".
        var span = TimeSpan.FromSeconds(Math.Max(0, totalSeconds));
        return span.Hours > 0 ? span.ToString(@"h\:mm\:ss") : span.ToString(@"mm\:ss");
    }

    /// <summary>
    /// Any value other than male or female maps to the unknown-gender label.
    /// </summary>
    private static string GenderLabel(FortuneKit.Domain.Gender gender) => gender switch
    {
        FortuneKit.Domain.Gender.Male => "男性",
        FortuneKit.Domain.Gender.Female => "女性",
        _ => "性別不明",
    };

    [ObservableProperty]
    private bool _hasChart;

    [ObservableProperty]
    private string _customerName = "";

    [ObservableProperty]
    private string _summaryLine = "顧客を選び、鑑定を実行すると要約が表示されます。";

    [ObservableProperty]
    private string _birthLine = "";

    [ObservableProperty]
    private string _pillarLine = "";

    [ObservableProperty]
    private string _structureLine = "";

    [ObservableProperty]
    private string _voidLine = "";

    [ObservableProperty]
    private bool _isVoidNow;

    [ObservableProperty]
    private string _luckLine = "";

    [ObservableProperty]
    private string _thisYearLine = "";

    [ObservableProperty]
    private string _thisMonthLine = "";

    [ObservableProperty]
    private string _todayLine = "";

    [ObservableProperty]
    private string _selectedTheme;

    [ObservableProperty]
    private string _noteText = "";

    [ObservableProperty]
    private string _noteStatus = "鑑定メモを入力し、「メモを履歴に保存」で保存できます。";

    [ObservableProperty]
    private CockpitNoteListItem? _selectedNote;

    /// <summary>空は「新規」。空でない時は選択した保存済みメモID。
    /// UI表示より操作対象を明確にするため、選択中アイテムとは別に持つ。</summary>
    [ObservableProperty]
    private string _editingEntryId = "";

    [ObservableProperty]
    private string _elapsedLabel = "00:00";

    [ObservableProperty]
    private bool _isTimerRunning;

    /// <summary>
    /// Each label maps to heading keywords used by RefreshSections; the first entry is both the
    /// initial theme and the fallback.
    /// </summary>
    private static readonly (string Label, string[] Keywords)[] ThemeFilters = new[]
    {
        ("総合鑑定", new[] { "総合所見", "命式の全体像", "人生全体の運気の流れ", "開運の指針", "総合の重点", "むすびに" }),
        ("恋愛",   new[] { "恋愛・結婚", "六親法", "恋愛の深掘り", "家庭・家族" }),
        ("結婚",   new[] { "恋愛・結婚", "六親法", "結婚の深掘り", "家庭・家族" }),
        ("仕事",   new[] { "仕事・キャリア", "才能と適性", "仕事の深掘り" }),
        ("転職",   new[] { "仕事・キャリア", "転職の深掘り", "現在の運気", "今年・来年の運勢" }),
        ("健康",   new[] { "健康・養生", "健康・体質", "健康の深掘り" }),
        ("金運",   new[] { "金運・財運", "金運の深掘り" }),
    };
}
