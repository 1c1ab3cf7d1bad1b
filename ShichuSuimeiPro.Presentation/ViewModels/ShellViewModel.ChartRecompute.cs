/*
 * Drives the shell's chart-dependent screens. RecomputeChart turns the intake fields into a birth
 * profile through BuildBirthProfileFromIntake, then runs the reading and the rule-set comparison,
 * and only then publishes the new chart to LastChart, the preview and editor text, the comparison
 * rows and the cockpit panels. A failed parse or calculation keeps the previous chart on screen
 * but marks it stale, and the mail-draft and JSON-export commands refuse to run while that flag is
 * set. Derived displays are cleared only when the subject key changes, so re-running the same
 * subject keeps them. The other commands read LastChart or call application services, and they
 * report outcomes through status text instead of throwing.
 */
using System;
using System.Collections.ObjectModel;
using ShichuSuimeiPro.Presentation.Models;
using ShichuSuimeiPro.Presentation.Navigation;
using ShichuSuimeiPro.Core.Services;
using ShichuSuimeiPro.Text;
using FortuneKit.Domain;
using FortuneKit.Presentation.ViewModels;
using FortuneKit.Application.Customers;
using FortuneKit.Application.Practice;
using FortuneKit.Application.Operations;
using ShichuSuimeiPro.Application.Readings;
using ShichuSuimeiPro.Application.Batch;
using ShichuSuimeiPro.Core.Domain;
using CommunityToolkit.Mvvm.Input;
using System.IO;
using Environment = System.Environment;
using FortuneKit.Presentation;

namespace ShichuSuimeiPro.Presentation.ViewModels;

  public partial class ShellViewModel : FortuneShellViewModelBase
    {
        /// <summary>
        /// Fills the long-term annual table from the current chart, starting at the chart's annual
        /// base year. A year count that cannot be parsed, or is zero or negative, falls back to 30.
        /// For example, "abc" or "0" asks the engine for 30 years.
        /// </summary>
        [RelayCommand]
        private void BuildLongTermAnnuals()
        {
            // The table is cleared first, so when there is no chart it is left empty rather than
            // showing rows from an earlier subject.
            LongTermAnnuals.Clear();
            if (LastChart is null) { LongTermStatus = "先に鑑定を実行してください。"; return; }
            if (!int.TryParse(LongTermYears, out var years) || years < 1) years = 30;
            var baseYear = LastChart.AnnualBaseYear;
            // For a void year, the row's note is replaced by the profile's void label plus the
            // year suffix.
            foreach (var row in _engine.BuildAnnualFortuneRange(LastChart, baseYear, years))
                LongTermAnnuals.Add(new LongTermAnnualRow($"{row.Year}年", $"{row.Age}歳", row.Pillar.Kanji, row.StemTenGod, row.TwelveStage, row.IsVoidYear ? $"{LastChart.Profile.VoidLabel}年" : row.Note));
            // The count is the number of rows actually added, so it reflects what the engine
            // returned rather than the number of years requested.
            LongTermStatus = $"{baseYear}年から{LongTermAnnuals.Count}年分の年運を表示しています。";
        }
        /// <summary>
        /// Holds the rows of the latest batch run; each RunBatch replaces them all.
        /// </summary>
        public ObservableCollection<BatchReadingRow> BatchRows { get; } = new();
        /// <summary>
        /// Runs a CSV batch reading under the selected rule set. Surrounding whitespace and double
        /// quotes are stripped from the path, so a path pasted inside quotes still resolves. A
        /// missing file or any exception from the batch service leaves the table empty and reports
        /// the problem in BatchStatus.
        /// </summary>
        [RelayCommand]
        private void RunBatch()
        {
            BatchRows.Clear();
            var path = BatchCsvPath.Trim().Trim('"');
            if (!System.IO.File.Exists(path)) { BatchStatus = "CSVファイルが見つかりません。"; return; }
            try
            {
                var result = _batchReading.Execute(path, SelectedRuleSetId);
                foreach (var row in result.Rows) BatchRows.Add(row);
                // The summary uses the totals and output path from the result, not a count of
                // BatchRows.
                BatchStatus = $"{result.Total}件中 成功{result.Success}・失敗{result.Failed}。結果CSV: {result.OutputCsvPath}";
            }
            catch (Exception ex) { BatchStatus = "一括鑑定に失敗しました: " + ex.Message; }
        }
        /// <summary>
        /// Filled by LoadReadingHistoryAsync, which passes an empty string and a limit of 100 to
        /// the session-listing service.
        /// </summary>
        public ObservableCollection<ReadingSessionDto> ReadingHistory { get; } = new();
        /// <summary>
        /// Clears the history before the await, so the list is empty while loading and stays empty
        /// if the service throws. The error text goes to the status line instead.
        /// </summary>
        [RelayCommand]
        private async Task LoadReadingHistoryAsync()
        {
            ReadingHistory.Clear();
            try
            {
                foreach (var row in await _listReadingSessions.ExecuteAsync("", 100))
                    ReadingHistory.Add(row);
                ReadingHistoryStatus = ReadingHistory.Count == 0 ? "鑑定履歴はまだありません。" : $"最近の鑑定履歴 {ReadingHistory.Count} 件を表示しています。";
            }
            catch (Exception ex) { ReadingHistoryStatus = "履歴の読み込みに失敗しました: " + ex.Message; }
        }
        /// <summary>
        /// Initializes the practice store, then loads appointments with a limit of 50 and refreshes
        /// revenue, blocking on each async call in turn. Any exception is swallowed so that these
        /// features never stop the rest of the shell. In that case Appointments may be left cleared
        /// or only partly filled.
        /// </summary>
        private void LoadPractice()
        {
            try
            {
                _initializePractice.ExecuteAsync().GetAwaiter().GetResult();
                Appointments.Clear();
                foreach (var a in _listAppointments.ExecuteAsync(50).GetAwaiter().GetResult())
                    Appointments.Add(a);
                RefreshRevenue();
            }
            catch
            {
                // 予約・売上はDB未接続でも他機能を妨げない
            }
        }
        /// <summary>
        /// Builds the one-line revenue summary and the monthly rows, passing 12 to the monthly
        /// service. Any failure replaces the summary with the unavailable message. If the failure
        /// happens after the clear, MonthlyRevenue is left empty or partly filled.
        /// </summary>
        private void RefreshRevenue()
        {
            try
            {
                var summary = _getRevenue.ExecuteAsync().GetAwaiter().GetResult();
                // Amounts use the N0 format with no decimals, so 123456.7 is shown rounded as
                // 123,457 under a culture that groups digits with commas.
                RevenueSummaryText = $"今月 {summary.MonthCount} 件 / 今月売上 {summary.MonthRevenue:N0} 円　｜　通算 {summary.TotalCount} 件 / {summary.TotalRevenue:N0} 円　｜　今後の予約 {summary.UpcomingCount} 件";
                MonthlyRevenue.Clear();
                foreach (var row in _getMonthlyRevenue.ExecuteAsync(12).GetAwaiter().GetResult())
                    MonthlyRevenue.Add(row);
            }
            catch
            {
                RevenueSummaryText = "売上集計は利用できません（DB未接続）。";
            }
        }
        /// <summary>
        /// Finds dates whose day pillar matches the query within a year range typed as "from-to".
        /// The separator can be a hyphen, a wave dash or an en dash.
        /// </summary>
        [RelayCommand]
        private void LookupSexagenary()
        {
            KanjiResults.Clear();
            var parts = KanjiRange.Split(new[] { '-', '〜', '–' });
            // A start that is missing or cannot be parsed defaults to ten years before the current
            // year. An end that is missing or cannot be parsed defaults to the start plus 30, so
            // "1990" alone searches 1990 to 2020.
            int from = parts.Length > 0 && int.TryParse(parts[0].Trim(), out var f) ? f : DateTime.Now.Year - 10;
            int to = parts.Length > 1 && int.TryParse(parts[1].Trim(), out var t) ? t : from + 30;
            // Reversed bounds are swapped, so "2000-1990" searches 1990 to 2000.
            if (to < from) (from, to) = (to, from);
            foreach (var m in SexagenaryLookup.FindDayPillarDates(KanjiQuery.Trim(), from, to))
                KanjiResults.Add(m);
            StatusMessage = KanjiResults.Count == 0
                ? $"「{KanjiQuery}」に一致する日が範囲内に見つかりませんでした。"
                : $"「{KanjiQuery}」の日柱は {from}〜{to} 年で {KanjiResults.Count} 日見つかりました。";
        }
        /// <summary>
        /// Builds a plain-text client e-mail from the chart, the theme, the first four non-blank
        /// lines of PreviewText and the optional practitioner signature. No draft is built without
        /// a chart, or while the chart is stale, because the text would then describe input that
        /// failed to recompute.
        /// </summary>
        [RelayCommand]
        private void GenerateMailDraft()
        {
            if (LastChart is null)
            {
                MailDraftText = "鑑定実行後に下書きを生成できます。";
                return;
            }
            if (IsChartStale)
            {
                MailDraftText = ChartStaleExportBlockedMessage;
                return;
            }
            var name = LastChart.Input.DisplayName;
            // A blank brand name falls back to the generic default title.
            var brand = string.IsNullOrWhiteSpace(BrandName) ? "四柱推命 鑑定" : BrandName;
            // The practitioner name and contact each add a line only when non-blank, so an empty
            // signature leaves no stray blank lines.
            MailDraftText =
                $"{name} 様\n\n" +
                $"この度は{brand}をご利用いただきありがとうございます。\n" +
                $"ご依頼の鑑定（テーマ: {ReadingTheme}）の結果をお送りします。\n\n" +
                $"■ 命式の骨格\n" +
                $"日干 {LastChart.DayStem}・{LastChart.Strength.Label}・{LastChart.Structure.Name}\n" +
                $"用神 {LastChart.Yojin.PrimaryElement}（喜神 {LastChart.Yojin.FavorableElement} / 忌神 {LastChart.Yojin.UnfavorableElement}）\n\n" +
                $"■ 所見の要約\n{FirstLines(PreviewText, 4)}\n\n" +
                $"詳しい鑑定書（PDF）を添付しております。ご不明点はお気軽にご返信ください。\n\n" +
                $"{(string.IsNullOrWhiteSpace(PractitionerName) ? "" : PractitionerName + "\n")}" +
                $"{(string.IsNullOrWhiteSpace(PractitionerContact) ? "" : PractitionerContact + "\n")}";
            StatusMessage = "鑑定書メールの下書きを生成しました（本文をコピーしてご利用ください）。";
        }
        /// <summary>
        /// Writes the current chart as indented JSON into an Exports folder under the user's
        /// Documents, creating the folder if needed. Export is blocked with no chart or a stale
        /// chart, so a file never shows results from input that failed to recompute.
        /// </summary>
        [RelayCommand]
        private void ExportChartJson()
        {
            if (LastChart is null)
            {
                JsonExportStatus = "鑑定実行後にエクスポートできます。";
                return;
            }
            if (IsChartStale)
            {
                JsonExportStatus = ChartStaleExportBlockedMessage;
                return;
            }
            try
            {
                var dir = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments),
                    "ShichuSuimeiPro", "Exports");
                Directory.CreateDirectory(dir);
                // Characters that are invalid in file names split the display name, and the pieces
                // are joined with underscores. For example, "A/B" becomes "A_B".
                var safeName = string.Join("_", LastChart.Input.DisplayName.Split(Path.GetInvalidFileNameChars()));
                // The timestamp has one-second resolution. Two exports for the same name within
                // one second therefore target the same file, and WriteAllText overwrites the
                // earlier one.
                var file = Path.Combine(dir, $"{safeName}_{DateTime.Now:yyyyMMdd_HHmmss}.json");
                // An anonymous object fixes the JSON shape, with property names taken from member
                // names. An unknown birth time, or a missing Meikyu or Shinkyu, is written as
                // null.
                var export = new
                {
                    LastChart.Input.DisplayName,
                    BirthDate = LastChart.Input.BirthDate.ToString("yyyy-MM-dd"),
                    BirthTime = LastChart.Input.BirthTime?.ToString("HH:mm"),
                    Gender = LastChart.Input.Gender.ToString(),
                    RuleSet = SelectedRuleSetName,
                    Pillars = LastChart.Pillars.Select(p => new { p.Position, p.Pillar.Kanji, p.SelectedHiddenStem, p.StemTenGod, p.TwelveStage }),
                    Void = LastChart.VoidBranches,
                    Label = LastChart.Strength.Label,
                    Structure = LastChart.Structure.Name,
                    Yojin = LastChart.Yojin.PrimaryElement,
                    Auxiliary = new { Meikyu = LastChart.Auxiliary.Meikyu?.Kanji, Taigen = LastChart.Auxiliary.Taigen.Kanji, Taisoku = LastChart.Auxiliary.Taisoku.Kanji, Shinkyu = LastChart.Auxiliary.Shinkyu?.Kanji },
                    Nayin = LastChart.PillarNayin.Select(n => new { n.Position, n.Kanji, n.Name, n.Element }),
                    Elements = LastChart.ElementScores
                };
                File.WriteAllText(file, System.Text.Json.JsonSerializer.Serialize(export, new System.Text.Json.JsonSerializerOptions { WriteIndented = true }));
                JsonExportStatus = $"JSONを書き出しました:\n{file}";
                StatusMessage = "命式JSONをエクスポートしました。";
            }
            catch (Exception ex)
            {
                JsonExportStatus = "エクスポートに失敗しました: " + ex.Message;
            }
        }
        /// <summary>
        /// Normalizes CRLF to LF, drops whitespace-only lines and keeps up to the requested count.
        /// For example, "a\r\n\r\nb\nc" with 2 gives "a\nb". Null or blank text returns a
        /// placeholder instead.
        /// </summary>
        private static string FirstLines(string text, int lines)
        {
            if (string.IsNullOrWhiteSpace(text)) return "（鑑定文は未生成です）";
            var split = text.Replace("\r\n", "\n").Split('\n');
            return string.Join("\n", split.Where(l => l.Trim().Length > 0).Take(lines));
        }
        /// <summary>
        /// Recomputes the chart from the intake fields. A validation failure or any exception marks
        /// the chart stale and leaves LastChart and the earlier results in place. In trial mode the
        /// out-of-range message is shown as it stands; every other validation error is replaced by
        /// the generic stale-input message.
        /// </summary>
        public void RecomputeChart()
        {
            var profile = BuildBirthProfileFromIntake(out var validationError);
            if (profile is null)
            {
                MarkChartStale(IsTrial && validationError == FortuneKit.Licensing.TrialInputPolicy.OutOfRangeMessage
                    ? validationError
                    : ChartStaleInputMessage);
                return;
            }

            try
            {
                var result = _executeReading.Execute(profile, SelectedRuleSetId, ReadingTheme);
                // Both service calls finish before any state changes, so an exception from either
                // one leaves every field exactly as it was.
                var ruleSetRows = _executeReading.CompareAllRuleSets(profile).ToList();
                // The key covers the name, birth data, place, longitude and rule set but not the
                // theme. Changing only the theme therefore keeps the derived displays.
                ResetSubjectDependentState(MakeSubjectKey(profile, SelectedRuleSetId));
                MonthlyFortunes = result.MonthlyFortunes;
                LastChart = result.Chart;
                Learning.Load(result.Chart);
                PreviewText = ApplyTrialTextCap(result.Text.DraftText);
                var subjectKey = MakeReadingSubjectKey(profile, SelectedRuleSetId, ReadingTheme);
                // The delivery editor is overwritten only when it is empty or when the subject,
                // now including the theme, has changed. Edits made for the same subject survive a
                // recompute, while changing just the theme replaces the text.
                if (string.IsNullOrEmpty(ReadingEditorText) || subjectKey != _readingSubjectKey)
                    ReadingEditorText = ApplyTrialTextCap(result.Text.DeliveryText);
                _readingSubjectKey = subjectKey;
                UpdateBirthOldCalendar(result.Chart.Input.BirthDate);
                RuleSetComparisonRows.Clear();
                foreach (var row in ruleSetRows)
                    RuleSetComparisonRows.Add(row);
                // Staleness is cleared only after all results are in place. The cockpit is
                // refreshed last, so it sees the new chart and the new editor text.
                ClearChartStale();
                RefreshCockpit();
            }
            catch
            {
                // 入力が極端に歪んでいても前回表示を維持し、案内を表示する。
                MarkChartStale(ChartStaleInputMessage);
            }
        }
        /// <summary>再計算が失敗した状態を表示し、エクスポート抑止（IsChartStale）と状態文を明示する。</summary>
        private void MarkChartStale(string message)
        {
            IsChartStale = true;
            ChartStaleMessage = message;
            StatusMessage = message;
        }
        /// <summary>再計算が成功したら古い命式の表示を解除する。</summary>
        private void ClearChartStale()
        {
            IsChartStale = false;
            ChartStaleMessage = "";
        }
        /// <summary>命式の生成対象を一意に表すキー。</summary>
        private static string MakeSubjectKey(BirthProfile profile, string ruleSetId)
            => $"{profile.DisplayName}|{profile.BirthDate:yyyyMMdd}|{profile.BirthTime}|{profile.Gender}|{profile.BirthPlace}|{profile.LongitudeDegrees}|{ruleSetId}";
        /// <summary>命式が変わった場合、命式に依存する派生表示（相性・日柱判定・メール下書き・長期年運表・PDF下書き）を古い結果ごとクリアする。</summary>
        private void ResetSubjectDependentState(string subjectKey)
        {
            // The key comparison is ordinal. Re-running an identical subject keeps the
            // compatibility result, mail draft, date judgment, long-term table and preview pages;
            // any change in a key field clears them all.
            if (string.Equals(_dependentSubjectKey, subjectKey, StringComparison.Ordinal))
                return;
            _dependentSubjectKey = subjectKey;
            ClearCompatibilityResult();
            MailDraftText = null;
            DateJudgeMark = "";
            DateJudgeResult = "結婚・契約・引っ越しなどの日付を入れて「この日を診断」を押してください。";
            LongTermAnnuals.Clear();
            LongTermStatus = "年数を入れて「長期年運表を作成」を押してください。";
            PreviewPages.Clear();
            PreviewStatus = null;
        }
        /// <summary>
        /// Pushes the current chart to the cockpit, mail pack, presentation and theme panels.
        /// Editor text is preferred over the preview when it is not null, and a missing customer
        /// selection is passed as an empty id.
        /// </summary>
        private void RefreshCockpit()
        {
            LiveCockpit.SetChart(LastChart, SelectedCustomer?.CustomerId ?? "", ReadingEditorText ?? PreviewText);
            MailReadingPack.SetChart(LastChart, SelectedRuleSetId, SelectedCustomer?.CustomerId ?? "");
            Presentation.SetChart(LastChart, ReadingEditorText ?? PreviewText, SelectedCustomer?.CustomerId ?? "");
            ThemeLifeMap.SetChart(LastChart);
            ThemeWealth.SetChart(LastChart);
            ThemeHealth.SetChart(LastChart);
            ThemeRelationship.SetChart(LastChart);
            ThemeCareer.SetChart(LastChart);
        }
        /// <summary>
        /// Leaves presentation mode by switching back to the live cockpit screen.
        /// </summary>
        [RelayCommand]
        private void ExitPresentationMode() => SelectedScreen = AppScreen.LiveCockpit;
        /// <summary>
        /// Uses the same fields as MakeSubjectKey plus the theme. It serves only to decide whether
        /// the delivery editor text is replaced.
        /// </summary>
        private static string MakeReadingSubjectKey(BirthProfile profile, string ruleSetId, string theme)
            => $"{profile.DisplayName}|{profile.BirthDate:yyyyMMdd}|{profile.BirthTime}|{profile.Gender}|{profile.BirthPlace}|{profile.LongitudeDegrees}|{ruleSetId}|{theme}";
        /// <summary>
        /// Parses the intake fields into a birth profile. It returns null with a user-facing
        /// message at the first failing check, in this order: date, trial date policy, then time. A
        /// blank time means unknown and gives a null birth time. "9:05" and "09:05" are accepted,
        /// but "9:5" or a value with seconds is rejected.
        /// </summary>
        public BirthProfile? BuildBirthProfileFromIntake(out string? error)
        {
            error = null;
            if (!TryParseDate(IntakeBirthDateText, out var date))
            {
                error = "生年月日は yyyy/MM/dd 形式で入力してください。";
                return null;
            }
            if (IsTrial && !FortuneKit.Licensing.TrialInputPolicy.IsAllowed(date))
            {
                error = FortuneKit.Licensing.TrialInputPolicy.OutOfRangeMessage;
                return null;
            }
            TimeOnly? time = null;
            if (!string.IsNullOrWhiteSpace(IntakeBirthTimeText))
            {
                if (TimeOnly.TryParseExact(
                    IntakeBirthTimeText.Trim(),
                    ["H:mm", "HH:mm"],
                    System.Globalization.CultureInfo.InvariantCulture,
                    System.Globalization.DateTimeStyles.None,
                    out var parsedTime))
                {
                    time = parsedTime;
                }
                else
                {
                    error = "出生時刻は HH:mm 形式で入力してください（不明の場合は空欄）。";
                    return null;
                }
            }
            // 男 or 男性 maps to Male and 女 or 女性 maps to Female. Anything else, including blank,
            // becomes Unknown.
            var gender = IntakeGenderText.Trim() switch { "男" or "男性" => Gender.Male, "女" or "女性" => Gender.Female, _ => Gender.Unknown };
            // A blank display name becomes the generic client label. The birth place is passed as
            // entered, without trimming.
            return new BirthProfile(string.IsNullOrWhiteSpace(IntakeDisplayName) ? "ご相談者" : IntakeDisplayName.Trim(), date, time, gender, IntakeBirthPlace);
        }
        /// <summary>
        /// Flattens a chart and its monthly fortunes into rows of category, label, value and note
        /// in a fixed order. Pillars and hidden stems come first, then the void, nayin, auxiliary
        /// pillars, relations, shinsatsu, elements and judgments. Luck, annual and monthly fortunes
        /// follow, then interactions, and finally the kaiun, climate, relatives, health, life-stage
        /// and guide sections. The method is static, so it depends only on its arguments.
        /// </summary>
        public static IReadOnlyList<ReadingLineDto> BuildReportLines(ChartResult chart, IReadOnlyList<MonthlyFortuneRow> monthlyFortunes)
        {
            var lines = new List<ReadingLineDto>();
            foreach (var p in chart.Pillars)
            {
                // A pillar with no stem ten-god shows a dash, and a void branch gets the profile's
                // void label appended.
                lines.Add(new ReadingLineDto("命式", p.Position, p.Pillar.Kanji, $"{p.StemTenGod ?? "—"}・{p.TwelveStage}{(p.IsVoidBranch ? $"・{chart.Profile.VoidLabel}" : "")}"));
                lines.Add(new ReadingLineDto("蔵干", $"{p.Position}蔵干", p.SelectedHiddenStem, $"{p.HiddenStemTenGod}（分野: {string.Join("/", p.HiddenStems.Select(h => h.Stem + h.Kind))}）"));
            }
            lines.Add(new ReadingLineDto("命式", chart.Profile.VoidLabel, chart.VoidBranches, "日柱の旬による"));
            foreach (var n in chart.PillarNayin)
                lines.Add(new ReadingLineDto("納音", n.Position, n.Kanji, $"{n.Name}（{n.Element}）"));
            var a = chart.Auxiliary;
            lines.Add(new ReadingLineDto("七柱", "命宮", a.Meikyu?.Kanji ?? "—", a.MeikyuNayin));
            lines.Add(new ReadingLineDto("七柱", "胎元", a.Taigen.Kanji, a.TaigenNayin));
            lines.Add(new ReadingLineDto("七柱", "胎息", a.Taisoku.Kanji, a.TaisokuNayin));
            lines.Add(new ReadingLineDto("七柱", "身宮", a.Shinkyu?.Kanji ?? "—", a.ShinkyuNayin));
            foreach (var r in chart.Relations)
                lines.Add(new ReadingLineDto("干支関係", r.Kind, r.Members, r.Note));
            foreach (var s in chart.Shinsatsu)
                lines.Add(new ReadingLineDto("神殺", s.Name, s.Position, $"{s.Basis}。{s.Meaning}"));
            // Element scores are listed highest first with at most one decimal, so 3.0 prints as
            // "3" and 1.5 as "1.5".
            foreach (var (element, score) in chart.ElementScores.OrderByDescending(kv => kv.Value))
                lines.Add(new ReadingLineDto("五行", element, score.ToString("0.#"), ""));
            lines.Add(new ReadingLineDto("判定", "身強身弱", chart.Strength.Label, chart.Strength.Detail));
            lines.Add(new ReadingLineDto("判定", "格局", chart.Structure.Name, chart.Structure.Basis));
            lines.Add(new ReadingLineDto("判定", "用神", chart.Yojin.PrimaryElement, chart.Yojin.Detail));
            lines.Add(new ReadingLineDto("判定", "喜神/忌神", $"{chart.Yojin.FavorableElement}/{chart.Yojin.UnfavorableElement}", $"調候参考: {chart.Yojin.ChokoStems}"));
            lines.Add(new ReadingLineDto("判定", "通関・病薬", $"病{chart.YojinSupplement.ByoElement}・薬{chart.YojinSupplement.YakuElement}{(chart.YojinSupplement.HasTsukan ? $"・通関{chart.YojinSupplement.TsukanElement}" : "")}", chart.YojinSupplement.ByoyakuNote));
            lines.Add(new ReadingLineDto("判定", "大運", chart.LuckStartNote, chart.TimeAdjustmentNote));
            foreach (var lc in chart.LuckCycles)
                lines.Add(new ReadingLineDto("大運", $"{lc.StartAge}-{lc.EndAge}歳", lc.Pillar.Kanji, $"{lc.StemTenGod}・{lc.TwelveStage} {lc.Note}".Trim()));
            foreach (var ad in chart.AnnualFortunes)
                lines.Add(new ReadingLineDto("年運", $"{ad.Year}年", ad.Pillar.Kanji, $"{ad.StemTenGod}・{ad.TwelveStage} {ad.Note}".Trim()));
            foreach (var md in monthlyFortunes)
                lines.Add(new ReadingLineDto("月運", $"{md.Year}年{md.TermLabel}", md.Pillar.Kanji, $"{md.StemTenGod} {md.Note}".Trim()));
            // Only interaction rows with at least one relation are listed, at most six each for
            // luck cycles and for annual rows.
            foreach (var g in chart.FortuneInteractions.LuckRows.Where(x => x.Relations.Count > 0).Take(6))
                lines.Add(new ReadingLineDto("運勢の作用", $"大運 {g.Label}", g.Kanji, $"{g.Headline}／{string.Join("・", g.Relations)}"));
            foreach (var g in chart.FortuneInteractions.AnnualRows.Where(x => x.Relations.Count > 0).Take(6))
                lines.Add(new ReadingLineDto("運勢の作用", g.Label, g.Kanji, $"{g.Headline}／{string.Join("・", g.Relations)}"));
            var kaiun = chart.Kaiun;
            lines.Add(new ReadingLineDto("開運ナビ", "補う五行", kaiun.Element, kaiun.Basis));
            lines.Add(new ReadingLineDto("開運ナビ", "色・方位・季節", $"{kaiun.Colors}／{kaiun.Direction}／{kaiun.Season}", ""));
            lines.Add(new ReadingLineDto("開運ナビ", "食・行動", kaiun.Foods + "／" + kaiun.Action, ""));
            lines.Add(new ReadingLineDto("開運ナビ", "活きる分野", kaiun.Aptitude, ""));
            // When the needed element is "なし", the note reports balance instead of naming an
            // element to add.
            lines.Add(new ReadingLineDto("調候", "寒暖燥湿", chart.Climate.WarmColdVerdict + "・" + chart.Climate.DryWetVerdict, chart.Climate.NeededElement == "なし" ? "バランス良好" : chart.Climate.NeededElement + "を補う"));
            foreach (var rok in chart.Rokushin.Entries)
                lines.Add(new ReadingLineDto("六親", rok.Relative, rok.Star, rok.Reading));
            foreach (var tg in chart.TenGodBalance.Rows)
                lines.Add(new ReadingLineDto("性格構造", tg.Group, $"{tg.Count}", tg.Trait));
            lines.Add(new ReadingLineDto("健康", "弱りやすい気", chart.Health.WeakElement, chart.Health.WeakOrgan));
            lines.Add(new ReadingLineDto("健康", "養生の軸", $"{chart.Health.StrongElement}に注意", chart.Health.Care));
            foreach (var sf in chart.SeasonalForces.Forces)
                lines.Add(new ReadingLineDto("五行の勢い", sf.Element, sf.State, sf.Note));
            // An empty list of void positions prints as absent from the chart.
            lines.Add(new ReadingLineDto("空亡の応用", "該当柱", chart.VoidApplication.VoidPositions.Count == 0 ? "命式になし" : string.Join("・", chart.VoidApplication.VoidPositions), chart.VoidApplication.IsReleased ? "解空あり" : "解空なし"));
            foreach (var ls in chart.LifeStages.Rows)
                lines.Add(new ReadingLineDto("人生の四季", ls.Stage + "（" + ls.AgeRange + "）", ls.Position + ls.Kanji, $"{ls.TenGod}・{ls.TwelveStage}："+ls.Reading));
            // The full void guide and the domain reading lines are appended after all the fixed
            // sections.
            lines.AddRange(BuildKubouFullGuideReportLines(chart));
            lines.AddRange(BuildDomainReadingReportLines(chart));
            return lines;
        }
    }
