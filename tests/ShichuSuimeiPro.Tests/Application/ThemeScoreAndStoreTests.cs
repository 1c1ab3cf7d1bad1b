using Microsoft.Extensions.DependencyInjection;
using ShichuSuimeiPro.Application.Operations;
using ShichuSuimeiPro.Core.Services;
using ShichuSuimeiPro.Text;

namespace ShichuSuimeiPro.Tests.Application;

public class ThemeScoreAndStoreTests
{
    [Fact]
    public void Theme_scores_cover_every_theme_and_year_and_overall_follows_the_four_themes()
    {
        using var sp = AppServices.Build(AppServices.TempDir());
        var engine = sp.GetRequiredService<IShichuCalculationEngine>();
        var chart = AppServices.Chart(AppServices.Hanako);
        var annuals = engine.BuildAnnualFortuneRange(chart, 2026, 6);

        var scores = ThemeScoreCalculator.Compute(chart, annuals);

        Assert.Equal(ThemeScoreCalculator.AllThemes.Count * 6, scores.Count);
        Assert.Equal(Enumerable.Range(2026, 6), scores.Where(s => s.Theme == ThemeKind.Overall).Select(s => s.Year));
        foreach (var overall in scores.Where(s => s.Theme == ThemeKind.Overall))
        {
            // 整える counts -1: a sum of -2 or less is 整える, -1..0 平常, 1..2 そわそわ, 3 and up ワクワク.
            var sum = scores.Where(s => s.Year == overall.Year && s.Theme != ThemeKind.Overall)
                .Sum(s => s.Level == ThemeScoreCalculator.LevelAdjust ? -1 : s.Level);
            var expected = sum <= -2 ? 3 : sum <= 0 ? 0 : sum <= 2 ? 1 : 2;
            Assert.Equal(expected, overall.Level);
        }
        Assert.Throws<ArgumentException>(() => ThemeScoreCalculator.BuildProfile(chart, ThemeKind.Overall));

        // In 2033 花子 is at 整える and 太郎 at 平常 in love and marriage: the pair's row is 整える, not そわそわ.
        var taro = AppServices.Chart(AppServices.Taro);
        var overlap = ThemeScoreCalculator.ComputeCompatibilityOverlap(chart, engine.BuildAnnualFortuneRange(chart, 2026, 10), "花子",
            taro, engine.BuildAnnualFortuneRange(taro, 2026, 10), "太郎").Single(s => s.Year == 2033);
        Assert.Contains("花子様の側に負荷が寄りやすい年です", overlap.ReasonText);
        Assert.Equal(ThemeScoreCalculator.LevelAdjust, overlap.Level);
    }

    [Fact]
    public void Sns_cards_hold_the_day_pillar_its_stars_and_the_void_days_of_the_week()
    {
        var chart = AppServices.Chart(AppServices.Hanako);
        var day = new DateOnly(2000, 1, 1);

        var born = SnsContentBuilder.BuildTodayBorn(day);
        Assert.Equal(("戊午", "戊", "帝旺", "印綬"), (born.Kanji, born.DayStem, born.TwelveStage, born.TenGod));
        Assert.Equal(ShichuCalculationEngine.DayPillar(day).Kanji, SnsContentBuilder.BuildTodayKanji(chart, day).Kanji);

        var week = SnsContentBuilder.BuildWeek(chart, day);
        Assert.Equal(7, week.Days.Count);
        Assert.All(week.Days, d => Assert.Equal(chart.VoidBranches.Contains(d.Kanji[1]), d.IsVoid));
        Assert.Contains(week.Days, d => d.IsVoid);
    }

    [Fact]
    public void Report_layout_and_mail_templates_round_trip_their_files()
    {
        var dir = AppServices.TempDir();
        var layoutStore = new JsonReportLayoutStore(Path.Combine(dir, "sub", "report-layout.json"));
        Assert.Null(layoutStore.Load());
        var layout = ReportLayoutCatalog.CreateDefault() with { CustomChapterTitle = "ご挨拶" };
        layout = layout with { StandardChapters = layout.StandardChapters.Select(c => c with { Enabled = c.Key != "daiun" }).ToList() };
        layoutStore.Save(layout);
        var loaded = layoutStore.Load()!;
        Assert.Equal("ご挨拶", loaded.CustomChapterTitle);
        Assert.Equal(layout.StandardChapters, loaded.StandardChapters);

        var mailPath = Path.Combine(dir, "mail-templates.json");
        var mailStore = new JsonMailTemplateStore(mailPath);
        Assert.Contains("{customerName}", mailStore.Load().Greeting);
        mailStore.Save(new MailTemplateSet("{customerName}様", "敬具", "免責"));
        Assert.Equal(new MailTemplateSet("{customerName}様", "敬具", "免責"), new JsonMailTemplateStore(mailPath).Load());
        File.WriteAllText(mailPath, "{ broken");
        Assert.Contains("{category}", mailStore.Load().Greeting);
    }

    [Fact]
    public void Cockpit_notes_are_kept_per_customer_and_updated_deleted_by_id()
    {
        var path = Path.Combine(AppServices.TempDir(), "cockpit-notes.json");
        var store = new JsonCockpitNoteStore(path);
        var first = new CockpitNoteEntry(new DateTimeOffset(2026, 1, 5, 10, 0, 0, TimeSpan.FromHours(9)), "仕事", 600, "転職の相談", "N-1");
        store.Append("C01", first);
        store.Append("C01", first with { EntryId = "N-2", Text = "二件目" });
        store.Append("C02", first with { EntryId = "N-3" });

        store.Update("C01", first with { Theme = "転職", Text = "書き直し" });
        store.Delete("C01", "N-2");

        var reread = new JsonCockpitNoteStore(path);
        Assert.Equal([first with { Theme = "転職", Text = "書き直し" }], reread.Load("C01"));
        reread.DeleteAll("C02");
        Assert.Empty(reread.Load("C02"));
        Assert.Empty(reread.Load("unknown"));
        Assert.Single(reread.Load("C01"));
    }
}
