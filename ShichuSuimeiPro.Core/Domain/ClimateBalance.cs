/*
 * Stores four separate scores beside the verdict strings; the record itself never derives either
 * from the other.
 */
namespace ShichuSuimeiPro.Core.Domain;

public sealed record ClimateBalance(
    double WarmScore,
    double ColdScore,
    double DryScore,
    double WetScore,
    string WarmColdVerdict,
    string DryWetVerdict,
    string NeededElement,
    string Summary);
