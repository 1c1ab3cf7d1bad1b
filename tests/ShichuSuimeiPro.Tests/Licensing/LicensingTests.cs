/*
 * Drives the licensing flow end to end. LicenseCli generates a test key pair into a per-test
 * folder and issues tokens for request codes from CreateManualActivationRequestUseCase. Services
 * are built either with the app's embedded public key, which refuses test-signed tokens, or with
 * the test public key, which accepts them. A successful activation writes the token to TokenPath,
 * and status is later read back from that file, which is how persistence across a restart is
 * checked. The tests also cover the trial birth-date window, seller-tool argument handling, and
 * refusal of altered, garbled or wrong-machine tokens.
 */
using System.Buffers.Text;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using FortuneKit.Licensing;
using Microsoft.Extensions.DependencyInjection;
using ShichuSuimeiPro.Desktop;

namespace ShichuSuimeiPro.Tests.Licensing;

/// <summary>
/// The seller's tools (LicenseCli) and the activation use cases, called the way App.OnStartup's
/// handlers call them, over services registered the way App.ConfigureServices registers them.
/// </summary>
public sealed class LicensingTests : IDisposable
{
    /// <summary>The public key App.ConfigureServices embeds (its private key is not ours).</summary>
    private const string AppEmbeddedPublicKeyPem =
        "-----BEGIN PUBLIC KEY-----\nMFkwEwYHKoZIzj0CAQYIKoZIzj0DAQcDQgAEUyFtfAzaEkySuoo49PxMYW3v6eeM\nASdGOljyL3g+7lUOdeXfNbrEAeU/7LnooSOSXW+Ul8Fw4az0loYfSLUrzw==\n-----END PUBLIC KEY-----";

    /// <summary>
    /// xUnit makes a new instance per test, so each test gets its own folder and Dispose removes
    /// it.
    /// </summary>
    private readonly string _dir = Directory.CreateDirectory(
        Path.Combine(Path.GetTempPath(), "shichu-license-tests", Guid.NewGuid().ToString("N"))).FullName;

    public void Dispose() => Directory.Delete(_dir, recursive: true);

    /// <summary>
    /// Activation writes here and later status checks read from here.
    /// </summary>
    private string TokenPath => Path.Combine(_dir, "appdata", "license.token");
    private string PrivateKeyPath => Path.Combine(_dir, "license-private-key.pem");
    /// <summary>
    /// Read from the file keygen writes, so it exists only after GenerateKeys has run.
    /// </summary>
    private string TestPublicKeyPem => File.ReadAllText(Path.Combine(_dir, "license-public-key.pem"));

    /// <summary>
    /// The manager trusts only embeddedPublicKeyPem. Pass AppEmbeddedPublicKeyPem to see
    /// test-signed tokens refused, or TestPublicKeyPem to see them accepted.
    /// </summary>
    private ServiceProvider BuildServices(string embeddedPublicKeyPem)
    {
        var services = new ServiceCollection();
        services.AddSingleton<ILicenseService, LicenseService>();
        services.AddSingleton<ILicenseManager>(sp => new LicenseManager(
            sp.GetRequiredService<ILicenseService>(),
            embeddedPublicKeyPem: embeddedPublicKeyPem,
            tokenPath: TokenPath));
        services.AddTransient<CreateManualActivationRequestUseCase>();
        services.AddTransient<GetLicenseStatusUseCase>();
        services.AddTransient<ActivateLicenseUseCase>();
        return services.BuildServiceProvider();
    }

    /// <summary>--license-request: the request code for the given machine key.</summary>
    private static string RequestCode(IServiceProvider sp, string? machineKey = null) => sp
        .GetRequiredService<CreateManualActivationRequestUseCase>()
        .Execute("PRO-LICENSE", machineKey ?? Environment.MachineName + "|" + Environment.UserName)
        .RequestCode;

    /// <summary>--license-keygen then --license-issue for the request; returns the token text.</summary>
    private string IssueWithTestKey(string requestCode)
    {
        // A key pair is written into the test folder before issuing, so every call signs with a
        // freshly generated test key.
        LicenseCli.GenerateKeys(_dir);
        var outPath = Path.Combine(_dir, "token.txt");
        LicenseCli.IssueToken(privateKeyPath: PrivateKeyPath, requestCode: requestCode, reason: "purchase", outPath: outPath);
        return File.ReadAllText(outPath);
    }

    [Fact]
    public void Keygen_WritesP256KeyPairAsPem()
    {
        LicenseCli.GenerateKeys(_dir);

        using var privateKey = ECDsa.Create();
        privateKey.ImportFromPem(File.ReadAllText(PrivateKeyPath));
        using var publicKey = ECDsa.Create();
        publicKey.ImportFromPem(TestPublicKeyPem);
        // The private key's curve OID must be that of NIST P-256.
        Assert.Equal(ECCurve.NamedCurves.nistP256.Oid.Value, privateKey.ExportParameters(false).Curve.Oid.Value);
        var data = Encoding.UTF8.GetBytes("四柱推命");
        // A signature made with the private key must verify with the public key, proving that the
        // two files form one pair.
        Assert.True(publicKey.VerifyData(data, privateKey.SignData(data, HashAlgorithmName.SHA256), HashAlgorithmName.SHA256));
    }

    [Fact]
    public void Issue_TokenForRequest_VerifiesOnTheRequestingMachine()
    {
        using var sp = BuildServices(AppEmbeddedPublicKeyPem);
        var token = IssueWithTestKey(RequestCode(sp));

        // The token is verified directly against the test public key, without going through the
        // manager's embedded key.
        Assert.True(sp.GetRequiredService<ILicenseService>().Verify(token, TestPublicKeyPem).IsActivated);
    }

    [Fact]
    public void Batch_WritesSerialsWithMachineFreeTokensAsTsv()
    {
        LicenseCli.GenerateKeys(_dir);
        var tsv = Path.Combine(_dir, "keys.tsv");

        LicenseCli.GenerateBatch(privateKeyPath: PrivateKeyPath, count: 3, outPath: tsv, prefix: "SSP");

        var lines = File.ReadAllLines(tsv);
        Assert.Equal("serial\tlicense_key", lines[0]);
        // A header row, then serials numbered from 00001 with the given prefix.
        Assert.Equal(["SSP-00001", "SSP-00002", "SSP-00003"], lines.Skip(1).Select(l => l.Split('\t')[0]));
        var otherPc = new LicenseService("OTHER-PC|someone");
        // A service created for a different machine key still accepts every batch token, so these
        // tokens are not bound to a machine.
        Assert.All(lines.Skip(1), l => Assert.True(otherPc.Verify(l.Split('\t')[1], TestPublicKeyPem).IsActivated));
    }

    [Fact]
    public void Request_CarriesLicenseKeyAndThisMachineHash()
    {
        using var sp = BuildServices(AppEmbeddedPublicKeyPem);

        // The request code is base64url-encoded JSON.
        using var json = JsonDocument.Parse(Base64Url.DecodeFromChars(RequestCode(sp)));

        Assert.Equal("PRO-LICENSE", json.RootElement.GetProperty("licenseKey").GetString());
        var thisMachine = Environment.MachineName + "|" + Environment.UserName;
        // machineHash is the lowercase hex SHA-256 of the UTF-8 text "machine|user".
        Assert.Equal(
            Convert.ToHexStringLower(SHA256.HashData(Encoding.UTF8.GetBytes(thisMachine))),
            json.RootElement.GetProperty("machineHash").GetString());
    }

    [Fact]
    public void Activate_TokenNotSignedByEmbeddedKey_FailsAndStaysTrial()
    {
        using var sp = BuildServices(AppEmbeddedPublicKeyPem);
        IssueWithTestKey(RequestCode(sp));

        var outcome = sp.GetRequiredService<ActivateLicenseUseCase>().Execute(Path.Combine(_dir, "token.txt").Trim());

        // After a refusal, no token file exists and status still reports not activated.
        Assert.False(outcome.IsActivated);
        Assert.False(File.Exists(TokenPath));
        Assert.False(sp.GetRequiredService<GetLicenseStatusUseCase>().Execute().IsActivated);
    }

    [Fact]
    public void Activate_TokenFromKeyHandedToManager_IsActivatedAndKeptAfterRestart()
    {
        using var keygen = BuildServices(AppEmbeddedPublicKeyPem);
        var token = IssueWithTestKey(RequestCode(keygen));
        // This container trusts the test key, and disposing it ends the first "run".
        using (var sp = BuildServices(TestPublicKeyPem))
        {
            Assert.True(sp.GetRequiredService<ActivateLicenseUseCase>().Execute(token.Trim()).IsActivated);
        }

        using var restarted = BuildServices(TestPublicKeyPem);
        // A new container over the same TokenPath reads the saved token and reports activated.
        Assert.True(restarted.GetRequiredService<GetLicenseStatusUseCase>().Execute().IsActivated);
    }

    [Fact]
    public void Trial_BirthDateWindowHoldsAndDefaultDateIsInside()
    {
        // Both ends of the window are inclusive, and the default date lies inside it.
        Assert.True(TrialInputPolicy.IsAllowed(TrialInputPolicy.WindowStart));
        Assert.True(TrialInputPolicy.IsAllowed(TrialInputPolicy.WindowEnd));
        Assert.True(TrialInputPolicy.IsAllowed(TrialInputPolicy.DefaultDate));
        // One day before the start or after the end is refused.
        Assert.False(TrialInputPolicy.IsAllowed(TrialInputPolicy.WindowStart.AddDays(-1)));
        Assert.False(TrialInputPolicy.IsAllowed(TrialInputPolicy.WindowEnd.AddDays(1)));
    }

    [Theory]
    [InlineData("issue: missing key")]
    [InlineData("issue: empty request")]
    [InlineData("batch: missing key")]
    [InlineData("batch: count 0")]
    public void SellerTools_BadArguments_AreReportedNotThrown(string kind)
    {
        LicenseCli.GenerateKeys(_dir);
        using var sp = BuildServices(AppEmbeddedPublicKeyPem);
        var missingKey = Path.Combine(_dir, "missing.pem");
        var outPath = Path.Combine(_dir, "out.txt");

        // Each bad case must return without writing any output file, rather than throw.
        switch (kind)
        {
            case "issue: missing key": LicenseCli.IssueToken(missingKey, RequestCode(sp), "purchase", outPath); break;
            // A request of only whitespace counts as empty.
            case "issue: empty request": LicenseCli.IssueToken(PrivateKeyPath, "  ", "purchase", outPath); break;
            case "batch: missing key": LicenseCli.GenerateBatch(missingKey, 3, outPath, "SSP"); break;
            default: LicenseCli.GenerateBatch(PrivateKeyPath, 0, outPath, "SSP"); break;
        }

        Assert.False(File.Exists(outPath));
    }

    [Theory]
    [InlineData("!!not-base64!!")]
    [InlineData("bm90IGpzb24")]
    public void Issue_GarbledRequest_Throws(string requestCode)
    {
        LicenseCli.GenerateKeys(_dir);

        // A request that cannot be read throws, unlike the bad arguments above, which are reported
        // and produce no file.
        Assert.ThrowsAny<Exception>(() => LicenseCli.IssueToken(PrivateKeyPath, requestCode, "purchase", null));
    }

    [Theory]
    [InlineData("tampered")]
    [InlineData("garbled")]
    public void Activate_TamperedOrGarbledToken_IsRefusedAndNotLoaded(string kind)
    {
        using var keygen = BuildServices(AppEmbeddedPublicKeyPem);
        var token = IssueWithTestKey(RequestCode(keygen)).Trim();
        // A token is payload.signature, with both parts in base64url.
        var parts = token.Split('.');
        var payload = Encoding.UTF8.GetString(Base64Url.DecodeFromChars(parts[0])).Replace("PRO-LICENSE", "PRO-LICENSX");
        token = kind switch
        {
            "tampered" => Base64Url.EncodeToString(Encoding.UTF8.GetBytes(payload)) + "." + parts[1],
            _ => "not a token",
        };
        // This container trusts the signing key, so only the alteration can cause the refusal.
        using var sp = BuildServices(TestPublicKeyPem);

        Assert.False(sp.GetRequiredService<ActivateLicenseUseCase>().Execute(token).IsActivated);
        Directory.CreateDirectory(Path.GetDirectoryName(TokenPath)!);
        // Writing the token file by hand does not activate either, so status re-checks the stored
        // token when it loads it.
        File.WriteAllText(TokenPath, token);
        Assert.False(sp.GetRequiredService<GetLicenseStatusUseCase>().Execute().IsActivated);
    }

    [Fact]
    public void Activate_TokenForAnotherMachine_IsRefused()
    {
        using var sp = BuildServices(AppEmbeddedPublicKeyPem);
        // The request is made for another machine key, so the token is bound to that machine's
        // hash.
        var token = IssueWithTestKey(RequestCode(sp, "OTHER-PC|someone"));
        using var manager = BuildServices(TestPublicKeyPem);

        var outcome = manager.GetRequiredService<ActivateLicenseUseCase>().Execute(token);

        Assert.False(outcome.IsActivated);
        // The refused token is not saved.
        Assert.False(File.Exists(TokenPath));
    }
}
