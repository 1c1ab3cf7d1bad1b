/*
 * Writes the reading as a file a word processor opens: plain UTF-8 text (with a byte order mark,
 * as the batch CSV) or RTF. Both carry the same lines: a header with title, subject, rule set and
 * brand, the reading text with its 【】 headings, the detail rows grouped by their group in order
 * of first appearance ("Label: Value（Note）"), and the disclaimer. In RTF every character beyond
 * ASCII is written as a \uN? escape, so Japanese survives any code page.
 */
using System.Text;
using FortuneKit.Pdf;
using ShichuSuimeiPro.Application.Operations;

namespace ShichuSuimeiPro.Pdf;

/// <summary>
/// 鑑定文のテキスト／RTF書き出し。
/// </summary>
public sealed class TextReportExporter : ITextReportExporter
{
    /// <inheritdoc />
    public TextReportExportResult Export(TextReportExportRequest request)
    {
        if (string.IsNullOrWhiteSpace(request.SubjectName))
        {
            throw new ArgumentException("Subject name is required.", nameof(request));
        }

        if (string.IsNullOrWhiteSpace(request.OutputDirectory))
        {
            throw new ArgumentException("Output directory is required.", nameof(request));
        }

        Directory.CreateDirectory(request.OutputDirectory);
        var profile = request.Profile ?? ShichuBranding.DefaultProfile;
        var lines = new List<string>
        {
            string.IsNullOrWhiteSpace(request.Title) ? "鑑定書" : $"鑑定書（{request.Title}）",
            $"対象：{request.SubjectName} 様",
            $"流派：{request.RuleSetName}",
            $"作成：{profile.Brand}　{DateTime.Now:yyyy年M月d日}",
            "",
        };
        lines.AddRange(request.Sections.Replace("\r\n", "\n").Trim().Split('\n'));
        foreach (var group in request.Lines.GroupBy(l => l.Group))
        {
            lines.Add("");
            lines.Add($"■ {group.Key}");
            lines.AddRange(group.Select(l => $"{l.Label}: {l.Value}{(string.IsNullOrWhiteSpace(l.Note) ? "" : $"（{l.Note}）")}"));
        }

        lines.AddRange(["", "■ 免責事項", profile.Disclaimer]);

        var isRtf = request.Format == TextReportFormat.Rtf;
        var filePath = Path.Combine(request.OutputDirectory, PdfReportComponents.MakeSafeFileName(
            $"{request.SubjectName}_{DateTime.Now:yyyyMMdd_HHmmss}_鑑定文.{(isRtf ? "rtf" : "txt")}"));
        if (isRtf)
        {
            File.WriteAllText(filePath, ToRtf(lines), Encoding.ASCII);
        }
        else
        {
            File.WriteAllText(filePath, string.Join(Environment.NewLine, lines) + Environment.NewLine, new UTF8Encoding(true));
        }

        return new TextReportExportResult(
            filePath,
            new FileInfo(filePath).Length,
            DateTimeOffset.Now,
            isRtf ? "鑑定文をRTFで書き出しました。" : "鑑定文をテキストで書き出しました。");
    }

    /// <summary>1 行 1 段落の RTF。題名は大きく、【】と■の行は太字にする。</summary>
    private static string ToRtf(IReadOnlyList<string> lines)
    {
        var sb = new StringBuilder(@"{\rtf1\ansi\ansicpg932\deff0{\fonttbl{\f0\fnil\fcharset128 MS Mincho;}}\uc1\f0\fs21").Append("\r\n");
        for (var i = 0; i < lines.Count; i++)
        {
            var line = lines[i];
            var style = i == 0 ? @"\b\fs32 " : line.StartsWith('【') || line.StartsWith('■') ? @"\b " : "";
            sb.Append(@"{\pard ").Append(style);
            foreach (var c in line)
            {
                sb.Append(c switch
                {
                    '\\' or '{' or '}' => "\\" + c,
                    < (char)0x80 => c.ToString(),
                    _ => $"\\u{(short)c}?",
                });
            }

            sb.Append("\\par}\r\n");
        }

        return sb.Append('}').ToString();
    }
}
