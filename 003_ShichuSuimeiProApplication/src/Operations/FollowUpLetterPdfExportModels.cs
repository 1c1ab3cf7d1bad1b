/*
 * Contract for a follow-up letter PDF. The request carries a chart, precomputed yearly fortunes
 * and a year range from FromYear to ToYear; the result reports the path and byte count.
 */
using ShichuSuimeiPro.Core.Domain;
using ShichuSuimeiPro.Rulesets;

namespace ShichuSuimeiPro.Application.Operations;

public sealed record FollowUpLetterPdfRequest(string OutputPath, ChartResult Chart,
    IReadOnlyList<ShichuYearFortune> YearlyFortunes,
    int FromYear, int ToYear, string RuleSetId,
    string WatermarkText = "", FortuneKit.Domain.ProLicense? License = null);

public sealed record FollowUpLetterPdfResult(string OutputPath, int OutputBytes);

public interface IFollowUpLetterPdfExporter
{
    FollowUpLetterPdfResult Export(FollowUpLetterPdfRequest request);
}
