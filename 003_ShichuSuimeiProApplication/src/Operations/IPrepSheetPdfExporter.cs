namespace ShichuSuimeiPro.Application.Operations;

/// <summary>
/// Contract for exporting a preparation sheet PDF from its request.
/// </summary>
public interface IPrepSheetPdfExporter
{
    PrepSheetPdfResult Export(PrepSheetPdfRequest request);
}
