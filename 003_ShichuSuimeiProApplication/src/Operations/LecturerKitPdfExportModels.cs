/*
 * Contracts for a lecturer kit PDF. The request carries a chart, optional daiun pillars and
 * fortune lists, family and customer lists, a scope and a level, and SNS label size in
 * millimetres. The result reports SNS and print page counts separately from the total bytes.
 */
using ShichuSuimeiPro.Core.Domain;
using ShichuSuimeiPro.Core.Services;
using ShichuSuimeiPro.Rulesets;

namespace ShichuSuimeiPro.Application.Operations;

/// <summary>
/// Chooses how much of the chart the kit covers, named from pillars only up to full.
/// </summary>
public enum LecturerKitScope
{
    PillarsOnly,
    ToTenGod,
    Full
}

public enum LecturerKitLevel
{
    Beginner,
    Intermediate
}

/// <summary>
/// DaiunPillars, RecentFortunes and UpcomingFortunes may be null, while SelectedDaiunStartAges,
/// FamilyMembers and Customers must be given as lists. KaiunLevelOverride stays null unless a
/// caller sets it.
/// </summary>
public sealed record LecturerKitPdfRequest(
    string OutputPath,
    ChartResult Chart,
    IReadOnlyList<DaiunPillar>? DaiunPillars,
    IReadOnlyList<int> SelectedDaiunStartAges,
    IReadOnlyList<ShichuYearFortune>? RecentFortunes,
    IReadOnlyList<ShichuDateGuidance>? UpcomingFortunes,
    IReadOnlyList<CustomerRecord> FamilyMembers,
    IReadOnlyList<CustomerRecord> Customers,
    string RuleSetId,
    LecturerKitScope Scope,
    LecturerKitLevel Level,
    double SnsLabelWidthMm,
    double SnsLabelHeightMm,
    string WatermarkText = "",
    FortuneKit.Domain.ProLicense? License = null,
    KaiunLevel? KaiunLevelOverride = null);

public sealed record LecturerKitPdfResult(string OutputPath, int OutputBytes, int SnsPageCount, int PrintPageCount);

public interface ILecturerKitPdfExporter
{
    LecturerKitPdfResult Export(LecturerKitPdfRequest request);
}
