/*
 * Contract for a PDF comparing one chart across rule sets, starting from the given rule set id,
 * with an optional watermark and licence.
 */
using ShichuSuimeiPro.Core.Domain;
using ShichuSuimeiPro.Rulesets;

namespace ShichuSuimeiPro.Application.Operations;

public sealed record RuleSetComparisonPdfRequest(string OutputPath, ChartResult Chart,
    string RuleSetId,
    string WatermarkText = "", FortuneKit.Domain.ProLicense? License = null);

public sealed record RuleSetComparisonPdfResult(string OutputPath, int OutputBytes);

public interface IRuleSetComparisonPdfExporter
{
    RuleSetComparisonPdfResult Export(RuleSetComparisonPdfRequest request);
}
