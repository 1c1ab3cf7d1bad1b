/*
 * Downloads the GGUF model to a temporary file beside its target, hashing it on the way; only a
 * file of the expected byte size and SHA-256 is moved into place, anything else is deleted.
 */
using System.Security.Cryptography;

namespace FortuneKit.LocalAi;

/// <summary>軽量AIモデルのダウンロード。サイズと SHA-256 が一致した時だけ置き場所へ移す。</summary>
public sealed class LocalModelDownloader
{
    private readonly LocalAiOptions _options;

    public LocalModelDownloader(LocalAiOptions options) => _options = options;

    public string TargetPath => _options.DefaultModelPath;

    /// <summary>置き場所に期待どおりのサイズのモデルがあるか。</summary>
    public bool IsModelPresent()
    {
        // Only the length is checked here, not the SHA-256. A file of the expected size counts as
        // present.
        var file = new FileInfo(TargetPath);
        return file.Exists && file.Length == _options.ExpectedByteSize;
    }

    /// <summary>モデルを取得する。既にあれば何もしない。サイズか SHA-256 が違えば false で、何も残さない。</summary>
    public async Task<bool> DownloadAsync()
    {
        // A model already in place returns true without any network request.
        if (IsModelPresent()) return true;
        // The models folder must exist before the temporary file can be created next to the
        // target.
        Directory.CreateDirectory(Path.GetDirectoryName(TargetPath)!);
        // The download goes to a sibling .download file, so the target path only receives a file
        // that passed both checks.
        var tempPath = TargetPath + ".download";
        try
        {
            using var http = new HttpClient();
            // ResponseHeadersRead returns once the headers arrive, so the body is streamed in 80
            // KB chunks and never held whole in memory.
            using var response = await http.GetAsync(_options.DownloadUrl, HttpCompletionOption.ResponseHeadersRead);
            response.EnsureSuccessStatusCode();
            long size = 0;
            byte[] hash;
            await using (var source = await response.Content.ReadAsStreamAsync())
            await using (var file = File.Create(tempPath))
            using (var sha = IncrementalHash.CreateHash(HashAlgorithmName.SHA256))
            {
                var buffer = new byte[81920];
                int read;
                while ((read = await source.ReadAsync(buffer)) > 0)
                {
                    size += read;
                    // Reading stops as soon as the running total passes the expected size, and the
                    // finally block removes the partial file.
                    if (size > _options.ExpectedByteSize) return false;
                    sha.AppendData(buffer, 0, read);
                    await file.WriteAsync(buffer.AsMemory(0, read));
                }
                hash = sha.GetHashAndReset();
            }
            // A short download also fails here. ToHexString gives upper case, so the comparison
            // ignores case.
            if (size != _options.ExpectedByteSize
                || !Convert.ToHexString(hash).Equals(_options.ExpectedSha256, StringComparison.OrdinalIgnoreCase))
                return false;
            // overwrite replaces any file of the wrong size left at the target.
            File.Move(tempPath, TargetPath, overwrite: true);
            return true;
        }
        finally
        {
            // This runs on every exit, including exceptions, which still propagate. After a
            // successful move the temporary file no longer exists, so only rejected or partial
            // downloads are deleted.
            if (File.Exists(tempPath)) File.Delete(tempPath);
        }
    }
}
