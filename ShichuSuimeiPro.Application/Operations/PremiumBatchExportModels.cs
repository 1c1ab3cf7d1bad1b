/*
 * Contracts for a premium batch kind choice and the Kaiun Techo PDF. The request carries a chart,
 * the year with its monthly and yearly fortunes, one calendar SVG per month, and the output folder.
 */
using FortuneKit.Application.Operations;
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
    string CustomerName,
    int Year,
    ChartResult PersonChart,
    IReadOnlyList<MonthlyFortuneRow> MonthlyFortunes,
    AnnualFortuneRow YearFortune,
    IReadOnlyList<string> MonthCalendarSvgs,
    string OutputDirectory,
    PractitionerProfile? Profile = null,
    bool IsTrial = false,
    string? DesignThemeId = null);

public sealed record KaiunTechoPdfResult(string OutputPath, long BytesWritten, int PageCount, DateTimeOffset CreatedAt, string Message);

public interface IKaiunTechoPdfExporter
{
    KaiunTechoPdfResult Export(KaiunTechoPdfRequest request);
}
