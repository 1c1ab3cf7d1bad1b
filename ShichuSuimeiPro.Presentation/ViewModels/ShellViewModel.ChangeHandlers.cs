/*
 * Acts as the main window's view model. It routes screen navigation, keeps the intake form and
 * customer list in step, and turns every intake edit, customer selection or rule-set choice into a
 * call to RecomputeChart, so the chart follows the form as it is typed. Staleness flags are pushed
 * out to the reading pack and theme objects.
 */
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using ShichuSuimeiPro.Presentation.Navigation;
using ShichuSuimeiPro.Presentation.Models;
using Microsoft.Win32;
using System.Text.Json;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using FortuneKit.Application;
using FortuneKit.Presentation.ViewModels;

namespace ShichuSuimeiPro.Presentation.ViewModels;

public partial class ShellViewModel : FortuneShellViewModelBase
{
    /// <summary>
    /// Starts on the dashboard; every assignment passes through the lock and policy checks in
    /// OnSelectedScreenChanged.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CurrentScreenTitle))]
    private AppScreen _selectedScreen = AppScreen.Dashboard;

    /// <summary>
    /// Redirects by assigning SelectedScreen again, which re-enters this handler with the new
    /// value; the early returns leave the title notification and nav sync to that nested call, so
    /// they run once for the screen actually shown.
    /// </summary>
    partial void OnSelectedScreenChanged(AppScreen value)
    {
        // While locked, any target other than manual activation is swapped for it, so navigation
        // cannot leave that screen until IsLocked is false.
        if (IsLocked && value != AppScreen.ManualActivation)
        {
            SelectedScreen = AppScreen.ManualActivation;
            return;
        }

        // A screen the policy rejects falls back to the dashboard, which then goes through the
        // same checks.
        if (!AppScreenPolicy.IsAllowed(value))
        {
            SelectedScreen = AppScreen.Dashboard;
            return;
        }

        OnPropertyChanged(nameof(CurrentScreenTitle));
        SyncNavSelection();
    }

    /// <summary>
    /// Turns a click in the navigation list into a screen change.
    /// </summary>
    partial void OnSelectedNavItemChanged(NavItem? value)
    {
        // The sync flag stops a nav item set during syncing from feeding back into SelectedScreen;
        // a null item, such as a cleared selection, is ignored.
        if (_isSyncingNav || value is null)
        {
            return;
        }

        SelectedScreen = value.Screen;
    }

    [ObservableProperty, NotifyPropertyChangedFor(nameof(CanDeleteSelectedCustomer))]
    [NotifyCanExecuteChangedFor(nameof(DeleteSelectedCustomerCommand))]
    private CustomerListItem? _selectedCustomer;

    /// <summary>
    /// Loads the chosen customer into the intake fields, then recomputes. The explicit recompute
    /// matters because each intake field only triggers its own recompute when its value differs, so
    /// a customer whose data matches the form would otherwise leave the chart unchanged.
    /// </summary>
    partial void OnSelectedCustomerChanged(CustomerListItem? value)
    {
        OnPropertyChanged(nameof(CanDeleteSelectedCustomer));
        DeleteSelectedCustomerCommand.NotifyCanExecuteChanged();
        ApplyCustomerToIntake(value);
        RecomputeChart();
    }

    /// <summary>
    /// Starts as "STANDARD_JP", the only rule set the trial allows. ApplyTrialRestrictions replaces
    /// it with the first available id whenever it falls outside the allowed list.
    /// </summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(SelectedRuleSetName))]
    private string _selectedRuleSetId = "STANDARD_JP";

    /// <summary>
    /// Picking a rule set refreshes its display name and rebuilds the chart under the new rules.
    /// </summary>
    partial void OnSelectedRuleSetIdChanged(string value)
    {
        OnPropertyChanged(nameof(SelectedRuleSetName));
        RecomputeChart();
    }

    /// <summary>
    /// Each intake field triggers a full chart recompute on every change, so typing in a field
    /// recomputes once per keystroke.
    /// </summary>
    partial void OnIntakeDisplayNameChanged(string value) => RecomputeChart();

    partial void OnIntakeBirthDateTextChanged(string value) => RecomputeChart();

    partial void OnIntakeBirthTimeTextChanged(string? value) => RecomputeChart();

    partial void OnIntakeGenderTextChanged(string value) => RecomputeChart();

    partial void OnIntakeBirthPlaceChanged(string? value) => RecomputeChart();


    [ObservableProperty]
    private string _dateJudgeText = "";

    [ObservableProperty]
    private string _dateJudgeMark = "";

    [ObservableProperty]
    private string _dateJudgeResult = "";

    /// <summary>
    /// Pushes the stale flag to the mail reading pack and every theme view, so they all agree on
    /// whether the displayed chart matches the intake data.
    /// </summary>
    partial void OnIsChartStaleChanged(bool value)
    {
        MailReadingPack.IsChartStale = value;
        ThemeLifeMap.IsChartStale = value;
        ThemeWealth.IsChartStale = value;
        ThemeHealth.IsChartStale = value;
        ThemeRelationship.IsChartStale = value;
        ThemeCareer.IsChartStale = value;
    }



    [ObservableProperty]
    private string _batchCsvPath = "";

    [ObservableProperty]
    private string _batchStatus = "";



    // --- 月運カレンダー ---
    [ObservableProperty]
    private string _calendarYearText = DateTime.Now.Year.ToString();

    [ObservableProperty]
    private string _calendarMonthText = DateTime.Now.Month.ToString();

}
