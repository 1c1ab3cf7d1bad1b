/*
 * Writes the appointments whose local date falls in [FromDate, FromDate + Days) as an iCalendar
 * file (RFC 5545): UTF-8 without byte order mark, CRLF line ends, TEXT values escaped, lines
 * longer than 75 octets folded at character boundaries, times in UTC. Each appointment gets one
 * hour. A window with no appointments still gives a valid calendar, with no VEVENT.
 */
using System.Text;
using ShichuSuimeiPro.Application.Operations;

namespace ShichuSuimeiPro.Pdf;

/// <summary>
/// 予約の iCalendar（.ics）書き出し。
/// </summary>
public sealed class IcsExporter : IIcsExporter
{
    /// <summary>予約一件の長さ（予約に終了時刻が無いため）。</summary>
    private static readonly TimeSpan DefaultDuration = TimeSpan.FromMinutes(60);

    /// <inheritdoc />
    public IcsExportResult Export(IcsExportRequest request)
    {
        if (string.IsNullOrWhiteSpace(request.OutputDirectory))
        {
            throw new ArgumentException("Output directory is required.", nameof(request));
        }

        if (request.Days < 1)
        {
            throw new ArgumentException("Days must be at least 1.", nameof(request));
        }

        Directory.CreateDirectory(request.OutputDirectory);
        var to = request.FromDate.AddDays(request.Days);
        var events = request.Appointments
            .Where(a => DateOnly.FromDateTime(a.ScheduledAt.LocalDateTime) is var d && d >= request.FromDate && d < to)
            .OrderBy(a => a.ScheduledAt)
            .ToList();

        var stamp = Utc(DateTimeOffset.UtcNow);
        var sb = new StringBuilder();
        void Line(string text)
        {
            // 75 オクテットを超える行は、文字の途中で切らずに折り返す（続きの行は空白 1 つで始める）。
            var octets = 0;
            foreach (var rune in text.EnumerateRunes())
            {
                if (octets + rune.Utf8SequenceLength > 75)
                {
                    sb.Append("\r\n ");
                    octets = 1;
                }

                sb.Append(rune.ToString());
                octets += rune.Utf8SequenceLength;
            }

            sb.Append("\r\n");
        }

        Line("BEGIN:VCALENDAR");
        Line("VERSION:2.0");
        Line("PRODID:-//ShichuSuimeiPro//Appointments//JA");
        Line("CALSCALE:GREGORIAN");
        Line("METHOD:PUBLISH");
        Line("X-WR-CALNAME:" + Escape("鑑定予約"));
        foreach (var a in events)
        {
            Line("BEGIN:VEVENT");
            Line($"UID:{a.AppointmentId}-{a.ScheduledAt.UtcDateTime:yyyyMMddTHHmmss}@shichu-suimei-pro");
            Line("DTSTAMP:" + stamp);
            Line("DTSTART:" + Utc(a.ScheduledAt));
            Line("DTEND:" + Utc(a.ScheduledAt + DefaultDuration));
            Line("SUMMARY:" + Escape($"鑑定：{a.CustomerName}"));
            Line("DESCRIPTION:" + Escape($"テーマ：{a.Theme}\n鑑定料：{a.Fee:N0}円\n状態：{a.Status}{(string.IsNullOrWhiteSpace(a.Notes) ? "" : "\n" + a.Notes)}"));
            Line("END:VEVENT");
        }

        Line("END:VCALENDAR");

        var filePath = Path.Combine(request.OutputDirectory, $"鑑定予約_{request.FromDate:yyyyMMdd}-{to.AddDays(-1):yyyyMMdd}.ics");
        File.WriteAllText(filePath, sb.ToString(), new UTF8Encoding(false));
        return new IcsExportResult(
            filePath,
            events.Count,
            events.Count == 0
                ? "対象期間に予約はありません（予定のないカレンダーを書き出しました）。"
                : $"{events.Count}件の予約をカレンダー（.ics）に書き出しました。");
    }

    private static string Utc(DateTimeOffset at) => at.UtcDateTime.ToString("yyyyMMdd'T'HHmmss'Z'");

    /// <summary>TEXT 値のエスケープ（\ ; , と改行）。</summary>
    private static string Escape(string text) => text
        .Replace("\\", "\\\\").Replace(";", "\\;").Replace(",", "\\,")
        .Replace("\r\n", "\n").Replace("\n", "\\n");
}
