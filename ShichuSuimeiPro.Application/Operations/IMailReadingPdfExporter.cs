/*
 * Contract for exporting a mail reading PDF from its request.
 */
namespace ShichuSuimeiPro.Application.Operations;

public interface IMailReadingPdfExporter
{
    MailReadingPdfResult Export(MailReadingPdfRequest request);
}

/// <summary>メール鑑定の送付用 PDF の依頼。挨拶・結び・免責はテンプレートを差し込み済みの文面。</summary>
public sealed record MailReadingPdfRequest(
    string CustomerName,
    string ConsultationCategory,
    int TargetCharCount,
    string BodyText,
    string Greeting,
    string Closing,
    string Disclaimer,
    string OutputDirectory,
    FortuneKit.Application.Operations.PractitionerProfile? Profile,
    bool SaveAlsoJson = false);

/// <summary>書き出したメール鑑定 PDF のパス・ページ数・メッセージ。</summary>
public sealed record MailReadingPdfResult(string OutputPath, int PageCount, string Message);
