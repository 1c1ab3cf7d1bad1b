/*
 * Contract for exporting a reading text with its detail rows to a file, in plain text or RTF,
 * under the subject, title, rule set and practitioner profile.
 */
using FortuneKit.Application.Operations;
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
    Rtf,
    Text = Txt,
    PlainText = Txt,
}

/// <summary>書き出す鑑定文一式。Sections は見出し【】付きの本文、Lines は明細表の行。</summary>
public sealed class TextReportExportRequest(
    string subjectName,
    string? title,
    string ruleSetName,
    string sections,
    IReadOnlyList<ReadingLineDto> lines,
    string outputDirectory,
    TextReportFormat format,
    PractitionerProfile? profile)
{
    public string SubjectName { get; } = subjectName;
    public string? Title { get; } = title;
    public string RuleSetName { get; } = ruleSetName;
    public string Sections { get; } = sections;
    public IReadOnlyList<ReadingLineDto> Lines { get; } = lines;
    public string OutputDirectory { get; } = outputDirectory;
    public TextReportFormat Format { get; } = format;
    public PractitionerProfile? Profile { get; } = profile;
}

public sealed record TextReportExportResult(string OutputPath, long BytesWritten, DateTimeOffset CreatedAt, string Message);

public interface ITextReportExporter
{
    TextReportExportResult Export(TextReportExportRequest request);
}
