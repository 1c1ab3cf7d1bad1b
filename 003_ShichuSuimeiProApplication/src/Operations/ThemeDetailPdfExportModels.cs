/*
 * Contract for a PDF detailing one theme of a chart, chosen from a fixed set of themes, with an
 * optional watermark and licence.
 */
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

public sealed record ThemeDetailPdfRequest(string OutputPath, ChartResult Chart, ThemeKind Theme,
    string RuleSetId,
    string WatermarkText = "", FortuneKit.Domain.ProLicense? License = null);

public sealed record ThemeDetailPdfResult(string OutputPath, int OutputBytes);

public interface IThemeDetailPdfExporter
{
    ThemeDetailPdfResult Export(ThemeDetailPdfRequest request);
}
