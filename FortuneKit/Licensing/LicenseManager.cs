/*
 * Holds this program's licence state: the token stored at tokenPath, checked against the public key
 * embedded in the program. No stored token, or one that fails the check, means the trial.
 */
namespace FortuneKit.Licensing;

public interface ILicenseManager
{
    LicenseStatus GetStatus();

    /// <summary>認証キーを検証し、有効なときだけ保存する。</summary>
    LicenseStatus Activate(string compact);
}

/// <summary>埋め込み公開鍵で license.token を検証し、製品版か体験版かを判定する。</summary>
public sealed class LicenseManager(ILicenseService service, string embeddedPublicKeyPem, string tokenPath) : ILicenseManager
{
    public LicenseStatus GetStatus()
    {
        if (!File.Exists(tokenPath)) return new(false, "体験版（ライセンス未認証）");
        var status = service.Verify(File.ReadAllText(tokenPath), embeddedPublicKeyPem);
        return status.IsActivated ? status : new(false, "体験版（保存済みの認証キーが無効です: " + status.Detail + "）");
    }

    public LicenseStatus Activate(string compact)
    {
        var status = service.Verify(compact, embeddedPublicKeyPem);
        if (status.IsActivated)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(tokenPath))!);
            File.WriteAllText(tokenPath, compact.Trim());
        }
        return status;
    }
}
