/*
 * Exercises the main window's jobs by setting ShellViewModel properties and running its commands
 * as the window's bindings would, then checking the resulting state, files and stores. xUnit
 * builds a new class instance per test, so each test gets a fresh ShellHost with its own folders,
 * database and license state, removed again by Dispose. Async commands are awaited synchronously
 * with GetAwaiter().GetResult(), so assertions see finished results. Tests that need premium
 * screens or extra rule sets call Activate first, and the last test covers the trial state before
 * and after activation.
 */
using FortuneKit.Application.Customers;
using FortuneKit.Application.Operations;
using FortuneKit.Licensing;
using ShichuSuimeiPro.Application.Operations;
using ShichuSuimeiPro.Application.RuleSets;
using ShichuSuimeiPro.Core.Domain;
using ShichuSuimeiPro.Core.Services;
using ShichuSuimeiPro.Presentation.Models;
using ShichuSuimeiPro.Presentation.Navigation;
using ShichuSuimeiPro.Presentation.ViewModels;

namespace ShichuSuimeiPro.Tests.Presentation;

/// <summary>The eight jobs of the main window, each on a ShellViewModel built as App builds it.</summary>
[Collection("Shell")]
public sealed class ShellViewModelTests : IDisposable
{
    /// <summary>
    /// A new host per test, since xUnit constructs the class once for each test method.
    /// </summary>
    private readonly ShellHost _host = new();

    public void Dispose() => _host.Dispose();

    private ShellViewModel Shell => _host.Shell;

    /// <summary>顧客を1人DBに入れておく（空のDBだと、引数付きで起動したときのサンプル顧客が出るため）。</summary>
    private void SeedCustomer(string name, DateOnly birth, string place = "")
    {
        // Store initialisation runs before the create call on the fresh database.
        _host.Get<InitializeCustomerStoreUseCase>().ExecuteAsync().GetAwaiter().GetResult();
        _host.Get<CreateCustomerUseCase>().ExecuteAsync(new CreateCustomerRequest(name, "", birth, new TimeOnly(9, 0),
            global::FortuneKit.Domain.Gender.Female, place, "")).GetAwaiter().GetResult();
    }

    [Fact]
    public void Intake_ReadingShowsChartTextAndMonths_BadDateIsReported_OldCalendarConverts()
    {
        // Read fills the intake fields and runs the reading synchronously.
        _host.Read("山田 太郎", "1985/06/15", place: "札幌市");

        Assert.Equal("乙丑", Shell.LastChart!.YearPillar.Pillar.Kanji);
        Assert.NotNull(Shell.Presenter);
        Assert.Contains("【", Shell.PreviewText);
        Assert.NotEmpty(Shell.MonthlyFortunes!);
        Assert.Equal(AppScreen.ChartWorkbench, Shell.SelectedScreen);

        var chart = Shell.LastChart;
        // An invalid date marks the chart stale but leaves the last computed chart object in
        // place.
        Shell.IntakeBirthDateText = "1985/13/40";
        Assert.True(Shell.IsChartStale);
        Assert.Same(chart, Shell.LastChart);

        (Shell.OldCalInputYear, Shell.OldCalInputMonth, Shell.OldCalInputDay) = ("1985", "1", "1");
        // Converts the old-calendar year, month and day set above into a Gregorian date written
        // back into the birth-date field. Afterwards the chart is no longer stale.
        Shell.ConvertOldToGregorianCommand.Execute(null);
        Assert.Equal("1985/02/20", Shell.IntakeBirthDateText);
        Assert.False(Shell.IsChartStale);
    }

    /// <summary>製品版の起動：入力欄は空でも、先頭の顧客（空のDBなら引数付き起動のサンプル）で命式ができ、万年暦PDFがそれから書ける。</summary>
    [Fact]
    public void LicensedStart_HasChartAtOnce_CalendarPdfWritesFromIt()
    {
        // Must run before Shell is first touched, so the shell is built already licensed.
        _host.ActivateBeforeStart();

        Assert.False(Shell.IsTrial);
        // With empty intake fields, the first customer is selected and its chart is computed at
        // start.
        Assert.Same(Shell.Customers[0], Shell.SelectedCustomer);
        Assert.Equal(Shell.Customers[0].DisplayName, Shell.LastChart!.Input.DisplayName);
        Assert.NotEmpty(Shell.PreviewText);
        // Built directly rather than resolved from the provider. It takes the shell's current
        // chart and the stored practitioner profile, and writes into Root.
        var result = new ShichuSuimeiPro.Pdf.PerpetualCalendarPdfExporter(_host.Get<ISolarTermProvider>())
            .Export(new PerpetualCalendarPdfRequest(2027, _host.Root, Shell.LastChart, _host.Get<IPractitionerProfileStore>().Load()));
        Assert.True(new FileInfo(result.OutputPath).Length > 0);
    }

    [Fact]
    public void Customers_CreateUpToTrialLimit_SelectFillsIntake_DeleteAsks_HistoryLists()
    {
        SeedCustomer("既存 花子", new DateOnly(1982, 3, 3), "仙台市");
        Assert.Single(Shell.Customers);
        // One seeded customer plus five attempts. Only four creates succeed before the cap of five
        // customers, and the refused attempt leaves a status message naming the limit.
        for (var i = 0; i < 5; i++)
        {
            Shell.StartNewCustomerEntryCommand.Execute(null);
            Shell.IntakeDisplayName = $"顧客{i}";
            Shell.IntakeBirthDateText = $"198{i}/05/0{i + 1}";
            Shell.CreateCustomerCommand.Execute(null);
        }
        Assert.Equal(5, Shell.Customers.Count);
        Assert.Contains("5件まで", Shell.StatusMessage);

        // Selecting a customer copies the name, birth date and place into the intake fields.
        Shell.SelectedCustomer = Shell.Customers.Single(c => c.DisplayName == "既存 花子");
        Assert.Equal(("既存 花子", "1982/03/03", "仙台市"), (Shell.IntakeDisplayName, Shell.IntakeBirthDateText, Shell.IntakeBirthPlace));
        Shell.ExecuteReadingCommand.ExecuteAsync(null).GetAwaiter().GetResult();
        Shell.LoadReadingHistoryCommand.ExecuteAsync(null).GetAwaiter().GetResult();
        Assert.Single(Shell.ReadingHistory);

        // Declining the confirmation leaves the count unchanged and accepting it deletes. Both
        // attempts record the same dialog title.
        _host.Dialogs.Answer = false;
        Shell.DeleteSelectedCustomerCommand.Execute(null);
        Assert.Equal(5, Shell.Customers.Count);
        _host.Dialogs.Answer = true;
        Shell.DeleteSelectedCustomerCommand.Execute(null);
        Assert.Equal(["顧客の削除", "顧客の削除"], _host.Dialogs.Asked);
        // Searches the store directly with an empty term and the first 100 rows, to show the
        // deletion reached the database and not only the list.
        Assert.DoesNotContain(_host.Get<SearchCustomersUseCase>().ExecuteAsync(new CustomerSearchQuery("", 100, 0)).GetAwaiter().GetResult(),
            c => c.DisplayName == "既存 花子");
    }

    [Fact]
    public void RuleSets_SwitchRecomputes_UserRuleSetSaves_ComparisonCoversAll()
    {
        // Activation unlocks the rule sets beyond the standard one, which the comparison and the
        // switch below rely on.
        _host.Activate();
        _host.Read("流派 試験", "1990/02/04", time: "23:30");
        // One comparison row per available rule set.
        Assert.Equal(Shell.RuleSets.Count, Shell.RuleSetComparisonRows.Count);

        // Changing the selected rule set recomputes the chart under that profile.
        Shell.SelectedRuleSetId = Shell.RuleSets.First(r => r.RuleSetId != "STANDARD_JP").RuleSetId;
        Assert.Equal(Shell.SelectedRuleSetId, Shell.LastChart!.Profile.RuleSetId);

        // Converts the enum value to the label the UI binds, then saves it as the user rule set's
        // day boundary.
        Shell.UserDayBoundary = RuleSetAxisLabels.LabelOf(RuleSetAxisLabels.DayBoundary, DayBoundaryMode.LateZiNextDay);
        Shell.SaveUserRuleSetCommand.Execute(null);
        Assert.Equal(DayBoundaryMode.LateZiNextDay, _host.Get<GetUserRuleSetUseCase>().Execute().DayBoundary);
        // Selecting the user-defined set afterwards applies the saved boundary to the recomputed
        // chart.
        Shell.SelectedRuleSetId = "USER_DEFINED";
        Assert.Equal(DayBoundaryMode.LateZiNextDay, Shell.LastChart!.Profile.DayBoundary);
    }

    [Fact]
    public void Compatibility_OneToOneAndGroup()
    {
        // Two seeded customers serve as partners for the one-to-one and group compatibility runs.
        SeedCustomer("相手 一子", new DateOnly(1983, 8, 8));
        SeedCustomer("相手 二子", new DateOnly(1987, 1, 20));
        _host.Activate();
        _host.Read("本人 太郎", "1985/06/15");

        Shell.SelectedCompatibilityCustomerB = Shell.Customers[0];
        Shell.ExecuteCompatibilityCommand.Execute(null);
        Assert.NotEmpty(Shell.LastCompatibility!.Scores);
        Assert.Equal(AppScreen.Compatibility, Shell.SelectedScreen);
        // Writes the PDF into the picked folder, which must then hold exactly one PDF.
        Shell.ExportPdfReportCommand.ExecuteAsync("compatibility").GetAwaiter().GetResult();
        var cover = ShichuSuimeiPro.Tests.Pdf.PdfText.Pages(Directory.GetFiles(_host.Dialogs.Folder, "*.pdf").Single())[0];
        // The cover joins both names, each followed by one honorific, and ends the line there. The
        // next assertion checks the honorific is not doubled.
        Assert.Contains($"本人 太郎様＆{Shell.Customers[0].DisplayName}様\n", cover);
        Assert.DoesNotContain("様 様", cover);

        // Selecting every group member and computing must yield exactly one pair.
        foreach (var member in Shell.GroupMembers) member.IsSelected = true;
        Shell.ComputeGroupCompatibilityCommand.Execute(null);
        Assert.Single(Shell.GroupPairs);
    }

    [Fact]
    public void Exports_PdfAndPreview_TextRtfJson_Polish()
    {
        _host.Activate();
        _host.Read("出力 太郎", "1985/06/15");

        // The summary PDF goes to the picked folder.
        Shell.ExportPdfReportCommand.ExecuteAsync("summary").GetAwaiter().GetResult();
        Assert.Single(Directory.GetFiles(_host.Dialogs.Folder, "*.pdf"));
        // Lower-case id for the theme the report tests select by a mixed-case id. The preview
        // status must then show that theme's display name.
        Shell.SelectedDesignThemeId = "konjo-brass";
        Shell.RefreshPreviewCommand.ExecuteAsync("annual").GetAwaiter().GetResult();
        Assert.NotEmpty(Shell.PreviewPages);
        Assert.Contains("デザイン: 紺青ブラス", Shell.PreviewStatus);

        // RTF and JSON exports go under HOME/Documents, which ShellHost redirected into Root.
        Shell.ExportOfficeTextCommand.Execute("rtf");
        Shell.ExportChartJsonCommand.Execute(null);
        var exports = Path.Combine(_host.Root, "home", "Documents", "ShichuSuimeiPro", "Exports");
        Assert.Single(Directory.GetFiles(exports, "*.rtf"));
        Assert.Single(Directory.GetFiles(exports, "*.json"));

        // The offline fallback registered in ShellHost supplies the sentence checked in the editor
        // text.
        Shell.PolishReadingTextCommand.ExecuteAsync(null).GetAwaiter().GetResult();
        Assert.Contains("本鑑定は四柱推命上の傾向整理としてお読みください。", Shell.ReadingEditorText);
    }

    [Fact]
    public void Practice_AppointmentsRevenueIcs_DayTools_MailDraft_Batch()
    {
        _host.Activate();
        _host.Read("実務 花子", "1985/06/15", gender: "女");

        (Shell.NewAppointmentName, Shell.NewAppointmentDate, Shell.NewAppointmentFee, Shell.NewAppointmentTheme) =
            ("予約 一郎", DateTime.Now.AddDays(3).ToString("yyyy/MM/dd 14:00"), "8000", "総合鑑定");
        // The appointment three days ahead, with fee 8000, must appear in the revenue summary with
        // digit grouping as 8,000.
        Shell.AddAppointmentCommand.Execute(null);
        Assert.Single(Shell.Appointments);
        Assert.Contains("8,000", Shell.RevenueSummaryText);
        Shell.IcsFromDateText = DateTime.Now.ToString("yyyy/MM/dd");
        Shell.ExportAppointmentsIcsCommand.Execute(null);
        // The last line of the ICS status is the written file path, and that file must contain a
        // calendar event.
        Assert.Contains("BEGIN:VEVENT", File.ReadAllText(Shell.IcsExportStatus!.Split('\n')[^1]));

        Shell.AuspiciousMonthText = "2026/2";
        Shell.RefreshAuspiciousDaysCommand.Execute(null);
        // A non-leap February gives 28 days.
        Assert.Equal(28, Shell.AuspiciousDays.Count);
        Shell.DateJudgeText = "2026/07/01";
        Shell.JudgeDateCommand.Execute(null);
        Assert.NotEmpty(Shell.DateJudgeMark);
        (Shell.KanjiQuery, Shell.KanjiRange) = ("甲子", "2000-2000");
        Shell.LookupSexagenaryCommand.Execute(null);
        // The first match for the kanji query within a single-year range must be the expected
        // date.
        Assert.Equal(new DateOnly(2000, 1, 7), Shell.KanjiResults[0].Date);

        Shell.GenerateMailDraftCommand.Execute(null);
        // The draft opens with the reading's name followed by the honorific.
        Assert.StartsWith("実務 花子 様", Shell.MailDraftText);

        var csv = Path.Combine(_host.Root, "batch.csv");
        // A header plus two data rows: the first parses, the second has an unparsable birth date.
        File.WriteAllText(csv, "氏名,生年月日,性別\n一,1980/01/01,男\n二,不正な日付,女\n");
        Shell.BatchCsvPath = csv;
        Shell.RunBatchCommand.Execute(null);
        // Errors come back in row order: empty for the valid row, the format message for the bad
        // one.
        Assert.Equal(["", "生年月日の形式が不正（yyyy/MM/dd）"], Shell.BatchRows.Select(r => r.Error));
    }

    [Fact]
    public void PremiumScreens_LifeMapCockpitMailStudioPresentationCalendarLearning()
    {
        SeedCustomer("常連 様", new DateOnly(1986, 4, 4));
        _host.Activate();
        // Selecting the seeded customer and running the reading gives every premium screen a chart
        // to work from.
        Shell.SelectedCustomer = Shell.Customers[0];
        Shell.ExecuteReadingCommand.ExecuteAsync(null).GetAwaiter().GetResult();

        Shell.ThemeLifeMap.SelectedRangeOption = Shell.ThemeLifeMap.RangeOptions.Single(o => o.Mode == ThemeLifeMapRangeMode.TwentyYears);
        // The twenty-year option gives every theme row twenty cells.
        Assert.All(Shell.ThemeLifeMap.Rows, r => Assert.Equal(20, r.Cells.Count));
        // Cell index i corresponds to AnnualBaseYear + i, so cell 3 is three years after the base
        // year.
        var year = Shell.LastChart!.AnnualBaseYear + 3;
        // Opening a career cell must switch to the career screen with that year's bar selected.
        Shell.ThemeLifeMap.OpenYearCommand.Execute(Shell.ThemeLifeMap.Rows.Single(r => r.Theme == ThemeKind.Career).Cells[3]);
        Assert.Equal((AppScreen.ThemeCareer, year), (Shell.SelectedScreen, Shell.ThemeCareer.SelectedBar!.Year));

        Shell.LiveCockpit.StartTimerCommand.Execute(null);
        // Sleeping just over a second before a manual Tick makes the elapsed label show one
        // second.
        Thread.Sleep(1100);
        Shell.LiveCockpit.Tick();
        Assert.Equal("00:01", Shell.LiveCockpit.ElapsedLabel);
        Shell.LiveCockpit.NoteText = "転職の相談";
        Shell.LiveCockpit.SaveNoteToHistoryCommand.Execute(null);
        Assert.Single(Shell.LiveCockpit.NoteHistory);

        Shell.MailReadingPack.GenerateDraftCommand.Execute(null);
        Assert.NotEmpty(Shell.MailReadingPack.DraftText);
        // The greeting template, placeholder included, is saved to the mail template store and
        // must read back unchanged.
        Shell.MailReadingPack.GreetingTemplate = "{customerName}様、こんにちは。";
        Shell.MailReadingPack.SaveTemplatesCommand.Execute(null);
        Assert.Equal("{customerName}様、こんにちは。", _host.Get<IMailTemplateStore>().Load().Greeting);
        Shell.MailReadingPack.ExportPdfCommand.Execute(null);
        // The last line of Status is the written PDF path. The whole status text is passed as the
        // failure message.
        Assert.True(File.Exists(Shell.MailReadingPack.Status.Split('\n')[^1]), Shell.MailReadingPack.Status);

        // Captures the chapter key at index 1 before the move, then compares it with index 1 of
        // the saved layout.
        var first = Shell.ReportStudio.ActiveChapters[1].Key;
        Shell.ReportStudio.MoveChapterDownCommand.Execute(Shell.ReportStudio.ActiveChapters[1]);
        Shell.ReportStudio.SaveCommand.Execute(null);
        Assert.Equal(first, _host.Get<IReportLayoutStore>().Load()!.StandardChapters[1].Key);

        Shell.Presentation.ShowScriptTabCommand.Execute(null);
        // The script tab is index 1 and holds four chapters.
        Assert.Equal(1, Shell.Presentation.SelectedTabIndex);
        Assert.Equal(4, Shell.Presentation.ScriptChapters.Count);

        (Shell.CalendarYearText, Shell.CalendarMonthText) = ("2024", "2");
        Shell.RefreshPerpetualCalendarCommand.Execute(null);
        // A leap-year February gives 29 calendar days.
        Assert.Equal(29, Shell.CalendarDays.Count);

        Assert.Equal(10, Shell.Learning.Steps.Count);
        // Picking the correct choice for every question must report a full score. The best score
        // saved to the progress file set by ShellHost must equal the question count.
        foreach (var q in Shell.Learning.Questions) q.Choices.First(c => c.IsCorrect).PickCommand.Execute(null);
        Assert.StartsWith("全問正解", Shell.Learning.ResultText);
        Assert.Equal(Shell.Learning.Questions.Count, LearningProgressStore.Load(LearningViewModel.DefaultProgressFilePath!)!.BestScore);
    }

    [Fact]
    public void EditionAndLicence_TrialRestrictsUntilActivated_PremiumScreensOpenAfter()
    {
        // Without activation the premium edition starts in trial: not locked, four screens, and
        // only the standard rule set.
        Assert.True(AppEdition.IsPremium);
        Assert.True(Shell.IsTrial);
        Assert.False(Shell.IsLocked);
        Assert.Equal([AppScreen.IntakeExecution, AppScreen.ChartWorkbench, AppScreen.ReadingTextEditor, AppScreen.Settings],
            Shell.NavItems.Select(n => n.Screen));
        Assert.Equal(["STANDARD_JP"], Shell.RuleSets.Select(r => r.RuleSetId));
        // A birth date one day past the end of the trial window is refused with the out-of-range
        // message.
        Shell.IntakeBirthDateText = TrialInputPolicy.WindowEnd.AddDays(1).ToString("yyyy/MM/dd");
        Assert.Equal(TrialInputPolicy.OutOfRangeMessage, Shell.StatusMessage);
        _host.Read("体験 太郎", "1985/06/15");
        // Exporting in trial mode reports a trial PDF in the status.
        Shell.ExportPdfReportCommand.ExecuteAsync(null).GetAwaiter().GetResult();
        Assert.Contains("体験版", Shell.PdfStatusMessage);

        // An invalid token leaves the shell in trial.
        Shell.ActivationKeyInput = "not-a-token";
        Shell.ActivateCommand.Execute(null);
        Assert.True(Shell.IsTrial);

        // A valid token unlocks the premium screens and the extra rule sets, after which a premium
        // screen can be selected.
        _host.Activate();
        Assert.False(Shell.IsTrial);
        Assert.Contains(Shell.NavItems, n => n.Screen == AppScreen.LiveCockpit);
        Assert.True(Shell.RuleSets.Count > 1);
        Shell.SelectedScreen = AppScreen.LiveCockpit;
        Assert.Equal(AppScreen.LiveCockpit, Shell.SelectedScreen);
    }
}
