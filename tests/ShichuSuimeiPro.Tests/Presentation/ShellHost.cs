/*
 * Builds the main window's view model from a service collection in which every file path sits
 * under a fresh temporary Root. The constructor redirects HOME and the learning-progress path, and
 * creates a throwaway P-256 key whose public half goes to the license manager. TestDialogs is
 * registered as both the confirmation dialog and the save-location picker. The shell is resolved
 * lazily, so a license token can be stored before it is built. Helpers drive activation and
 * readings through the shell's own commands, and Dispose restores HOME and removes Root.
 */
using System.Security.Cryptography;
using FortuneKit.Application.Customers;
using FortuneKit.Application.Operations;
using FortuneKit.Application.Practice;
using FortuneKit.Application.Startup;
using FortuneKit.Data.Sqlite;
using FortuneKit.Diagnostics;
using FortuneKit.Licensing;
using FortuneKit.LocalAi;
using FortuneKit.Presentation.Services;
using FortuneKit.Security;
using Microsoft.Extensions.DependencyInjection;
using ShichuSuimeiPro.Application.Batch;
using ShichuSuimeiPro.Application.Operations;
using ShichuSuimeiPro.Application.Readings;
using ShichuSuimeiPro.Application.RuleSets;
using ShichuSuimeiPro.Core.Services;
using ShichuSuimeiPro.Presentation.ViewModels;
using ShichuSuimeiPro.Rulesets;
using ShichuSuimeiPro.Text;

namespace ShichuSuimeiPro.Tests.Presentation;

/// <summary>
/// App.ConfigureServices の登録で ShellViewModel を組む。ファイルは一時フォルダの下（HOME も一時フォルダへ向ける）。
/// WPF のダイアログの代わりに、答えを決めておける確認と、一時フォルダを返す保存先選択を使う。
/// ライセンスはこのテストで作った鍵の公開鍵を LicenseManager に渡す（製品の鍵ではない）。
/// </summary>
public sealed class ShellHost : IDisposable
{
    /// <summary>
    /// Captured by a field initializer, which runs before the constructor body overwrites HOME, so
    /// Dispose can restore the caller's value, including null when HOME was unset.
    /// </summary>
    private readonly string? _home = Environment.GetEnvironmentVariable("HOME");
    /// <summary>
    /// Signs test license tokens. Only its public key is handed to the license manager below.
    /// </summary>
    private readonly ECDsa _testKey = ECDsa.Create(ECCurve.NamedCurves.nistP256);
    /// <summary>
    /// Backing field for the lazy Shell property.
    /// </summary>
    private ShellViewModel? _shell;

    /// <summary>
    /// Created by the property initializer before the constructor body runs. The GUID in the name
    /// gives each host its own folder.
    /// </summary>
    public string Root { get; } = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "shell-" + Guid.NewGuid().ToString("N"))).FullName;
    public ServiceProvider Services { get; }
    public TestDialogs Dialogs { get; }
    /// <summary>
    /// Resolved on first access only. Until then the shell has not been built, which lets
    /// ActivateBeforeStart write the token first.
    /// </summary>
    public ShellViewModel Shell => _shell ??= Services.GetRequiredService<ShellViewModel>();

    public ShellHost()
    {
        // ドキュメントフォルダ（HOME/Documents）があるときだけ GetFolderPath が返すので作っておく。
        Directory.CreateDirectory(Path.Combine(Root, "home", "Documents"));
        // Points HOME into Root, so exports that land under the Documents folder stay inside the
        // temporary tree.
        Environment.SetEnvironmentVariable("HOME", Path.Combine(Root, "home"));
        // Folder picks return Root/picked, which is created on demand.
        Dialogs = new TestDialogs(Path.Combine(Root, "picked"));
        // A static, process-wide setting. Changing it here is one reason the Shell collection runs
        // without parallelism.
        LearningViewModel.DefaultProgressFilePath = Path.Combine(Root, "learning-progress.json");
        // PEM text of the test key's public half. It is embedded into the license manager so that
        // tokens signed by _testKey activate.
        var publicKeyPem = _testKey.ExportSubjectPublicKeyInfoPem();
        var services = new ServiceCollection();
        services.AddSingleton<IEnvironmentProbe>(_ => new SystemEnvironmentProbe(Path.Combine(Root, "appdata")));
        services.AddSingleton<IDiagnosticsService, DiagnosticsService>();
        services.AddSingleton<ILicenseService, LicenseService>();
        // The token file lives under Root, so activation persists only for this host.
        services.AddSingleton<ILicenseManager>(sp => new LicenseManager(
            sp.GetRequiredService<ILicenseService>(), embeddedPublicKeyPem: publicKeyPem, tokenPath: Path.Combine(Root, "license.token")));
        services.AddSingleton<IUserRuleSetStore>(_ => new JsonUserRuleSetStore(Path.Combine(Root, "user-ruleset.json")));
        services.AddSingleton<IRuleSetCatalog>(sp => new DefaultRuleSetCatalog(sp.GetRequiredService<IUserRuleSetStore>()));
        // Reads the solar term CSV from the build output's resources folder, not from Root.
        services.AddSingleton<ISolarTermProvider>(_ => CsvSolarTermProvider.LoadOrFallback(
            Path.Combine(AppContext.BaseDirectory, "resources", "masters", "solar_terms_setsu_jst_1900_2100.csv")));
        services.AddSingleton<IShichuCalculationEngine, ShichuCalculationEngine>();
        services.AddSingleton<IProfessionalReadingTextGenerator, ProfessionalReadingTextGenerator>();
        services.AddSingleton<ICompatibilityReadingTextGenerator, CompatibilityReadingTextGenerator>();
        services.AddSingleton<IReportLayoutStore>(_ => new JsonReportLayoutStore(Path.Combine(Root, "report-layout.json")));
        services.AddSingleton<IReadingReportExporter, ShichuSuimeiPro.Pdf.SimplePdfReportExporter>();
        // The previewer is the exporter singleton cast to the other interface, so both resolve to
        // one object. The cast throws InvalidCastException if the exporter type does not implement
        // IReadingReportPreviewer.
        services.AddSingleton<IReadingReportPreviewer>(sp => (IReadingReportPreviewer)sp.GetRequiredService<IReadingReportExporter>());
        services.AddSingleton<IMailTemplateStore>(_ => new JsonMailTemplateStore(Path.Combine(Root, "mail-templates.json")));
        services.AddSingleton<IMailReadingPdfExporter, ShichuSuimeiPro.Pdf.MailReadingPdfExporter>();
        services.AddSingleton<ITextReportExporter, ShichuSuimeiPro.Pdf.TextReportExporter>();
        services.AddSingleton<IIcsExporter, ShichuSuimeiPro.Pdf.IcsExporter>();
        services.AddSingleton<ICockpitNoteStore>(_ => new JsonCockpitNoteStore(Path.Combine(Root, "cockpit-notes.json")));
        // The same Dialogs instance is also registered as the save-location picker, so a test's
        // Answer and Folder settings reach both roles.
        services.AddSingleton<IConfirmationDialog>(Dialogs);
        services.AddTransient<DeleteCustomerUseCase>();
        // Local AI settings use test-only environment variable names and a model folder under
        // Root.
        var localAi = new LocalAiOptions(AppDataFolderName: Path.Combine(Root, "ai"), DisableEnvVariable: "SHICHU_TEST_DISABLE_LLM",
            ModelOverrideEnvVariable: "SHICHU_TEST_LLM_MODEL", ModelFileName: "none.gguf", DownloadUrl: "http://127.0.0.1:9/none.gguf",
            ExpectedSha256: "", ExpectedByteSize: 1);
        services.AddSingleton(_ => new LlamaServerHost(localAi));
        // The offline polisher's fixed sentence is the one the export test later finds in the
        // editor text after polishing.
        services.AddSingleton<ILocalTextPolisher>(sp => new LlamaServerTextPolisher(sp.GetRequiredService<LlamaServerHost>(),
            systemPrompt: "鑑定文を整える。", fallback: new OfflineTextPolisher("本鑑定は四柱推命上の傾向整理としてお読みください。")));
        services.AddSingleton<ILocalAiChat>(sp => new LocalAiChatService(sp.GetRequiredService<LlamaServerHost>(), "このPCでは軽量AIが利用できません。"));
        services.AddTransient<AskAiAssistantUseCase>();
        services.AddSingleton<OfflineSocialPostComposer>();
        services.AddSingleton<ISocialPostGenerator>(sp => new LlamaServerSocialPostGenerator(
            sp.GetRequiredService<LlamaServerHost>(), sp.GetRequiredService<OfflineSocialPostComposer>()));
        services.AddTransient<GenerateSocialPostUseCase>();
        services.AddSingleton<IPractitionerProfileStore>(_ => new JsonPractitionerProfileStore(Path.Combine(Root, "practitioner-profile.json"), ShichuBranding.DefaultProfile));
        services.AddSingleton<IAppStateStore>(_ => new JsonAppStateStore(Path.Combine(Root, "app-state.json")));
        services.AddSingleton<ISaveLocationPicker>(Dialogs);
        // The SQLite database file lives under Root/Data, separate for each host.
        services.AddSingleton(new SqliteDataOptions(Path.Combine(Root, "Data", "shichu-suimei-pro.db"), "test-key"));
        services.AddSingleton<IApplicationBackupService>(sp => new EncryptedBackupService(sp.GetRequiredService<SqliteDataOptions>().DatabasePath,
            new BackupFormatOptions(LegacyMagic: "SHICHU_BACKUP_V1", AadContext: "ShichuSuimeiProBackup", DefaultFileName: "shichu-suimei-pro")));
        services.AddSingleton<ISqliteConnectionFactory, SqliteConnectionFactory>();
        services.AddSingleton<ICustomerRepository, global::FortuneKit.Data.Customers.SqliteCustomerRepository>();
        services.AddSingleton<IPracticeRepository, global::FortuneKit.Data.Practice.SqlitePracticeRepository>();
        // Each use case is registered as transient by its concrete type, so every resolve builds a
        // new instance over the singleton stores.
        foreach (var useCase in new[]
                 {
                     typeof(RunFirstDiagnosticsUseCase), typeof(CreateManualActivationRequestUseCase), typeof(GetLicenseStatusUseCase),
                     typeof(ActivateLicenseUseCase), typeof(GetRuleSetsUseCase), typeof(GetUserRuleSetUseCase), typeof(SaveUserRuleSetUseCase),
                     typeof(GetStartupRouteUseCase), typeof(InitializeCustomerStoreUseCase), typeof(SearchCustomersUseCase),
                     typeof(CreateCustomerUseCase), typeof(UpdateCustomerUseCase), typeof(CreateReadingSessionUseCase), typeof(ExecuteReadingUseCase),
                     typeof(ExportPdfReportUseCase), typeof(CreateBackupUseCase), typeof(RestoreBackupUseCase), typeof(PolishReadingTextUseCase),
                     typeof(InitializePracticeStoreUseCase), typeof(CreateAppointmentUseCase), typeof(ListAppointmentsUseCase),
                     typeof(GetRevenueSummaryUseCase), typeof(GetMonthlyRevenueUseCase), typeof(ListReadingSessionsUseCase), typeof(BatchReadingUseCase),
                 })
            services.AddTransient(useCase);
        // Singleton, so Shell and any Get<ShellViewModel> call see the same view model.
        services.AddSingleton<ShellViewModel>();
        Services = services.BuildServiceProvider();
    }

    /// <summary>
    /// Throws InvalidOperationException when T is not registered.
    /// </summary>
    public T Get<T>() where T : notnull => Services.GetRequiredService<T>();

    /// <summary>このテストの鍵で署名した認証キー（どのPCでも通る）を、認証画面から入れる。</summary>
    public void Activate()
    {
        // Enters the token through the shell's key field and command, the same path the activation
        // screen uses.
        Shell.ActivationKeyInput = TestToken();
        Shell.ActivateCommand.Execute(null);
    }

    /// <summary>起動前に認証済みにしておく（ShellViewModel を組む前に license.token を保存する）。</summary>
    public void ActivateBeforeStart() => Assert.True(Get<ILicenseManager>().Activate(TestToken()).IsActivated);

    /// <summary>
    /// Issued with the test key, so it verifies against the public key embedded above.
    /// </summary>
    private string TestToken() => Get<ILicenseService>().IssueToken("TEST-LICENSE", [], _testKey, "test").Compact;

    /// <summary>鑑定を実行して結果を待つ。</summary>
    public void Read(string name, string birth, string time = "10:30", string gender = "男", string place = "")
    {
        Shell.IntakeDisplayName = name;
        Shell.IntakeBirthDateText = birth;
        Shell.IntakeBirthTimeText = time;
        Shell.IntakeGenderText = gender;
        Shell.IntakeBirthPlace = place;
        // Blocks on the async command, so the chart, text and months are set when Read returns.
        Shell.ExecuteReadingCommand.ExecuteAsync(null).GetAwaiter().GetResult();
    }

    public void Dispose()
    {
        // Disposing the provider first releases the disposable singletons before the folder they
        // write into is deleted.
        Services.Dispose();
        _testKey.Dispose();
        // Puts back the HOME value captured before construction, so later tests in the process see
        // the original value.
        Environment.SetEnvironmentVariable("HOME", _home);
        Directory.Delete(Root, recursive: true);
    }
}

/// <summary>WPF の確認ダイアログと保存先選択の代わり。確認の答えは Answer、選ぶフォルダは Folder。</summary>
public sealed class TestDialogs(string folder) : IConfirmationDialog, ISaveLocationPicker
{
    /// <summary>
    /// Defaults to true, so confirmations pass unless a test sets this to false.
    /// </summary>
    public bool Answer { get; set; } = true;
    /// <summary>
    /// Titles of every confirmation shown, in order, so tests can check what was asked.
    /// </summary>
    public List<string> Asked { get; } = [];
    public string Folder { get; } = folder;

    /// <summary>
    /// Records the title, then returns the current Answer without looking at the message.
    /// </summary>
    public bool Confirm(string title, string message)
    {
        Asked.Add(title);
        return Answer;
    }

    /// <summary>
    /// Ignores both arguments: it creates Folder if needed and returns its full path, so every save
    /// prompt lands in the same place.
    /// </summary>
    public string? PickFolder(string title, string? initialFolder) => Directory.CreateDirectory(Folder).FullName;
}

/// <summary>
/// Tests in this collection run one at a time, since ShellHost changes HOME and a static path for
/// the whole process.
/// </summary>
[CollectionDefinition("Shell", DisableParallelization = true)]
public sealed class ShellCollection;
