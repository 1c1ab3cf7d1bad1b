/*
 * Contracts for a family matrix PDF built from a list of customer records, with an optional
 * watermark and licence, plus the member-count bounds.
 */
using ShichuSuimeiPro.Core.Domain;
using ShichuSuimeiPro.Core.Services;

namespace ShichuSuimeiPro.Application.Operations;

/// <summary>家族格局相生相克マトリクス（3〜6名）。</summary>
public sealed record FamilyMatrixPdfRequest(
    string OutputPath,
    IReadOnlyList<CustomerRecord> Members,
    string WatermarkText = "",
    FortuneKit.Domain.ProLicense? License = null);

public sealed record FamilyMatrixPdfResult(string OutputPath, int OutputBytes);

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
