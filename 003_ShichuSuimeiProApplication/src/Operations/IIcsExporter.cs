namespace ShichuSuimeiPro.Application.Operations;

/// <summary>
/// Contract for exporting a calendar file from its request.
/// </summary>
public interface IIcsExporter
{
    IcsExportResult Export(IcsExportRequest request);
}
