/*
 * Wraps a customer row with a bindable selection flag for multi-select lists.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace ShichuSuimeiPro.Presentation.Models;

/// <summary>選択用の顧客ラッパー。</summary>
public partial class SelectableMember(CustomerListItem customer) : ObservableObject
{
    public CustomerListItem Customer { get; } = customer;
    public string DisplayName => Customer.DisplayName;
    /// <summary>
    /// A 1990-03-05 birth date with label 男 gives "1990/03/05・男"; the slash is the current
    /// culture's date separator.
    /// </summary>
    public string BirthLabel => $"{Customer.BirthDate:yyyy/MM/dd}・{Customer.GenderLabel}";

    [ObservableProperty]
    private bool _isSelected;
}
