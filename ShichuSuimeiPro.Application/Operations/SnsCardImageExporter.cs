/*
 * Contract for exporting social-media card images. A single request drives either one card or a
 * week of cards; the request and result records live in SnsCardModels.cs.
 */
using ShichuSuimeiPro.Core.Domain;
using ShichuSuimeiPro.Rulesets;

namespace ShichuSuimeiPro.Application.Operations;

public interface ISnsCardImageExporter
{
    SnsCardExportResult Export(SnsCardExportRequest request);
    /// <summary>
    /// Returns one result per written image, using the same request shape as a single export.
    /// </summary>
    IReadOnlyList<SnsCardExportResult> ExportWeek(SnsCardExportRequest request);
}
