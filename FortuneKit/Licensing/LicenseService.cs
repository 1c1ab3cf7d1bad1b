/*
 * Issues and verifies licence tokens. A token is compact text "payload.signature": the payload is
 * base64url UTF-8 JSON (licence key, machine hashes, reason, issue time) and the signature is the
 * ECDSA P-256 / SHA-256 signature of the payload text, also base64url. A token that lists machine
 * hashes is valid only on a machine whose hash is among them; an empty list is valid on any PC.
 */
using System.Buffers.Text;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace FortuneKit.Licensing;

/// <summary>署名済みライセンストークン。Compact を顧客へ渡し、license.token へ保存する。</summary>
public sealed record LicenseToken(string LicenseKey, string Compact);

/// <summary>ライセンスの認証状態（未認証なら体験版）。</summary>
public sealed record LicenseStatus(bool IsActivated, string Detail);

public interface ILicenseService
{
    LicenseToken IssueToken(string licenseKey, IReadOnlyList<string> machineHashes, ECDsa signingKey, string reason);

    /// <summary>公開鍵で署名を確かめ、このPCのマシンハッシュが対象に含まれるかを確かめる。</summary>
    LicenseStatus Verify(string compact, string publicKeyPem);

    string ComputeMachineHash(string machineKey);
}

/// <summary>ECDSA P-256 署名のライセンストークンを発行・検証する。</summary>
public sealed class LicenseService : ILicenseService
{
    private static readonly JsonSerializerOptions Options = new(JsonSerializerDefaults.Web);
    private readonly string _machineHash;

    /// <param name="machineKey">このPCを表す文字列。null なら「マシン名|ユーザー名」（申請コードと同じ）。</param>
    public LicenseService(string? machineKey = null) =>
        _machineHash = ComputeHash(machineKey ?? Environment.MachineName + "|" + Environment.UserName);

    public LicenseToken IssueToken(string licenseKey, IReadOnlyList<string> machineHashes, ECDsa signingKey, string reason)
    {
        var payload = new TokenPayload(licenseKey, [.. machineHashes], reason, DateTimeOffset.UtcNow);
        var body = Base64Url.EncodeToString(JsonSerializer.SerializeToUtf8Bytes(payload, Options));
        var signature = signingKey.SignData(Encoding.ASCII.GetBytes(body), HashAlgorithmName.SHA256);
        return new LicenseToken(licenseKey, body + "." + Base64Url.EncodeToString(signature));
    }

    public LicenseStatus Verify(string compact, string publicKeyPem)
    {
        var parts = (compact ?? "").Trim().Split('.');
        if (parts.Length != 2 || parts[0].Length == 0 || !Base64Url.IsValid(parts[0]) || !Base64Url.IsValid(parts[1]))
            return new(false, "認証キーの形式が正しくありません。");

        using var publicKey = ECDsa.Create();
        publicKey.ImportFromPem(publicKeyPem);
        if (!publicKey.VerifyData(Encoding.ASCII.GetBytes(parts[0]), Base64Url.DecodeFromChars(parts[1]), HashAlgorithmName.SHA256))
            return new(false, "認証キーの署名を確認できません（この製品向けに発行された認証キーではありません）。");

        var payload = JsonSerializer.Deserialize<TokenPayload>(Base64Url.DecodeFromChars(parts[0]), Options);
        if (payload is null || string.IsNullOrEmpty(payload.LicenseKey))
            return new(false, "認証キーの内容を読み取れません。");
        if (payload.MachineHashes.Length > 0
            && !payload.MachineHashes.Contains(_machineHash, StringComparer.OrdinalIgnoreCase))
            return new(false, "このPC向けの認証キーではありません（申請コードを作成したPCで認証してください）。");

        return new(true, $"製品版（ライセンスキー: {payload.LicenseKey}）");
    }

    public string ComputeMachineHash(string machineKey) => ComputeHash(machineKey);

    private static string ComputeHash(string machineKey) =>
        Convert.ToHexStringLower(SHA256.HashData(Encoding.UTF8.GetBytes(machineKey)));

    private sealed record TokenPayload(string LicenseKey, string[] MachineHashes, string Reason, DateTimeOffset IssuedAt);
}
