/*
 * Request and result types for writing one day's preparation sheet as a PDF. The exporter gets the
 * target date, the per-appointment entries and an output folder. It reports back the written path,
 * the page count and a message.
 */
namespace ShichuSuimeiPro.Application.Operations;

/// <summary>
/// Contract for exporting a preparation sheet PDF from its request.
/// </summary>
public interface IPrepSheetPdfExporter
{
    PrepSheetPdfResult Export(PrepSheetPdfRequest request);
}

/// <summary>予約一件分の準備シートの中身（時刻・顧客・相談テーマ・命式の要点・前回の鑑定・最新の覚え書き・注意書き）。</summary>
public sealed record PrepSheetEntry(
    string TimeText,
    string CustomerName,
    string Theme,
    IReadOnlyList<string> ChartLines,
    string LastSession,
    string LatestNote,
    string? Warning);

/// <summary>一日分の鑑定準備シートの依頼。</summary>
public sealed record PrepSheetPdfRequest(DateOnly TargetDate, IReadOnlyList<PrepSheetEntry> Entries, string OutputDirectory);

/// <summary>書き出した準備シートのパス・ページ数・メッセージ。</summary>
public sealed record PrepSheetPdfResult(string OutputPath, int PageCount, string Message);
