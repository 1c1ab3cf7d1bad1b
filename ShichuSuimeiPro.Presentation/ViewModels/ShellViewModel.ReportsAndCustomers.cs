/*
 * Turns a computed four-pillars chart into flat report rows and backs the shell's customer, group,
 * calendar and export commands. The static Build…ReportLines methods read only the chart they are
 * given and return ReadingLineDto rows, one row per detail. LoadCustomers fills Customers and then
 * RebuildGroupMembers, which the group-compatibility command reads for its selection. Every
 * command checks its input first and reports failure through a status property instead of
 * throwing. The two exports also check the edition and write under the user's Documents folder.
 */
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using FortuneKit.Application.Customers;
using FortuneKit.Application.Operations;
using FortuneKit.Application.Practice;
using FortuneKit.Domain;
using FortuneKit.Presentation;
using FortuneKit.Presentation.ViewModels;
using ShichuSuimeiPro.Application.Operations;
using ShichuSuimeiPro.Core.Domain;
using ShichuSuimeiPro.Core.Services;
using ShichuSuimeiPro.Presentation.Models;
using ShichuSuimeiPro.Text;
using ShichuSuimeiPro.Text.Library;
using ShichuSuimeiPro.Presentation.Navigation;

namespace ShichuSuimeiPro.Presentation.ViewModels;

/// <summary>
/// UI state and commands for the four-pillars app. It delegates all chart math to the application
/// layer so the desktop shell stays replaceable.
/// </summary>
public partial class ShellViewModel : FortuneShellViewModelBase
{
    /// <summary>
    /// Builds the lifetime report rows: for each luck cycle its overview, interpretation, void,
    /// nayin, climate, interactions, domain tendencies and the annual fortunes within it.
    /// </summary>
    public static IReadOnlyList<ReadingLineDto> BuildLifetimeReportLines(ChartResult chart, IShichuCalculationEngine engine)
    {
        // The void label is read once and reused in each cycle's void row and in the note of each
        // annual row.
        var lines = new List<ReadingLineDto>();
        var voidLabel = chart.Profile.VoidLabel;

        // The loop keeps an index rather than using foreach so the same position can be looked up
        // in FortuneInteractions.LuckRows.
        for (var index = 0; index < chart.LuckCycles.Count; index++)
        {
            var cycle = chart.LuckCycles[index];
            // Every row of a cycle shares this label. For StartAge 3 and EndAge 12 it is "3-12歳",
            // and the domain rows below add "｜" and a domain to it.
            var range = $"{cycle.StartAge}-{cycle.EndAge}歳";
            // The ten-god group is the key for the luck, work and love tables and for the wealth
            // prefix check.
            var group = Sexagenary.TenGodGroup(cycle.StemTenGod);
            var element = Sexagenary.StemElement(cycle.Pillar.Stem);
            // The void flag picks both the label and the sentence of the 大運期空亡 row below.
            var isVoid = Sexagenary.IsVoidBranch(chart.VoidBranches, cycle.Pillar.Branch);

            lines.Add(new ReadingLineDto("大運総覧", range,
                $"{cycle.StartYear}年　{cycle.Pillar.Kanji}", $"{cycle.StemTenGod}・{cycle.TwelveStage}"));
            // The group text and the twelve-stage text are joined. A missing key in either table
            // adds an empty string, so the row is always added even if its body is partly or fully
            // empty.
            lines.Add(new ReadingLineDto("大運期解説", range,
                $"{cycle.Pillar.Kanji}（{cycle.StemTenGod}・{cycle.TwelveStage}）",
                ReadingMaster.LuckByGroup.GetValueOrDefault(group, "")
                + ReadingMaster.TwelveStage.GetValueOrDefault(cycle.TwelveStage, "")));
            // Deep-reading rows appear only when the premium library is enabled. Each lookup can
            // return null on its own, so a cycle may get both, one or neither of the two rows.
            if (PremiumReadingLibrary.Enabled)
            {
                var luckTenGod = PremiumReadingLibrary.FindLuckDecadeTenGod(cycle.StemTenGod);
                if (luckTenGod is not null)
                {
                    lines.Add(new ReadingLineDto("大運期十神深読み", range, luckTenGod.Title, luckTenGod.Body));
                }

                var luckStage = PremiumReadingLibrary.FindLuckDecadeStage(cycle.TwelveStage);
                if (luckStage is not null)
                {
                    lines.Add(new ReadingLineDto("大運期十二運深読み", range, luckStage.Title, luckStage.Body));
                }
            }

            lines.Add(new ReadingLineDto("大運期空亡", range,
                isVoid ? voidLabel : "該当なし",
                isVoid
                    ? $"この期の{cycle.Pillar.Branch}は生年月日から算出した{voidLabel}にあたるため、新規の拡大よりも基盤の整理・見直しに向く10年です。"
                    : $"この期の{cycle.Pillar.Branch}は{voidLabel}に該当しません。"));

            // The nayin comes from the pillar's sexagenary index, and its element is compared with
            // the day stem's element to choose the note.
            var nayinName = Sexagenary.NayinName(cycle.Pillar.Index);
            var nayinElement = Sexagenary.NayinElement(cycle.Pillar.Index);
            var dayElement = Sexagenary.StemElement(chart.DayPillar.Pillar.Stem);
            var nayinRelation = Sexagenary.ElementRelation(nayinElement, dayElement);
            lines.Add(new ReadingLineDto("大運期納音", range,
                nayinName + "（" + nayinElement + "）",
                NayinRelationNote(nayinRelation, nayinElement, dayElement, chart.DayPillar.Pillar.Stem)));

            // The quality label depends on each cycle's branch. The detail sentence uses only the
            // chart-wide climate verdicts, so its text is the same for every cycle.
            var quality = ClimateAnalyzer.PeriodQuality(cycle.Pillar.Branch, chart.Climate);
            lines.Add(new ReadingLineDto("大運期調候", range, quality,
                $"命式の調候（寒暖燥湿）は{chart.Climate.WarmColdVerdict}・{chart.Climate.DryWetVerdict}で、必要な五行は{chart.Climate.NeededElement}です。"));

            // LuckRows is matched to cycles by position. If it is shorter than LuckCycles, the
            // later cycles get no 作用 row instead of an out-of-range error.
            if (index < chart.FortuneInteractions.LuckRows.Count)
            {
                var interaction = chart.FortuneInteractions.LuckRows[index];
                // Relations are joined with "・". An empty list gives the fixed "nothing notable"
                // sentence instead.
                var summary = interaction.Relations.Count > 0
                    ? string.Join("・", interaction.Relations) + "が命式との間に成立します。"
                    : "命式との大きな合冲は目立ちません。";
                lines.Add(new ReadingLineDto("大運期作用", range, interaction.Headline, interaction.Quality + "。" + summary));
            }

            lines.Add(new ReadingLineDto("大運期分野傾向", range + "｜仕事", ReadingMaster.GroupWork.GetValueOrDefault(group, ""), ""));
            lines.Add(new ReadingLineDto("大運期分野傾向", range + "｜恋愛", ReadingMaster.GroupLove.GetValueOrDefault(group, ""), ""));
            // When the cycle stem's element equals the unfavorable element, the advice is for that
            // element and carries a warning prefix. Otherwise it is the advice for the primary
            // favorable element.
            lines.Add(new ReadingLineDto("大運期分野傾向", range + "｜健康",
                element == chart.Yojin.UnfavorableElement
                    ? "忌神" + element + "が巡る時期のため、" + ReadingMaster.ElementHealthAdvice.GetValueOrDefault(element, "")
                    : ReadingMaster.ElementHealthAdvice.GetValueOrDefault(chart.Yojin.PrimaryElement, ""),
                ""));
            // The wealth body is always ElementWealth of the primary element. The 財 and 食傷 groups
            // only add a prefix in front of it.
            lines.Add(new ReadingLineDto("大運期分野傾向", range + "｜金運",
                group is "財" or "食傷"
                    ? group + "が巡り、" + ReadingMaster.ElementWealth.GetValueOrDefault(chart.Yojin.PrimaryElement, "")
                    : ReadingMaster.ElementWealth.GetValueOrDefault(chart.Yojin.PrimaryElement, ""),
                ""));

            // The year count includes both end ages. StartAge 3 and EndAge 12 ask for 10 annual
            // fortunes starting at StartYear.
            foreach (var annual in engine.BuildAnnualFortuneRange(chart, cycle.StartYear, cycle.EndAge - cycle.StartAge + 1))
            {
                // The age is formatted with the invariant culture so the label does not change
                // with the machine's locale.
                lines.Add(new ReadingLineDto("大運期年運", annual.Age.ToString(CultureInfo.InvariantCulture),
                    $"{annual.Year}年　{annual.Pillar.Kanji}",
                    $"{annual.StemTenGod}・{annual.TwelveStage}" + (annual.IsVoidYear ? "・" + voidLabel : "")));
            }
        }

        return lines;
    }

    /// <summary>
    /// The default arm covers the day-stem-overcomes-nayin case, and also any relation string not
    /// matched above.
    /// </summary>
    private static string NayinRelationNote(string relation, string nayinElement, string dayElement, string dayStem)
    {
        var day = $"日主（{dayStem}・{dayElement}）";
        return relation switch
        {
            "比和" => $"納音の{nayinElement}は{day}と同じ気で、日主の持ち味がそのまま重なりやすい時期とされます。",
            "相生・生じる" => $"納音の{nayinElement}が{day}を生じる関係（相生）で、周囲からの助けや学びを受け取りやすい時期とされます。",
            "相生・生じられる" => $"{day}が納音の{nayinElement}を生じる関係（相生）で、日主の力を外へ向けて発揮しやすい時期とされます。",
            "相剋・剋す" => $"納音の{nayinElement}が{day}を剋す関係（相剋）で、責任や課題と向き合う場面が増えやすい時期とされます。",
            _ => $"{day}が納音の{nayinElement}を剋す関係（相剋）で、日主から働きかけて成果を形にしやすい時期とされます。",
        };
    }

    /// <summary>
    /// Clearing first means a failure below leaves an empty list rather than stale customers.
    /// </summary>
    private void LoadCustomers()
    {
        Customers.Clear();
        try
        {
            // Store setup and search are awaited synchronously on the calling thread.
            // Initialization runs before the search, which uses empty text, a limit of 100 and an
            // offset of 0.
            _initializeCustomerStore.ExecuteAsync().GetAwaiter().GetResult();
            foreach (var item in _searchCustomers.ExecuteAsync(new CustomerSearchQuery("", 100, 0)).GetAwaiter().GetResult())
            {
                // A blank last theme is shown as 未実行.
                Customers.Add(new CustomerListItem(item.CustomerId, item.DisplayName, item.Kana, item.BirthDate, item.BirthTime, GenderLabel(item.Gender), string.IsNullOrWhiteSpace(item.LastReadingTheme) ? "未実行" : item.LastReadingTheme, item.BirthPlace));
            }
        }
        catch
        {
            // Loading customers must not fail when the customer store is unavailable.
        }

        // Sample customers are added only when nothing was loaded and the process was started with
        // at least one command-line argument.
        if (Customers.Count == 0 && IsDiagnosticLaunch())
        {
            foreach (var sample in SampleCustomers())
            {
                Customers.Add(sample);
            }
        }

        // The group picker is rebuilt after every load so it always mirrors the current roster.
        RebuildGroupMembers();
    }

    /// <summary>Rebuilds the multi-select list from the customer roster, keeping prior selection.</summary>
    private void RebuildGroupMembers()
    {
        // Selected ids are captured with ordinal comparison before the list is cleared. A selected
        // customer who is no longer in the roster is dropped from the selection.
        var selected = GroupMembers.Where(m => m.IsSelected)
                                   .Select(m => m.Customer.CustomerId)
                                   .ToHashSet(StringComparer.Ordinal);
        GroupMembers.Clear();
        foreach (var customer in Customers)
        {
            GroupMembers.Add(new SelectableMember(customer) { IsSelected = selected.Contains(customer.CustomerId) });
        }
    }

    /// <summary>Computes the synastry web for the members selected in the group dialog.</summary>
    [RelayCommand]
    private void ComputeGroupCompatibility()
    {
        // With fewer than two members only the summary changes, and the previous pairs stay on
        // screen.
        var selected = GroupMembers.Where(m => m.IsSelected).Select(m => m.Customer).ToList();
        if (selected.Count < 2)
        {
            GroupSummary = "メンバーを2名以上選んでください。";
            return;
        }

        try
        {
            var result = GroupCompatibilityAnalyzer.Analyze(selected
                .Select(customer =>
                {
                    // The gender label is mapped back to the enum, and any label other than 男 or 女
                    // becomes Unknown. Birth place is passed as empty and the last argument as
                    // null.
                    var profile = new BirthProfile(
                        customer.DisplayName,
                        customer.BirthDate,
                        customer.BirthTime,
                        customer.GenderLabel == "男" ? Gender.Male : customer.GenderLabel == "女" ? Gender.Female : Gender.Unknown,
                        "",
                        null);
                    // Each member gets a full reading under the current rule set with a fixed
                    // compatibility theme. One failing member aborts the whole group, and the
                    // catch below reports it.
                    var report = _executeReading.Execute(profile, SelectedRuleSetId, "相性鑑定");
                    return (customer.DisplayName, report.Chart);
                })
                .ToList());

            // Pairs are replaced only after Analyze succeeds, so a failed run keeps the last
            // result.
            GroupPairs.Clear();
            foreach (var pair in result.Pairs)
            {
                GroupPairs.Add(pair);
            }

            // GroupEdges is notified by hand after GroupPairs is refilled, so its bindings re-read
            // it with the new pairs.
            OnPropertyChanged(nameof(GroupEdges));
            GroupSummary = result.Summary;
            StatusMessage = $"{selected.Count} 名のグループ相性を計算しました。";
        }
        catch (Exception ex)
        {
            GroupSummary = "計算でエラーが発生しました: " + ex.Message;
        }
    }

    private static bool IsDiagnosticLaunch()
    {
        // Any argument at all counts, because the check only compares the argument count with 1.
        return Environment.GetCommandLineArgs().Length > 1;
    }

    private static IEnumerable<CustomerListItem> SampleCustomers()
    {
        // The samples have fixed ids C-001 to C-008 and empty birth places.
        return
        [
            new CustomerListItem("C-001", "佐藤 太郎", "サトウ タロウ", new DateOnly(1985, 6, 15), new TimeOnly(10, 30), "男", "総合鑑定", ""),
            new CustomerListItem("C-002", "鈴木 花子", "スズキ ハナコ", new DateOnly(1987, 9, 22), new TimeOnly(9, 15), "女", "結婚鑑定", ""),
            new CustomerListItem("C-003", "田中 美咲", "タナカ ミサキ", new DateOnly(1990, 2, 3), new TimeOnly(22, 40), "女", "仕事鑑定", ""),
            new CustomerListItem("C-004", "山本 健", "ヤマモト ケン", new DateOnly(1978, 11, 22), new TimeOnly(3, 5), "男", "総合鑑定", ""),
            new CustomerListItem("C-005", "高橋 優子", "タカハシ ユウコ", new DateOnly(1992, 4, 10), new TimeOnly(14, 20), "女", "年運鑑定", ""),
            new CustomerListItem("C-006", "伊藤 隆", "イトウ タカシ", new DateOnly(1972, 8, 30), new TimeOnly(6, 50), "男", "仕事鑑定", ""),
            new CustomerListItem("C-007", "小林 美智子", "コバヤシ ミチコ", new DateOnly(1965, 3, 25), new TimeOnly(17, 35), "女", "家族鑑定", ""),
            new CustomerListItem("C-008", "中村 駿", "ナカムラ シュン", new DateOnly(2000, 7, 7), new TimeOnly(12, 0), "男", "未実行", ""),
        ];
    }

    private void ApplyCustomerToIntake(CustomerListItem? customer)
    {
        // A null selection leaves the intake fields untouched.
        if (customer is null)
        {
            return;
        }

        IntakeDisplayName = customer.DisplayName;
        // The slash date pattern is the same as the first pattern TryParseDate accepts.
        IntakeBirthDateText = customer.BirthDate.ToString("yyyy/MM/dd", CultureInfo.InvariantCulture);
        // A customer without a birth time gets an empty time field.
        IntakeBirthTimeText = customer.BirthTime?.ToString("HH:mm") ?? "";
        IntakeGenderText = customer.GenderLabel;
        IntakeBirthPlace = customer.BirthPlace;
    }

    private static string GenderLabel(Gender gender)
    {
        return gender switch
        {
            Gender.Male => "男",
            Gender.Female => "女",
            _ => "不明",
        };
    }

    private static bool TryParseDate(string text, out DateOnly date)
    {
        // Both padded and unpadded month and day are accepted, with slash or hyphen separators.
        // For example, "1990-2-3" matches "yyyy-M-d".
        string[] formats = ["yyyy/MM/dd", "yyyy/M/d", "yyyy-MM-dd", "yyyy-M-d"];
        // Parsing uses the invariant culture and trims whitespace first. Any other layout returns
        // false.
        return DateOnly.TryParseExact(text.Trim(), formats, CultureInfo.InvariantCulture, DateTimeStyles.None, out date);
    }

    /// <summary>
    /// True for the premium edition.
    /// </summary>
    public bool IsPremiumEdition => AppEdition.IsPremium;

    /// <summary>
    /// Expands the kubou guide into one reading row per relation: the customer's own void, its
    /// position in the chart, and each current/upcoming luck and annual cycle.
    /// </summary>
    public static IReadOnlyList<ReadingLineDto> BuildKubouFullGuideReportLines(ChartResult chart)
    {
        var lines = new List<ReadingLineDto>();
        var guide = chart.VoidFortuneGuide;
        var application = chart.VoidApplication;

        // The first two rows always appear, even when the chart has no void positions.
        lines.Add(new ReadingLineDto("空亡ガイド概要", "ご本人の空亡",
            guide.VoidBranches + guide.VoidLabel,
            guide.GroupReading));
        // An empty position list is shown as 命式になし rather than an empty string.
        lines.Add(new ReadingLineDto("空亡ガイド概要", "命式内の該当と解空",
            application.VoidPositions.Count == 0 ? "命式になし" : string.Join("・", application.VoidPositions),
            application.Summary));

        // Each luck hit gets its own row, whether it is void or not, so the table lists every
        // checked cycle.
        foreach (var hit in guide.DayunHits)
        {
            lines.Add(new ReadingLineDto("空亡ガイド大運", hit.Label, hit.Kanji,
                hit.IsVoid ? guide.VoidLabel + "に該当" : "該当なし"));
        }

        foreach (var hit in guide.AnnualHits)
        {
            lines.Add(new ReadingLineDto("空亡ガイド年運", hit.Label, hit.Kanji,
                hit.IsVoid ? guide.VoidLabel + "に該当" : "該当なし"));
        }

        // When there are no double-void years, one placeholder row keeps the section visible.
        if (guide.DoubleVoidYears.Count == 0)
        {
            lines.Add(new ReadingLineDto("空亡ガイド二重空亡", "該当なし", "—",
                "現在の大運と向こう2年の年運のうち、両方の支が" + guide.VoidLabel + "に該当する年はありません。"));
        }
        else
        {
            foreach (var hit in guide.DoubleVoidYears)
            {
                lines.Add(new ReadingLineDto("空亡ガイド二重空亡", hit.Label, hit.Kanji,
                    "大運・年運の両方の支が" + guide.VoidLabel + "に該当します。"));
            }
        }

        return lines;
    }

    /// <summary>
    /// Builds one row per position, pairing the life-stage row with the matching 六親 entry.
    /// </summary>
    public static IReadOnlyList<ReadingLineDto> BuildDomainReadingReportLines(ChartResult chart)
    {
        var lines = new List<ReadingLineDto>();
        var positions = chart.LifeStages.Rows;
        var relatives = chart.Rokushin.Entries;
        // Rows are paired by index up to the shorter list. Any extra entries in the longer list
        // get no row.
        var count = Math.Min(positions.Count, relatives.Count);

        for (var i = 0; i < count; i++)
        {
            var position = positions[i];
            var relative = relatives[i];
            // The two readings are joined with a single space into one body.
            lines.Add(new ReadingLineDto("領域リーディング", position.Position + "｜" + relative.Relative,
                $"{position.Kanji}（{position.TenGod}・{position.TwelveStage}）",
                position.Reading + " " + relative.Reading));
        }

        return lines;
    }

    [RelayCommand]
    private void ExportOfficeText(string format)
    {
        // In a non-premium edition the command returns without setting any status.
        if (!IsPremiumEdition) { return; }
        // A chart and a non-blank preview are both required before exporting.
        if (LastChart is null || string.IsNullOrWhiteSpace(PreviewText))
        {
            OfficeTextExportStatus = "テキスト/RTF書き出しは鑑定実行後に行えます。";
            return;
        }

        // A stale chart blocks the export, so the output never describes inputs that have since
        // changed.
        if (IsChartStale)
        {
            OfficeTextExportStatus = ChartStaleExportBlockedMessage;
            return;
        }

        try
        {
            // Only "rtf", in any letter case, selects RTF. Any other format string, including
            // null, exports plain text.
            var isRtf = string.Equals(format, "rtf", StringComparison.OrdinalIgnoreCase);
            var outputDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "ShichuSuimeiPro", "Exports");
            // CreateDirectory also succeeds when the folder already exists.
            Directory.CreateDirectory(outputDir);
            var request = new TextReportExportRequest(
                LastChart.Input.DisplayName,
                ReadingTheme,
                SelectedRuleSetName,
                ReadingEditorText ?? PreviewText ?? "",
                BuildReportLines(LastChart, MonthlyFortunes),
                outputDir,
                isRtf ? TextReportFormat.Rtf : TextReportFormat.Text,
                CurrentProfile());
            var result = _textReportExporter.Export(request);
            OfficeTextExportStatus = result.Message + "\n" + result.OutputPath;
            StatusMessage = result.Message;
        }
        catch (Exception ex)
        {
            OfficeTextExportStatus = "書き出しに失敗しました: " + ex.Message;
        }
    }

    public ObservableCollection<PerpetualCalendarDayRow> CalendarDays { get; } = [];

    [RelayCommand]
    private void RefreshPerpetualCalendar()
    {
        // The grid is cleared before validation, so a rejected input or a failure leaves it empty.
        CalendarDays.Clear();
        if (!AppEdition.IsPremium)
        {
            CalendarStatus = "干支万年暦はプロプレミアム版限定の機能です。";
            return;
        }

        // A year must parse as an integer from 1900 through 2100 inclusive.
        if (!int.TryParse(CalendarYearText, out var year) || year < 1900 || year > 2100)
        {
            CalendarStatus = "年は1900〜2100の範囲で入力してください。";
            return;
        }

        if (!int.TryParse(CalendarMonthText, out var month) || month < 1 || month > 12)
        {
            CalendarStatus = "月は1〜12の範囲で入力してください。";
            return;
        }

        try
        {
            // LastChart is passed along with the date, and the builder's IsVoidDay flags are shown
            // as the ● mark below.
            var model = PerpetualCalendarBuilder.ForMonth(_solarTerms, year, month, LastChart);
            // The array is indexed by DayOfWeek, whose Sunday is 0, so 日 must stay first.
            var weekNames = new[] { "日", "月", "火", "水", "木", "金", "土" };
            foreach (var day in model.Days)
            {
                // The solar-term label comes first and the void mark follows it after "／". A void
                // day with no label shows only "●".
                var note = day.SetsuLabel ?? "";
                if (day.IsVoidDay)
                {
                    note = string.IsNullOrEmpty(note) ? "●" : note + "／●";
                }

                CalendarDays.Add(new PerpetualCalendarDayRow(
                    day.Date.ToString("M/d"),
                    weekNames[(int)day.Date.DayOfWeek],
                    day.DayPillar.Kanji,
                    day.MonthPillar.Kanji,
                    day.YearPillar.Kanji,
                    note,
                    day.IsVoidDay));
            }

            CalendarStatus = $"{year}年{month}月の干支万年暦を表示しています（{model.Days.Count}日分）。";
        }
        catch (Exception ex)
        {
            CalendarStatus = "表示に失敗しました: " + ex.Message;
        }
    }

    [RelayCommand]
    private void ExportAppointmentsIcs()
    {
        if (!IsPremiumEdition) { return; }
        // Unlike TryParseDate, this parse uses the current culture's rules, so accepted layouts
        // depend on the machine's locale.
        if (!DateOnly.TryParse(IcsFromDateText, out var from))
        {
            IcsExportStatus = "開始日は yyyy/MM/dd 形式で入力してください。";
            return;
        }

        // A missing, non-numeric or zero-or-negative day count falls back to 31 days without any
        // message.
        if (!int.TryParse(IcsDaysText, out var days) || days < 1)
        {
            days = 31;
        }

        try
        {
            var outputDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "ShichuSuimeiPro", "Exports");
            Directory.CreateDirectory(outputDir);
            // The request carries all current appointments, and the range runs from the start date
            // for the given number of days.
            var result = _icsExporter.Export(new IcsExportRequest(Appointments, from, days, outputDir));
            IcsExportStatus = result.Message + "\n" + result.OutputPath;
            StatusMessage = result.Message;
        }
        catch (Exception ex)
        {
            IcsExportStatus = "書き出しに失敗しました: " + ex.Message;
        }
    }
}
