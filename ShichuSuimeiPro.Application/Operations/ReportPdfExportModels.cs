/*
 * Defines request, result and exporter contracts for two PDF reports. One lists the fortune changes
 * since the last check and those ahead; the other scans a span of days for a purpose.
 */
using System.Text.Encodings.Web;
using System.Text.Json;
using FortuneKit.Application.Operations;
using ShichuSuimeiPro.Core.Domain;
using ShichuSuimeiPro.Core.Services;
using ShichuSuimeiPro.Rulesets;

namespace ShichuSuimeiPro.Application.Operations;

/// <summary>
/// SinceLastCheckEvents matter only when HasPreviousCheck is true; Profile, IsTrial and
/// DesignThemeId may be omitted.
/// </summary>
public sealed record DiffReportPdfRequest(string CustomerName, DateOnly FromDate, DateOnly ToDate,
    bool HasPreviousCheck,
    IReadOnlyList<ChangeEvent> SinceLastCheckEvents, IReadOnlyList<ChangeEvent> UpcomingEvents,
    string OutputDirectory,
    PractitionerProfile? Profile = null, bool IsTrial = false, string? DesignThemeId = null);

/// <summary>
/// BytesWritten reports the written file size.
/// </summary>
public sealed record DiffReportPdfResult(string OutputPath, long BytesWritten, int PageCount, DateTimeOffset CreatedAt, string Message);

public interface IDiffReportPdfExporter
{
    DiffReportPdfResult Export(DiffReportPdfRequest request);
}

/// <summary>
/// Purpose is a label only; the days from FromDate are scanned the same way for every purpose.
/// </summary>
public sealed record TakujitsuReportPdfRequest(string CustomerName, string Purpose,
    DateOnly FromDate, int Days, ChartResult Chart, string OutputDirectory,
    PractitionerProfile? Profile = null, bool IsTrial = false, string? DesignThemeId = null);

public sealed record TakujitsuReportPdfResult(string OutputPath, long BytesWritten, int PageCount, DateTimeOffset CreatedAt, string Message);

public interface ITakujitsuReportPdfExporter
{
    TakujitsuReportPdfResult Export(TakujitsuReportPdfRequest request);
}
