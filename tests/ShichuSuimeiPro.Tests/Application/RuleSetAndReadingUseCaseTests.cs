using Microsoft.Extensions.DependencyInjection;
using ShichuSuimeiPro.Application.Readings;
using ShichuSuimeiPro.Application.RuleSets;
using ShichuSuimeiPro.Core.Domain;

namespace ShichuSuimeiPro.Tests.Application;

public class RuleSetAndReadingUseCaseTests
{
    [Fact]
    public void RuleSets_are_listed_and_the_user_rule_set_is_saved_and_loaded()
    {
        var dir = AppServices.TempDir();
        using (var sp = AppServices.Build(dir))
        {
            var all = sp.GetRequiredService<GetRuleSetsUseCase>().Execute();
            Assert.Equal(7, all.Count);
            Assert.Equal("STANDARD_JP", all[0].RuleSetId);
            Assert.Equal(YearBoundaryMode.Risshun, sp.GetRequiredService<GetUserRuleSetUseCase>().Execute().YearBoundary);

            var edited = sp.GetRequiredService<GetUserRuleSetUseCase>().Execute() with { YearBoundary = YearBoundaryMode.WinterSolstice };
            sp.GetRequiredService<SaveUserRuleSetUseCase>().Execute(edited);
        }

        // A new container reads the saved file, through the use case and through the catalogue.
        using var again = AppServices.Build(dir);
        Assert.Equal(YearBoundaryMode.WinterSolstice, again.GetRequiredService<GetUserRuleSetUseCase>().Execute().YearBoundary);
        Assert.Equal(YearBoundaryMode.WinterSolstice,
            again.GetRequiredService<GetRuleSetsUseCase>().Execute().Single(r => r.RuleSetId == "USER_DEFINED").Profile.YearBoundary);
    }

    [Fact]
    public void A_reading_gives_chart_monthly_fortunes_and_text_for_the_theme()
    {
        using var sp = AppServices.Build(AppServices.TempDir());
        var result = sp.GetRequiredService<ExecuteReadingUseCase>().Execute(AppServices.Hanako, "STANDARD_JP", "仕事");

        Assert.Equal("山田花子", result.Chart.Input.DisplayName);
        Assert.Equal(12, result.MonthlyFortunes.Count);
        Assert.All(result.MonthlyFortunes, m => Assert.Equal(result.Chart.AnnualBaseYear, m.Year));
        Assert.Contains("【ご相談テーマ「仕事」の重点】", result.Text.DeliveryText);
        Assert.Equal(result.Text.DraftText, result.Text.DeliveryText);
    }

    [Fact]
    public void An_unknown_rule_set_is_refused()
    {
        using var sp = AppServices.Build(AppServices.TempDir());
        Assert.Throws<InvalidOperationException>(() => sp.GetRequiredService<ExecuteReadingUseCase>().Execute(AppServices.Hanako, "NO_SUCH_SET", "総合"));
    }

    [Fact]
    public void Comparison_has_one_row_per_rule_set_and_names_the_differences()
    {
        using var sp = AppServices.Build(AppServices.TempDir());
        var rows = sp.GetRequiredService<ExecuteReadingUseCase>().CompareAllRuleSets(AppServices.Taro);

        Assert.Equal(sp.GetRequiredService<GetRuleSetsUseCase>().Execute().Select(r => r.RuleSetId), rows.Select(r => r.RuleSetId));
        Assert.Equal("比較の基準", rows[0].DifferenceMemo);
        // Born 23:30: the 夜子時 school (TOHA_KEI) takes the hour stem from the next day.
        var toha = rows.Single(r => r.RuleSetId == "TOHA_KEI");
        Assert.NotEqual(rows[0].HourPillar, toha.HourPillar);
        Assert.Contains($"時柱（{rows[0].HourPillar}→{toha.HourPillar}）", toha.DifferenceMemo);
        // A school that changes nothing against the baseline says so.
        Assert.Equal("基準と同じ判定", rows.Single(r => r.RuleSetId == "USER_DEFINED").DifferenceMemo);
    }
}
