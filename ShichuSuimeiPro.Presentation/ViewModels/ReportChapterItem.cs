/*
 * Holds one row of the layout editor: a fixed key and labels, an IsFixed flag that drives CanEdit
 * and RowOpacity for the view, and an observable IsEnabled toggle.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace ShichuSuimeiPro.Presentation.ViewModels;

/// <summary>鑑定書スタジオ画面の1行（プロ機能:鑑定書PDFの構成編集）。
/// 表紙・結びは固定(IsFixed=true)で、ON/OFF切替不可。</summary>
public sealed partial class ReportChapterItem : ObservableObject
{
    public ReportChapterItem(string key, string displayName, string description, bool isEnabled, bool isFixed = false)
    {
        Key = key;
        DisplayName = displayName;
        Description = description;
        // Setting the backing field directly raises no change notice while the row is being built.
        _isEnabled = isEnabled;
        IsFixed = isFixed;
    }

    public string Key { get; }
    public string DisplayName { get; }
    public string Description { get; }
    public bool IsFixed { get; }

    /// <summary>表紙・結びは減らせないため切替を抑止（CheckBoxにバインド）。</summary>
    public bool CanEdit => !IsFixed;

    /// <summary>固定章を視覚的に区別する（半透明）。</summary>
    public double RowOpacity => IsFixed ? 0.6 : 1.0;

    [ObservableProperty] private bool _isEnabled;
}
