/*
 * Remembers first-run completion and the last PDF folder in a JSON file, and picks the opening
 * screen from that state and the lock flag. Every property read loads the file again. Each setter
 * loads the state, changes one field through a record copy and writes the whole state back, so
 * nothing is cached in memory.
 */
using System.Text.Json;
using FortuneKit.Diagnostics;

namespace FortuneKit.Application.Startup;

/// <summary>起動をまたいで覚えておく状態（初回診断を終えたか、最後に使った PDF 保存先）。</summary>
public interface IAppStateStore
{
    bool FirstRunCompleted { get; }
    string? LastPdfFolder { get; }
    void MarkFirstRunCompleted();
    void SetLastPdfFolder(string folder);
}

/// <summary>状態を JSON ファイルに保存する。ファイルが無いか読めなければ初期状態（初回起動）とみなす。</summary>
public sealed class JsonAppStateStore(string path) : IAppStateStore
{
    private static readonly JsonSerializerOptions Options = new(JsonSerializerDefaults.Web) { WriteIndented = true };

    public bool FirstRunCompleted => Load().FirstRunCompleted;
    public string? LastPdfFolder => Load().LastPdfFolder;
    public void MarkFirstRunCompleted() => Save(Load() with { FirstRunCompleted = true });
    public void SetLastPdfFolder(string folder) => Save(Load() with { LastPdfFolder = folder });

    /// <summary>
    /// A missing, unreadable or malformed file, or one holding JSON null, yields the default state,
    /// which counts as first run.
    /// </summary>
    private AppStateData Load()
    {
        try
        {
            return File.Exists(path) ? JsonSerializer.Deserialize<AppStateData>(File.ReadAllText(path), Options) ?? new() : new();
        }
        catch (Exception ex) when (ex is IOException or JsonException or UnauthorizedAccessException)
        {
            return new();
        }
    }

    private void Save(AppStateData state)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path))!);
        File.WriteAllText(path, JsonSerializer.Serialize(state, Options));
    }

    private sealed record AppStateData(bool FirstRunCompleted = false, string? LastPdfFolder = null);
}

/// <summary>起動時に最初に開く画面。</summary>
public enum StartupRoute
{
    FirstRunDiagnostics,
    Activation,
    Dashboard,
}

/// <summary>初回診断を終えていなければ診断、ロック中（体験不可で未認証）なら認証、それ以外はダッシュボード。</summary>
public sealed class GetStartupRouteUseCase(IAppStateStore appState)
{
    /// <summary>
    /// The first-run check comes before the lock check, so a locked program still opens diagnostics
    /// on its first start.
    /// </summary>
    public StartupRoute Execute(bool isLocked) =>
        !appState.FirstRunCompleted ? StartupRoute.FirstRunDiagnostics
        : isLocked ? StartupRoute.Activation
        : StartupRoute.Dashboard;
}

/// <summary>初回起動時の自動診断。</summary>
public sealed class RunFirstDiagnosticsUseCase(IDiagnosticsService diagnostics)
{
    public DiagnosticsReport Execute() => diagnostics.Run();
}
