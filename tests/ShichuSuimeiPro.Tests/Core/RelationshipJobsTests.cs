/*
 * Checks the multi-chart jobs that sit on top of single charts: pair and group compatibility, the
 * dated timeline of fortune changes, birthday follow-ups over a customer list, and the live
 * snapshot for one day. Charts a, b and c are built once and reused across every call, so each
 * expectation depends on the same three birth data sets.
 */
using FortuneKit.Domain;
using ShichuSuimeiPro.Core.Services;

namespace ShichuSuimeiPro.Tests.Core;

public class RelationshipJobsTests
{
    [Fact]
    public void Compatibility_group_timeline_follow_ups_and_cockpit()
    {
        var engine = CoreCharts.Engine;
        var a = CoreCharts.Chart(2000, 1, 1);
        var b = CoreCharts.Chart(1985, 7, 15, 8, 30, Gender.Female);
        var c = CoreCharts.Chart(1990, 4, 20, 15, 10, Gender.Female);

        var pair = CompatibilityAnalyzer.Analyze(a, b);
        Assert.Equal(5, pair.Scores.Count);
        // Each of the five compatibility scores must fall between 30 and 96 inclusive.
        Assert.All(pair.Scores, s => Assert.InRange(s.Score, 30, 96));

        var group = GroupCompatibilityAnalyzer.Analyze([("A", a), ("B", b), ("C", c)]);
        // Group pairs are listed by index in input order with the lower index first, so three
        // members give exactly three pairs.
        Assert.Equal([(0, 1), (0, 2), (1, 2)], group.Pairs.Select(p => (p.AIndex, p.BIndex)));
        Assert.StartsWith("グループ平均", group.Summary);

        var timeline = FortuneChangeTimelineBuilder.Build(engine, a, new DateOnly(2024, 1, 1), new DateOnly(2024, 3, 31));
        // The 甲辰 year entry is dated at 立春 (February 4), not January 1.
        Assert.Contains(timeline, e => e.Date == new DateOnly(2024, 2, 4) && e.Category == "年運" && e.Title.Contains("甲辰"));
        // Month-change entries fall on each solar-term start inside the range: January 6, February
        // 4 and March 5.
        Assert.Equal([new DateOnly(2024, 1, 6), new DateOnly(2024, 2, 4), new DateOnly(2024, 3, 5)],
            timeline.Where(e => e.Category == "月運").Select(e => e.Date));

        // The as-of date is 2024-06-20 and the last argument is 1. With those inputs c1's July 15
        // birthday must be reported. The second customer has no birth time and a birth date in
        // 1899.
        var followUps = FollowUpDetector.DetectAll(engine,
            [("c1", "山田", new DateOnly(1985, 7, 15), new TimeOnly(8, 30), Gender.Female), ("c2", "佐藤", new DateOnly(1899, 1, 1), null, Gender.Male)],
            new DateOnly(2024, 6, 20), 1);
        Assert.Contains(followUps, f => f.CustomerId == "c1" && f.Kind == FollowUpKinds.Birthday && f.Date == new DateOnly(2024, 7, 15));
        Assert.DoesNotContain(followUps, f => f.CustomerId == "c2"); // outside the master: skipped, not thrown

        // The snapshot must agree with the separate calls it combines: the year pillar, the month
        // row, the day pillar and LuckCycleCalendar.Current for the same date.
        var cockpit = LiveCockpitSnapshotBuilder.Build(engine, a, new DateOnly(2024, 2, 10));
        Assert.Equal(("甲辰", "立春〜", ShichuCalculationEngine.DayPillar(new DateOnly(2024, 2, 10)).Kanji),
            (cockpit.ThisYear.Pillar.Kanji, cockpit.ThisMonth!.TermLabel, cockpit.Today.Kanji));
        Assert.Equal(LuckCycleCalendar.Current(a, new DateOnly(2024, 2, 10)), cockpit.CurrentLuck);
    }
}
