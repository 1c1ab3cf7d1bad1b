/*
 * Holds the product's licence public key as PEM text and reports whether that text is free of the
 * placeholder marker.
 */
namespace ShichuSuimeiPro.Application.Licensing;

public static class ShichuLicensing
{
    /// <summary>本製品のライセンス公開鍵。</summary>
    public const string PublicKeyPem =
        "-----BEGIN PUBLIC KEY-----\nMFkwEwYHKoZIzj0CAQYIKoZIzj0DAQcDQgAEdVE4g43DzzyOyO8qKzzABX28rk3A\nZY8aS4/JPbpolCyQPWXUSyfnmtGkyr+288fVgfflbd3CL4mYhfnMfgSNgA==\n-----END PUBLIC KEY-----";

    /// <summary>
    /// True unless the PEM text contains the marker; the match is ordinal.
    /// </summary>
    public static bool HasRealPublicKey =>
        !PublicKeyPem.Contains("PLACEHOLDER_PUBLIC_KEY", StringComparison.Ordinal);
}
