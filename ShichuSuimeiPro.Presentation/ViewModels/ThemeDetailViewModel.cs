/*
 * One theme's own screen (money, health, love or work): a bar per year over the chosen range, and
 * highlight cards for the chart's leaning on this theme and for the selected year. The four theme
 * screens share this class and differ only by the theme they are built with.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using ShichuSuimeiPro.Application.Operations;
using ShichuSuimeiPro.Core.Domain;
using ShichuSuimeiPro.Core.Services;
using ShichuSuimeiPro.Presentation.Navigation;

namespace ShichuSuimeiPro.Presentation.ViewModels;

/// <summary>テーマ別ライフマップの各テーマ画面（プロプレミアム限定）。</summary>
public sealed partial class ThemeDetailViewModel : ObservableObject
{
    /// <summary>棒の高さ（段階ごと、最大の高さに対する割合）。</summary>
    private const double MaxBarHeight = 120;

    private readonly IShichuCalculationEngine _engine;
    private ChartResult? _chart;

    public ThemeDetailViewModel(ThemeKind theme, IShichuCalculationEngine engine)
    {
        Theme = theme;
        _engine = engine;
        // The backing field is set directly so that the generated change hook, and with it
        // Refresh, does not run during construction. Refresh first runs when SetChart is called.
        // The first entry serves as the default range.
        _selectedRangeOption = RangeOptions[0];
    }

    public ThemeKind Theme { get; }

    public string Title => ThemeScoreCalculator.DisplayName(Theme);

    /// <summary>
    /// Health and Relationship each get their own disclaimer. Every other theme falls back to the
    /// general one, which the strong-years card also shows.
    /// </summary>
    public string DisclaimerText => Theme switch
    {
        ThemeKind.Health => ThemeScoreCalculator.HealthDisclaimerText,
        ThemeKind.Relationship => ThemeScoreCalculator.RelationshipDisclaimerText,
        _ => ThemeScoreCalculator.DisclaimerText,
    };

    public IReadOnlyList<ThemeLifeMapRangeOption> RangeOptions { get; } = ThemeLifeMapViewModel.DefaultRangeOptions();

    [ObservableProperty]
    private ThemeLifeMapRangeOption _selectedRangeOption;

    /// <summary>
    /// Changing the range rebuilds the bars and cards. Refresh keeps the selected year if that year
    /// is still in the new range.
    /// </summary>
    partial void OnSelectedRangeOptionChanged(ThemeLifeMapRangeOption value) => Refresh();

    [ObservableProperty]
    private bool _isChartStale;

    [ObservableProperty]
    private string _status = "鑑定を実行すると、年ごとの流れが表示されます。";

    /// <summary>選択中の年の棒（未選択は null）。</summary>
    [ObservableProperty]
    private ThemeDetailBarPoint? _selectedBar;

    /// <summary>
    /// A new selection only rebuilds the cards. The bars stay as they are.
    /// </summary>
    partial void OnSelectedBarChanged(ThemeDetailBarPoint? value) => RefreshCards();

    public ObservableCollection<ThemeDetailBarPoint> Bars { get; } = [];
    public ObservableCollection<ThemeHighlightCard> Cards { get; } = [];

    public void SetChart(ChartResult? chart)
    {
        // Passing null clears the bars and cards and shows the prompt to run a reading.
        _chart = chart;
        Refresh();
    }

    /// <summary>年を選び、その年のカードを出す。表示幅の外の年は選べない。</summary>
    public void ApplySelectedYear(int year)
    {
        // Only years already in Bars can be chosen. For any other year the status shows a message
        // and the current selection is left unchanged.
        var bar = Bars.FirstOrDefault(b => b.Year == year);
        if (bar is null)
        {
            Status = $"{year}年は表示範囲の外です。表示幅を広げてから選んでください。";
            return;
        }
        SelectedBar = bar;
    }

    private void Refresh()
    {
        // The year is saved before the bars are cleared, so it can be looked up again in the
        // rebuilt list.
        var selectedYear = SelectedBar?.Year;
        SelectedBar = null;
        Bars.Clear();
        Cards.Clear();
        if (!AppEdition.IsPremium)
        {
            Status = "テーマ別ライフマップはプロプレミアム版限定の機能です。";
            return;
        }
        if (_chart is null)
        {
            Status = "鑑定を実行すると、年ごとの流れが表示されます。";
            return;
        }

        var annuals = ThemeLifeMapViewModel.AnnualsFor(_engine, _chart, SelectedRangeOption.Mode);
        // Ages are keyed by year, so the annual list must hold each year only once, or
        // ToDictionary throws.
        var ages = annuals.ToDictionary(a => a.Year, a => a.Age);
        foreach (var s in ThemeScoreCalculator.Compute(_chart, annuals, [Theme]).Where(s => s.Theme == Theme))
        {
            // Ratios scale the 120 height. Strong gives 120, rising 72, adjust 48, and any other
            // level 18, which keeps quiet years visible.
            var ratio = s.Level switch
            {
                ThemeScoreCalculator.LevelStrong => 1.0,
                ThemeScoreCalculator.LevelRising => 0.6,
                ThemeScoreCalculator.LevelAdjust => 0.4,
                _ => 0.15,
            };
            Bars.Add(new ThemeDetailBarPoint(s.Year, ages[s.Year], s.Level, ThemeLifeMapViewModel.LevelSymbol(s.Level), MaxBarHeight * ratio, s.ReasonText));
        }
        // All is true for an empty list, so no bars leads to the no-movement notice. This means
        // Bars[0] is only read when at least one bar exists.
        Status = Bars.All(b => b.Level == ThemeScoreCalculator.LevelNormal)
            ? ThemeScoreCalculator.NoMovementNoticeText(Title)
            : $"{Bars[0].Year}年〜{Bars[^1].Year}年（{SelectedRangeOption.Label}）の{Title}の流れです。";
        // 選択中の年は、新しい範囲にもあれば選び直す。
        SelectedBar = Bars.FirstOrDefault(b => b.Year == selectedYear);
        // This is called explicitly because the selection may not change, for example from null to
        // null. In that case the change hook does not fire.
        RefreshCards();
    }

    private void RefreshCards()
    {
        Cards.Clear();
        if (_chart is null) return;
        var profile = ThemeScoreCalculator.BuildProfile(_chart, Theme);
        Cards.Add(new ThemeHighlightCard("命式の注目点", profile.HighlightText, profile.SummaryText));
        var strong = Bars.Where(b => b.Level == ThemeScoreCalculator.LevelStrong).Select(b => $"{b.Year}年").ToList();
        // A dash stands in when no year reaches the strong level.
        Cards.Add(new ThemeHighlightCard("動きが強まる年", strong.Count == 0 ? "—" : string.Join("・", strong), DisclaimerText));
        // The third card appears only while a year is selected.
        if (SelectedBar is { } bar)
            Cards.Add(new ThemeHighlightCard($"{bar.Year}年（{bar.Age}歳）", bar.Symbol, bar.ReasonText));
    }
}
