/*
 * Defines request, result and exporter contracts for two PDF reports. One compares a history chart
 * with a current chart under given labels; the other covers a period between two dates with large,
 * small and yearly luck texts.
 */
using System.Text.Encodings.Web;
using System.Text.Json;
using FortuneKit.Application.TelemetryDiagnostics;
using ShichuSuimeiPro.Core.Domain;
using ShichuSuimeiPro.Core.Services;
using ShichuSuimeiPro.Rulesets;

namespace ShichuSuimeiPro.Application.Operations;

/// <summary>
/// WatermarkText defaults to an empty string and License to null, so callers may omit both.
/// </summary>
public sealed record DiffReportPdfRequest(string OutputPath, ChartResult HistoryChart, ChartResult CurrentChart,
    string HistoryLabel, string CurrentLabel,
    string RuleSetId,
    string WatermarkText = "", FortuneKit.Domain.ProLicense? License = null);

/// <summary>
/// OutputBytes reports the written file size as an int.
/// </summary>
public sealed record DiffReportPdfResult(string OutputPath, int OutputBytes);

public interface IDiffReportPdfExporter
{
    DiffReportPdfResult Export(DiffReportPdfRequest request);
}

/// <summary>
/// The three luck values are passed as already-prepared strings, not computed by the exporter
/// contract.
/// </summary>
public sealed record TakujitsuReportPdfRequest(string OutputPath, ChartResult Chart,
    string LargeLuck, string SmallLuck, string YearlyLuck,
    DateTime PeriodStart, DateTime PeriodEnd, string RuleSetId,
    string WatermarkText = "", FortuneKit.Domain.ProLicense? License = null);

public sealed record TakujitsuReportPdfResult(string OutputPath, int OutputBytes);

public interface ITakujitsuReportPdfExporter
{
    TakujitsuReportPdfResult Export(TakujitsuReportPdfRequest request);
}
