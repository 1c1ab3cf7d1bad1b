/*
 * Describes the report kinds, the request that carries everything needed to draw one report, and
 * its result. It also declares the two consumers of that request: one writes a PDF, the other
 * returns page images for preview. ExportPdfReportUseCase simply forwards to the PDF exporter.
 */
namespace FortuneKit.Application.Operations;

/// <summary>鑑定書の種別。別名は画面ごとの呼び名で、同じ帳票を指す。</summary>
public enum ReportExportKind
{
    Standard,
    Summary,
    AnnualFortune,
    Compatibility,
    Lifetime,
    Company,
    /// <summary>
    /// Each alias shares the value of the kind it names, so Annual, Reading and AnnualFortune
    /// compare equal, and ToString of that value may print any of those names.
    /// </summary>
    Annual = AnnualFortune,
    ReadingSummary = Summary,
    Reading = AnnualFortune,
    Complete = Standard,
}

/// <summary>鑑定書一冊を描くのに要るもの一式。</summary>
public sealed class ReportExportRequest(
    string customerName,
    string theme,
    string ruleSetName,
    string readingText,
    IReadOnlyList<ReadingLineDto> summaryLines,
    string outputDirectory,
    ReportExportKind kind,
    PractitionerProfile? profile,
    IReadOnlyList<string>? chartSvgs = null,
    bool isTrial = false,
    string? dayCalendarSvg = null,
    string? dayCalendarTitle = null,
    string? oldCalendarLabel = null,
    string? designThemeId = null)
{
    /// <summary>
    /// Each property is a get-only copy of its constructor argument, so a built request cannot be
    /// reassigned; the lists are held as the references passed in.
    /// </summary>
    public string CustomerName { get; } = customerName;
    public string Theme { get; } = theme;
    public string RuleSetName { get; } = ruleSetName;
    public string ReadingText { get; } = readingText;
    public IReadOnlyList<ReadingLineDto> SummaryLines { get; } = summaryLines;
    public string OutputDirectory { get; } = outputDirectory;
    public ReportExportKind Kind { get; } = kind;
    public PractitionerProfile? Profile { get; } = profile;
    /// <summary>命式盤の SVG（レーダー・運気曲線・関係図の順）。</summary>
    public IReadOnlyList<string>? ChartSvgs { get; } = chartSvgs;
    /// <summary>
    /// Parameters from chartSvgs onward are optional: they default to null, and isTrial defaults to
    /// false.
    /// </summary>
    public bool IsTrial { get; } = isTrial;
    public string? DayCalendarSvg { get; } = dayCalendarSvg;
    public string? DayCalendarTitle { get; } = dayCalendarTitle;
    /// <summary>生年月日の旧暦表記。</summary>
    public string? BirthOldCalendar { get; } = oldCalendarLabel;
    /// <summary>
    /// BirthOldCalendar above is filled from the oldCalendarLabel parameter despite the different
    /// name.
    /// </summary>
    public string? DesignThemeId { get; } = designThemeId;
}

/// <summary>書き出した鑑定書のパス・大きさ・作成時刻・メッセージ。</summary>
public sealed record ReportExportResultDto(string OutputPath, long SizeBytes, DateTimeOffset CreatedAt, string Message);

/// <summary>鑑定書を PDF へ書き出す。</summary>
public interface IReadingReportExporter
{
    Task<ReportExportResultDto> ExportAsync(ReportExportRequest request, CancellationToken cancellationToken = default);
}

/// <summary>鑑定書をページごとの PNG 画像で返す（プレビュー）。</summary>
public interface IReadingReportPreviewer
{
    Task<IReadOnlyList<byte[]>> RenderPagesAsync(ReportExportRequest request, CancellationToken cancellationToken = default);
}

/// <summary>鑑定書の書き出し。</summary>
public sealed class ExportPdfReportUseCase(IReadingReportExporter exporter)
{
    public Task<ReportExportResultDto> ExecuteAsync(ReportExportRequest request, CancellationToken cancellationToken = default) =>
        exporter.ExportAsync(request, cancellationToken);
}
