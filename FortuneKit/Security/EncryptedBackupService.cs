/*
 * Encrypts a consistent snapshot of the SQLite database with AES-GCM into a timestamped backup
 * file, and restores such a file over the database. Creating a backup copies the live database
 * into a temp file, reads it, encrypts it and writes it out. Restoring decrypts first and opens
 * the database only after authentication succeeds. Both share one key file beside the database,
 * which only encryption creates.
 */
using System.Security.Cryptography;
using System.Text;
using FortuneKit.Data.Sqlite;
using Microsoft.Data.Sqlite;

namespace FortuneKit.Security;

/// <summary>
/// バックアップファイルの形式。LegacyMagic はファイル先頭の識別子、AadContext は暗号の関連データ（改ざん検出の範囲）、
/// DefaultFileName は書き出すファイル名の頭。
/// </summary>
public sealed record BackupFormatOptions(string LegacyMagic, string AadContext, string DefaultFileName);

/// <summary>データベースのバックアップと復元。</summary>
public interface IApplicationBackupService
{
    /// <summary>destinationFolder へバックアップを書き出し、そのパスを返す。</summary>
    Task<string> CreateBackupAsync(string destinationFolder);
    /// <summary>バックアップからデータベースを戻す。形式が違うか改ざんされていれば InvalidDataException で、データベースは変えない。</summary>
    Task RestoreBackupAsync(string backupPath);
}

/// <summary>
/// SQLite データベースを AES-256-GCM で暗号化して書き出す。ファイルは「識別子 + nonce(12) + tag(16) + 暗号文」で、
/// AadContext を関連データとして認証する。鍵はデータベースの横の「&lt;DB名&gt;.backup-key」（乱数 32 バイト、初回作成）で、
/// 別の PC で復元するにはこの鍵ファイルも同じ場所へ移す。
/// </summary>
public sealed class EncryptedBackupService(string databasePath, BackupFormatOptions options) : IApplicationBackupService
{
    private const int NonceSize = 12;
    private const int TagSize = 16;
    private const int KeySize = 32;

    /// <summary>
    /// The key file sits beside the database, so a restore on another machine needs this file
    /// copied to the matching path.
    /// </summary>
    private string KeyPath => databasePath + ".backup-key";
    private byte[] Magic => Encoding.ASCII.GetBytes(options.LegacyMagic);
    private byte[] Aad => Encoding.UTF8.GetBytes(options.AadContext);

    public async Task<string> CreateBackupAsync(string destinationFolder)
    {
        if (!File.Exists(databasePath)) throw new FileNotFoundException("バックアップするデータベースがありません。", databasePath);
        // 開いている接続があっても整った内容になるよう、SQLite のバックアップ機能で一時ファイルへ写してから読む。
        var temp = databasePath + ".backup-tmp";
        byte[] plain;
        try
        {
            using (var source = SqliteFiles.Open(databasePath, SqliteOpenMode.ReadOnly))
            using (var copy = SqliteFiles.Open(temp, SqliteOpenMode.ReadWriteCreate))
            {
                source.BackupDatabase(copy);
            }
            plain = await File.ReadAllBytesAsync(temp);
        }
        finally
        {
            // The plaintext temp snapshot is removed whether or not the SQLite copy succeeded.
            File.Delete(temp);
        }
        Directory.CreateDirectory(destinationFolder);
        var path = Path.Combine(destinationFolder, $"{options.DefaultFileName}-{DateTime.Now:yyyyMMdd-HHmmss}.bak");
        // On the very first backup, Encrypt creates the key file through LoadOrCreateKey.
        await File.WriteAllBytesAsync(path, Encrypt(plain));
        return path;
    }

    public async Task RestoreBackupAsync(string backupPath)
    {
        // Decrypt throws InvalidDataException on a bad header, a missing key or a tag mismatch
        // before any file is written, so the database is left as it was.
        var plain = Decrypt(await File.ReadAllBytesAsync(backupPath));
        // 認証を通った内容だけを一時ファイルに置き、SQLite のバックアップ機能でデータベースへ写す。
        var temp = databasePath + ".restore-tmp";
        try
        {
            await File.WriteAllBytesAsync(temp, plain);
            using var source = SqliteFiles.Open(temp, SqliteOpenMode.ReadOnly);
            using var target = SqliteFiles.Open(databasePath, SqliteOpenMode.ReadWriteCreate);
            source.BackupDatabase(target);
        }
        finally
        {
            File.Delete(temp);
        }
    }

    private byte[] Encrypt(byte[] plain)
    {
        var nonce = RandomNumberGenerator.GetBytes(NonceSize);
        var tag = new byte[TagSize];
        var cipher = new byte[plain.Length];
        using (var aes = new AesGcm(LoadOrCreateKey(), TagSize))
        {
            aes.Encrypt(nonce, plain, cipher, tag, Aad);
        }
        // The layout is magic, 12-byte nonce, 16-byte tag, then ciphertext, and Decrypt slices in
        // this same order, so reordering it makes existing backups unreadable.
        return [.. Magic, .. nonce, .. tag, .. cipher];
    }

    private byte[] Decrypt(byte[] file)
    {
        var magic = Magic;
        // The header is checked before the key, so a foreign file reports a format error rather
        // than a missing key. For example, a 100-byte body after the magic yields 72 bytes of
        // plaintext.
        if (file.Length < magic.Length + NonceSize + TagSize || !file.AsSpan(0, magic.Length).SequenceEqual(magic))
            throw new InvalidDataException("このファイルは本ソフトのバックアップではありません。");
        if (!File.Exists(KeyPath))
            throw new InvalidDataException("このPCにはバックアップの鍵がありません（作成したPCの鍵ファイルが必要です）。");
        var body = file.AsSpan(magic.Length);
        var plain = new byte[body.Length - NonceSize - TagSize];
        try
        {
            // Decrypt only reads the key, so restoring never creates a new key.
            using var aes = new AesGcm(File.ReadAllBytes(KeyPath), TagSize);
            aes.Decrypt(body[..NonceSize], body[(NonceSize + TagSize)..], body.Slice(NonceSize, TagSize), plain, Aad);
        }
        catch (AuthenticationTagMismatchException)
        {
            throw new InvalidDataException("バックアップが改ざんされているか、このPCの鍵で作成されたものではありません。");
        }
        return plain;
    }

    private byte[] LoadOrCreateKey()
    {
        // An existing key is reused, so every backup of this database is encrypted with the same
        // key.
        if (File.Exists(KeyPath)) return File.ReadAllBytes(KeyPath);
        var key = RandomNumberGenerator.GetBytes(KeySize);
        File.WriteAllBytes(KeyPath, key);
        // On non-Windows systems, the new key file is limited to owner read and write.
        if (!OperatingSystem.IsWindows()) File.SetUnixFileMode(KeyPath, UnixFileMode.UserRead | UnixFileMode.UserWrite);
        return key;
    }
}
