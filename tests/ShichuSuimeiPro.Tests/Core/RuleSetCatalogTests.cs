/*
 * Runs each built-in rule set through the same birth data and checks that only the rule the set
 * names changes the chart. It also round-trips a user-defined profile through a JSON store into a
 * fresh catalog, and checks that lookup by id is exact. Calc is the single path: it resolves a
 * profile by id and hands it to CoreCharts.Chart.
 */
using ShichuSuimeiPro.Core.Domain;
using ShichuSuimeiPro.Core.Services;
using ShichuSuimeiPro.Rulesets;

namespace ShichuSuimeiPro.Tests.Core;

public class RuleSetCatalogTests
{
    /// <summary>
    /// One catalog built without a user store serves every test in this class.
    /// </summary>
    private static readonly DefaultRuleSetCatalog Catalog = new();

    /// <summary>
    /// GetRequired throws for an unknown id, so a misspelled id fails the test at this call rather
    /// than falling back to a default profile.
    /// </summary>
    private static ChartResult Calc(string ruleSetId, int y, int m, int d, int hour, int minute = 0) =>
        CoreCharts.Chart(y, m, d, hour, minute, calc: Catalog.GetRequired(ruleSetId).Profile);

    [Fact]
    public void Each_built_in_rule_set_changes_the_chart_as_its_description_says()
    {
        // GetAll's order is pinned as well as its contents: seven ids, with the standard set first
        // and the user-defined set last.
        Assert.Equal(["STANDARD_JP", "TAISAN_KEI", "TOHA_KEI", "SHIHEI_CLASSIC", "JISSHO_KEI", "TOJI_RESEARCH", "USER_DEFINED"],
            Catalog.GetAll().Select(r => r.RuleSetId));

        // 泰山流系: 格局は月支本気を優先、神殺を広く採用。
        Assert.Equal("偏印格", Calc("STANDARD_JP", 1960, 2, 12, 10).Structure.Name); // 余気戊 transparent
        // Same birth moment as the line above, so the different structure name comes only from the
        // profile.
        Assert.Equal("偏財格", Calc("TAISAN_KEI", 1960, 2, 12, 10).Structure.Name);  // 本気甲
        // This set is expected to produce strictly more 神殺 entries than the standard set for the
        // same chart.
        Assert.True(Calc("TAISAN_KEI", 1990, 4, 20, 15).Shinsatsu.Count > Calc("STANDARD_JP", 1990, 4, 20, 15).Shinsatsu.Count);

        // 透派系: 夜子時は日柱当日・時柱翌日干。七殺/正印表記。
        Assert.Equal("壬子 庚戌 戊戌 壬子", CoreCharts.Kanji(Calc("STANDARD_JP", 1972, 11, 3, 23, 30)));
        // Year, month and day pillars and the 子 hour branch match the standard result. Only the
        // hour stem differs, 壬 against 甲.
        Assert.Equal("壬子 庚戌 戊戌 甲子", CoreCharts.Kanji(Calc("TOHA_KEI", 1972, 11, 3, 23, 30)));
        Assert.Equal("偏官格", Calc("STANDARD_JP", 2000, 12, 25, 6).Structure.Name);
        Assert.Equal("七殺格", Calc("TOHA_KEI", 2000, 12, 25, 6).Structure.Name);

        // 子平古典系: 七殺/正印と神殺拡張。
        var shihei = Calc("SHIHEI_CLASSIC", 2000, 12, 25, 6);
        Assert.Equal("七殺格", shihei.Structure.Name);
        Assert.True(shihei.Shinsatsu.Count > Calc("STANDARD_JP", 2000, 12, 25, 6).Shinsatsu.Count);

        // 現代実証系: 真太陽時補正、蔵干は本気のみ、神殺なし。
        var jissho = Calc("JISSHO_KEI", 2000, 1, 1, 12);
        Assert.StartsWith("真太陽時補正", jissho.TimeAdjustmentNote);
        // For every pillar, the selected hidden stem must equal the branch's main hidden stem.
        Assert.All(jissho.Pillars, p => Assert.Equal(Sexagenary.MainHiddenStem(p.Pillar.Branch), p.SelectedHiddenStem));
        Assert.Empty(jissho.Shinsatsu);

        // 冬至基準研究系: 12月22日頃の冬至で年柱が切り替わる。
        Assert.Equal("庚辰", Calc("STANDARD_JP", 2000, 12, 25, 6).YearPillar.Pillar.Kanji);
        // After the December solstice the research set has already moved on to 辛巳.
        Assert.Equal("辛巳", Calc("TOJI_RESEARCH", 2000, 12, 25, 6).YearPillar.Pillar.Kanji);
        // On June 1 both sets agree, so the shift only applies between the solstice and the next
        // 立春.
        Assert.Equal("庚辰", Calc("TOJI_RESEARCH", 2000, 6, 1, 6).YearPillar.Pillar.Kanji);

        // ユーザー定義: 初期値は標準と同じ。
        Assert.Equal(CoreCharts.Kanji(Calc("STANDARD_JP", 1972, 11, 3, 23, 30)), CoreCharts.Kanji(Calc("USER_DEFINED", 1972, 11, 3, 23, 30)));
    }

    [Fact]
    public void A_user_rule_set_saved_to_json_comes_back_from_the_catalog()
    {
        // A per-run file name keeps parallel runs apart, and the finally block removes the file.
        var path = Path.Combine(Path.GetTempPath(), $"shichu-user-ruleset-{Guid.NewGuid():N}.json");
        try
        {
            var store = new JsonUserRuleSetStore(path);
            // The saved profile is Standard with only the year boundary and the ten-god labels
            // changed.
            store.Save(CalculationProfile.Standard with { YearBoundary = YearBoundaryMode.CalendarYear, TenGodLabels = TenGodLabelMode.Classic });

            // A catalog built over the store serves the saved profile under USER_DEFINED.
            var user = new DefaultRuleSetCatalog(store).GetRequired("USER_DEFINED").Profile;

            Assert.Equal(("USER_DEFINED", YearBoundaryMode.CalendarYear, TenGodLabelMode.Classic), (user.RuleSetId, user.YearBoundary, user.TenGodLabels));
            // 暦年基準: 2000-01-01 takes the 2000 year pillar instead of 己卯.
            Assert.Equal("庚辰", CoreCharts.Chart(2000, 1, 1, calc: user).YearPillar.Pillar.Kanji);
        }
        finally
        {
            File.Delete(path);
        }
    }

    [Fact]
    public void An_unknown_rule_set_id_is_refused()
    {
        // Lookup is case-sensitive, so the lowercase form of a real id is refused with
        // InvalidOperationException.
        Assert.Throws<InvalidOperationException>(() => Catalog.GetRequired("standard_jp"));
    }
}
