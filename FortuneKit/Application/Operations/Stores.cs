/*
 * Keeps the practitioner profile in a JSON file and exposes backup and restore as use cases.
 * Loading falls back to the supplied default profile when the file is absent, unreadable or
 * malformed, or when it deserialises to null. Saving creates the folder first and then overwrites
 * the file.
 */
using System.Text.Json;
using FortuneKit.Security;

namespace FortuneKit.Application.Operations;

/// <summary>鑑定者プロフィールの保存先。</summary>
public interface IPractitionerProfileStore
{
    /// <summary>保存済みのプロフィール。無ければ既定値。</summary>
    PractitionerProfile Load();
    void Save(PractitionerProfile profile);
}

/// <summary>プロフィールを JSON ファイルに保存する。ファイルが無いか読めなければ既定のプロフィールを返す。</summary>
public sealed class JsonPractitionerProfileStore(string path, PractitionerProfile defaultProfile) : IPractitionerProfileStore
{
    /// <summary>
    /// Web defaults give camelCase property names and case-insensitive reading; the output is
    /// indented.
    /// </summary>
    private static readonly JsonSerializerOptions Options = new(JsonSerializerDefaults.Web) { WriteIndented = true };

    public PractitionerProfile Load()
    {
        try
        {
            return File.Exists(path)
                ? JsonSerializer.Deserialize<PractitionerProfile>(File.ReadAllText(path), Options) ?? defaultProfile
                : defaultProfile;
        }
        catch (Exception ex) when (ex is IOException or JsonException or UnauthorizedAccessException)
        {
            return defaultProfile;
        }
    }

    public void Save(PractitionerProfile profile)
    {
        // GetFullPath lets a bare file name resolve against the current folder, so
        // GetDirectoryName has a folder to return.
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path))!);
        File.WriteAllText(path, JsonSerializer.Serialize(profile, Options));
    }
}

/// <summary>顧客データベースを暗号化したバックアップへ書き出す。戻り値は書き出したファイルのパス。</summary>
public sealed class CreateBackupUseCase(IApplicationBackupService backup)
{
    public Task<string> ExecuteAsync(string destinationFolder) => backup.CreateBackupAsync(destinationFolder);
}

/// <summary>バックアップから顧客データベースを戻す。本ソフトの形式でないか改ざんされたファイルは拒否し、データベースはそのまま。</summary>
public sealed class RestoreBackupUseCase(IApplicationBackupService backup)
{
    public Task ExecuteAsync(string backupPath) => backup.RestoreBackupAsync(backupPath);
}
