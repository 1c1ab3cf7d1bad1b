/*
 * Contract for a perpetual calendar PDF of one year, marked against a chart's void branches; the
 * result reports the path, size and page count.
 */
using FortuneKit.Application.Operations;
using ShichuSuimeiPro.Core.Domain;

namespace ShichuSuimeiPro.Application.Operations;

public sealed record PerpetualCalendarPdfRequest(
    int Year,
    string OutputDirectory,
    ChartResult Chart,
    PractitionerProfile? Profile = null,
    bool IsTrial = false,
    string? DesignThemeId = null);

public sealed record PerpetualCalendarPdfResult(string OutputPath, long BytesWritten, int PageCount, DateTimeOffset CreatedAt, string Message);

public interface IPerpetualCalendarPdfExporter
{
    PerpetualCalendarPdfResult Export(PerpetualCalendarPdfRequest request);
}
