/*
 * Contracts for a family matrix PDF built from named members with their computed charts, plus the
 * member-count bounds.
 */
using FortuneKit.Application.Operations;
using ShichuSuimeiPro.Core.Domain;
using ShichuSuimeiPro.Core.Services;

namespace ShichuSuimeiPro.Application.Operations;

/// <summary>マトリクスに載る家族 1 名（表示名と命式）。</summary>
public sealed record FamilyMatrixMember(string DisplayName, ChartResult Chart);

/// <summary>家族格局相生相克マトリクス（3〜6名）。</summary>
public sealed record FamilyMatrixPdfRequest(
    string FamilyName,
    IReadOnlyList<FamilyMatrixMember> Members,
    string OutputDirectory,
    PractitionerProfile? Profile = null,
    bool IsTrial = false,
    string? DesignThemeId = null);

public sealed record FamilyMatrixPdfResult(
    string OutputPath,
    long BytesWritten,
    int PageCount,
    int PairCount,
    DateTimeOffset CreatedAt,
    string Message);

public interface IFamilyMatrixPdfExporter
{
    FamilyMatrixPdfResult Export(FamilyMatrixPdfRequest request);
}

/// <summary>
/// Bounds on the Members count. As plain constants they perform no check themselves; callers or
/// exporters must compare the list against them.
/// </summary>
public static class FamilyMatrixLimits
{
    public const int MinMembers = 3;
    public const int MaxMembers = 6;
}
