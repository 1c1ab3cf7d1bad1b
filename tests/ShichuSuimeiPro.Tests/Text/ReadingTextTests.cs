/*
 * Exercises the reading-text generators and the premium reading library. Generator tests resolve
 * services from a provider built over a temporary directory, feed them charts for fixed sample
 * people, and check headings in the delivered text. PremiumReadingLibrary.Enabled is static, so
 * each test sets it before generating, and a test that turns it off restores it afterward. The
 * remaining tests call the library's lookup methods directly to check that every key combination
 * resolves and that classic labels map onto entries.
 */
using Microsoft.Extensions.DependencyInjection;
using ShichuSuimeiPro.Application.Readings;
using ShichuSuimeiPro.Core.Services;
using ShichuSuimeiPro.Tests.Application;
using ShichuSuimeiPro.Text.Library;

namespace ShichuSuimeiPro.Tests.Text;

/// <summary>PremiumReadingLibrary.Enabled is global, so every test that reads it lives in this class.</summary>
public class ReadingTextTests
{
    [Theory]
    [InlineData("総合", "×対人・家族】")]
    [InlineData("恋愛", "×恋愛・結婚】")]
    [InlineData("結婚", "×恋愛・結婚】")]
    [InlineData("仕事", "×仕事・適職】")]
    [InlineData("転職", "×仕事・適職】")]
    [InlineData("健康", "×健康・養生】")]
    [InlineData("金運", "×金運・財】")]
    public void Professional_text_for_each_theme_carries_the_premium_sections_when_enabled(string theme, string domainHeading)
    {
        using var sp = AppServices.Build(AppServices.TempDir());
        var generator = sp.GetRequiredService<IProfessionalReadingTextGenerator>();
        var chart = AppServices.Chart(AppServices.Hanako);

        // Set before Generate because the flag is shared static state, and the premium headings
        // checked below are expected only while it is on.
        PremiumReadingLibrary.Enabled = true;
        var text = generator.Generate(chart, theme).DeliveryText;
        Assert.StartsWith($"【総合所見（{theme}）】", text);
        Assert.Contains($"【ご相談テーマ「{theme}」の重点】", text);
        Assert.Contains($"【十二運の深読み　{chart.DayPillar.TwelveStage}×日柱】", text);
        Assert.Contains(domainHeading, text);
        // Only the 総合 theme is checked for the void and palace deep-reading sections; the other
        // themes assert just their own domain heading.
        if (theme == "総合")
        {
            Assert.Contains($"【空亡の深読み　{chart.VoidBranches}×仕事】", text);
            Assert.Contains($"【宮位の深読み　月柱×{chart.MonthPillar.HiddenStemTenGod}】", text);
        }
    }

    [Fact]
    public void Compatibility_text_reads_both_charts_and_adds_the_day_stem_pair_only_when_enabled()
    {
        using var sp = AppServices.Build(AppServices.TempDir());
        var generator = sp.GetRequiredService<ICompatibilityReadingTextGenerator>();
        var a = AppServices.Chart(AppServices.Hanako);
        var b = AppServices.Chart(AppServices.Taro);
        var result = CompatibilityAnalyzer.Analyze(a, b);
        // The heading names the two day stems in the order a, b, matching the argument order
        // passed to Generate.
        var pairHeading = $"【日干の相性の深読み　{a.DayStem}×{b.DayStem}】";

        PremiumReadingLibrary.Enabled = true;
        var text = generator.Generate(a, b, result);
        Assert.StartsWith("【総合所見（相性）】", text);
        Assert.Contains("山田花子様：年柱", text);
        Assert.Contains("鈴木太郎様：年柱", text);
        Assert.Contains(pairHeading, text);

        // Generating again with the flag off must drop the pair section while the rest of the text
        // is still produced.
        PremiumReadingLibrary.Enabled = false;
        try
        {
            Assert.DoesNotContain(pairHeading, generator.Generate(a, b, result));
        }
        finally
        {
            // Restored in finally so a failed assertion cannot leave the library disabled for the
            // other tests in this class.
            PremiumReadingLibrary.Enabled = true;
        }
    }

    [Fact]
    public void Every_key_the_readings_pass_has_an_entry()
    {
        // Ten ten-gods, each checked against 4 palaces, 5 domains and one luck-decade entry: 10 ×
        // (4 + 5 + 1) = 100 lookups.
        string[] tenGods = ["比肩", "劫財", "食神", "傷官", "偏財", "正財", "偏官", "正官", "偏印", "印綬"];
        foreach (var god in tenGods)
        {
            foreach (var palace in new[] { "年柱", "月柱", "日柱", "時柱" })
                Assert.NotNull(PremiumReadingLibrary.FindTenGodPalace(god, palace));
            foreach (var domain in new[] { "恋愛・結婚", "仕事・適職", "健康・養生", "金運・財", "対人・家族" })
                Assert.NotNull(PremiumReadingLibrary.FindTenGodDomain(god, domain));
            Assert.NotNull(PremiumReadingLibrary.FindLuckDecadeTenGod(god));
        }
        foreach (var stage in Sexagenary.TwelveStages)
        {
            Assert.NotNull(PremiumReadingLibrary.FindTwelveStagePalace(stage, "日柱"));
            Assert.NotNull(PremiumReadingLibrary.FindTwelveStagePalace(stage, "月柱"));
            Assert.NotNull(PremiumReadingLibrary.FindLuckDecadeStage(stage));
        }
        // Every ordered stem pair is checked, including a stem paired with itself.
        foreach (var a in Sexagenary.Stems)
            foreach (var b in Sexagenary.Stems)
                Assert.NotNull(PremiumReadingLibrary.FindDayStemPair(a, b));
        // Indices 1 through 60 run the full sexagenary cycle, so every void pair VoidBranches can
        // return must resolve for both domains.
        foreach (var index in Enumerable.Range(1, 60))
            foreach (var domain in new[] { "仕事", "恋愛・家庭" })
                Assert.NotNull(PremiumReadingLibrary.FindVoidDomain(Sexagenary.VoidBranches(index), domain));
        // Keys are unique across the whole library.
        Assert.Equal(PremiumReadingLibrary.AllEntries().Count(), PremiumReadingLibrary.AllEntries().Select(e => (e.Category, e.Key)).Distinct().Count());
    }

    [Fact]
    public void Classic_labels_find_the_standard_entry_and_are_written_back()
    {
        // 七殺 is accepted as a lookup label, and the body is expected to use the label that was
        // asked for rather than 偏官.
        var entry = PremiumReadingLibrary.FindTenGodPalace("七殺", "月柱")!;
        Assert.Contains("七殺", entry.Body);
        Assert.DoesNotContain("偏官", entry.Body);
        Assert.Equal("七殺の10年", PremiumReadingLibrary.FindLuckDecadeTenGod("七殺")!.Title);
        // A branch pair with no entry yields null rather than throwing.
        Assert.Null(PremiumReadingLibrary.FindVoidDomain("子午", "仕事"));
    }
}
