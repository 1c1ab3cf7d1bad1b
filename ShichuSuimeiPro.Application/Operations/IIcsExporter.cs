namespace ShichuSuimeiPro.Application.Operations;

/// <summary>
/// Contract for exporting a calendar file from its request.
/// </summary>
public interface IIcsExporter
{
    IcsExportResult Export(IcsExportRequest request);
}

/// <summary>予約を iCalendar へ書き出す依頼。FromDate から Days 日間の予約が対象。</summary>
public sealed record IcsExportRequest(
    IReadOnlyList<FortuneKit.Application.Practice.AppointmentDto> Appointments,
    DateOnly FromDate,
    int Days,
    string OutputDirectory);

/// <summary>書き出した .ics のパス・予定の件数・メッセージ。</summary>
public sealed record IcsExportResult(string OutputPath, int EventCount, string Message);
