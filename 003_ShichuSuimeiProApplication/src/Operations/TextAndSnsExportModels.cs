/*
 * Contract for exporting a chart with its reading text to a file, in plain text or RTF, with
 * optional mail reading options.
 */
using ShichuSuimeiPro.Application.Readings;
using ShichuSuimeiPro.Core.Domain;
using ShichuSuimeiPro.Core.Services;

namespace ShichuSuimeiPro.Application.Operations;

/// <summary>
/// Selects the output file format of the text report.
/// </summary>
public enum TextReportFormat
{
    Txt,
    Rtf
}

public sealed record TextReportExportRequest(string OutputPath, ChartResult Chart, ReadingTextDto Reading, TextReportFormat Format, CoreMailReadingOptions? MailReadingOptions = null);
public sealed record TextReportExportResult(string OutputPath, int OutputBytes);

public interface ITextReportExporter
{
    TextReportExportResult Export(TextReportExportRequest request);
}
