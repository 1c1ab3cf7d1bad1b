/*
 * Separates chart work from solar-term data. The engine turns a birth profile and a rule set into
 * a chart, and then builds annual and monthly fortunes from that chart. The term provider answers
 * the boundary lookups for a date or a year.
 */
using ShichuSuimeiPro.Core.Domain;

namespace ShichuSuimeiPro.Core.Services;

public interface IShichuCalculationEngine
{
    /// <summary>規則集と計算プロファイル付きで命式を算出する。</summary>
    ChartResult Calculate(BirthProfile profile, CalculationProfile calc, int? baseYear = null);
    IReadOnlyList<MonthlyFortuneRow> BuildMonthlyFortunes(ChartResult chart, int year);
    IReadOnlyList<AnnualFortuneRow> BuildAnnualFortuneRange(ChartResult chart, int fromYear, int years);
    Pillar DayPillarFor(DateOnly date);
    DateOnly YearSwitchDate(int year);
    int SolarYearOf(DateOnly date);
}

public interface ISolarTermProvider
{
    string MasterVersion { get; }
    IReadOnlyList<SetsuTerm> Terms { get; }
    SetsuTerm FindRisshun(int year);
    SetsuTerm FindPreviousOrEqual(DateTime jst);
    SetsuTerm FindNext(DateTime jst);
    DateTime ApproximateWinterSolstice(int year);
}
