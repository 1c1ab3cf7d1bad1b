/*
 * Holds the shell screen's bindable state as private fields, and does nothing else. The
 * [ObservableProperty] attribute makes the CommunityToolkit.Mvvm source generator add a public
 * property for each field that raises a change notification. The class is partial so that the
 * generated members can join it. Each field starts at a default value or at placeholder text that
 * is shown before any data is loaded.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using FortuneKit.Presentation.Export;
using FortuneKit.Presentation.ViewModels;
using ShichuSuimeiPro.Application.Appointments;
using ShichuSuimeiPro.Application.Customers;
using ShichuSuimeiPro.Application.Reports;
using ShichuSuimeiPro.Core.Calendar;
using ShichuSuimeiPro.Core.Diagnostics;
using ShichuSuimeiPro.Core.Eto;
using ShichuSuimeiPro.Core.Sanmei;
using ShichuSuimeiPro.Core.TenGod;
using ShichuSuimeiPro.Presentation.Models;
using ShichuSuimeiPro.Presentation.Navigation;
using ShichuSuimeiPro.Presentation.Services;
using ShichuSuimeiPro.Text;
using ShichuSuimeiPro.Core.Shensha;

namespace ShichuSuimeiPro.Presentation.ViewModels;

/// <summary>画面ビューモデル。</summary>
public partial class ShellViewModel : FortuneShellViewModelBase
{
    /// <summary>
    /// Starts null, so anything that reads it must handle the case where no second customer has
    /// been chosen.
    /// </summary>
    [ObservableProperty] private CustomerListItem? _selectedCompatibilityCustomerB;
    /// <summary>
    /// Starts at the standard rule set's Id, so a rule set is selected before the user picks one.
    /// </summary>
    [ObservableProperty] private string _selectedRuleSetId = HonkyokuRuleSet.Standard.Id;
    [ObservableProperty] private string _intakeDisplayName = "";
    /// <summary>
    /// Date and time are kept as raw text, and this class never parses or checks them.
    /// </summary>
    [ObservableProperty] private string _intakeBirthDateText = "";
    [ObservableProperty] private string _intakeBirthTimeText = "";
    [ObservableProperty] private string _intakeGenderText = "F";
    [ObservableProperty] private string _intakeBirthPlace = LocationHandling.DefaultLocationLabel;
    [ObservableProperty] private string _readingTheme = "総合運査定";
    /// <summary>
    /// Placeholder text shown until it is replaced, as are the mail, export, group and revenue
    /// texts below.
    /// </summary>
    [ObservableProperty] private string _previewText = "（受付を選択すると鑑定文の生成案がここに表示されます）";
    [ObservableProperty] private string _readingEditorText = "結論\n　案内文の下書きを入力し、保存すると第一原稿として登録されます。";
    [ObservableProperty] private string _kanjiQuery = "安";
    [ObservableProperty] private string _kanjiRange = "";
    [ObservableProperty] private string _mailDraftText = "（受付を選択すると、準備中草稿から案内文を生成します）";
    [ObservableProperty] private string _jsonExportStatus = "（鑑定を保存すると書出ができます）";
    /// <summary>
    /// An attribute on its own line has the same effect as the inline form.
    /// </summary>
    [ObservableProperty]
    private string _groupSummary = "（マスタ・HONDB再読込で判定ルールを更新できます）";
    [ObservableProperty] private string _revenueSummaryText = "（査定を開始するとサロン売上・未入金・前月比をここに集計します）";

    [ObservableProperty] private string _newAppointmentName = "";
    [ObservableProperty] private string _newAppointmentDate = "";
    /// <summary>
    /// The fee is held as a string with the default "30000", so whatever reads it must convert it
    /// to a number.
    /// </summary>
    [ObservableProperty] private string _newAppointmentFee = "30000";
    [ObservableProperty] private string _newAppointmentTheme = "総合運査定";
    [ObservableProperty] private string _auspiciousMonthText = "";
    /// <summary>
    /// Null until a presenter is assigned.
    /// </summary>
    [ObservableProperty] private ChartPresenter? _presenter;
    [ObservableProperty] private NavItem? _selectedNavItem;
    /// <summary>
    /// The client's display-rule choices, each starting at a fixed default label.
    /// </summary>
    [ObservableProperty] private string _userYearBoundary = "立春";
    [ObservableProperty] private string _userDayBoundary = "子の刻終わり";
    [ObservableProperty] private string _userTimeAdjustment = "";
    [ObservableProperty] private string _userHiddenStem = "通変星";
    [ObservableProperty] private string _userTenGodLabel = "通変星";
    [ObservableProperty] private string _userLuckDirection = "順行";
    [ObservableProperty] private string _userLuckStart = "4歳";
    [ObservableProperty] private string _userStrength = "身強";
    [ObservableProperty] private string _userStructure = "傷官格";
    [ObservableProperty] private string _userShinsatsu = "天徳貴人";
}
