using FortuneKit.Domain;
using Microsoft.Extensions.DependencyInjection;
using ShichuSuimeiPro.Application.Batch;
using ShichuSuimeiPro.Application.Readings;
using ShichuSuimeiPro.Application.RuleSets;
using ShichuSuimeiPro.Core.Domain;
using ShichuSuimeiPro.Core.Services;
using ShichuSuimeiPro.Rulesets;
using ShichuSuimeiPro.Text;

namespace ShichuSuimeiPro.Tests.Application;

/// <summary>
/// The services these tests use, registered as App.ConfigureServices (007) registers them; only the
/// user rule-set file is pointed at a temp folder.
/// </summary>
internal static class AppServices
{
    public static readonly BirthProfile Hanako = new("山田花子", new DateOnly(1990, 5, 15), new TimeOnly(10, 30), Gender.Female);
    public static readonly BirthProfile Taro = new("鈴木太郎", new DateOnly(1987, 11, 3), new TimeOnly(23, 30), Gender.Male);

    public static string TempDir()
    {
        var dir = Path.Combine(Path.GetTempPath(), "shichu-tests-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        return dir;
    }

    public static ServiceProvider Build(string userDir)
    {
        var services = new ServiceCollection();
        services.AddSingleton<IUserRuleSetStore>(_ => new JsonUserRuleSetStore(Path.Combine(userDir, "user-ruleset.json")));
        services.AddSingleton<IRuleSetCatalog>(sp => new DefaultRuleSetCatalog(sp.GetRequiredService<IUserRuleSetStore>()));
        services.AddSingleton<ISolarTermProvider>(_ => CsvSolarTermProvider.LoadOrFallback(
            Path.Combine(AppContext.BaseDirectory, "resources", "masters", "solar_terms_setsu_jst_1900_2100.csv")));
        services.AddSingleton<IShichuCalculationEngine, ShichuCalculationEngine>();
        services.AddSingleton<IProfessionalReadingTextGenerator, ProfessionalReadingTextGenerator>();
        services.AddSingleton<ICompatibilityReadingTextGenerator, CompatibilityReadingTextGenerator>();
        services.AddTransient<GetRuleSetsUseCase>();
        services.AddTransient<GetUserRuleSetUseCase>();
        services.AddTransient<SaveUserRuleSetUseCase>();
        services.AddTransient<ExecuteReadingUseCase>();
        services.AddTransient<BatchReadingUseCase>();
        return services.BuildServiceProvider();
    }

    public static ChartResult Chart(BirthProfile person, int baseYear = 2026)
    {
        using var sp = Build(TempDir());
        return sp.GetRequiredService<IShichuCalculationEngine>().Calculate(person, CalculationProfile.Standard, baseYear);
    }
}
