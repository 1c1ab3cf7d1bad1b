/*
 * Contract for a perpetual calendar PDF: a chart, a start-to-end year range, a rule set id, and an
 * optional watermark and licence; the result reports the path and byte count.
 */
using ShichuSuimeiPro.Core.Domain;

namespace ShichuSuimeiPro.Application.Operations;

public sealed record PerpetualCalendarPdfRequest(
    string OutputPath,
    ChartResult Chart,
    int StartYear,
    int EndYear,
    string RuleSetId,
    string WatermarkText = "",
    FortuneKit.Domain.ProLicense? License = null);

public sealed record PerpetualCalendarPdfResult(string OutputPath, int OutputBytes);

public interface IPerpetualCalendarPdfExporter
{
    PerpetualCalendarPdfResult Export(PerpetualCalendarPdfRequest request);
}
