/*
 * Runs the seller's command-line licensing tasks. GenerateKeys creates a P-256 ECDSA key pair as
 * PEM files. IssueToken and GenerateBatch load that private key and sign tokens through
 * LicenseService: IssueToken binds a token to a machine hash decoded from a customer's request
 * code, and GenerateBatch binds to none. Every message goes through Log, which prints it and also
 * appends it to a file in the temp folder.
 */
using System.IO;
using System.Security.Cryptography;
using System.Text.Json;
using FortuneKit.Licensing;

namespace ShichuSuimeiPro.Desktop;

internal static class LicenseCli
{
    public static void GenerateKeys(string dir)
    {
        Directory.CreateDirectory(Path.GetFullPath(dir));
        using var ecdsa = ECDsa.Create(ECCurve.NamedCurves.nistP256);
        var privatePem = ecdsa.ExportPkcs8PrivateKeyPem();
        var publicPem = ecdsa.ExportSubjectPublicKeyInfoPem();
        var privatePath = Path.Combine(dir, "license-private-key.pem");
        var publicPath = Path.Combine(dir, "license-public-key.pem");
        // File.WriteAllText overwrites any existing key files with these names without a prompt.
        File.WriteAllText(privatePath, privatePem);
        File.WriteAllText(publicPath, publicPem);
        Log($"秘密鍵を書き出しました（販売者のみ保管・配布禁止）: {privatePath}");
        Log($"公開鍵を書き出しました（アプリへ埋め込む）: {publicPath}");
        Log("");
        Log("=== 公開鍵PEM（LicenseManager.PublicKeyPem へ貼り付け）===");
        Log(publicPem);
    }

    public static void IssueToken(string? privateKeyPath, string? requestCode, string reason, string? outPath)
    {
        // Bad arguments are logged and the method returns without throwing; only an unreadable key
        // file or request code throws further down.
        if (string.IsNullOrWhiteSpace(privateKeyPath) || !File.Exists(privateKeyPath))
        {
            Log("エラー: --key に秘密鍵PEMのパスを指定してください。");
            return;
        }

        if (string.IsNullOrWhiteSpace(requestCode))
        {
            Log("エラー: --request に顧客の申請コードを指定してください。");
            return;
        }

        // No curve is given here; the imported PEM supplies it.
        using var ecdsa = ECDsa.Create();
        ecdsa.ImportFromPem(File.ReadAllText(privateKeyPath));

        // Trimming matters because FromBase64Url pads by length, and stray whitespace would throw
        // off the count.
        var (licenseKey, machineHash) = DecodeRequest(requestCode.Trim());
        var publisher = new LicenseService(null);
        // The token lists exactly one machine hash, the one taken from the request.
        var token = publisher.IssueToken(licenseKey, [machineHash], ecdsa, reason);

        // Writing the file is optional; the token is printed either way.
        if (!string.IsNullOrWhiteSpace(outPath))
        {
            File.WriteAllText(outPath, token.Compact);
            Log($"認証キーを書き出しました: {outPath}");
        }

        Log("=== 認証キー（顧客へ返送）===");
        Log(token.Compact);
        Log("");
        Log($"対象マシンハッシュ: {machineHash} / ライセンスキー: {licenseKey} / 事由: {reason}");
    }

    /// <summary>
    /// MachineHash固定なしの「汎用」ライセンスキーを大量に一括発行する（PCを問わず有効）。
    /// </summary>
    public static void GenerateBatch(string? privateKeyPath, int count, string? outPath, string prefix)
    {
        if (string.IsNullOrWhiteSpace(privateKeyPath) || !File.Exists(privateKeyPath))
        {
            Log("エラー: --key に秘密鍵PEMのパスを指定してください。");
            return;
        }

        // Accepts 1 to 100000, both ends included.
        if (count <= 0 || count > 100000)
        {
            Log("エラー: --count は1〜100000で指定してください。");
            return;
        }

        using var ecdsa = ECDsa.Create();
        ecdsa.ImportFromPem(File.ReadAllText(privateKeyPath));
        var publisher = new LicenseService(null);

        // 1行目: serial<TAB>license_key  以降: 実データ
        var lines = new List<string> { "serial\tlicense_key" };
        for (var i = 1; i <= count; i++)
        {
            // Example: prefix ABC with count 250 gives ABC-00001 through ABC-00250; D5 pads only
            // to five digits, so entry 100000 becomes ABC-100000.
            var serial = $"{prefix}-{i:D5}";
            // MachineHash指定なし = 全マシン共通で使える「汎用」キー
            var token = publisher.IssueToken(serial, [], ecdsa, "batch");
            lines.Add(serial + "\t" + token.Compact);
        }

        // 出力先：明示指定が無ければ一時フォルダへ出す（実行フォルダは読み取り専用になり得るため）
        var resolvedOut = string.IsNullOrWhiteSpace(outPath)
            ? Path.Combine(Path.GetTempPath(), $"license-keys-{DateTime.Now:yyyyMMdd_HHmmss}.tsv")
            : outPath!;
        File.WriteAllText(resolvedOut, string.Join(Environment.NewLine, lines) + Environment.NewLine);
        Log($"汎用ライセンスキーを {count} 個生成しました（PC非固定・完全オフラインで認証可）。");
        Log($"書き出し先（TSV: 1列目=管理用シリアル, 2列目=お客様へ渡すキー）: {resolvedOut}");
        Log("購入ごとに 2列目のキーを1個ずつコピーしてお渡しください。");
    }

    private static (string LicenseKey, string MachineHash) DecodeRequest(string requestCode)
    {
        // The request is Base64url-encoded UTF-8 JSON; invalid characters or invalid JSON throw
        // here.
        var json = System.Text.Encoding.UTF8.GetString(FromBase64Url(requestCode));
        using var doc = JsonDocument.Parse(json);
        var root = doc.RootElement;
        // Both camelCase and PascalCase names are accepted, and a missing or non-string property
        // gives an empty string instead of an error.
        var licenseKey = GetProp(root, "licenseKey", "LicenseKey");
        var machineHash = GetProp(root, "machineHash", "MachineHash");
        return (licenseKey, machineHash);
    }

    private static string GetProp(JsonElement root, params string[] names)
    {
        foreach (var name in names)
        {
            if (root.TryGetProperty(name, out var value) && value.ValueKind == JsonValueKind.String)
                return value.GetString() ?? "";
        }
        return "";
    }

    private static byte[] FromBase64Url(string value)
    {
        var padded = value.Replace('-', '+').Replace('_', '/');
        // Example: a 10-character value gets (4 - 2) % 4 = 2 '=' signs, and a 12-character value
        // gets (4 - 0) % 4 = 0.
        padded = padded.PadRight(padded.Length + (4 - padded.Length % 4) % 4, '=');
        return Convert.FromBase64String(padded);
    }

    private static void Log(string message)
    {
        // The temp log is only appended to, so it collects the output of every run.
        File.AppendAllText(Path.Combine(Path.GetTempPath(), "shichu-license-cli.log"), message + Environment.NewLine);
        Console.WriteLine(message);
    }
}
