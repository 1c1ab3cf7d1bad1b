/*
 * Keeps every customer's cockpit notes in one indented camelCase JSON file, as a map from customer
 * id to that customer's list of notes. Each operation reads the whole file, changes one customer's
 * list and writes the file back; a missing or unreadable file reads as empty.
 */
using System.Text.Json;

namespace ShichuSuimeiPro.Application.Operations;

/// <summary>端末内に JSON ファイルとして顧客ごとの鑑定メモを保存する実装。</summary>
public sealed class JsonCockpitNoteStore : ICockpitNoteStore
{
    private static readonly JsonSerializerOptions Options = new(JsonSerializerDefaults.Web) { WriteIndented = true };
    private readonly string _path;

    public JsonCockpitNoteStore(string path) => _path = path;

    public IReadOnlyList<CockpitNoteEntry> Load(string customerId) =>
        ReadAll().TryGetValue(customerId, out var notes) ? notes : [];

    public void Append(string customerId, CockpitNoteEntry entry) => Change(customerId, notes => notes.Add(entry));

    /// <summary>同じ EntryId のメモを置き換える。</summary>
    public void Update(string customerId, CockpitNoteEntry entry) => Change(customerId, notes =>
    {
        var index = notes.FindIndex(n => n.EntryId == entry.EntryId);
        if (index >= 0) notes[index] = entry;
    });

    public void Delete(string customerId, string entryId) => Change(customerId, notes => notes.RemoveAll(n => n.EntryId == entryId));

    public void DeleteAll(string customerId)
    {
        var all = ReadAll();
        if (all.Remove(customerId)) Write(all);
    }

    private void Change(string customerId, Action<List<CockpitNoteEntry>> change)
    {
        var all = ReadAll();
        if (!all.TryGetValue(customerId, out var notes)) all[customerId] = notes = [];
        change(notes);
        Write(all);
    }

    private Dictionary<string, List<CockpitNoteEntry>> ReadAll()
    {
        try
        {
            return File.Exists(_path)
                ? JsonSerializer.Deserialize<Dictionary<string, List<CockpitNoteEntry>>>(File.ReadAllText(_path), Options) ?? []
                : [];
        }
        catch
        {
            // A malformed or unreadable file is read like a missing one.
            return [];
        }
    }

    private void Write(Dictionary<string, List<CockpitNoteEntry>> all)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(_path)!);
        File.WriteAllText(_path, JsonSerializer.Serialize(all, Options));
    }
}
