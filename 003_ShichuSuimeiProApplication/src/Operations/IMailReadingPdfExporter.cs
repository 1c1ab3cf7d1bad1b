/*
 * Contract for exporting a mail reading PDF from its request.
 */
namespace ShichuSuimeiPro.Application.Operations;

public interface IMailReadingPdfExporter
{
    MailReadingPdfResult Export(MailReadingPdfRequest request);
}
