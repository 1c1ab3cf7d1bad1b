using FortuneKit.Domain;
using ShichuSuimeiPro.Core.Domain;
using ShichuSuimeiPro.Core.Services;

namespace ShichuSuimeiPro.Tests.Core;

/// <summary>The engine as the program builds it: the bundled solar-term CSV beside the binaries.</summary>
internal static class CoreCharts
{
    public static readonly string CsvPath = Path.Combine(AppContext.BaseDirectory, "resources", "masters", "solar_terms_setsu_jst_1900_2100.csv");
    public static readonly CsvSolarTermProvider Terms = CsvSolarTermProvider.LoadOrFallback(CsvPath);
    public static readonly ShichuCalculationEngine Engine = new(Terms);

    public static ChartResult Chart(int y, int m, int d, int? hour = 12, int minute = 0, Gender gender = Gender.Male, CalculationProfile? calc = null) =>
        Engine.Calculate(new BirthProfile("テスト", new DateOnly(y, m, d), hour is null ? null : new TimeOnly(hour.Value, minute), gender), calc ?? CalculationProfile.Standard, 2024);

    public static string Kanji(ChartResult chart) => string.Join(" ", chart.Pillars.Select(p => p.Pillar.Kanji));
}
