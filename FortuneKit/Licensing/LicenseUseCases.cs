/*
 * Manual, offline activation: the customer's PC makes a request code (base64url JSON with the
 * licence key and this machine's hash, the form LicenseCli.DecodeRequest reads), the seller signs
 * a token for it, and the customer activates with the token text or a file holding it.
 */
using System.Buffers.Text;
using System.Text.Json;

namespace FortuneKit.Licensing;

/// <summary>販売者へ送る申請コード。</summary>
public sealed record ManualActivationRequest(string RequestCode);

/// <summary>手動認証の申請コードを作る。</summary>
public sealed class CreateManualActivationRequestUseCase(ILicenseService service)
{
    public ManualActivationRequest Execute(string licenseKey, string machineKey)
    {
        var json = JsonSerializer.SerializeToUtf8Bytes(new { licenseKey, machineHash = service.ComputeMachineHash(machineKey) });
        return new ManualActivationRequest(Base64Url.EncodeToString(json));
    }
}

/// <summary>認証キー（文字列、またはそれを書いたファイルのパス）で認証する。</summary>
public sealed class ActivateLicenseUseCase(ILicenseManager manager)
{
    public LicenseStatus Execute(string tokenOrPath) =>
        manager.Activate(File.Exists(tokenOrPath) ? File.ReadAllText(tokenOrPath) : tokenOrPath);
}

/// <summary>現在の認証状態（製品版／体験版）を返す。</summary>
public sealed class GetLicenseStatusUseCase(ILicenseManager manager)
{
    public LicenseStatus Execute() => manager.GetStatus();
}
