/*
 * Contracts for a premium batch kind choice and the Kaiun Techo PDF. The request carries a chart,
 * a reference moment AsOf, a rule set id, and an optional watermark and licence.
 */
using FortuneKit.Domain;
using ShichuSuimeiPro.Core.Domain;
using ShichuSuimeiPro.Rulesets;

namespace ShichuSuimeiPro.Application.Operations;

/// <summary>
/// Names the three premium batch outputs.
/// </summary>
public enum PremiumBatchKind
{
    Techo,
    Diff,
    Monthly
}

public sealed record KaiunTechoPdfRequest(
    string OutputPath,
    ChartResult Chart,
    DateTime AsOf,
    string RuleSetId,
    string WatermarkText = "",
    FortuneKit.Domain.ProLicense? License = null);

public sealed record KaiunTechoPdfResult(string OutputPath, int OutputBytes);

public interface IKaiunTechoPdfExporter
{
    KaiunTechoPdfResult Export(KaiunTechoPdfRequest request);
}
