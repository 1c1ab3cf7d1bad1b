/*
 * Backs the main desktop window: it holds the collections and option lists the screens bind to and
 * maps every screen to a sidebar item and a title. Its commands delete customers, save the
 * user-defined rule set, convert old-calendar dates into the intake form, and build the offline
 * assistant's prompt. Customer deletion cascades through shared state: the customer list, group
 * members and pairs, the two stored compatibility charts, the theme life map and the cockpit
 * notes. The user rule set goes out as display labels through RuleSetAxisLabels.LabelOf and comes
 * back through Parse, so each axis label must parse back to the value it came from.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using CommunityToolkit.Mvvm.Input;
using FortuneKit.Application.Practice;
using FortuneKit.Presentation.ViewModels;
using ShichuSuimeiPro.Application.Operations;
using ShichuSuimeiPro.Core.Domain;
using ShichuSuimeiPro.Core.Services;
using ShichuSuimeiPro.Presentation.Models;
using ShichuSuimeiPro.Presentation.Navigation;

namespace ShichuSuimeiPro.Presentation.ViewModels;

/// <summary>
/// 四柱推命プロ鑑定ソフト デスクトップ画面VM。
/// </summary>
public partial class ShellViewModel : FortuneShellViewModelBase
{
    public ObservableCollection<AppointmentDto> Appointments { get; } = new();
    public ObservableCollection<AuspiciousDay> AuspiciousDays { get; } = new();
    public ObservableCollection<SelectableMember> GroupMembers { get; } = new();
    public ObservableCollection<GroupPair> GroupPairs { get; } = new();
    public ObservableCollection<MonthlyRevenueDto> MonthlyRevenue { get; } = new();
    public ObservableCollection<SexagenaryMatch> KanjiResults { get; } = new();
    /// <summary>
    /// Returns the same GroupPairs instance, so its contents change with GroupPairs, but code that
    /// replaces or clears the pairs raises PropertyChanged for GroupEdges itself, as the customer
    /// deletion does.
    /// </summary>
    public System.Collections.Generic.IReadOnlyList<GroupPair> GroupEdges => GroupPairs;

    public System.Collections.Generic.IReadOnlyList<string> GenderOptions { get; }
    public System.Collections.Generic.IReadOnlyList<string> ReadingThemeOptions { get; }

    // ユーザー定義流派の各軸の選択肢:
    public System.Collections.Generic.IReadOnlyList<string> UserYearBoundaryOptions { get; }
    public System.Collections.Generic.IReadOnlyList<string> UserDayBoundaryOptions { get; }
    public System.Collections.Generic.IReadOnlyList<string> UserTimeAdjustmentOptions { get; }
    public System.Collections.Generic.IReadOnlyList<string> UserHiddenStemOptions { get; }
    public System.Collections.Generic.IReadOnlyList<string> UserTenGodLabelOptions { get; }
    public System.Collections.Generic.IReadOnlyList<string> UserLuckDirectionOptions { get; }
    public System.Collections.Generic.IReadOnlyList<string> UserLuckStartOptions { get; }
    public System.Collections.Generic.IReadOnlyList<string> UserStrengthOptions { get; }
    public System.Collections.Generic.IReadOnlyList<string> UserStructureOptions { get; }
    public System.Collections.Generic.IReadOnlyList<string> UserShinsatsuOptions { get; }
    public System.Collections.Generic.IReadOnlyList<string> UserVoidDisplayOptions { get; }

    /// <summary>
    /// Screens with no sidebar entry of their own light up a parent item. For example, ChartDetails
    /// selects the ChartWorkbench item. Diagnostics and activation select intake for a trial,
    /// Learning for the Learning edition, and the dashboard otherwise.
    /// </summary>
    private void SyncNavSelection()
    {
        var target = SelectedScreen switch
        {
            AppScreen.FirstRunDiagnostics or AppScreen.ManualActivation =>
                IsTrial
                    ? AppScreen.IntakeExecution
                    : AppEdition.Kind == FortuneEditionKind.Learning ? AppScreen.Learning : AppScreen.Dashboard,
            AppScreen.ChartDetails => AppScreen.ChartWorkbench,
            AppScreen.MasterDataManagement => AppScreen.RuleSetSettings,
            _ => SelectedScreen
        };
        // The flag is true only while SelectedNavItem is assigned here, and the finally block
        // resets it even if a change handler throws, so it never stays set.
        _isSyncingNav = true;
        try
        {
            // If no nav item carries the target screen, FirstOrDefault yields null and no sidebar
            // item is selected.
            SelectedNavItem = NavItems.FirstOrDefault(n => n.Screen == target);
        }
        finally
        {
            _isSyncingNav = false;
        }
    }

    private void RefreshPresenter()
    {
        // The presenter is built again from the last chart and the current monthly fortunes
        // instead of being updated in place, and a null chart clears it.
        Presenter = _lastChart is null ? null : new ChartPresenter(_lastChart, MonthlyFortunes);
        // Auspicious days depend on the chart, so they are recomputed only when one exists.
        if (_lastChart is not null && AuspiciousDays is not null) RefreshAuspiciousDays();
    }

    /// <summary>
    /// An id that matches no loaded rule set, including null, shows the standard-school label.
    /// </summary>
    public string SelectedRuleSetName =>
        RuleSets.FirstOrDefault(r => r.RuleSetId == SelectedRuleSetId)?.DisplayName ?? "標準（日本通俗式）";

    /// <summary>
    /// Any screen not listed here shows the product name as its title.
    /// </summary>
    public string CurrentScreenTitle => SelectedScreen switch
    {
        AppScreen.FirstRunDiagnostics => "初回起動・自動診断",
        AppScreen.ManualActivation => "手動認証（オフライン認証）",
        AppScreen.Dashboard => "ダッシュボード",
        AppScreen.CustomerManagement => "顧客管理",
        AppScreen.IntakeExecution => "鑑定入力・鑑定実行",
        AppScreen.ChartWorkbench => "命式ワークベンチ",
        AppScreen.ChartDetails => "干支関係・神殺",
        AppScreen.AdvancedTechniques => "高度技法（格局・用神）",
        AppScreen.FortuneInsights => "運勢・開運（後天運の作用・調候）",
        AppScreen.PersonReading => "六親・性格・健康",
        AppScreen.SeasonalStages => "五行の勢い・空亡・人生の四季",
        AppScreen.FortuneCycles => "大運・年運・月運",
        AppScreen.RuleSetComparison => "流派比較鑑定",
        AppScreen.Compatibility => "相性鑑定",
        AppScreen.ReadingTextEditor => "鑑定文エディタ",
        AppScreen.PdfReport => "PDF鑑定書作成",
        AppScreen.RuleSetSettings => "流派ルール設定",
        AppScreen.MasterDataManagement => "マスタ管理",
        AppScreen.Practice => "予約・売上・択日",
        AppScreen.AiAssistant => "AIアシスタント（使い方・用語の案内）",
        AppScreen.SocialPost => "SNS投稿下書き",
        AppScreen.Settings => "設定・バックアップ・ライセンス",
        AppScreen.ReportStudio => "鑑定書スタジオ",
        AppScreen.PerpetualCalendar => "干支万年暦",
        AppScreen.LiveCockpit => "ライブ鑑定コックピット",
        AppScreen.MailReadingPack => "メール鑑定パック",
        AppScreen.PresentationMode => "プレゼンモード",
        AppScreen.RelationWheel => "命式相関図",
        AppScreen.ThemeLifeMap => "テーマ別ライフマップ",
        AppScreen.ThemeWealth => "金運（テーマ別ライフマップ）",
        AppScreen.ThemeHealth => "健康・体調（テーマ別ライフマップ）",
        AppScreen.ThemeRelationship => "恋愛・結婚（テーマ別ライフマップ）",
        AppScreen.ThemeCareer => "仕事・転職（テーマ別ライフマップ）",
        _ => ProductName
    };

    // --- 顧客削除 ---
    public bool CanDeleteSelectedCustomer => SelectedCustomer is not null;

    /// <summary>
    /// The command can run only while a customer is selected. Even so, the body checks for null
    /// again because the selection can change before it runs.
    /// </summary>
    [RelayCommand(CanExecute = nameof(CanDeleteSelectedCustomer))]
    private void DeleteSelectedCustomer()
    {
        // The customer is captured up front because SelectedCustomer is reassigned further down,
        // while the messages must still name the deleted customer.
        var target = SelectedCustomer;
        if (target is null) return;
        if (!_confirmationDialog.Confirm("顧客の削除",
                $"顧客「{target.DisplayName}」を削除します。\nこの顧客の鑑定履歴もすべて削除され、元に戻せません。\n\n削除してよろしいですか？"))
        {
            return;
        }
        // The asynchronous delete is waited on synchronously. If it fails, only the status changes
        // and every in-memory list is left as it was, so the screen still shows the stored data.
        try { _deleteCustomer.ExecuteAsync(target.CustomerId).GetAwaiter().GetResult(); }
        catch (Exception ex) { StatusMessage = $"顧客の削除に失敗しました: {ex.Message}"; return; }

        // 相性鑑定の相手Bとして選択中、または相手Bの命式として表示中の顧客が削除された場合は、その結果の掲出を消す。
        var comparedPartnerB = string.Equals(SelectedCompatibilityCustomerB?.CustomerId, target.CustomerId, StringComparison.Ordinal)
                               || (_lastCompatibilityChartB is not null
                                   && _lastCompatibilityChartB.Input.DisplayName == target.DisplayName
                                   && _lastCompatibilityChartB.Input.BirthDate == target.BirthDate);
        // Group selection is read before RebuildGroupMembers runs, because the rebuild works from
        // Customers after the removal, and the deleted member and its selection would no longer be
        // there.
        var targetSelectedInGroup = GroupMembers.Any(m => m.IsSelected && string.Equals(m.Customer.CustomerId, target.CustomerId, StringComparison.Ordinal));
        Customers.Remove(target);
        RebuildGroupMembers();
        // Group results are cleared only when the deleted customer was a selected member. Results
        // between other members stay on screen.
        if (targetSelectedInGroup)
        {
            GroupPairs.Clear();
            OnPropertyChanged(nameof(GroupEdges));
            GroupSummary = "メンバーを2名以上選び「グループ相性を計算」を押してください。";
        }
        // Compatibility is cleared when the deleted customer is partner B. Partner B is matched
        // either by the selected id or by the displayed chart's name and birth date, because the
        // stored chart input is compared by those fields instead of an id.
        if (comparedPartnerB)
        {
            SelectedCompatibilityCustomerB = null;
            ClearCompatibilityResult();
        }
        // Live-cockpit notes are keyed by customer id, so they are removed along with the
        // customer.
        LiveCockpit.DeleteAllNotes(target.CustomerId);
        // The first remaining customer becomes selected. When the list is empty, the intake form
        // is reset to a blank new entry instead.
        SelectedCustomer = Customers.FirstOrDefault();
        if (SelectedCustomer is null) ClearIntakeToNewEntry();
        StatusMessage = $"顧客「{target.DisplayName}」を削除しました。";
    }

    /// <summary>相性鑑定の表示＋3テーマ鑑定対象を一括クリアする。</summary>
    private void ClearCompatibilityResult()
    {
        // The result and both stored charts are cleared together, because the partner-B check
        // during deletion reads the B chart.
        LastCompatibility = null;
        _lastCompatibilityChartA = null;
        _lastCompatibilityChartB = null;
        // 相性対象が消えたため、相性タブに切り替えても過去2名の3テーマ抜粋が出ないように。
        ThemeLifeMap.SetCompatibility(null, null, null);
    }

    // ============================================================
    // ライフマップ・各テーマ画面・旧暦変換のコマンド
    // ============================================================
    [RelayCommand]
    private void Navigate(AppScreen screen) => SelectedScreen = screen;

    /// <summary>テーマ別抜粋の各テーマ画面用のコンテナを返す。</summary>
    private ThemeDetailViewModel? ThemeDetailViewModelFor(ThemeKind theme) => theme switch
    {
        ThemeKind.Wealth => ThemeWealth,
        ThemeKind.Health => ThemeHealth,
        ThemeKind.Relationship => ThemeRelationship,
        ThemeKind.Career => ThemeCareer,
        _ => null
    };

    /// <summary>テーマに対応するサイドバーの画面。</summary>
    private static AppScreen ScreenFor(ThemeKind theme) => theme switch
    {
        ThemeKind.Wealth => AppScreen.ThemeWealth,
        ThemeKind.Health => AppScreen.ThemeHealth,
        ThemeKind.Relationship => AppScreen.ThemeRelationship,
        ThemeKind.Career => AppScreen.ThemeCareer,
        _ => AppScreen.ThemeLifeMap
    };

    /// <summary>ユーザー定義流派の保存内容を画面ラベルへ反映する。</summary>
    private void LoadUserRuleSet()
    {
        // The stored profile is converted axis by axis into the labels that the option lists bind
        // to. SaveUserRuleSet reverses this with Parse.
        var userProfile = _getUserRuleSet.Execute();
        UserYearBoundary = RuleSetAxisLabels.LabelOf(RuleSetAxisLabels.YearBoundary, userProfile.YearBoundary);
        UserDayBoundary = RuleSetAxisLabels.LabelOf(RuleSetAxisLabels.DayBoundary, userProfile.DayBoundary);
        UserTimeAdjustment = RuleSetAxisLabels.LabelOf(RuleSetAxisLabels.TimeAdjustment, userProfile.TimeAdjustment);
        UserHiddenStem = RuleSetAxisLabels.LabelOf(RuleSetAxisLabels.HiddenStem, userProfile.HiddenStem);
        UserTenGodLabel = RuleSetAxisLabels.LabelOf(RuleSetAxisLabels.TenGodLabels, userProfile.TenGodLabels);
        UserLuckDirection = RuleSetAxisLabels.LabelOf(RuleSetAxisLabels.LuckDirection, userProfile.LuckDirection);
        UserLuckStart = RuleSetAxisLabels.LabelOf(RuleSetAxisLabels.LuckStart, userProfile.LuckStart);
        UserStrength = RuleSetAxisLabels.LabelOf(RuleSetAxisLabels.Strength, userProfile.Strength);
        UserStructure = RuleSetAxisLabels.LabelOf(RuleSetAxisLabels.Structure, userProfile.Structure);
        UserShinsatsu = RuleSetAxisLabels.LabelOf(RuleSetAxisLabels.Shinsatsu, userProfile.Shinsatsu);
        UserVoidDisplay = RuleSetAxisLabels.LabelOf(RuleSetAxisLabels.VoidDisplay, userProfile.VoidDisplay);
    }

    /// <summary>
    /// The profile is always saved under the fixed id USER_DEFINED, so each save replaces the
    /// single user-defined rule set instead of adding a new one.
    /// </summary>
    [RelayCommand]
    private void SaveUserRuleSet()
    {
        // 表示ラベル→CalculationProfile に復元して保存する。
        var profile = new CalculationProfile(
            RuleSetId: "USER_DEFINED",
            DisplayName: "ユーザー定義",
            YearBoundary: RuleSetAxisLabels.Parse(RuleSetAxisLabels.YearBoundary, UserYearBoundary),
            DayBoundary: RuleSetAxisLabels.Parse(RuleSetAxisLabels.DayBoundary, UserDayBoundary),
            TimeAdjustment: RuleSetAxisLabels.Parse(RuleSetAxisLabels.TimeAdjustment, UserTimeAdjustment),
            HiddenStem: RuleSetAxisLabels.Parse(RuleSetAxisLabels.HiddenStem, UserHiddenStem),
            TenGodLabels: RuleSetAxisLabels.Parse(RuleSetAxisLabels.TenGodLabels, UserTenGodLabel),
            LuckDirection: RuleSetAxisLabels.Parse(RuleSetAxisLabels.LuckDirection, UserLuckDirection),
            LuckStart: RuleSetAxisLabels.Parse(RuleSetAxisLabels.LuckStart, UserLuckStart),
            Strength: RuleSetAxisLabels.Parse(RuleSetAxisLabels.Strength, UserStrength),
            Structure: RuleSetAxisLabels.Parse(RuleSetAxisLabels.Structure, UserStructure),
            Shinsatsu: RuleSetAxisLabels.Parse(RuleSetAxisLabels.Shinsatsu, UserShinsatsu),
            VoidDisplay: RuleSetAxisLabels.Parse(RuleSetAxisLabels.VoidDisplay, UserVoidDisplay));
        // The chart is recomputed after saving so that, when the user-defined school is selected,
        // the new axes take effect without another run.
        _saveUserRuleSet.Execute(profile);
        UserRuleSetStatus = $"ユーザー定義流派を保存しました（{DateTime.Now:HH:mm}）。鑑定で『ユーザー定義』を選ぶと反映されます。";
        StatusMessage = "ユーザー定義流派を保存しました。";
        // 保存した軸を鑑定へ即反映（ユーザー定義を選択中なら）
        RecomputeChart();
    }

    /// <summary>入力中の生年月日の旧暦（参考表示）を更新する。</summary>
    private void UpdateBirthOldCalendar(DateOnly birthDate)
    {
        // ToOldCalendar returns null outside the supported range, and the fallback text shows that
        // range in years.
        var old = JapaneseOldCalendar.ToOldCalendar(birthDate);
        BirthOldCalendarText = old?.Format()
            ?? $"旧暦変換は{JapaneseOldCalendar.MinSupported:yyyy}〜{JapaneseOldCalendar.MaxSupported:yyyy}年に対応（範囲外）";
    }

    [RelayCommand]
    private void ConvertOldToGregorian()
    {
        // All three fields must parse after trimming. The first one that fails stops the
        // conversion, and nothing in the intake form changes.
        if (!int.TryParse(OldCalInputYear.Trim(), out var y)
            || !int.TryParse(OldCalInputMonth.Trim(), out var m)
            || !int.TryParse(OldCalInputDay.Trim(), out var d))
        {
            OldCalConvertStatus = "旧暦の年・月・日は半角数字で入力してください。";
            return;
        }
        // Null means this year, month, day and leap flag give no Gregorian date, either because
        // the date is out of range or because that old-calendar day does not exist.
        var converted = JapaneseOldCalendar.ToGregorian(y, m, d, OldCalInputIsLeap);
        if (converted is null)
        {
            OldCalConvertStatus = $"該当する新暦が見つかりませんでした（対応 {JapaneseOldCalendar.MinSupported:yyyy}〜{JapaneseOldCalendar.MaxSupported:yyyy}年・月日や閏指定をご確認ください）。";
            return;
        }
        // The result is written into the birth-date text in yyyy/MM/dd form, the same form the
        // status message shows.
        IntakeBirthDateText = converted.Value.ToString("yyyy/MM/dd", System.Globalization.CultureInfo.InvariantCulture);
        OldCalConvertStatus = $"旧暦{y}年{(OldCalInputIsLeap ? "閏" : "")}{m}月{d}日 → 新暦 {converted.Value:yyyy/MM/dd} を生年月日に反映しました。";
        StatusMessage = "旧暦から新暦へ変換しました。";
    }

    // ============================================================
    // AIアシスタント（ローカル・オフラインの対話コンシェルジュ）
    // ============================================================
    protected override string BuildAssistantSystemPrompt(string question)
    {
        // The prompt has a fixed order: rules first, then the FAQ and glossary evidence, then the
        // displayed chart. The rules tell the model to answer only from these sections.
        var sb = new System.Text.StringBuilder();
        sb.AppendLine("あなたは四柱推命鑑定ソフト『四柱推命プロ鑑定ソフト』に組み込まれた、親切な日本語アシスタントです。");
        sb.AppendLine("下の【ガイド】【用語辞典】【今の鑑定】に書かれた範囲だけを根拠に、質問に直接関係することだけを簡潔に（目安2〜4文）答えてください。");
        sb.AppendLine("質問と関係のない機能の説明を混ぜないこと。根拠に無いことは推測せず、『鑑定結果の画面をご確認ください』『販売者へお問い合わせください』と案内すること。");
        sb.AppendLine("新しい運勢の予言や断定はしないこと。占いの最終的な判断はアプリの計算結果が正です。敬体で答えること。");
        sb.AppendLine("回答は3〜5文の平易な日本語で簡潔に。確信が持てないことは推測せず、『その情報は持っていません』と答えること。占い結果の断定や将来の保証はしないこと。");
        sb.AppendLine();
        // 質問に関係するFAQだけを根拠にする
        var faq = SelectRelevantFaq(question);
        // A section heading is written only when it has lines under it. The FAQ section is
        // normally always present, because SelectRelevantFaq falls back to fixed entries.
        if (faq.Count > 0)
        {
            sb.AppendLine("【ガイド（アプリの使い方）】");
            foreach (var line in faq) sb.AppendLine("・" + line);
            sb.AppendLine();
        }
        // 用語辞典
        var gloss = SelectRelevantGlossary(question);
        if (gloss.Count > 0)
        {
            sb.AppendLine("【用語辞典】");
            foreach (var (label, desc) in gloss) sb.AppendLine($"・{label}：{desc}");
            sb.AppendLine();
        }
        // The chart section is always included. If no chart is shown, the section holds whatever
        // CurrentChartSummaryForAi returns.
        sb.AppendLine("【今の鑑定（表示中の命式）】");
        sb.AppendLine(CurrentChartSummaryForAi());
        return sb.ToString();
    }

    /// <summary>質問文に関係の強いFAQを、最大2件選ぶ（記載された語の一致数の多い順）。無ければ基本のガイドを返す。</summary>
    private static System.Collections.Generic.List<string> SelectRelevantFaq(string question)
    {
        // Each FAQ entry scores the number of its keys found in the question by ordinal substring
        // match. An entry with two matching keys outranks one with a single match, and equal
        // scores keep catalog order because OrderByDescending is stable.
        var hits = FaqEntries
            .Select(e => (Answer: e.Answer, Score: e.Keys.Count(k => question.Contains(k, StringComparison.Ordinal))))
            .Where(x => x.Score > 0)
            .OrderByDescending(x => x.Score)
            .Take(2)
            .Select(x => x.Answer)
            .ToList();
        if (hits.Count == 0)
        {
            // The fallback always uses entries 0 and 3, so FaqEntries must hold at least four
            // entries or this indexing throws.
            hits = new System.Collections.Generic.List<string>
            {
                FaqEntries[0].Answer,
                FaqEntries[3].Answer
            };
        }
        return hits;
    }

    /// <summary>質問文に含まれる用語の解説を返す。無ければ基本用語の解説を最大8件返す。</summary>
    private static System.Collections.Generic.List<(string Label, string Value)> SelectRelevantGlossary(string question)
    {
        // Every glossary label that occurs in the question counts, with no cap. Because the match
        // is ordinal, a term written in different characters, such as a different width or script,
        // is not found.
        var hits = MasterCatalog.Glossary
            .Where(g => question.Contains(g.Label, StringComparison.Ordinal))
            .Select(g => (g.Label, g.Value))
            .ToList();
        if (hits.Count == 0)
        {
            // The fallback takes the first eight catalog entries whose label contains any core
            // term, in catalog order. It returns an empty list if none match, and then the
            // glossary section is left out.
            hits = MasterCatalog.Glossary
                .Where(g => CoreGlossaryTerms.Any(t => g.Label.Contains(t, StringComparison.Ordinal)))
                .Take(8)
                .Select(g => (g.Label, g.Value))
                .ToList();
        }
        // The list is returned with the fields named Label and Value, which the prompt builder
        // reads as label and description.
        return hits;
    }
}
