/*
 * Implements the commands of the main Four Pillars window on top of FortuneKit's shell base:
 * registering customers, running readings, computing compatibility, previewing and exporting PDFs,
 * AI polishing, booking appointments and judging lucky days. Most commands read the intake fields
 * through BuildBirthProfileFromIntake. A successful reading stores LastChart, and every later
 * feature builds from it. Compatibility instead keeps its own pair of charts for the compatibility
 * report. Two pieces of shared state hold things together: the stale-chart flag blocks preview and
 * export until a fresh reading succeeds, and _readingSubjectKey lets a slow AI polish notice that
 * the subject has changed.
 */
using System.IO;
using CommunityToolkit.Mvvm.Input;
using FortuneKit.Application.Customers;
using FortuneKit.Application.Operations;
using FortuneKit.Domain;
using FortuneKit.Presentation.ViewModels;
using ShichuSuimeiPro.Application.Readings;
using ShichuSuimeiPro.Core.Domain;
using ShichuSuimeiPro.Core.Services;
using ShichuSuimeiPro.Presentation.Models;
using ShichuSuimeiPro.Presentation.Navigation;
using ShichuSuimeiPro.Text;
using System.Collections.ObjectModel;

namespace ShichuSuimeiPro.Presentation.ViewModels;

/// <summary>
/// 四柱推命のメインウィンドウViewModel（FortuneKit.Presentation 基底継承）のコマンド側。
/// 顧客登録・鑑定実行・相性・PDFプレビュー/出力・AI文章仕上げ・予約・吉凶日判定。
/// </summary>
public partial class ShellViewModel : FortuneShellViewModelBase
{
    /// <summary>AIチャット（ローカルLLM）向けの、現在の命式サマリ（鑑定未実行なら案内）。</summary>
    private string CurrentChartSummaryForAi()
    {
        // Returns a fixed guidance sentence instead of a summary while no reading has run.
        // Otherwise it writes a few lines covering the pillars, strength, structure, favourable
        // elements, ten gods, twelve stages, voided pillars and the current luck cycle, and leaves
        // out the hour parts when the hour pillar is null.
        var chart = LastChart;
        if (chart is null) return "まだ鑑定が実行されていません。『鑑定実行』画面で生年月日などを入力して鑑定すると、ここに命式が入ります。";

        var sb = new System.Text.StringBuilder();
        sb.Append($"対象: {chart.Input.DisplayName} 様／四柱: 年{chart.YearPillar.Pillar.Kanji}・月{chart.MonthPillar.Pillar.Kanji}・日{chart.DayPillar.Pillar.Kanji}");
        sb.Append(chart.HourPillar is null ? "（時柱なし）" : "・時" + chart.HourPillar.Pillar.Kanji);
        sb.AppendLine($"／日干: {chart.DayStem}（{Sexagenary.StemElement(chart.DayStem)}）");
        sb.AppendLine($"身強身弱: {chart.Strength.Label}／格局: {chart.Structure.Name}／用神: {chart.Yojin.PrimaryElement}・喜神: {chart.Yojin.FavorableElement}・忌神: {chart.Yojin.UnfavorableElement}／{chart.Profile.VoidLabel}: {chart.VoidBranches}");
        sb.AppendLine($"通変星: 年干{chart.YearPillar.StemTenGod ?? "—"}・月干{chart.MonthPillar.StemTenGod ?? "—"}・時干{chart.HourPillar?.StemTenGod ?? "—"}");
        sb.Append($"十二運: 年{chart.YearPillar.TwelveStage}・月{chart.MonthPillar.TwelveStage}・日{chart.DayPillar.TwelveStage}");
        // AppendLine is used even when there is no hour pillar so that the twelve-stage line
        // started by the Append above is still ended.
        sb.AppendLine(chart.HourPillar is null ? "" : "・時" + chart.HourPillar.TwelveStage);
        // Joins the positions of the pillars whose branch is voided; when none is voided the
        // joined string is empty and "なし" is written instead.
        var voided = string.Join("・", chart.Pillars.Where(p => p.IsVoidBranch).Select(p => p.Position));
        sb.AppendLine($"空亡が当たる柱: {(string.IsNullOrEmpty(voided) ? "なし" : voided)}");
        // The age is a plain difference of years and ignores month and day: birth 1990-12-31 with
        // AnnualBaseYear 2026 gives 36, and the cycle whose StartAge..EndAge range (inclusive at
        // both ends) holds 36 is chosen; if no cycle matches, the line is omitted.
        var age = chart.AnnualBaseYear - chart.Input.BirthDate.Year;
        var cycle = chart.LuckCycles.FirstOrDefault(l => age >= l.StartAge && age <= l.EndAge);
        if (cycle is not null)
            sb.AppendLine($"現在の大運: {cycle.Pillar.Kanji}（{cycle.StartAge}〜{cycle.EndAge}歳・{cycle.StemTenGod}・{cycle.TwelveStage}）");
        return sb.ToString();
    }

    /// <summary>
    /// Builds a one-line topic for social posts from the theme and chart judgements only, with no
    /// customer name; names are handed over separately through SocialPostForbiddenTerms. Returns
    /// null while no reading exists.
    /// </summary>
    protected override string? BuildSocialPostTopicSummary()
    {
        var chart = LastChart;
        if (chart is null) return null;
        var sb = new System.Text.StringBuilder();
        sb.Append($"占術: 四柱推命／鑑定テーマ: {ReadingTheme}");
        sb.Append($"／日干: {chart.DayStem}（{Sexagenary.StemElement(chart.DayStem)}）");
        sb.Append($"／身強身弱: {chart.Strength.Label}／格局: {chart.Structure.Name}");
        sb.Append($"／用神: {chart.Yojin.PrimaryElement}・喜神: {chart.Yojin.FavorableElement}");
        // The void segment is skipped when the profile or its label is missing or blank, so a null
        // Profile does not throw here.
        if (!string.IsNullOrWhiteSpace(chart.Profile?.VoidLabel))
            sb.Append($"／{chart.Profile.VoidLabel}: {chart.VoidBranches}");
        return sb.ToString();
    }

    /// <summary>
    /// A fixed seed list created once per instance; it does not depend on the current chart.
    /// </summary>
    protected override IReadOnlyList<string>? SocialPostHashtagSeeds { get; } =
    [
        "日干いまの星",
        "四柱推命鑑定",
    ];

    protected override IReadOnlyList<string>? SocialPostForbiddenTerms
    {
        get
        {
            // Collects the reading subject's name and the selected customer's name, adding the
            // second only if it differs by exact ordinal match. An empty result becomes null
            // rather than an empty list.
            var terms = new List<string>();
            var nameA = LastChart?.Input.DisplayName;
            if (!string.IsNullOrWhiteSpace(nameA)) terms.Add(nameA);
            var nameB = SelectedCustomer?.DisplayName;
            if (!string.IsNullOrWhiteSpace(nameB) && !terms.Contains(nameB)) terms.Add(nameB);
            return terms.Count > 0 ? terms : null;
        }
    }

    /// <summary>新規顧客の入力を始める（入力欄を空にして鑑定すると、新たな顧客として登録・鑑定できる）。</summary>
    [RelayCommand]
    private void StartNewCustomerEntry()
    {
        // The intake is cleared before the screen switch so that the intake screen opens on blank
        // fields with no customer selected.
        ClearIntakeToNewEntry();
        SelectedScreen = AppScreen.IntakeExecution;
        StatusMessage = "入力欄を空にしました。氏名・生年月日・性別を入力し、「入力内容から顧客登録」を押してください。";
    }

    /// <summary>入力欄と選択顧客、鑑定結果を空にして新規入力モードへ戻す。</summary>
    private void ClearIntakeToNewEntry()
    {
        // The selection is cleared first and RecomputeChart runs last, so the recomputation sees
        // the blank fields. The gender field is reset to "女" rather than left empty.
        SelectedCustomer = null;
        IntakeDisplayName = "";
        IntakeBirthDateText = "";
        IntakeBirthTimeText = "";
        IntakeGenderText = "女";
        IntakeBirthPlace = "";
        RecomputeChart();
    }

    /// <summary>入力内容から顧客を登録する。</summary>
    [RelayCommand]
    private void CreateCustomer()
    {
        // An invalid intake stops here with the builder's error message, before the trial and
        // duplicate checks.
        var profile = BuildBirthProfileFromIntake(out var error);
        if (profile is null) { StatusMessage = error; return; }

        // The trial limit counts entries already in the list: with 5 customers the sixth
        // registration is refused, including entries that were only added locally after a failed
        // save.
        if (IsTrial && Customers.Count >= 5)
        {
            StatusMessage = "体験版では顧客登録は5件までです。ライセンス認証で無制限になります（設定→ライセンス）。";
            return;
        }

        // A duplicate is an exact ordinal name match with the same birth date; birth time is not
        // compared, so two people with the same name and date cannot both be registered.
        var existing = Customers.FirstOrDefault(c =>
            string.Equals(c.DisplayName, profile.DisplayName, StringComparison.Ordinal) &&
            c.BirthDate == profile.BirthDate);
        if (existing is not null)
        {
            SelectedCustomer = existing;
            StatusMessage = $"「{profile.DisplayName}（{profile.BirthDate:yyyy/MM/dd}）」は既に登録済みです。"
                + "別の方を登録するには「新規顧客」を押して入力欄をクリアしてから入力してください。";
            return;
        }

        // The time-based "C-HHmmssfff" id is kept only if saving fails; on success it is replaced
        // with the id returned by the store.
        var item = new CustomerListItem(
            $"C-{DateTime.Now:HHmmssfff}",
            profile.DisplayName,
            "",
            profile.BirthDate,
            profile.BirthTime,
            GenderLabel(profile.Gender),
            "未実行",
            profile.BirthPlace);

        var persistSucceeded = false;
        try
        {
            // Waits synchronously for the save so that the stored CustomerId is in the item before
            // it is inserted and selected.
            var dto = _createCustomer.ExecuteAsync(new CreateCustomerRequest(
                profile.DisplayName,
                "",
                profile.BirthDate,
                profile.BirthTime,
                profile.Gender,
                IntakeBirthPlace,
                ""))
                .GetAwaiter().GetResult();
            item = item with { CustomerId = dto.CustomerId };
            persistSucceeded = true;
        }
        catch (Exception ex)
        {
            // After a failed save the customer is still shown in the list, and this message stays
            // visible because the success message below is written only when persistence
            // succeeded.
            StatusMessage = $"DB保存に失敗したため一覧のみへ追加しました: {ex.Message}";
        }

        // New customers go to the top of the list. The group members are rebuilt from the updated
        // list, and the new entry is selected last.
        Customers.Insert(0, item);
        RebuildGroupMembers();
        SelectedCustomer = item;
        if (persistSucceeded)
        {
            StatusMessage = $"顧客「{profile.DisplayName}」を登録しました（現在{Customers.Count}件）。";
        }
    }

    /// <summary>
    /// Trial mode does not shorten the text; it appends the trial footer. Null or empty text is
    /// returned unchanged, so the result is never a footer on its own.
    /// </summary>
    private string ApplyTrialTextCap(string text)
    {
        if (!IsTrial || string.IsNullOrEmpty(text)) return text;
        return text + TrialTextFooterNotice;
    }

    /// <summary>入力内容（顧客未選択でも可）で鑑定を実行し、全文は鑑定ワークベンチの編集欄へ表示する。</summary>
    [RelayCommand]
    private async Task ExecuteReadingAsync()
    {
        // Invalid input only marks the current chart stale and leaves the earlier results on
        // screen, which blocks preview and export until a reading succeeds.
        var profile = BuildBirthProfileFromIntake(out var error);
        if (profile is null)
        {
            MarkChartStale(error ?? ChartStaleInputMessage);
            return;
        }

        try
        {
            // The rule set and theme are copied before the background run so the reading, the
            // subject keys and the results all use the values from the moment of the click.
            var ruleSetId = SelectedRuleSetId;
            var theme = ReadingTheme;
            var result = await Task.Run(() => _executeReading.Execute(profile, ruleSetId, theme));
            // Subject-dependent state is reset before the new results are assigned, so nothing
            // from a previous subject is left mixed with this chart.
            ResetSubjectDependentState(MakeSubjectKey(profile, ruleSetId));
            MonthlyFortunes = result.MonthlyFortunes;
            LastChart = result.Chart;
            Learning.Load(result.Chart);
            PreviewText = ApplyTrialTextCap(result.Text.DraftText);
            ReadingEditorText = ApplyTrialTextCap(result.Text.DeliveryText);
            // Records which subject, rule set and theme the editor text belongs to;
            // PolishReadingTextAsync compares against this key and discards a result that finishes
            // after a new reading.
            _readingSubjectKey = MakeReadingSubjectKey(profile, ruleSetId, theme);
            ClearChartStale();
            // The warnings are cleared and then refilled from this result, so warnings from an
            // earlier reading never remain.
            QualityWarnings.Clear();
            foreach (var w in result.Text.QualityWarnings) QualityWarnings.Add(w);

            // 学習機能: 全ルールセットの横並び比較（同じ命式が各ルールセットでどう判定されるか）を集計する。
            var comparison = await Task.Run(() => _executeReading.CompareAllRuleSets(profile));
            RuleSetComparisonRows.Clear();
            foreach (var row in comparison) RuleSetComparisonRows.Add(row);

            // A reading session is recorded only when a customer is selected; a reading run from
            // bare intake input is not persisted.
            if (SelectedCustomer is not null)
            {
                try
                {
                    await _createReadingSession.ExecuteAsync(new CreateReadingSessionRequest(
                        SelectedCustomer.CustomerId, ruleSetId, theme, "", "", "", "", ""));
                }
                catch { /* セッション永続化失敗は鑑定本体の表示を妨げない */ }
            }

            // The cockpit is refreshed only after the chart, texts and comparison rows are all in
            // place.
            RefreshCockpit();

            StatusMessage = "鑑定を実行しました。";
            SelectedScreen = AppScreen.ChartWorkbench;
        }
        catch
        {
            MarkChartStale(ChartStaleInputMessage);
        }
    }

    /// <summary>相性を計算し、成功したら相性鑑定画面に切り替える。</summary>
    [RelayCommand]
    private void ExecuteCompatibility()
    {
        // Compatibility is unavailable in trial mode, and the screen changes only when the
        // calculation succeeds.
        if (IsTrial)
        {
            StatusMessage = TrialFeatureBlockedMessage;
            return;
        }
        if (ComputeOneToOneCompatibility()) SelectedScreen = AppScreen.Compatibility;
    }

    /// <summary>入力欄の自分 × 選択中の相性相手で2人の命式から相性を再計算する。</summary>
    public bool ComputeOneToOneCompatibility()
    {
        // Person A always comes from the intake fields. Person B is the picker's choice, or else
        // the first customer whose id differs from the selected customer's id; with no selection,
        // that is simply the first listed customer.
        var profileA = BuildBirthProfileFromIntake(out var error);
        if (profileA is null)
        {
            StatusMessage = error;
            return false;
        }
        var customerB = SelectedCompatibilityCustomerB ?? Customers.FirstOrDefault(c => c.CustomerId != SelectedCustomer?.CustomerId);
        if (customerB is null)
        {
            StatusMessage = "相性鑑定の相手が選択されていません。";
            return false;
        }
        // Only the exact labels "男" and "女" map to a gender; any other label becomes Unknown. B's
        // birth place is passed as empty.
        var genderB = customerB.GenderLabel == "男" ? Gender.Male : customerB.GenderLabel == "女" ? Gender.Female : Gender.Unknown;
        var profileB = new BirthProfile(customerB.DisplayName, customerB.BirthDate, customerB.BirthTime, genderB, "");
        try
        {
            // Both charts are computed synchronously with the same selected rule set and the fixed
            // theme "相性鑑定".
            var cA = _executeReading.Execute(profileA, SelectedRuleSetId, "相性鑑定");
            var cB = _executeReading.Execute(profileB, SelectedRuleSetId, "相性鑑定");
            LastCompatibility = CompatibilityAnalyzer.Analyze(cA.Chart, cB.Chart);
            // The two charts are kept next to the result because the compatibility report and
            // preview need all three; BuildCompatibilityExportContent returns null if any of them
            // is missing.
            _lastCompatibilityChartA = cA.Chart;
            _lastCompatibilityChartB = cB.Chart;
            ThemeLifeMap.SetCompatibility(LastCompatibility, _lastCompatibilityChartA, _lastCompatibilityChartB);
            StatusMessage = $"{profileA.DisplayName} × {customerB.DisplayName} の相性を計算しました。";
            return true;
        }
        catch (Exception ex)
        {
            StatusMessage = $"相性鑑定でエラーが発生しました: {ex.Message}";
            return false;
        }
    }

    /// <summary>PDFプレビューのページ画像（PDF出力と同一ページ表現）。</summary>
    public ObservableCollection<byte[]> PreviewPages { get; } = new();

    /// <summary>現在の鑑定結果と「プレビュー用の書式」でPDFプレビュー（画像列）を更新する（左ナビの種類で切替）。</summary>
    [RelayCommand]
    private async Task RefreshPreviewAsync(string? kind = null)
    {
        // Returns at once while a render is running, so repeated clicks do not start overlapping
        // renders.
        if (IsPreviewBusy) return;
        // A blank kind reuses the last kind, so a re-render after a theme change keeps the same
        // report type.
        _previewKind = string.IsNullOrWhiteSpace(kind) ? _previewKind : kind;
        var request = BuildPreviewRequest(_previewKind);
        if (request is null) { PreviewStatus = "プレビューは鑑定実行後に表示できます。"; return; }
        // The stale check comes after the request check, so "run a reading first" takes priority
        // over the stale message.
        if (IsChartStale)
        {
            PreviewStatus = ChartStaleExportBlockedMessage;
            return;
        }
        IsPreviewBusy = true;
        PreviewStatus = "プレビューを生成中…";
        try
        {
            // The page list is replaced only after the render succeeds; if it fails, the pages
            // already shown are kept and only the status shows the error.
            var pages = await Task.Run(() => _previewer.RenderPagesAsync(request));
            PreviewPages.Clear();
            foreach (var p in pages) PreviewPages.Add(p);
            // Falls back to "既定" when the selected theme id is not among the options.
            var themeLabel = PdfDesignThemeOptions.FirstOrDefault(t => t.Id == SelectedDesignThemeId)?.DisplayName ?? "既定";
            PreviewStatus = $"全{pages.Count}ページ ／ デザイン: {themeLabel}（出力と同じ実ページ）";
        }
        catch (Exception ex)
        {
            PreviewStatus = $"プレビュー生成でエラー: {ex.Message}";
        }
        finally
        {
            IsPreviewBusy = false;
        }
    }

    /// <summary>デザイン切替時、プレビューが表示済みなら再生成（出力と同期）。</summary>
    protected override void OnDesignThemeChanged()
    {
        // The returned task is discarded, and RefreshPreviewAsync reports its own failures through
        // PreviewStatus. Nothing is rendered when no preview has been shown yet.
        if (PreviewPages.Count > 0 || IsPreviewBusy) _ = RefreshPreviewAsync(_previewKind);
    }

    /// <summary>プレビュー種類（summary/annual/naming/detail/compatibility/company/business など）を出力書式へ変換。</summary>
    private static ReportExportKind MapPreviewKind(string? kind) => (kind ?? "").ToLowerInvariant() switch
    {
        "summary" => ReportExportKind.ReadingSummary,
        "annual" or "naming" or "detail" => ReportExportKind.Reading,
        "compatibility" => ReportExportKind.Compatibility,
        "company" or "business" => ReportExportKind.Company,
        _ => ReportExportKind.Complete
    };

    /// <summary>プレビュー種類に応じてPDF出力リクエストを組む（鑑定未実行・相性未計算なら null）。</summary>
    private ReportExportRequest? BuildPreviewRequest(string? kind)
    {
        // Kinds are matched case-insensitively, and null or unknown kinds fall back to the
        // complete report; for example "Naming" maps to Reading.
        var format = MapPreviewKind(kind);
        if (format == ReportExportKind.Compatibility)
        {
            var content = BuildCompatibilityExportContent();
            if (content is null) return null;
            return new ReportExportRequest(
                content.Value.Subject, "相性鑑定", SelectedRuleSetName, content.Value.Body, content.Value.Lines,
                Path.GetTempPath(), format, CurrentProfile(),
                isTrial: IsTrial, designThemeId: SelectedDesignThemeId);
        }
        // A non-compatibility preview needs both a chart and some draft text; the body itself
        // prefers the edited or polished editor text. Preview files go to the temp folder, and
        // unlike the export no day calendar or old-calendar label is passed.
        if (LastChart is null || string.IsNullOrWhiteSpace(PreviewText)) return null;
        return new ReportExportRequest(
            LastChart.Input.DisplayName, ReadingTheme, SelectedRuleSetName,
            // 編集・AI仕上げ済みの全文を書く。
            ReadingEditorText ?? PreviewText ?? "",
            BuildReportLines(LastChart, MonthlyFortunes),
            Path.GetTempPath(), format, CurrentProfile(), Presenter is null ? null : ChartSvgBuilder.Build(Presenter),
            isTrial: IsTrial, designThemeId: SelectedDesignThemeId);
    }

    /// <summary>相性鑑定書の共通本文・明細。相性未計算ならnull。</summary>
    private (string Subject, string Body, IReadOnlyList<ReadingLineDto> Lines)? BuildCompatibilityExportContent()
    {
        // A display name falls back to the name stored in the compatibility result when the
        // chart's own name is blank.
        var result = LastCompatibility;
        var chartA = _lastCompatibilityChartA;
        var chartB = _lastCompatibilityChartB;
        if (result is null || chartA is null || chartB is null) return null;
        var nameA = string.IsNullOrWhiteSpace(chartA.Input.DisplayName) ? result.NameA : chartA.Input.DisplayName;
        var nameB = string.IsNullOrWhiteSpace(chartB.Input.DisplayName) ? result.NameB : chartB.Input.DisplayName;
        var body = _compatibilityTextGenerator.Generate(chartA, chartB, result);
        var lines = BuildCompatibilityReportLines(chartA, chartB, result);
        return ($"{nameA}様＆{nameB}様", body, lines);
    }

    /// <summary>相性鑑定書の明細行（命式・干支関係・スコア内訳）。</summary>
    public static IReadOnlyList<ReadingLineDto> BuildCompatibilityReportLines(ChartResult chartA, ChartResult chartB, CompatibilityResult result)
    {
        // Lines come in a fixed order: two lines for A, two lines for B, every pair relation, then
        // every score row.
        var nameA = string.IsNullOrWhiteSpace(chartA.Input.DisplayName) ? result.NameA : chartA.Input.DisplayName;
        var nameB = string.IsNullOrWhiteSpace(chartB.Input.DisplayName) ? result.NameB : chartB.Input.DisplayName;
        var lines = new List<ReadingLineDto>();

        void AddPerson(string label, ChartResult chart)
        {
            // The pillars are joined with slashes, giving four entries with an hour pillar and
            // three without.
            var pillar = $"{chart.YearPillar.Pillar.Kanji}/{chart.MonthPillar.Pillar.Kanji}/{chart.DayPillar.Pillar.Kanji}"
                + (chart.HourPillar is null ? "" : "/" + chart.HourPillar.Pillar.Kanji);
            lines.Add(new ReadingLineDto("命式", $"{label}の四柱", pillar, $"日干{chart.DayStem}（{Sexagenary.StemElement(chart.DayStem)}）"));
            lines.Add(new ReadingLineDto("命式", $"{label}の判定", $"{chart.Strength.Label}・{chart.Structure.Name}", $"{chart.Profile.VoidLabel}: {chart.VoidBranches}"));
        }

        AddPerson(nameA, chartA);
        AddPerson(nameB, chartB);
        foreach (var rel in result.PairRelations)
            lines.Add(new ReadingLineDto("干支関係", rel.Category, $"{rel.Kind}（{rel.Members}）", rel.Note));
        foreach (var row in result.Scores)
            lines.Add(new ReadingLineDto("相性スコア", row.Theme, $"{row.Score}点（{row.Grade}）", row.Point));
        return lines;
    }


    /// <summary>鑑定結果から作ったPDFをファイルへ出力する。</summary>
    [RelayCommand]
    private async Task ExportPdfReportAsync(string? kind = null)
    {
        // Export is refused in trial mode before any other check.
        if (IsTrial)
        {
            PdfStatusMessage = TrialFeatureBlockedMessage;
            return;
        }
        // This mapping is narrower than the one used for preview: "naming", "detail", "company"
        // and "business" all produce the complete report here.
        var format = (kind ?? "").ToLowerInvariant() switch
        {
            "summary" => ReportExportKind.ReadingSummary,
            "annual" => ReportExportKind.Reading,
            "compatibility" => ReportExportKind.Compatibility,
            _ => ReportExportKind.Complete
        };
        (string Subject, string Body, IReadOnlyList<ReadingLineDto> Lines)? compatContent = null;
        // A compatibility export needs a calculated pair; every other format needs a reading with
        // draft text. A stale chart blocks both kinds.
        if (format == ReportExportKind.Compatibility)
        {
            compatContent = BuildCompatibilityExportContent();
            if (compatContent is null)
            {
                PdfStatusMessage = "相性鑑定書は「相性鑑定」画面で相性を計算してから作成できます。";
                return;
            }
        }
        else if (LastChart is null || string.IsNullOrWhiteSpace(PreviewText))
        {
            PdfStatusMessage = "PDFは鑑定実行後に作成できます。";
            return;
        }
        if (IsChartStale)
        {
            PdfStatusMessage = ChartStaleExportBlockedMessage;
            return;
        }
        var folder = PdfSaveFolderDisplay;
        if (AskPdfLocationEachTime)
        {
            // Cancelling the folder dialog returns before anything is saved, so the last-used
            // folder stays unchanged.
            var chosen = SaveLocationPicker.PickFolder("PDF鑑定書の保存先を選択", folder);
            if (chosen is null) { PdfStatusMessage = "PDF作成をキャンセルしました（保存先が選択されていません）。"; return; }
            folder = chosen;
        }
        // The chosen folder is stored as the last PDF folder before the export, even if the export
        // then fails.
        PdfSaveFolder = folder;
        AppState.SetLastPdfFolder(folder);

        try
        {
            ReportExportRequest request;
            if (compatContent is { } cc)
            {
                request = new ReportExportRequest(
                    cc.Subject, "相性鑑定", SelectedRuleSetName, cc.Body, cc.Lines,
                    folder, format, CurrentProfile(), isTrial: IsTrial, designThemeId: SelectedDesignThemeId);
            }
            else
            {
                // 当月の日運カレンダー図とページ見出し。
                var calToday = DateTime.Now;
                // The calendar covers the current month by the local clock, not the reading's base
                // year. The null-forgiving operators are backed by the LastChart check earlier in
                // the method, since this branch only runs for non-compatibility formats.
                var calSvg = ChartSvgBuilder.DayCalendarSvg(AuspiciousDayCalculator.ForMonth(LastChart!, calToday.Year, calToday.Month), calToday.Year, calToday.Month, LastChart!.Profile.VoidLabel);
                var calTitle = $"{calToday.Year}年{calToday.Month}月の日運カレンダー";
                request = new ReportExportRequest(
                    LastChart!.Input.DisplayName, ReadingTheme, SelectedRuleSetName,
                    // 編集・AI仕上げ済みの全文を書く。
                    ReadingEditorText ?? PreviewText ?? "",
                    BuildReportLines(LastChart!, MonthlyFortunes),
                    folder, format, CurrentProfile(), Presenter is null ? null : ChartSvgBuilder.Build(Presenter),
                    isTrial: IsTrial, dayCalendarSvg: calSvg, dayCalendarTitle: calTitle,
                    oldCalendarLabel: JapaneseOldCalendar.ToOldCalendar(LastChart!.Input.BirthDate)?.Format(),
                    designThemeId: SelectedDesignThemeId);
            }

            // The message and the output path go to the PDF status; only the message goes to the
            // main status.
            var result = await _exportPdf.ExecuteAsync(request);
            PdfStatusMessage = $"{result.Message}\n{result.OutputPath}";
            StatusMessage = result.Message;
        }
        catch (Exception ex)
        {
            PdfStatusMessage = $"PDF作成でエラーが発生しました: {ex.Message}";
        }
    }

    /// <summary>現在の鑑定文を「AI文章仕上げ」で、意味を変えない日本語の校正に通す（結果は編集欄へ反映）。</summary>
    [RelayCommand]
    private async Task PolishReadingTextAsync()
    {
        // The edited text is polished in preference to the draft.
        var text = ReadingEditorText ?? PreviewText;
        if (string.IsNullOrWhiteSpace(text)) { StatusMessage = "仕上げ対象の鑑定文がありません。"; return; }
        // The subject key is captured before the await. If a new reading changes the key while the
        // AI call runs, the result is dropped instead of overwriting text that belongs to a
        // different subject.
        var subjectKeyAtStart = _readingSubjectKey;
        try
        {
            var result = await _polishText.ExecuteAsync(text);
            if (!string.Equals(_readingSubjectKey, subjectKeyAtStart, StringComparison.Ordinal))
            {
                StatusMessage = "鑑定対象が変わったため、AI仕上げの結果は反映しませんでした。";
                return;
            }
            ReadingEditorText = result.Text;
            // The mode text returned by the polish step is shown as the status.
            StatusMessage = result.Mode;
        }
        catch (Exception ex)
        {
            StatusMessage = $"AI文章仕上げでエラーが発生しました: {ex.Message}";
        }
    }

    /// <summary>予約を追加する。</summary>
    [RelayCommand]
    private void AddAppointment()
    {
        // The date is parsed with DateTime.TryParse under the current culture, so formats other
        // than the one in the hint may also be accepted.
        if (!DateTime.TryParse(NewAppointmentDate, out var when))
        {
            StatusMessage = "予約日時は yyyy/MM/dd HH:mm 形式で入力してください。";
            return;
        }
        // A missing or non-numeric fee is recorded as 0 instead of rejecting the appointment.
        int.TryParse(NewAppointmentFee, out var fee);
        // The name is the trimmed typed name, else the selected customer's name, else "新規予約".
        var name = !string.IsNullOrWhiteSpace(NewAppointmentName)
            ? NewAppointmentName.Trim()
            : SelectedCustomer?.DisplayName ?? "新規予約";
        try
        {
            // new DateTimeOffset attaches the local UTC offset to the parsed time. The call waits
            // synchronously for the stored appointment.
            var dto = _createAppointment.ExecuteAsync(new FortuneKit.Application.Practice.CreateAppointmentRequest(
                name, new DateTimeOffset(when), fee, NewAppointmentTheme.Trim(), "予約", ""))
                .GetAwaiter().GetResult();
            // After success only the name field is cleared; date, fee and theme stay filled in for
            // the next booking.
            Appointments.Insert(0, dto);
            RefreshRevenue();
            NewAppointmentName = "";
            StatusMessage = $"予約「{name}（{when:yyyy/MM/dd HH:mm}）」を登録しました。";
        }
        catch (Exception ex) { StatusMessage = $"予約の登録に失敗しました: {ex.Message}"; }
    }

    /// <summary>月の吉凶日を再計算する。</summary>
    [RelayCommand]
    private void RefreshAuspiciousDays()
    {
        // The list is cleared first, so it ends up empty when no reading exists.
        AuspiciousDays.Clear();
        if (LastChart is null) return;
        // Accepts "2026/7" or "2026-07": the first two parts give year 2026 and month 7. A missing
        // part, non-numeric text or a month outside 1 to 12 falls back to the current month; the
        // year itself is not range-checked.
        var parts = AuspiciousMonthText.Split('/', '-');
        int year = 0, month = 0;
        var ok = parts.Length >= 2 && int.TryParse(parts[0], out year) && int.TryParse(parts[1], out month) && month is >= 1 and <= 12;
        if (!ok) { year = DateTime.Now.Year; month = DateTime.Now.Month; }
        foreach (var day in AuspiciousDayCalculator.ForMonth(LastChart, year, month))
            AuspiciousDays.Add(day);
    }

    /// <summary>1日の吉凶を判定する。</summary>
    [RelayCommand]
    private void JudgeDate()
    {
        // Every failure path clears the mark so that no earlier verdict is left showing next to an
        // error.
        if (LastChart is null) { DateJudgeMark = ""; DateJudgeResult = "先に鑑定を実行してください。"; return; }
        // '/', '-' and '.' are all accepted as separators, and any parts after the third are
        // ignored.
        var parts = DateJudgeText.Split('/', '-', '.');
        if (parts.Length < 3 || !int.TryParse(parts[0], out var y) || !int.TryParse(parts[1], out var m) || !int.TryParse(parts[2], out var d))
        { DateJudgeMark = ""; DateJudgeResult = "日付は yyyy/MM/dd 形式で入力してください（例: 2026/07/01）。"; return; }
        DateOnly date;
        // Numbers that parse but do not form a real date, such as 2026/02/30, make the DateOnly
        // constructor throw, and that is reported as a nonexistent date.
        try { date = new DateOnly(y, m, d); }
        catch (ArgumentOutOfRangeException) { DateJudgeMark = ""; DateJudgeResult = "存在しない日付です。"; return; }
        var result = DateFortuneAnalyzer.Analyze(LastChart, date);
        DateJudgeMark = result.Mark;
        // The result is the date label and its stem-branch, the headline, and then all the reasons
        // joined with "／" on a second line.
        DateJudgeResult = $"{result.DateLabel}（{result.Kanji}）｜{result.Headline}\n理由：{string.Join("／", result.Reasons)}";
    }

    /// <summary>先の年の年運一覧。</summary>
    public ObservableCollection<LongTermAnnualRow> LongTermAnnuals { get; } = [];
}
