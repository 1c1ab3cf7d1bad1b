/*
 * Edits the PDF chapter layout for two report kinds, each held in its own collection that Populate
 * rebuilds from the catalog and any saved layout. SelectedTargetIndex picks which collection
 * ActiveChapters exposes, and the move commands reorder only that one. Cover and closing rows are
 * added as fixed first and last rows, are never saved, and are recreated on every load. Save
 * writes both lists and the custom chapter text through the store, and only in the premium
 * edition.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ShichuSuimeiPro.Application.Operations;
using ShichuSuimeiPro.Presentation.Navigation;

namespace ShichuSuimeiPro.Presentation.ViewModels;

/// <summary>鑑定書スタジオ(プロ機能):鑑定書PDFの章の並び順・ON/OFF・
/// 任意章を編集する画面の ViewModel。設定は次回のPDF出力から反映される。</summary>
public sealed partial class ReportStudioViewModel : ObservableObject
{
    private readonly IReportLayoutStore _store;

    /// <summary>
    /// Changing the index raises change notices for the three derived properties below, so bindings
    /// to ActiveChapters switch to the other list.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsStandardTarget))]
    [NotifyPropertyChangedFor(nameof(ActiveChapters))]
    [NotifyPropertyChangedFor(nameof(ActiveTargetLabel))]
    private int _selectedTargetIndex;   // 0:標準版鑑定書 / 1:一生鑑定書

    [ObservableProperty] private string _customChapterTitle = "";
    [ObservableProperty] private string _customChapterBody = "";
    [ObservableProperty] private string? _statusMessage;

    public ReportStudioViewModel(IReportLayoutStore store)
    {
        _store = store;
        // Runs after the collection initialisers, so Populate fills the existing StandardChapters
        // and LifetimeChapters instances.
        Load();
    }

    public ObservableCollection<ReportChapterItem> StandardChapters { get; } = [];
    public ObservableCollection<ReportChapterItem> LifetimeChapters { get; } = [];

    public bool IsStandardTarget => SelectedTargetIndex == 0;
    public ObservableCollection<ReportChapterItem> ActiveChapters => IsStandardTarget ? StandardChapters : LifetimeChapters;
    public string ActiveTargetLabel => IsStandardTarget ? "標準版鑑定書" : "一生鑑定書";

    private const string CoverKey = "__cover__";
    private const string ClosingKey = "__closing__";

    private void Load()
    {
        var saved = _store.Load();
        Populate(StandardChapters, ReportLayoutCatalog.StandardChapters, saved?.StandardChapters);
        Populate(LifetimeChapters, ReportLayoutCatalog.LifetimeChapters, saved?.LifetimeChapters);
        CustomChapterTitle = saved?.CustomChapterTitle ?? "";
        CustomChapterBody = saved?.CustomChapterBody ?? "";
    }

    /// <summary>表紙と結びは常に先頭・末尾に固定し、保存済みの並び順・ON/OFFを復元する。</summary>
    private static void Populate(ObservableCollection<ReportChapterItem> target,
        IReadOnlyList<ReportChapterInfo> catalog, IReadOnlyList<ReportChapterSetting>? saved)
    {
        target.Clear();
        target.Add(new ReportChapterItem(CoverKey, "表紙", "商品名・お客様名・作成日（常に先頭・無効化不可）", true, isFixed: true));

        var ordered = new List<string>();
        var enabled = new Dictionary<string, bool>();
        if (saved is not null && saved.Count > 0)
        {
            foreach (var setting in saved)
            {
                // Saved keys are kept in saved order, skipping duplicates and keys no longer in
                // the catalog, so the first entry for a key decides its position and ON/OFF state.
                if (!ordered.Contains(setting.Key) && catalog.Any(c => c.Key == setting.Key))
                {
                    ordered.Add(setting.Key);
                    enabled[setting.Key] = setting.Enabled;
                }
            }
        }
        foreach (var key in catalog.Select(c => c.Key))   // カタログの末尾に追加された章も補う
        {
            if (!ordered.Contains(key)) ordered.Add(key);
        }

        foreach (var key in ordered)
        {
            // First cannot fail here, since every key in ordered came from the catalog.
            var info = catalog.First(c => c.Key == key);
            var isOn = enabled.TryGetValue(key, out var e) ? e : true;   // 未登録の新章は既定でON
            target.Add(new ReportChapterItem(key, info.DisplayName, info.Description, isOn, isFixed: false));
        }

        target.Add(new ReportChapterItem(ClosingKey, "結び・免責", "免責文を含む結びのページ（常に末尾・無効化不可）", true, isFixed: true));
    }

    [RelayCommand]
    private void MoveChapterUp(ReportChapterItem item) => Move(item, -1);

    [RelayCommand]
    private void MoveChapterDown(ReportChapterItem item) => Move(item, +1);

    /// <summary>章の一段上げ・下げ。固定(表紙・結び)と「表紙より上・結びより下」へは動かさない。</summary>
    private void Move(ReportChapterItem item, int delta)
    {
        if (item is null || item.IsFixed) return;
        var active = ActiveChapters;
        var index = active.IndexOf(item);
        // An item that is not in the active list (index -1), such as a row from the other report,
        // is ignored.
        if (index < 0) return;

        var target = index + delta;
        // With cover, A, B, C and closing (count 5), A at index 1 moving up targets 0 and C at
        // index 3 moving down targets 4, so both moves stop.
        if (target <= 0 || target >= active.Count - 1) return;   // 固定章が居る対象位置へは入らない

        active.Move(index, target);   // ObservableCollection.Move で UI は即時反映
    }

    [RelayCommand]
    private void Save()
    {
        // Non-premium editions only get a message and nothing is written, while the edits stay on
        // screen.
        if (!AppEdition.IsPremium) { StatusMessage = "鑑定書スタジオはプロプレミアム版限定の機能です。"; return; }
        // Null custom texts are stored as empty strings, and surrounding whitespace is trimmed.
        var settings = new ReportLayoutSettings(
            ToSettings(StandardChapters),
            ToSettings(LifetimeChapters),
            (CustomChapterTitle ?? "").Trim(),
            (CustomChapterBody ?? "").Trim());
        _store.Save(settings);
        StatusMessage = "鑑定書スタジオの設定を保存しました。次回のPDF出力から反映されます。";
    }

    /// <summary>画面上の並び順・ON/OFF を保存形式に変換する（固定章は保存しない）。</summary>
    private static IReadOnlyList<ReportChapterSetting> ToSettings(ObservableCollection<ReportChapterItem> items)
        => items.Where(i => !i.IsFixed).Select(i => new ReportChapterSetting(i.Key, i.IsEnabled)).ToList();
}
