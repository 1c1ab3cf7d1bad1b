/*
 * Contract for a PDF comparing one person's chart across rule sets, one entry per rule set with
 * the first entry as the baseline.
 */
using FortuneKit.Application.Operations;
using ShichuSuimeiPro.Core.Domain;
using ShichuSuimeiPro.Rulesets;

namespace ShichuSuimeiPro.Application.Operations;

/// <summary>流派 1 件ぶんの比較行（流派の説明と、その流派で出した柱・格局・用神・空亡・差分メモ）。</summary>
public sealed record RuleSetComparisonPdfEntry(
    string RuleSetId,
    string DisplayName,
    string Category,
    string Description,
    string YearPillar,
    string MonthPillar,
    string DayPillar,
    string HourPillar,
    string Structure,
    string Yojin,
    string VoidBranches,
    string DifferenceMemo);

public sealed record RuleSetComparisonPdfRequest(string CustomerName,
    IReadOnlyList<RuleSetComparisonPdfEntry> Entries,
    string OutputDirectory,
    PractitionerProfile? Profile = null, bool IsTrial = false, string? DesignThemeId = null);

public sealed record RuleSetComparisonPdfResult(string OutputPath, long BytesWritten, int PageCount, DateTimeOffset CreatedAt, string Message);

public interface IRuleSetComparisonPdfExporter
{
    RuleSetComparisonPdfResult Export(RuleSetComparisonPdfRequest request);
}
