/*
 * Contract for a life map PDF: the five theme scores of one chart over the given years, with an
 * optional profile, trial flag and design theme.
 */
using FortuneKit.Application.Operations;
using ShichuSuimeiPro.Core.Domain;
using ShichuSuimeiPro.Rulesets;

namespace ShichuSuimeiPro.Application.Operations;

/// <summary>
/// Years are the calendar years of the grid, in order. An empty OutputPath in the result means
/// nothing was written, and Message says why.
/// </summary>
public sealed record LifeMapPdfRequest(
    string CustomerName,
    ChartResult Chart,
    IReadOnlyList<int> Years,
    string OutputDirectory,
    PractitionerProfile? Profile = null,
    bool IsTrial = false,
    string? DesignThemeId = null);

public sealed record LifeMapPdfResult(string OutputPath, long BytesWritten, int PageCount, DateTimeOffset CreatedAt, string Message);

public interface ILifeMapPdfExporter
{
    LifeMapPdfResult Export(LifeMapPdfRequest request);
}
