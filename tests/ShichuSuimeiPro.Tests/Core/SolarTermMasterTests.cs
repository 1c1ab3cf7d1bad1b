/*
 * Checks the solar-term master. The bundled CSV must carry known 立春 times and a fixed row count. A
 * missing file must switch to the approximate fallback, and both sources must place the winter
 * solstice in late December. A file that exists but is malformed must be refused with an exception
 * rather than replaced by the fallback.
 */
using ShichuSuimeiPro.Core.Services;

namespace ShichuSuimeiPro.Tests.Core;

public class SolarTermMasterTests
{
    [Theory]
    [InlineData(2000, "2000-02-04 21:40")]
    [InlineData(2024, "2024-02-04 17:27")]
    public void Bundled_master_holds_known_risshun_times(int year, string jst)
    {
        Assert.Equal(DateTime.Parse(jst), CoreCharts.Terms.FindRisshun(year).StartJst);
        // The row count of the bundled master is pinned, so any change to the CSV shows up here.
        Assert.Equal(2413, CoreCharts.Terms.Terms.Count);
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)] // the approximate fallback files 小寒 under the solar year
    public void Winter_solstice_falls_in_late_december_for_csv_and_fallback(bool useCsv)
    {
        // A path that does not exist is not an error. LoadOrFallback returns the approximate
        // provider, and MasterVersion says which source is in use.
        var terms = CsvSolarTermProvider.LoadOrFallback(useCsv ? CoreCharts.CsvPath : Path.Combine(Path.GetTempPath(), "no-such-master.csv"));
        Assert.Equal(useCsv ? "solar_terms_setsu_jst_1900_2100" : "approximate_fallback", terms.MasterVersion);
        foreach (var year in new[] { 2000, 2099 })
        {
            var ws = terms.ApproximateWinterSolstice(year);
            Assert.Equal((year, 12), (ws.Year, ws.Month));
            // Both sources must put the solstice on December 21–23 for each of the two years.
            Assert.InRange(ws.Day, 21, 23);
        }
    }

    /// <summary>
    /// Three bad files. The first has a row with five fields under a six-column header
    /// (FormatException). The second has a header and only a blank line, so no terms at all
    /// (InvalidOperationException). The third writes start_jst with a T separator instead of the
    /// slash form (FormatException).
    /// </summary>
    [Theory]
    [InlineData("year,term,start_jst,sun_longitude,solar_month_index,month_branch\n2024,立春,2024/02/04 17:27,315,0\n", typeof(FormatException))]
    [InlineData("year,term,start_jst,sun_longitude,solar_month_index,month_branch\n\n", typeof(InvalidOperationException))]
    [InlineData("year,term,start_jst,sun_longitude,solar_month_index,month_branch\n2024,立春,2024-02-04T17:27,315,0,寅\n", typeof(FormatException))]
    public void A_malformed_master_file_is_refused(string content, Type expected)
    {
        var path = Path.Combine(Path.GetTempPath(), $"shichu-terms-{Guid.NewGuid():N}.csv");
        File.WriteAllText(path, content);
        try
        {
            // A file that exists but cannot be read is refused with an exception rather than
            // falling back to the approximation.
            Assert.Throws(expected, () => CsvSolarTermProvider.LoadOrFallback(path));
        }
        finally
        {
            File.Delete(path);
        }
    }
}
