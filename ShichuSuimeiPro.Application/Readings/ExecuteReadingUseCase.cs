/*
 * Runs one reading: the rule set's profile goes to the calculation engine, as in the batch
 * reading, and the chart, its monthly fortunes for the chart's base year and the professional
 * reading text for the theme come back together. CompareAllRuleSets calculates the same person
 * under every rule set in catalogue order and notes, for each, where it differs from the first.
 */
using FortuneKit.Application.Operations;
using ShichuSuimeiPro.Core.Domain;
using ShichuSuimeiPro.Core.Services;
using ShichuSuimeiPro.Rulesets;

namespace ShichuSuimeiPro.Application.Readings;

/// <summary>鑑定 1 回ぶんの結果（命式・その年の月運・鑑定文）。</summary>
public sealed record ReadingExecutionResult(ChartResult Chart, IReadOnlyList<MonthlyFortuneRow> MonthlyFortunes, ReadingTextDto Text);

/// <summary>流派比較の 1 行。DifferenceMemo は基準（先頭の流派）との違い。</summary>
public sealed record RuleSetComparisonRowDto(
    string RuleSetId,
    string DisplayName,
    string YearPillar,
    string MonthPillar,
    string DayPillar,
    string HourPillar,
    string Structure,
    string Yojin,
    string VoidBranches,
    string DifferenceMemo);

public sealed class ExecuteReadingUseCase
{
    private readonly IShichuCalculationEngine _engine;
    private readonly IRuleSetCatalog _catalog;
    private readonly IProfessionalReadingTextGenerator _textGenerator;

    public ExecuteReadingUseCase(IShichuCalculationEngine engine, IRuleSetCatalog catalog, IProfessionalReadingTextGenerator textGenerator)
    {
        _engine = engine;
        _catalog = catalog;
        _textGenerator = textGenerator;
    }

    /// <summary>指定の流派で命式を出し、テーマの鑑定文を添える。未知の流派 ID は例外。</summary>
    public ReadingExecutionResult Execute(BirthProfile input, string ruleSetId, string theme)
    {
        var chart = _engine.Calculate(input, _catalog.GetRequired(ruleSetId).Profile);
        return new ReadingExecutionResult(chart, _engine.BuildMonthlyFortunes(chart, chart.AnnualBaseYear), _textGenerator.Generate(chart, theme));
    }

    /// <summary>全流派で同じ人の命式を出し、1 流派 1 行で並べる（先頭の流派が比較の基準）。</summary>
    public IReadOnlyList<RuleSetComparisonRowDto> CompareAllRuleSets(BirthProfile input)
    {
        var charts = _catalog.GetAll().Select(d => (Descriptor: d, Chart: _engine.Calculate(input, d.Profile))).ToList();
        var baseline = charts.Count > 0 ? Facts(charts[0].Chart) : [];
        return charts.Select((c, i) =>
        {
            var facts = Facts(c.Chart);
            var diffs = facts.Where(f => baseline.First(b => b.Label == f.Label).Value != f.Value)
                .Select(f => $"{f.Label}（{baseline.First(b => b.Label == f.Label).Value}→{f.Value}）")
                .ToList();
            var memo = i == 0 ? "比較の基準" : diffs.Count == 0 ? "基準と同じ判定" : "基準と異なる：" + string.Join("・", diffs);
            return new RuleSetComparisonRowDto(
                c.Descriptor.RuleSetId, c.Descriptor.DisplayName,
                facts[0].Value, facts[1].Value, facts[2].Value, facts[3].Value,
                facts[6].Value, facts[7].Value, facts[8].Value, memo);
        }).ToList();
    }

    /// <summary>比較する項目（柱・月支蔵干・身強身弱・格局・用神・空亡）の順に並べた値。</summary>
    private static List<(string Label, string Value)> Facts(ChartResult chart) =>
    [
        ("年柱", chart.YearPillar.Pillar.Kanji),
        ("月柱", chart.MonthPillar.Pillar.Kanji),
        ("日柱", chart.DayPillar.Pillar.Kanji),
        ("時柱", chart.HourPillar?.Pillar.Kanji ?? "—"),
        ("月支蔵干", chart.MonthPillar.SelectedHiddenStem),
        ("身強身弱", chart.Strength.Label),
        ("格局", chart.Structure.Name),
        ("用神", chart.Yojin.PrimaryElement ?? ""),
        ("空亡", chart.VoidBranches + chart.Profile.VoidLabel),
    ];
}
