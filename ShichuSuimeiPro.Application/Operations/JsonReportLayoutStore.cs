/*
 * Saves and reloads the report chapter layout as indented camelCase JSON at one fixed path;
 * loading yields null when the file is missing or unreadable.
 */
using System.Text.Json;

namespace ShichuSuimeiPro.Application.Operations;

/// <summary>端末内に JSON ファイルとして報告書の章立て設定を保存する実装。</summary>
public sealed class JsonReportLayoutStore : IReportLayoutStore
{
    private static readonly JsonSerializerOptions Options = new(JsonSerializerDefaults.Web) { WriteIndented = true };
    private readonly string _path;

    public JsonReportLayoutStore(string path) => _path = path;

    public ReportLayoutSettings? Load()
    {
        try
        {
            return File.Exists(_path) ? JsonSerializer.Deserialize<ReportLayoutSettings>(File.ReadAllText(_path), Options) : null;
        }
        catch
        {
            // A malformed or unreadable file is reported like a missing one, never as an
            // exception.
            return null;
        }
    }

    public void Save(ReportLayoutSettings settings)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(_path)!);
        File.WriteAllText(_path, JsonSerializer.Serialize(settings, Options));
    }
}
