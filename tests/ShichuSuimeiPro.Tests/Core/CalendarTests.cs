using ShichuSuimeiPro.Core.Services;

namespace ShichuSuimeiPro.Tests.Core;

public class CalendarTests
{
    [Fact]
    public void Perpetual_calendar_old_calendar_and_day_pillar_lookup()
    {
        var feb = PerpetualCalendarBuilder.ForMonth(CoreCharts.Terms, 2024, 2, CoreCharts.Chart(2000, 1, 1));
        Assert.Equal(29, feb.Days.Count);
        var (d4, d5) = (feb.Days[3], feb.Days[4]);
        Assert.Equal((true, "立春 17:27節入り"), (d4.IsSetsuDay, d4.SetsuLabel));
        // Noon of 2/4 is before 17:27, so that day still belongs to 癸卯年・乙丑月.
        Assert.Equal(("癸卯", "乙丑", "甲辰", "丙寅"), (d4.YearPillar.Kanji, d4.MonthPillar.Kanji, d5.YearPillar.Kanji, d5.MonthPillar.Kanji));
        Assert.Equal(feb.Days.Where(d => d.DayPillar.Branch is "子" or "丑"), feb.Days.Where(d => d.IsVoidDay));
        Assert.Equal(366, PerpetualCalendarBuilder.ForYear(CoreCharts.Terms, 2024).Sum(m => m.Days.Count));

        Assert.Equal(new OldCalendarDate(2024, 1, 1, false), JapaneseOldCalendar.ToOldCalendar(new DateOnly(2024, 2, 10)));
        Assert.Equal(new DateOnly(2024, 2, 10), JapaneseOldCalendar.ToGregorian(2024, 1, 1, false));
        Assert.Equal("（旧暦）2023年 閏2月1日", JapaneseOldCalendar.ToOldCalendar(new DateOnly(2023, 3, 22))!.Format());

        var hits = SexagenaryLookup.FindDayPillarDates("戊午", 2000, 2000);
        Assert.Equal(new DateOnly(2000, 1, 1), hits[0].Date);
        Assert.Equal(7, hits.Count);
    }

    [Fact]
    public void Dates_outside_the_supported_ranges_are_refused()
    {
        Assert.Throws<ArgumentOutOfRangeException>(() => PerpetualCalendarBuilder.ForMonth(CoreCharts.Terms, 1899, 12));
        Assert.Throws<ArgumentOutOfRangeException>(() => PerpetualCalendarBuilder.ForMonth(CoreCharts.Terms, 2024, 13));
        Assert.Null(JapaneseOldCalendar.ToOldCalendar(new DateOnly(1950, 1, 1)));
        Assert.Empty(SexagenaryLookup.FindDayPillarDates("甲丑", 2000, 2000));
    }
}
