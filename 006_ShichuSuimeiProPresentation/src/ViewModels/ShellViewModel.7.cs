/*
 * Acts as the main window's view model. It routes screen navigation, keeps the intake form and
 * customer list in step, and turns every intake edit, customer selection or rule-set choice into a
 * call to RecomputeChart, so the chart follows the form as it is typed. ExecuteReadingAsync then
 * runs three ordered batches of twelve screen readings over the current Chart, fills thirty-six
 * grid properties by position, and builds page navigators over them. Customers and rule sets are
 * read and saved through AppServices, and staleness flags are pushed out to the reading pack and
 * theme objects.
 */
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using ShichuSuimeiPro.Application;
using ShichuSuimeiPro.Core.Calendar;
using ShichuSuimeiPro.Core.Chart.Pillars;
using ShichuSuimeiPro.Core.Compatibility;
using ShichuSuimeiPro.Core.Interpretation;
using ShichuSuimeiPro.Core.LifeMap;
using ShichuSuimeiPro.Core.Monthly;
using ShichuSuimeiPro.Core.Persona;
using ShichuSuimeiPro.Core.Pillars;
using ShichuSuimeiPro.Core.Rules;
using ShichuSuimeiPro.Core.Themes;
using ShichuSuimeiPro.Presentation.Bundles;
using ShichuSuimeiPro.Presentation.Charts;
using ShichuSuimeiPro.Presentation.Localization;
using ShichuSuimeiPro.Presentation.Navigation;
using ShichuSuimeiPro.Presentation.Reference;
using ShichuSuimeiPro.Presentation.Models;
using Microsoft.Win32;
using System.Text.Json;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using FortuneKit.Application;
using FortuneKit.Diagnostics.Configuration;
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

    [ObservableProperty, NotifyPropertyChangedFor(nameof(SelectedRuleSetName))]
    private string? _selectedRuleSetId;

    /// <summary>
    /// Picking a rule set refreshes its display name and rebuilds the chart under the new rules.
    /// </summary>
    partial void OnSelectedRuleSetIdChanged(string? value)
    {
        OnPropertyChanged(nameof(SelectedRuleSetName));
        RecomputeChart();
    }

    /// <summary>
    /// Status text shown after saving a user rule set; starts as the localized "none" message.
    /// </summary>
    [ObservableProperty]
    private string _userRuleSetStatus = AppStrings.Get("rule.user.none");

    [ObservableProperty]
    private string _intakeDisplayName = "";

    /// <summary>
    /// Each intake field triggers a full chart recompute on every change, so typing in a field
    /// recomputes once per keystroke.
    /// </summary>
    partial void OnIntakeDisplayNameChanged(string value) => RecomputeChart();

    [ObservableProperty]
    private string _intakeBirthDateText = "";

    partial void OnIntakeBirthDateTextChanged(string value) => RecomputeChart();

    [ObservableProperty]
    private string _intakeBirthTimeText = "";

    partial void OnIntakeBirthTimeTextChanged(string value) => RecomputeChart();

    [ObservableProperty]
    private string _intakeGenderText = "female";

    partial void OnIntakeGenderTextChanged(string value) => RecomputeChart();

    [ObservableProperty]
    private string _intakeBirthPlace = "";

    partial void OnIntakeBirthPlaceChanged(string value) => RecomputeChart();

    /// <summary>
    /// Empty means the intake form describes a new customer; a value makes CreateCustomer look up
    /// and update that record.
    /// </summary>
    [ObservableProperty]
    private string _intakeEditingWorkId = "";

    public string SelectedRuleSetName => GetRuleSetName(SelectedRuleSetId);

    [ObservableProperty]
    private string _userVoidDisplay = "";

    [ObservableProperty]
    private string _birthOldCalendarText = "";

    [ObservableProperty]
    private string _oldCalInputYear = "";

    [ObservableProperty]
    private string _oldCalInputMonth = "";

    [ObservableProperty]
    private string _oldCalInputDay = "";

    [ObservableProperty]
    private bool _oldCalInputIsLeap;

    [ObservableProperty]
    private string _oldCalConvertStatus = "";

    [ObservableProperty]
    private bool _isPreviewBusy;

    [ObservableProperty]
    private string? _previewStatus = "";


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


    /// <summary>
    /// Initialised to the current year modulo 100, padded to two digits, so a year whose last two
    /// digits are 7 shows as "07".
    /// </summary>
    [ObservableProperty]
    private string _longTermYears = (System.DateTime.Now.Year % 100).ToString("00");

    [ObservableProperty]
    private string _longTermStatus = "";


    [ObservableProperty]
    private string _batchCsvPath = "";

    [ObservableProperty]
    private string _batchStatus = "";


    [ObservableProperty]
    private string _readingHistoryStatus = "";

    [ObservableProperty]
    private string? _officeTextExportStatus = "";

    [ObservableProperty]
    private string _icsFromDateText = "";

    /// <summary>
    /// Default span for the calendar export, read as text.
    /// </summary>
    [ObservableProperty]
    private string _icsDaysText = "14";

    [ObservableProperty]
    private string? _icsExportStatus = "";


    // --- 月運カレンダー ---
    [ObservableProperty]
    private string _calendarYearText = DateTime.Now.Year.ToString();

    [ObservableProperty]
    private string _calendarMonthText = DateTime.Now.Month.ToString();

    [ObservableProperty]
    private string _calendarStatus = "";

    /// <summary>
    /// Only runs when CanDeleteSelectedCustomer allows it; the attributes on _selectedCustomer
    /// re-query this whenever the selection changes.
    /// </summary>
    [RelayCommand(CanExecute = nameof(CanDeleteSelectedCustomer))]
    private void DeleteSelectedCustomer()
    {
        if (SelectedCustomer is null)
        {
            return;
        }

        // Nothing changes when the store reports that no record was deleted.
        if (AppServices.CustomerStore.Delete(SelectedCustomer.Id))
        {
            // Selects the first remaining customer, or null when the store is empty, which loads
            // that customer into the intake form and recomputes the chart through
            // OnSelectedCustomerChanged.
            SelectedCustomer = AppServices.CustomerStore.Customers.FirstOrDefault();
            RefreshCustomers();
            BatchStatus = AppStrings.Get("common.deleted");
        }
    }

    /// <summary>
    /// The next twelve grids receive the results of the first reading batch, in the order of its
    /// screen array.
    /// </summary>
    [ObservableProperty]
    private ScreenGridViewModel _originChart;

    [ObservableProperty]
    private ScreenGridViewModel _voidchyuChart;

    [ObservableProperty]
    private ScreenGridViewModel _derivedChart;

    [ObservableProperty]
    private ScreenGridViewModel _fateChart;

    [ObservableProperty]
    private ScreenGridViewModel _comboChart;

    [ObservableProperty]
    private ScreenGridViewModel _elementChart;

    [ObservableProperty]
    private ScreenGridViewModel _yearyWealthChart;

    [ObservableProperty]
    private ScreenGridViewModel _yearyHealthChart;

    [ObservableProperty]
    private ScreenGridViewModel _yearyRelationshipChart;

    [ObservableProperty]
    private ScreenGridViewModel _yearyCareerChart;

    [ObservableProperty]
    private ScreenGridViewModel _yearyTaiunChart;

    [ObservableProperty]
    private ScreenGridViewModel _yearyFullChart;

    /// <summary>
    /// The Time grids receive the second batch; that list has Yeary in sixth place and no Voidchyu,
    /// so the indexes here do not match the first group.
    /// </summary>
    [ObservableProperty]
    private ScreenGridViewModel _timeOriginChart;

    [ObservableProperty]
    private ScreenGridViewModel _timeDerivedChart;

    [ObservableProperty]
    private ScreenGridViewModel _timeFateChart;

    [ObservableProperty]
    private ScreenGridViewModel _timeComboChart;

    [ObservableProperty]
    private ScreenGridViewModel _timeElementChart;

    [ObservableProperty]
    private ScreenGridViewModel _timeYearyChart;

    [ObservableProperty]
    private ScreenGridViewModel _timeYearyWealthChart;

    [ObservableProperty]
    private ScreenGridViewModel _timeYearyHealthChart;

    [ObservableProperty]
    private ScreenGridViewModel _timeYearyRelationshipChart;

    [ObservableProperty]
    private ScreenGridViewModel _timeYearyCareerChart;

    [ObservableProperty]
    private ScreenGridViewModel _timeYearyTaiunChart;

    [ObservableProperty]
    private ScreenGridViewModel _timeYearyFullChart;

    /// <summary>
    /// The Wealth grids receive the third batch strictly by position, so WealthOriginChart holds
    /// the DayCoupleWealth result and WealthYearyFullChart holds MonthlyFullReading.
    /// </summary>
    [ObservableProperty]
    private ScreenGridViewModel _wealthOriginChart;

    [ObservableProperty]
    private ScreenGridViewModel _wealthVoidchyuChart;

    [ObservableProperty]
    private ScreenGridViewModel _wealthDerivedChart;

    [ObservableProperty]
    private ScreenGridViewModel _wealthFateChart;

    [ObservableProperty]
    private ScreenGridViewModel _wealthComboChart;

    [ObservableProperty]
    private ScreenGridViewModel _wealthElementChart;

    [ObservableProperty]
    private ScreenGridViewModel _wealthYearyWealthChart;

    [ObservableProperty]
    private ScreenGridViewModel _wealthYearyHealthChart;

    [ObservableProperty]
    private ScreenGridViewModel _wealthYearyRelationshipChart;

    [ObservableProperty]
    private ScreenGridViewModel _wealthYearyCareerChart;

    [ObservableProperty]
    private ScreenGridViewModel _wealthYearyTaiunChart;

    [ObservableProperty]
    private ScreenGridViewModel _wealthYearyFullChart;

    /// <summary>
    /// Selects which first-batch grid the read pager follows, from 0 to 11; values outside that
    /// range make the pager report page 0.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CurrentCountText))]
    private int _readScreen;

    /// <summary>
    /// Summary values copied from Chart.Results at the end of a reading run.
    /// </summary>
    [ObservableProperty]
    private string? _resultSummary;

    [ObservableProperty]
    private string? _resultDominantElement;

    [ObservableProperty]
    private string? _resultLesserElement;

    [ObservableProperty]
    private string? _resultStrengthScore;

    [ObservableProperty]
    private string? _resultSeasonIndex;

    [RelayCommand]
    private void Navigate(AppScreen screen)
    {
        SelectedScreen = screen;
    }

    [RelayCommand]
    private void SaveUserRuleSet()
    {
        // Normalizes the rule set before it is applied, then clears cached tables before
        // recomputing; recomputing first would build the chart from the cached values of the old
        // rules.
        AppServices.UserRuleSet = UserRuleSetFromSnapshot.Normalize(AppServices.UserRuleSet);
        UserRuleSetFromSnapshot.ApplyToCurrentTablesAndClearCaches();
        RecomputeChart();
        // The status lists the void map as hour–minute, followed by the number of persona rules
        // and of hour-branch day lookups.
        UserRuleSetStatus = AppStrings.Format("rule.user.saved",
            AppServices.UserRuleSet.VoidMap.Hour + "–" + AppServices.UserRuleSet.VoidMap.Minute,
            AppServices.UserRuleSet.PersonaRules.Count,
            AppServices.UserRuleSet.DoubleTriad.DayLookupByHourBranch.Count);
        OnPropertyChanged(nameof(UserVoidDisplay));
    }

    [RelayCommand]
    private void ConvertOldToGregorian()
    {
        // Input is trimmed and may be null; all three fields must parse as integers before any
        // conversion is tried.
        var okYear = int.TryParse(OldCalInputYear?.Trim(), out var y);
        var okMonth = int.TryParse(OldCalInputMonth?.Trim(), out var m);
        var okDay = int.TryParse(OldCalInputDay?.Trim(), out var d);
        if (!okYear || !okMonth || !okDay)
        {
            // A field that failed to parse shows as 0 in this message, because TryParse sets its
            // out value to zero on failure.
            OldCalConvertStatus = AppStrings.Format("old.invalid_numeric", y, m, d);
            return;
        }
        try
        {
            var result = OldCalendarConverter.ConvertToGregorian(y, m, d, OldCalInputIsLeap);
            if (!result.Success)
            {
                // Prefers the converter's own reason and falls back to a generic localized message
                // when none is given.
                OldCalConvertStatus = result.ErrorReason ?? AppStrings.Format("old.convert_failed", y, m, d);
                return;
            }
            // Formats with the invariant culture so the date text is the same whatever the
            // machine's regional settings.
            BirthOldCalendarText = result.GregorianDate.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
            // Setting the intake date already recomputes when the text changes; the explicit
            // RecomputeChart below covers a converted date that equals the current text.
            IntakeBirthDateText = BirthOldCalendarText;
            OldCalConvertStatus = $"✅ 旧暦 {y}/{m}/{d} → 新暦 {BirthOldCalendarText}";
            RecomputeChart();
        }
        catch (Exception ex) when (ex is InvalidOperationException or ArgumentOutOfRangeException or ArgumentException)
        {
            OldCalConvertStatus = AppStrings.Format("old.convert_error", ex.Message);
        }
    }

    /// <summary>
    /// Resets the form to fixed defaults; each assignment fires its own recompute, and clearing the
    /// selection last runs ApplyCustomerToIntake with null.
    /// </summary>
    [RelayCommand]
    private void StartNewCustomerEntry()
    {
        // Clearing the editing ID makes the next CreateCustomer generate a fresh ID instead of
        // overwriting a record.
        IntakeEditingWorkId = "";
        IntakeDisplayName = "";
        IntakeBirthDateText = "2000-01-01";
        IntakeBirthTimeText = "12:00";
        IntakeGenderText = "female";
        IntakeBirthPlace = "";
        SelectedCustomer = null;
    }


    [RelayCommand]
    private void CreateCustomer()
    {
        // A blank name stops the save silently, with no status message.
        if (string.IsNullOrWhiteSpace(IntakeDisplayName))
        {
            return;
        }
        // The existing record supplies fields the intake form does not edit, such as notes and
        // contact details, so they survive an update.
        var existing = string.IsNullOrWhiteSpace(IntakeEditingWorkId)
            ? null
            : AppServices.CustomerStore.GetById(IntakeEditingWorkId);

        // When normalization gives an empty ID, a new one is built from the first eight hex digits
        // of a GUID; the "N" format has 32 digits and no hyphens.
        var id = FortuneWorkFileId.NormalizeUserWorkId(IntakeEditingWorkId);
        if (string.IsNullOrEmpty(id))
        {
            id = FortuneWorkFileId.NewTallyUserWorkId(Guid.NewGuid().ToString("N").AsSpan(0, 8));
        }

        var birthPlaceRaw = IntakeBirthPlace?.Trim() ?? "";
        // The resolver returns longitude, latitude and time zone even for a blank or unknown
        // place.
        var (lon, lat, timeZone) = BirthPlaceLocationResolver.ResolveWithFallback(birthPlaceRaw);
        // A record already in the Operator context keeps it, compared case-insensitively; any
        // other record takes the context loaded from the work file.
        var consultCtx = string.Equals(existing?.ConsultationContext, WorkContext.Operator, StringComparison.OrdinalIgnoreCase)
            ? WorkContext.Operator
            : WorkFileContextResolver.LoadWorkFileConsultationContext();
        var customer = new CustomerRecord
        {
            Id = id,
            DisplayName = IntakeDisplayName.Trim(),
            BirthDateText = IntakeBirthDateText?.Trim() ?? "1990-01-01",
            BirthTimeText = IntakeBirthTimeText?.Trim() ?? "12:00",
            Gender = string.Equals(IntakeGenderText, "male", StringComparison.OrdinalIgnoreCase) ? Gender.Male : Gender.Female,
            BirthPlace = birthPlaceRaw,
            TimeZoneId = timeZone,
            Longitude = lon,
            Latitude = lat,
            Notes = existing?.Notes ?? "",
            ConsultationContext = consultCtx,
            CustomerType = consultCtx == WorkContext.Operator ? ShichuWorkFileTally.CustomerType : existing?.CustomerType ?? "",
            WorkFileLinkId = existing?.WorkFileLinkId ?? "",
            ContactPerson = existing?.ContactPerson ?? "",
            ContactEmail = existing?.ContactEmail ?? "",
            MarriedFlag = existing?.MarriedFlag ?? "",
            CareerCategory = existing?.CareerCategory ?? "",
        };

        AppServices.CustomerStore.Upsert(customer);
        // Re-reading from the store makes the selection the stored instance; the selection change
        // reloads it into the form and recomputes.
        SelectedCustomer = AppServices.CustomerStore.GetById(customer.Id);
        RefreshCustomers();
        WorkCatalogStatus = AppStrings.Format("common.yaml_saved_name", customer.DisplayName);
        // Only a text that is a whole integer is copied into the old-calendar year input.
        if (int.TryParse(BirthOldCalendarText?.Trim(), out var oldCalYear))
        {
            OldCalInputYear = oldCalYear.ToString();
        }
    }

    [RelayCommand]
    private async Task ExecuteReadingAsync()
    {
        // The order of this array fixes which result index each grid below receives.
        var readingScreens = new[]
        {
            ReadingScreenKind.Origin,
            ReadingScreenKind.Voidchyu,
            ReadingScreenKind.Derived,
            ReadingScreenKind.Fate,
            ReadingScreenKind.Combo,
            ReadingScreenKind.ElementBalance,
            ReadingScreenKind.YearlyWealth,
            ReadingScreenKind.YearlyHealth,
            ReadingScreenKind.YearlyRelationship,
            ReadingScreenKind.YearlyCareer,
            ReadingScreenKind.YearlyTaiun,
            ReadingScreenKind.YearlyFullReading,
        };
        // Both selectors are reset before the run and set to their final values once all batches
        // have finished.
        ReadScreen = 0;
        WealthScreen = 0;
        IsPreviewBusy = true;

        // The watchdog runs for the whole reading, and the finally block stops it and clears the
        // busy flag even when a batch throws.
        ScreenReadExecutor.Watchdog.Start();
        try
        {
            // The shared pillar lines are cleared at the start of every run.
            _sharedPillarLines = null;
            var persona = PersonaAttributeResolver.Resolve(Chart);
            var tallyEpoch = Shii.ConsultationVoidEpoch.FromChart(Chart);
            // One screen view model collects the pages of all three batches in run order,
            // thirty-six pages when every batch returns twelve results.
            var screenVm = new DummyScreenViewModel();
            screenVm.SetPersonaAttributes(persona);
            screenVm.SetTallyEpoch(tallyEpoch);
            var buildResults = await ScreenReadExecutor.RunOrderedAsync(readingScreens, kind =>
            {
                // Only this first batch appends its results to LastReadingEvidence; the time and
                // monthly batches do not add to it.
                var result = ReadingInterpretationEngine.BuildScreenResult(Chart, kind, persona, tallyEpoch);
                screenVm.AddPageFromResult(result);
                AppServices.LastReadingEvidence = L4Evidence.Append(AppServices.LastReadingEvidence, result);
                return Task.FromResult<object?>(result);
            }, ScreenReadExecutor.DefaultScreenTimeout);

            // Results are read by index, so the screen array and these assignments must stay in
            // step; an item that is not a ReadingScreenResult reaches ToScreenGrid as null.
            OriginChart = ToScreenGrid(buildResults[0] as ReadingScreenResult);
            VoidchyuChart = ToScreenGrid(buildResults[1] as ReadingScreenResult);
            DerivedChart = ToScreenGrid(buildResults[2] as ReadingScreenResult);
            FateChart = ToScreenGrid(buildResults[3] as ReadingScreenResult);
            ComboChart = ToScreenGrid(buildResults[4] as ReadingScreenResult);
            ElementChart = ToScreenGrid(buildResults[5] as ReadingScreenResult);
            YearyWealthChart = ToScreenGrid(buildResults[6] as ReadingScreenResult);
            YearyHealthChart = ToScreenGrid(buildResults[7] as ReadingScreenResult);
            YearyRelationshipChart = ToScreenGrid(buildResults[8] as ReadingScreenResult);
            YearyCareerChart = ToScreenGrid(buildResults[9] as ReadingScreenResult);
            YearyTaiunChart = ToScreenGrid(buildResults[10] as ReadingScreenResult);
            YearyFullChart = ToScreenGrid(buildResults[11] as ReadingScreenResult);

            var timeScreens = new[]
            {
                ReadingScreenKind.Origin,
                ReadingScreenKind.Derived,
                ReadingScreenKind.Fate,
                ReadingScreenKind.Combo,
                ReadingScreenKind.ElementBalance,
                ReadingScreenKind.Yeary,
                ReadingScreenKind.YearlyWealth,
                ReadingScreenKind.YearlyHealth,
                ReadingScreenKind.YearlyRelationship,
                ReadingScreenKind.YearlyCareer,
                ReadingScreenKind.YearlyTaiun,
                ReadingScreenKind.YearlyFullReading,
            };
            var timeResults = await ScreenReadExecutor.RunOrderedAsync(timeScreens, kind =>
            {
                // The time readings are built from the birth date and time alone, not from the
                // rest of the chart.
                var result = TimeBarChartScreenResultBuilder.Build(Chart.BirthDateTime, kind);
                screenVm.AddPageFromResult(result);
                return Task.FromResult<object?>(result);
            }, ScreenReadExecutor.DefaultScreenTimeout);

            TimeOriginChart = ToScreenGrid(timeResults[0] as ReadingScreenResult);
            TimeDerivedChart = ToScreenGrid(timeResults[1] as ReadingScreenResult);
            TimeFateChart = ToScreenGrid(timeResults[2] as ReadingScreenResult);
            TimeComboChart = ToScreenGrid(timeResults[3] as ReadingScreenResult);
            TimeElementChart = ToScreenGrid(timeResults[4] as ReadingScreenResult);
            TimeYearyChart = ToScreenGrid(timeResults[5] as ReadingScreenResult);
            TimeYearyWealthChart = ToScreenGrid(timeResults[6] as ReadingScreenResult);
            TimeYearyHealthChart = ToScreenGrid(timeResults[7] as ReadingScreenResult);
            TimeYearyRelationshipChart = ToScreenGrid(timeResults[8] as ReadingScreenResult);
            TimeYearyCareerChart = ToScreenGrid(timeResults[9] as ReadingScreenResult);
            TimeYearyTaiunChart = ToScreenGrid(timeResults[10] as ReadingScreenResult);
            TimeYearyFullChart = ToScreenGrid(timeResults[11] as ReadingScreenResult);

            var wealthScreens = new[]
            {
                ReadingScreenKind.DayCoupleWealth,
                ReadingScreenKind.DayCoupleVoidArrival,
                ReadingScreenKind.DayCoupleDerivedLuck,
                ReadingScreenKind.DayCoupleDestiny,
                ReadingScreenKind.DayCoupleComboStar,
                ReadingScreenKind.MonthlyActionGuide,
                ReadingScreenKind.MonthlyWealth,
                ReadingScreenKind.MonthlyHealth,
                ReadingScreenKind.MonthlyRelationship,
                ReadingScreenKind.MonthlyCareer,
                ReadingScreenKind.MonthlyTaiun,
                ReadingScreenKind.MonthlyFullReading,
            };
            var wealthResults = await ScreenReadExecutor.RunOrderedAsync(wealthScreens, kind =>
            {
                var result = MonthlyReadingScreenBuilder.Build(Chart, kind);
                screenVm.AddPageFromResult(result);
                return Task.FromResult<object?>(result);
            }, ScreenReadExecutor.DefaultScreenTimeout);

            WealthOriginChart = ToScreenGrid(wealthResults[0] as ReadingScreenResult);
            WealthVoidchyuChart = ToScreenGrid(wealthResults[1] as ReadingScreenResult);
            WealthDerivedChart = ToScreenGrid(wealthResults[2] as ReadingScreenResult);
            WealthFateChart = ToScreenGrid(wealthResults[3] as ReadingScreenResult);
            WealthComboChart = ToScreenGrid(wealthResults[4] as ReadingScreenResult);
            WealthElementChart = ToScreenGrid(wealthResults[5] as ReadingScreenResult);
            WealthYearyWealthChart = ToScreenGrid(wealthResults[6] as ReadingScreenResult);
            WealthYearyHealthChart = ToScreenGrid(wealthResults[7] as ReadingScreenResult);
            WealthYearyRelationshipChart = ToScreenGrid(wealthResults[8] as ReadingScreenResult);
            WealthYearyCareerChart = ToScreenGrid(wealthResults[9] as ReadingScreenResult);
            WealthYearyTaiunChart = ToScreenGrid(wealthResults[10] as ReadingScreenResult);
            WealthYearyFullChart = ToScreenGrid(wealthResults[11] as ReadingScreenResult);

            // These summary values come from the chart itself, not from the screen results built
            // above.
            ResultSummary = Chart.Results.Summary;

            ResultDominantElement =
                FiveElementsFormat.Kanji(Chart.Results.DominantElement);

            ResultLesserElement =
                FiveElementsFormat.Kanji(Chart.Results.WeakestElement);

            // OverallStrength is shown with a percent sign appended.
            ResultStrengthScore =
                $"{Chart.Results.OverallStrength}%";

            // Formatted with one decimal place in the invariant culture, so 3.14159 shows as "3.1"
            // with a point, never a comma.
            ResultSeasonIndex =
                Chart.Results.SeasonIndex.ToString("F1", CultureInfo.InvariantCulture);

            // Records the reading time on the current customer, saves it and refreshes the list so
            // the new timestamp shows.
            if (AppServices.CurrentCustomer is not null)
            {
                AppServices.CurrentCustomer.LastReadAtUtc = DateTime.UtcNow;
                AppServices.CustomerStore.Upsert(AppServices.CurrentCustomer);
                RefreshCustomers();
            }

            // The pack keeps this chart, and all stale flags are cleared because the readings now
            // match it.
            MonthlyReadingPack.LastChart = Chart;
            MonthlyReadingPack.IsChartStale = false;
            ThemeLifeMap.IsChartStale = false;
            ThemeWealth.IsChartStale = false;
            ThemeHealth.IsChartStale = false;
            ThemeRelationship.IsChartStale = false;
            ThemeCareer.IsChartStale = false;
            // The count is the sum of the three result arrays, 36 when each batch returns twelve.
            PreviewStatus = AppStrings.Format("preview.done", buildResults.Length + timeResults.Length + wealthResults.Length);

            // Switches to the reading screen and points the selectors at the third read grid and
            // the fourth wealth grid.
            SelectedScreen = AppScreen.OriginRead;
            ReadScreen = 2;
            WealthScreen = 3;

            // Each pager has twelve pages starting at 0; its callback reads ReadScreen when it is
            // called, not when it is built, so changing ReadScreen later changes which grid it
            // follows. The grid's page is clamped to 0–11, so a page of 15 is reported as 11.
            readPager = new ChartPageNavigator(12, 0, () =>
            {
                return ReadScreen switch
                {
                    0 => Math.Clamp(OriginChart.Page, 0, 11),
                    1 => Math.Clamp(VoidchyuChart.Page, 0, 11),
                    2 => Math.Clamp(DerivedChart.Page, 0, 11),
                    3 => Math.Clamp(FateChart.Page, 0, 11),
                    4 => Math.Clamp(ComboChart.Page, 0, 11),
                    5 => Math.Clamp(ElementChart.Page, 0, 11),
                    6 => Math.Clamp(YearyWealthChart.Page, 0, 11),
                    7 => Math.Clamp(YearyHealthChart.Page, 0, 11),
                    8 => Math.Clamp(YearyRelationshipChart.Page, 0, 11),
                    9 => Math.Clamp(YearyCareerChart.Page, 0, 11),
                    10 => Math.Clamp(YearyTaiunChart.Page, 0, 11),
                    11 => Math.Clamp(YearyFullChart.Page, 0, 11),
                    _ => 0,
                };
            });
            // The time pager always follows TimeOriginChart, whatever the other selectors hold.
            timeReadPager = new ChartPageNavigator(12, 0, () => Math.Clamp(TimeOriginChart.Page, 0, 11));
            wealthReadPager = new ChartPageNavigator(12, 0, () => WealthScreen switch
            {
                0 => Math.Clamp(WealthOriginChart.Page, 0, 11),
                1 => Math.Clamp(WealthVoidchyuChart.Page, 0, 11),
                2 => Math.Clamp(WealthDerivedChart.Page, 0, 11),
                3 => Math.Clamp(WealthFateChart.Page, 0, 11),
                4 => Math.Clamp(WealthComboChart.Page, 0, 11),
                5 => Math.Clamp(WealthElementChart.Page, 0, 11),
                6 => Math.Clamp(WealthYearyWealthChart.Page, 0, 11),
                7 => Math.Clamp(WealthYearyHealthChart.Page, 0, 11),
                8 => Math.Clamp(WealthYearyRelationshipChart.Page, 0, 11),
                9 => Math.Clamp(WealthYearyCareerChart.Page, 0, 11),
                10 => Math.Clamp(WealthYearyTaiunChart.Page, 0, 11),
                11 => Math.Clamp(WealthYearyFullChart.Page, 0, 11),
                _ => 0,
            });
            // The wealth pager opens at the basic reading page instead of page 0.
            wealthReadPager.GoToPage(WealthBasicReadingPageIndex);
        }
        finally
        {
            ScreenReadExecutor.Watchdog.Stop();
            IsPreviewBusy = false;
        }
    }
}
