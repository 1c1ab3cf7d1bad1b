using System.Text.Encodings.Web;
using System.Text.Json;

namespace ShichuSuimeiPro.Application.Operations;

/// <summary>
/// Contract for loading and saving report layout settings as one object.
/// </summary>
public interface IReportLayoutStore
{
    ReportLayoutSettings Load();
    void Save(ReportLayoutSettings settings);
}
