/*
 * Persists the user-edited calculation profile as indented camel-case JSON, with enums written as
 * names. It uses the given path, or by default a file under the local application data folder.
 * Load and Save both stamp the fixed USER_DEFINED id and name onto the profile, so the file's own
 * id and name never reach callers.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using ShichuSuimeiPro.Core.Domain;

namespace ShichuSuimeiPro.Rulesets;

public sealed class JsonUserRuleSetStore : IUserRuleSetStore
{
    public const string RuleSetId = "USER_DEFINED";
    public const string DisplayName = "ユーザー定義";

    private readonly string _path;

    private static readonly JsonSerializerOptions Options = new(JsonSerializerDefaults.Web)
    {
        WriteIndented = true,
        Converters = { new JsonStringEnumConverter() }
    };

    public JsonUserRuleSetStore(string? path = null)
    {
        _path = path ?? Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "ShichuSuimeiPro",
            "user-ruleset.json");
    }

    public CalculationProfile? Load()
    {
        try
        {
            if (!File.Exists(_path)) return null;
            var json = File.ReadAllText(_path);
            var profile = JsonSerializer.Deserialize<CalculationProfile>(json, Options);
            return profile is null
                ? null
                : profile with { RuleSetId = RuleSetId, DisplayName = DisplayName };
        }
        catch
        {
            // A missing file, an unreadable file or malformed JSON all return null, which the
            // catalogue treats as no override; Save, by contrast, lets IO errors propagate.
            return null;
        }
    }

    public void Save(CalculationProfile profile)
    {
        var normalized = profile with { RuleSetId = RuleSetId, DisplayName = DisplayName };
        Directory.CreateDirectory(Path.GetDirectoryName(_path)!);
        var json = JsonSerializer.Serialize(normalized, Options);
        File.WriteAllText(_path, json);
    }
}
