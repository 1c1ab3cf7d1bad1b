/*
 * Premium life map: each theme (overall, money, health, love, work) rated year by year over the
 * chosen range, from ThemeScoreCalculator over the engine's annual rows. With a compatibility pair
 * it also shows an excerpt for the two people: each one's love-and-marriage years and the years
 * where they overlap. A year cell opens that
 * theme's own screen at that year through OpenThemeYear, which the shell hands in.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ShichuSuimeiPro.Application.Operations;
using ShichuSuimeiPro.Core.Domain;
using ShichuSuimeiPro.Core.Services;
using ShichuSuimeiPro.Presentation.Navigation;

namespace ShichuSuimeiPro.Presentation.ViewModels;

/// <summary>人生マップの表示幅の選択肢。</summary>
public sealed record ThemeLifeMapRangeOption(ThemeLifeMapRangeMode Mode, string Label);

/// <summary>人生マップの1マス（テーマ・年・段階・記号・理由）。</summary>
public sealed record ThemeLifeMapCell(ThemeKind Theme, int Year, int Level, string Symbol, string ReasonText);

/// <summary>人生マップの1テーマ分の行。NoMovement は期間中ずっと平常（「※」印）。</summary>
public sealed record ThemeLifeMapRow(ThemeKind Theme, string ThemeLabel, bool NoMovement, IReadOnlyList<ThemeLifeMapCell> Cells);

/// <summary>テーマ別ライフマップ（プロプレミアム限定）。</summary>
public sealed partial class ThemeLifeMapViewModel : ObservableObject
{
    /// <summary>
    /// Engine that builds annual fortune rows. It is used for the main chart and, with the same
    /// start year and count, for each compatibility chart.
    /// </summary>
    private readonly IShichuCalculationEngine _engine;
    /// <summary>
    /// Main chart from SetChart. While it is null, Refresh shows only the prompt status and leaves
    /// every collection empty.
    /// </summary>
    private ChartResult? _chart;
    /// <summary>
    /// The compatibility result and the two charts below are set together by SetCompatibility. The
    /// excerpt rows are built only when all three are non-null.
    /// </summary>
    private CompatibilityResult? _compatibility;
    private ChartResult? _chartA;
    private ChartResult? _chartB;

    public ThemeLifeMapViewModel(IShichuCalculationEngine engine)
    {
        _engine = engine;
        // Assigning the backing field directly skips the generated setter, so
        // OnSelectedRangeOptionChanged, and with it Refresh, does not run during construction.
        // RangeOptions is already filled by its initializer, so index 0 is the 10-year option.
        _selectedRangeOption = RangeOptions[0];
    }

    /// <summary>
    /// Order matters: index 0 is the default selection set in the constructor.
    /// </summary>
    public IReadOnlyList<ThemeLifeMapRangeOption> RangeOptions { get; } = DefaultRangeOptions();

    [ObservableProperty]
    private ThemeLifeMapRangeOption _selectedRangeOption;

    /// <summary>
    /// Any change of range rebuilds Years, Rows and CompatibilityRows from scratch.
    /// </summary>
    partial void OnSelectedRangeOptionChanged(ThemeLifeMapRangeOption value) => Refresh();

    /// <summary>true の間は表示中が直前の命式（入力内容から計算できていない）。</summary>
    [ObservableProperty]
    private bool _isChartStale;

    [ObservableProperty]
    private string _status = "鑑定を実行すると、テーマ別の年ごとの流れが表示されます。";

    /// <summary>
    /// One entry per annual row, in the order the engine returns them. Every cell list in Rows and
    /// CompatibilityRows is built over the same rows, so the columns line up with these years.
    /// </summary>
    public ObservableCollection<int> Years { get; } = [];
    public ObservableCollection<ThemeLifeMapRow> Rows { get; } = [];

    /// <summary>相性の2人の抜粋（Aの恋愛・結婚運、Bの恋愛・結婚運、2人の重なり）。相性未計算なら空。</summary>
    public ObservableCollection<ThemeLifeMapRow> CompatibilityRows { get; } = [];

    public string DisclaimerText => ThemeScoreCalculator.DisclaimerText;

    public string NoMovementFootnote => ThemeScoreCalculator.NoMovementRowFootnote;

    /// <summary>年セルからテーマ画面を開く処理（シェルが渡す）。</summary>
    public Action<ThemeKind, int>? OpenThemeYear { get; set; }

    /// <summary>
    /// Passing null clears the map back to the prompt on the next Refresh.
    /// </summary>
    public void SetChart(ChartResult? chart)
    {
        _chart = chart;
        Refresh();
    }

    /// <summary>
    /// Any of the three being null drops the excerpt, but the main rows still show.
    /// </summary>
    public void SetCompatibility(CompatibilityResult? result, ChartResult? chartA, ChartResult? chartB)
    {
        _compatibility = result;
        _chartA = chartA;
        _chartB = chartB;
        Refresh();
    }

    /// <summary>総合運の行は個別画面を持たないので開かない。</summary>
    [RelayCommand]
    private void OpenYear(ThemeLifeMapCell? cell)
    {
        if (cell is null || cell.Theme == ThemeKind.Overall) return;
        OpenThemeYear?.Invoke(cell.Theme, cell.Year);
    }

    private void Refresh()
    {
        // All three collections are cleared before the early returns, so the edition check and a
        // missing chart both leave an empty grid rather than stale rows.
        Years.Clear();
        Rows.Clear();
        CompatibilityRows.Clear();
        if (!AppEdition.IsPremium)
        {
            Status = "テーマ別ライフマップはプロプレミアム版限定の機能です。";
            return;
        }
        if (_chart is null)
        {
            Status = "鑑定を実行すると、テーマ別の年ごとの流れが表示されます。";
            return;
        }

        // For Lifetime, AnnualsFor asks for the last luck cycle's EndAge + 1 years from the birth
        // year. An EndAge of 78 gives 79 rows, and no cycles at all gives 81.
        var annuals = AnnualsFor(_engine, _chart, SelectedRangeOption.Mode);
        foreach (var a in annuals) Years.Add(a.Year);
        // Compute returns one flat list for every theme. Each row keeps only its own theme's
        // scores, in the order Compute produced them.
        var scores = ThemeScoreCalculator.Compute(_chart, annuals);
        foreach (var theme in ThemeScoreCalculator.AllThemes)
            Rows.Add(ToRow(ThemeScoreCalculator.DisplayName(theme), scores.Where(s => s.Theme == theme).ToList()));

        if (_compatibility is not null && _chartA is not null && _chartB is not null)
        {
            // 2人とも同じ年の並びで計算する（B にも同じ年が要る）。
            var from = annuals[0].Year;
            // Both people use the main chart's first year and count, not their own birth year or
            // base year. In Lifetime mode for a main chart born in 1990, A and B are also scored
            // from 1990, so their cells stay under the same Years columns.
            var annualsA = _engine.BuildAnnualFortuneRange(_chartA, from, annuals.Count);
            var annualsB = _engine.BuildAnnualFortuneRange(_chartB, from, annuals.Count);
            // Falls back to the compatibility result's name when the chart's display name is null,
            // empty or whitespace.
            var labelA = string.IsNullOrWhiteSpace(_chartA.Input.DisplayName) ? _compatibility.NameA : _chartA.Input.DisplayName;
            var labelB = string.IsNullOrWhiteSpace(_chartB.Input.DisplayName) ? _compatibility.NameB : _chartB.Input.DisplayName;
            // Restricts Compute to the relationship theme. The Where below still filters, so only
            // those scores reach the row.
            var love = new[] { ThemeKind.Relationship };
            CompatibilityRows.Add(ToRow($"{labelA}様", ThemeScoreCalculator.Compute(_chartA, annualsA, love).Where(s => s.Theme == ThemeKind.Relationship).ToList()));
            CompatibilityRows.Add(ToRow($"{labelB}様", ThemeScoreCalculator.Compute(_chartB, annualsB, love).Where(s => s.Theme == ThemeKind.Relationship).ToList()));
            CompatibilityRows.Add(ToRow("2人の重なり", ThemeScoreCalculator.ComputeCompatibilityOverlap(_chartA, annualsA, labelA, _chartB, annualsB, labelB)));
        }

        // First and last entries of Years. With a base year of 2025 in 10-year mode and
        // consecutive years from the engine, this reads 2025年〜2034年（10年）.
        Status = $"{Years[0]}年〜{Years[^1]}年（{SelectedRangeOption.Label}）のテーマ別の流れです。";
    }

    /// <summary>
    /// The row's theme comes from its first score. An empty list gives Overall, and NoMovement is
    /// whatever IsAllNormal returns for an empty list. Each level is mapped to its display symbol
    /// through LevelSymbol.
    /// </summary>
    private static ThemeLifeMapRow ToRow(string label, IReadOnlyList<ThemeYearScore> scores) =>
        new(scores.Count > 0 ? scores[0].Theme : ThemeKind.Overall, label, ThemeScoreCalculator.IsAllNormal(scores),
            scores.Select(s => new ThemeLifeMapCell(s.Theme, s.Year, s.Level, LevelSymbol(s.Level), s.ReasonText)).ToList());

    /// <summary>
    /// Builds a new list on each call, so every view model gets its own copy.
    /// </summary>
    internal static IReadOnlyList<ThemeLifeMapRangeOption> DefaultRangeOptions() =>
    [
        new(ThemeLifeMapRangeMode.TenYears, "10年"),
        new(ThemeLifeMapRangeMode.TwentyYears, "20年"),
        new(ThemeLifeMapRangeMode.Lifetime, "一生"),
    ];

    /// <summary>表示幅の年運。10年・20年は鑑定の基準年から、一生は生まれ年から最後の大運の終わりまで。</summary>
    internal static IReadOnlyList<AnnualFortuneRow> AnnualsFor(IShichuCalculationEngine engine, ChartResult chart, ThemeLifeMapRangeMode mode) => mode switch
    {
        ThemeLifeMapRangeMode.TwentyYears => engine.BuildAnnualFortuneRange(chart, chart.AnnualBaseYear, 20),
        ThemeLifeMapRangeMode.Lifetime => engine.BuildAnnualFortuneRange(chart, chart.Input.BirthDate.Year, (chart.LuckCycles.LastOrDefault()?.EndAge ?? 80) + 1),
        _ => engine.BuildAnnualFortuneRange(chart, chart.AnnualBaseYear, 10),
    };

    /// <summary>段階の記号（●平常・⚪そわそわ・◎ワクワク・🔔整える）。</summary>
    internal static string LevelSymbol(int level) => level switch
    {
        ThemeScoreCalculator.LevelRising => "⚪",
        ThemeScoreCalculator.LevelStrong => "◎",
        ThemeScoreCalculator.LevelAdjust => "🔔",
        _ => "●",
    };
}
