/*
 * Contract for a PDF detailing one theme of a chart over the given years, chosen from a fixed set
 * of themes, plus the per-year theme score row the score calculator produces.
 */
using FortuneKit.Application.Operations;
using ShichuSuimeiPro.Core.Domain;
using ShichuSuimeiPro.Core.Services;
using ShichuSuimeiPro.Rulesets;

namespace ShichuSuimeiPro.Application.Operations;

/// <summary>
/// The theme the detail report focuses on: the overall reading, or wealth, health, relationship or
/// career.
/// </summary>
public enum ThemeKind
{
    Overall,
    Wealth,
    Health,
    Relationship,
    Career
}

/// <summary>
/// テーマ 1 つ・1 年ぶんの判定（Level は 0 平常・1 そわそわ・2 ワクワク・3 整える）。
/// </summary>
public sealed record ThemeYearScore(ThemeKind Theme, int Year, int Level, string ReasonCode, string ReasonText);

public sealed record ThemeDetailPdfRequest(string CustomerName, ChartResult Chart, ThemeKind Theme,
    IReadOnlyList<int> Years,
    string OutputDirectory,
    PractitionerProfile? Profile = null, bool IsTrial = false, string? DesignThemeId = null);

/// <summary>
/// An empty OutputPath means nothing was written, and Message says why.
/// </summary>
public sealed record ThemeDetailPdfResult(string OutputPath, long BytesWritten, int PageCount, DateTimeOffset CreatedAt, string Message);

public interface IThemeDetailPdfExporter
{
    ThemeDetailPdfResult Export(ThemeDetailPdfRequest request);
}
