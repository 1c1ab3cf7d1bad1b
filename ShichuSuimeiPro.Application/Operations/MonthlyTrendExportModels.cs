/*
 * Contract for a monthly deep report PDF for one chart and year, built from that year's monthly
 * fortune rows.
 */
using FortuneKit.Application.Operations;
using ShichuSuimeiPro.Core.Domain;
using ShichuSuimeiPro.Core.Services;
using ShichuSuimeiPro.Rulesets;

namespace ShichuSuimeiPro.Application.Operations;

/// <summary>
/// MonthlyFortunes are the engine's rows for Year; the record itself does not check them.
/// </summary>
public sealed record MonthlyDeepReportPdfRequest(
    string CustomerName,
    int Year,
    ChartResult PersonChart,
    IReadOnlyList<MonthlyFortuneRow> MonthlyFortunes,
    string OutputDirectory,
    PractitionerProfile? Profile = null,
    bool IsTrial = false,
    string? DesignThemeId = null);

public sealed record MonthlyDeepReportPdfResult(string OutputPath, long BytesWritten, int PageCount, DateTimeOffset CreatedAt, string Message);

public interface IMonthlyDeepReportPdfExporter
{
    MonthlyDeepReportPdfResult Export(MonthlyDeepReportPdfRequest request);
}
