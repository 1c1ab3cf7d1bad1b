/*
 * Contract for a monthly deep report PDF for one chart; the target month is given as separate Year
 * and Month integers.
 */
using ShichuSuimeiPro.Core.Domain;
using ShichuSuimeiPro.Core.Services;
using ShichuSuimeiPro.Rulesets;

namespace ShichuSuimeiPro.Application.Operations;

/// <summary>
/// Year and Month are plain ints, so the record itself does not check their range.
/// </summary>
public sealed record MonthlyDeepReportPdfRequest(
    string OutputPath,
    ChartResult Chart,
    int Year,
    int Month,
    string RuleSetId,
    string WatermarkText = "",
    FortuneKit.Domain.ProLicense? License = null);

public sealed record MonthlyDeepReportPdfResult(string OutputPath, int OutputBytes);

public interface IMonthlyDeepReportPdfExporter
{
    MonthlyDeepReportPdfResult Export(MonthlyDeepReportPdfRequest request);
}
