using FortuneKit.Domain;
using ShichuSuimeiPro.Core.Domain;

namespace ShichuSuimeiPro.Tests.Core;

public class ChartCalculationTests
{
    [Fact]
    public void Chart_of_2000_01_01_noon_has_known_pillars_and_every_section()
    {
        var c = CoreCharts.Chart(2000, 1, 1);

        Assert.Equal("solar_terms_setsu_jst_1900_2100", c.MasterVersion);
        // Before 立春 2000 and 小寒 2000: year 己卯, month 丙子; day 戊午 (known), hour 戊午.
        Assert.Equal("己卯 丙子 戊午 戊午", CoreCharts.Kanji(c));
        Assert.Equal(["丙", "己", "丁"], c.DayPillar.HiddenStems.Select(h => h.Stem));
        Assert.Equal(["劫財", "偏印", "比肩"], new[] { c.YearPillar, c.MonthPillar, c.HourPillar! }.Select(p => p.StemTenGod));
        Assert.Equal("帝旺", c.DayPillar.TwelveStage);
        Assert.Equal("子丑", c.VoidBranches);
        Assert.Contains(c.Strength.Label, new[] { "極身強", "身強", "中和", "身弱", "極身弱" });
        Assert.Equal(c.Strength.TotalScore, c.Strength.SeasonScore + c.Strength.GroundScore + c.Strength.SupportScore);
        Assert.Equal(("正財格", "内格"), (c.Structure.Name, c.Structure.Category));
        Assert.Equal(c.Yojin.PrimaryElement, c.Kaiun.Element);
        Assert.Equal(10, c.LuckCycles.Count);
        Assert.Equal(Enumerable.Range(2023, 10), c.AnnualFortunes.Select(a => a.Year));
        Assert.Equal(c.LuckCycles.Select(l => l.Pillar.Kanji), c.FortuneInteractions.LuckRows.Select(r => r.Kanji));
        Assert.Equal("2024年（24歳）", c.FortuneInteractions.AnnualRows[1].Label);
        Assert.Contains(c.Climate.NeededElement, new[] { "火", "水", "なし" });
    }

    [Theory]
    [InlineData(2024, 2, 4, 17, 26, "癸卯 乙丑")] // one minute before 立春 2024-02-04 17:27
    [InlineData(2024, 2, 4, 17, 27, "甲辰 丙寅")]
    [InlineData(2024, 3, 5, 11, 21, "甲辰 丙寅")] // 啓蟄 2024-03-05 11:22
    [InlineData(2024, 3, 5, 11, 22, "甲辰 丁卯")]
    public void Year_and_month_pillars_switch_at_the_setsu_minute(int y, int m, int d, int hh, int mm, string yearMonth)
    {
        var c = CoreCharts.Chart(y, m, d, hh, mm);
        Assert.Equal(yearMonth, c.YearPillar.Pillar.Kanji + " " + c.MonthPillar.Pillar.Kanji);
    }

    [Theory]
    [InlineData(Gender.Male, LuckDirection.Backward, "乙亥")] // 己 (yin) year, male
    [InlineData(Gender.Female, LuckDirection.Forward, "丁丑")]
    [InlineData(Gender.Unknown, LuckDirection.Unknown, null)]
    public void Luck_direction_follows_gender_and_year_stem(Gender gender, LuckDirection direction, string? firstCycle)
    {
        var c = CoreCharts.Chart(2000, 1, 1, gender: gender);
        Assert.Equal(direction, c.LuckDirection);
        Assert.Equal(firstCycle, c.LuckCycles.FirstOrDefault()?.Pillar.Kanji);
    }

    [Fact]
    public void Unknown_birth_time_gives_three_pillars_and_a_warning()
    {
        var c = CoreCharts.Chart(2000, 1, 1, hour: null);
        Assert.Null(c.HourPillar);
        Assert.Equal("己卯 丙子 戊午", CoreCharts.Kanji(c));
        Assert.Contains(c.Warnings, w => w.Contains("時柱は未計算"));
    }

    [Theory]
    [InlineData(1899, 12, 31, typeof(InvalidOperationException))] // no 立春 for 1899 in the master
    [InlineData(1900, 1, 3, typeof(ArgumentOutOfRangeException))] // before the first 節 row (1900-01-06 小寒)
    public void Births_outside_the_solar_term_master_are_refused(int y, int m, int d, Type expected)
    {
        Assert.Throws(expected, () => CoreCharts.Chart(y, m, d));
    }
}
