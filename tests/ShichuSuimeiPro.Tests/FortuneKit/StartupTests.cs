/*
 * Checks startup behaviour. First-run diagnostics must report OS, a writable data folder and an AI
 * mode, and the start route must follow the saved first-run flag and the lock state. App state and
 * practitioner profile must persist to JSON, and a corrupt profile file must read as the default.
 * It also checks per-profile database keys taken from the data-home variable, and how memory and
 * core count choose the recommended AI mode.
 */
using FortuneKit.Application.Operations;
using FortuneKit.Application.Startup;
using FortuneKit.Diagnostics;
using ShichuSuimeiPro.Desktop;

namespace ShichuSuimeiPro.Tests.FortuneKit;

public class StartupTests
{
    [Fact]
    public void First_run_diagnostics_route_and_profile_follow_the_saved_files()
    {
        using var host = new FortuneKitHost();
        // Runs against the probe registered over the host's appdata folder.
        var report = host.Get<RunFirstDiagnosticsUseCase>().Execute();
        Assert.Contains(report.Lines, l => l.StartsWith("OS: "));
        Assert.Contains(report.Lines, l => l.StartsWith("データ保存先: ") && l.EndsWith("（書き込み可）"));
        Assert.Contains($"推奨AIモード: {report.RecommendedAiMode}", report.Lines);

        var route = host.Get<GetStartupRouteUseCase>();
        // With no saved state, first-run diagnostics comes before activation even when locked.
        Assert.Equal(StartupRoute.FirstRunDiagnostics, route.Execute(isLocked: true));
        host.Get<IAppStateStore>().MarkFirstRunCompleted();
        host.Get<IAppStateStore>().SetLastPdfFolder("/tmp/pdf");
        // A new store over the same file sees both values, so they were written to disk, not only
        // held in memory.
        var reopened = new JsonAppStateStore(Path.Combine(host.Root, "app-state.json"));
        Assert.Equal((true, "/tmp/pdf"), (reopened.FirstRunCompleted, reopened.LastPdfFolder));
        // Once the first run is done, an unlocked start goes to the dashboard and a locked one to
        // activation.
        Assert.Equal(StartupRoute.Dashboard, route.Execute(isLocked: false));
        Assert.Equal(StartupRoute.Activation, route.Execute(isLocked: true));

        var profiles = host.Get<IPractitionerProfileStore>();
        // With no profile file yet, Load returns the default given to the store.
        Assert.Equal(FortuneKitHost.DefaultProfile, profiles.Load());
        var mine = FortuneKitHost.DefaultProfile with { StudioName = "星読み工房", PractitionerName = "山田" };
        profiles.Save(mine);
        // A second store over the same file reads the saved profile back.
        Assert.Equal(mine, new JsonPractitionerProfileStore(Path.Combine(host.Root, "practitioner-profile.json"), FortuneKitHost.DefaultProfile).Load());
        File.WriteAllText(Path.Combine(host.Root, "practitioner-profile.json"), "{ broken");
        // Unparseable JSON yields the default instead of an exception.
        Assert.Equal(FortuneKitHost.DefaultProfile, profiles.Load());
    }

    /// <summary>The desktop's database options: without SHICHU_PRO_DB_KEY each profile keeps its own key, not one
    /// that the user and machine names give.</summary>
    [Fact]
    public void Database_key_is_kept_per_profile_and_differs_between_profiles()
    {
        // Both variables are process-wide, so their values are saved here and restored in finally
        // for the tests that follow.
        var saved = (Environment.GetEnvironmentVariable("XDG_DATA_HOME"), Environment.GetEnvironmentVariable("SHICHU_PRO_DB_KEY"));
        // Points the data home at a profile folder and returns the key that CreateDataOptions
        // produces there.
        string KeyIn(string profile)
        {
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Directory.CreateDirectory(profile).FullName);
            return ShichuAppPlatform.CreateDataOptions().Key;
        }
        try
        {
            // Clearing the override makes CreateDataOptions use the per-profile key.
            Environment.SetEnvironmentVariable("SHICHU_PRO_DB_KEY", null);
            var root = Path.Combine(Path.GetTempPath(), "profiles-" + Guid.NewGuid().ToString("N"));
            var first = KeyIn(Path.Combine(root, "a"));
            // The same folder twice gives the same key, so the key is stored and reused rather
            // than regenerated.
            Assert.Equal(first, KeyIn(Path.Combine(root, "a")));
            // A second folder gets a different key.
            Assert.NotEqual(first, KeyIn(Path.Combine(root, "b")));
            Directory.Delete(root, recursive: true);
        }
        finally
        {
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", saved.Item1);
            Environment.SetEnvironmentVariable("SHICHU_PRO_DB_KEY", saved.Item2);
        }
    }

    private sealed class FixedProbe(long memoryGiB, int cores) : IEnvironmentProbe
    {
        /// <summary>
        /// memoryGiB &lt;&lt; 30 turns GiB into bytes (16 &lt;&lt; 30 = 17,179,869,184). The
        /// "/data" path and the false flag show up as the unwritable data-folder line checked
        /// below.
        /// </summary>
        public EnvironmentSnapshot Capture() => new("test", ".NET", cores, memoryGiB << 30, "/data", false, null);
    }

    /// <summary>
    /// Both limits apply: 16 GiB with 8 cores gets the standard mode, while 2 cores or 4 GiB drop
    /// to the light mode, and 3 GiB falls to offline.
    /// </summary>
    [Theory]
    [InlineData(16, 8, "ローカルAI（標準）")]
    [InlineData(16, 2, "ローカルAI（軽量・応答は遅め）")]
    [InlineData(4, 8, "ローカルAI（軽量・応答は遅め）")]
    [InlineData(3, 8, "オフライン（AIを使わず定型文で仕上げ）")]
    public void Recommended_ai_mode_follows_memory_and_cores(long memoryGiB, int cores, string expected)
    {
        var report = new DiagnosticsService(new FixedProbe(memoryGiB, cores)).Run();
        Assert.Equal(expected, report.RecommendedAiMode);
        Assert.Contains("データ保存先: /data（書き込み不可）", report.Lines);
    }
}
