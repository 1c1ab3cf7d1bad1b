/*
 * Contract for a life map PDF from a chart and its daiun pillars, with an optional year range and
 * an optional watermark and licence.
 */
using ShichuSuimeiPro.Core.Domain;
using ShichuSuimeiPro.Rulesets;

namespace ShichuSuimeiPro.Application.Operations;

/// <summary>
/// YearFrom and YearTo are nullable, so either end of the range may be left open for the exporter
/// to decide.
/// </summary>
public sealed record LifeMapPdfRequest(string OutputPath, ChartResult Chart,
    IReadOnlyList<DaiunPillar> DaiunPillars,
    int? YearFrom, int? YearTo,
    string RuleSetId,
    string WatermarkText = "", FortuneKit.Domain.ProLicense? License = null);

public sealed record LifeMapPdfResult(string OutputPath, int OutputBytes);

public interface ILifeMapPdfExporter
{
    LifeMapPdfResult Export(LifeMapPdfRequest request);
}
