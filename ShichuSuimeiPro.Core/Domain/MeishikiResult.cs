/*
 * Immutable value records that carry a finished reading from the calculation code to its callers.
 * They only hold data: nothing here computes, checks or orders values, so ranges and consistency
 * rest on whoever builds them.
 */
namespace ShichuSuimeiPro.Core.Domain;

public sealed record AuxiliaryPillars(
    Pillar Meikyu,
    string MeikyuNayin,
    Pillar Taigen,
    string TaigenNayin,
    Pillar Taisoku,
    string TaisokuNayin,
    Pillar Shinkyu,
    string ShinkyuNayin);

public sealed record YojinSupplement(
    bool HasTsukan,
    string TsukanElement,
    string TsukanNote,
    string ByoElement,
    string YakuElement,
    string ByoyakuNote);

public sealed record YojinAssessment(
    string PrimaryElement,
    string FavorableElement,
    string UnfavorableElement,
    string ChokoStems,
    string Detail);

/// <summary>
/// Ages and StartYear are stored as given, so EndAge is not checked against StartAge.
/// </summary>
public sealed record LuckCycleRow(
    int StartAge,
    int EndAge,
    int StartYear,
    Pillar Pillar,
    string StemTenGod,
    string TwelveStage,
    string Note);

/// <summary>
/// Records compare by value, so two rows with the same fields are equal and count as duplicates.
/// </summary>
public sealed record AnnualFortuneRow(
    int Year,
    int Age,
    Pillar Pillar,
    string StemTenGod,
    string TwelveStage,
    bool IsVoidYear,
    string Note);
