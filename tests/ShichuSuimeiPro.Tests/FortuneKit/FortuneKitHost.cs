/*
 * Builds a dependency-injection container for tests. Each host instance gets its own root folder
 * under the temp directory. The stores, the database options, the backup service and the
 * repositories are singletons shared by all resolutions, while the use cases are transient, so
 * each Get returns a new use case over the same stores. Dispose tears down the container and then
 * the root folder, so nothing a test writes outlives the host.
 */
using FortuneKit.Application.Customers;
using FortuneKit.Application.Operations;
using FortuneKit.Application.Practice;
using FortuneKit.Application.Startup;
using FortuneKit.Data.Sqlite;
using FortuneKit.Diagnostics;
using FortuneKit.Security;
using Microsoft.Extensions.DependencyInjection;

namespace ShichuSuimeiPro.Tests.FortuneKit;

/// <summary>App.ConfigureServices と同じ登録で FortuneKit の部品を組む。ファイルはすべて一時フォルダの下。</summary>
public sealed class FortuneKitHost : IDisposable
{
    /// <summary>
    /// Used both as the profile store's default and as the expected value in the startup tests, so
    /// it is compared by record equality.
    /// </summary>
    public static readonly PractitionerProfile DefaultProfile = new(
        StudioName: "四柱推命 鑑定", LogoPath: "", WatermarkPath: "", AccentHexColor: "#09243E",
        InkStampCharacter: "命", Disclaimer: "本書は傾向の整理です。");

    /// <summary>
    /// A fresh GUID per instance keeps hosts in parallel tests from sharing files. The folder is
    /// not created here.
    /// </summary>
    public string Root { get; } = Path.Combine(Path.GetTempPath(), "fk-" + Guid.NewGuid().ToString("N"));
    public ServiceProvider Services { get; }
    /// <summary>
    /// Reads the path from the registered options, the same value the backup service was given.
    /// </summary>
    public string DatabasePath => Services.GetRequiredService<SqliteDataOptions>().DatabasePath;

    public FortuneKitHost()
    {
        var services = new ServiceCollection();
        // 絶対パスを渡すとローカルアプリデータではなく一時フォルダを調べる。
        services.AddSingleton<IEnvironmentProbe>(_ => new SystemEnvironmentProbe(Path.Combine(Root, "appdata")));
        services.AddSingleton<IDiagnosticsService, DiagnosticsService>();
        services.AddSingleton<IPractitionerProfileStore>(_ => new JsonPractitionerProfileStore(Path.Combine(Root, "practitioner-profile.json"), DefaultProfile));
        services.AddSingleton<IAppStateStore>(_ => new JsonAppStateStore(Path.Combine(Root, "app-state.json")));
        // The database sits under Root/Data. Every host passes the same key string to the options.
        services.AddSingleton(new SqliteDataOptions(Path.Combine(Root, "Data", "shichu-suimei-pro.db"), "test-key"));
        // The backup service takes its database path from the same options instance, so backup and
        // restore act on the file that DatabasePath exposes to tests.
        services.AddSingleton<IApplicationBackupService>(provider => new EncryptedBackupService(
            provider.GetRequiredService<SqliteDataOptions>().DatabasePath,
            new BackupFormatOptions(LegacyMagic: "SHICHU_BACKUP_V1", AadContext: "ShichuSuimeiProBackup", DefaultFileName: "shichu-suimei-pro")));
        services.AddSingleton<ISqliteConnectionFactory, SqliteConnectionFactory>();
        // global:: is needed because, inside this namespace, a bare FortuneKit would resolve to
        // the enclosing test namespace first.
        services.AddSingleton<ICustomerRepository, global::FortuneKit.Data.Customers.SqliteCustomerRepository>();
        services.AddSingleton<IPracticeRepository, global::FortuneKit.Data.Practice.SqlitePracticeRepository>();
        services.AddTransient<RunFirstDiagnosticsUseCase>();
        services.AddTransient<GetStartupRouteUseCase>();
        services.AddTransient<InitializeCustomerStoreUseCase>();
        services.AddTransient<SearchCustomersUseCase>();
        services.AddTransient<CreateCustomerUseCase>();
        services.AddTransient<UpdateCustomerUseCase>();
        services.AddTransient<DeleteCustomerUseCase>();
        services.AddTransient<CreateReadingSessionUseCase>();
        services.AddTransient<ListReadingSessionsUseCase>();
        services.AddTransient<CreateBackupUseCase>();
        services.AddTransient<RestoreBackupUseCase>();
        services.AddTransient<InitializePracticeStoreUseCase>();
        services.AddTransient<CreateAppointmentUseCase>();
        services.AddTransient<ListAppointmentsUseCase>();
        services.AddTransient<GetRevenueSummaryUseCase>();
        services.AddTransient<GetMonthlyRevenueUseCase>();
        // ValidateOnBuild makes the constructor throw if any registered service has a dependency
        // that cannot be resolved.
        Services = services.BuildServiceProvider(new ServiceProviderOptions { ValidateOnBuild = true });
    }

    /// <summary>
    /// GetRequiredService throws for an unregistered type instead of returning null.
    /// </summary>
    public T Get<T>() where T : notnull => Services.GetRequiredService<T>();

    public void Dispose()
    {
        // The container is disposed before the folder is deleted, so singletons are released
        // before their files are removed.
        Services.Dispose();
        if (Directory.Exists(Root)) Directory.Delete(Root, recursive: true);
    }
}
