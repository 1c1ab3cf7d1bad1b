/*
 * Contracts for exporting social-media card images. A single request drives either one card or a
 * week of cards, and the template, size and colour theme default to TodayKanji, Square and White.
 */
using ShichuSuimeiPro.Core.Domain;
using ShichuSuimeiPro.Rulesets;

namespace ShichuSuimeiPro.Application.Operations;

/// <summary>
/// The guidance, fortune dates, labels and week start are all optional. Which of them matter
/// depends on the chosen template, such as WeekStartDate for a week calendar.
/// </summary>
public sealed record SnsCardExportRequest(
    string OutputPath,
    ChartResult Chart,
    ShichuDateGuidance? TodayGuidance = null,
    IReadOnlyList<ShichuDateGuidance>? FortuneDatesInWindow = null,
    IReadOnlyList<string>? FortuneLabels = null,
    string Heading = "",
    string Advice = "",
    SnsCardTemplateKind Template = SnsCardTemplateKind.TodayKanji,
    DateOnly? WeekStartDate = null,
    SnsCardSizeKind Size = SnsCardSizeKind.Square,
    SnsCardColorThemeKind ColorTheme = SnsCardColorThemeKind.White);

public sealed record SnsCardExportResult(string OutputPath, int OutputBytes);
/// <summary>
/// Wraps the per-card results of a week export in one object.
/// </summary>
public sealed record SnsWeekExportSummary(IReadOnlyList<SnsCardExportResult> Results);

public interface ISnsCardImageExporter
{
    SnsCardExportResult Export(SnsCardExportRequest request);
    /// <summary>
    /// Returns one result per written image, using the same request shape as a single export.
    /// </summary>
    IReadOnlyList<SnsCardExportResult> ExportWeek(SnsCardExportRequest request);
}
