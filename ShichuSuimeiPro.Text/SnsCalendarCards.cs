/*
 * Turns dates into three card records: a date's reading against a reference chart, a sketch of
 * people born that day drawn only from its day pillar, and seven consecutive days flagged where
 * the branch falls in the chart's void branches. No state is shared, so calls may come in any
 * order.
 */
using ShichuSuimeiPro.Core.Domain;
using ShichuSuimeiPro.Core.Services;

namespace ShichuSuimeiPro.Text;

public sealed record SnsWeekDayCard(DateOnly Date, string Kanji, bool IsVoid);

public sealed record SnsWeekCalendarCard(DateOnly WeekStart, string VoidLabel, IReadOnlyList<SnsWeekDayCard> Days);

public static class SnsContentBuilder
{
    /// <summary>1日カード（参照命式に対するその日の干支と吉凶）。</summary>
    public static SnsTodayKanjiCard BuildTodayKanji(ChartResult referenceChart, DateOnly date)
    {
        DateFortune fortune = DateFortuneAnalyzer.Analyze(referenceChart, date);
        return new SnsTodayKanjiCard(date, fortune.Kanji, fortune.Mark, fortune.Headline);
    }

    /// <summary>生日カード（日柱から十二運・十神・才能を組み立てる）。</summary>
    public static SnsTodayBornCard BuildTodayBorn(DateOnly date)
    {
        Pillar day = ShichuCalculationEngine.DayPillar(date);
        string tws = Sexagenary.TwelveStage(day.Stem, day.Branch);
        string mainHiddenStem = Sexagenary.MainHiddenStem(day.Branch);
        string tenGod = Sexagenary.TenGod(day.Stem, mainHiddenStem);
        string label = Sexagenary.ApplyTenGodLabel(TenGodLabelMode.Standard, tenGod);
        string g = Sexagenary.TenGodGroup(label);
        string qi = $"{Sexagenary.StemElement(day.Stem)}の{Sexagenary.StemPolarity(day.Stem)}";
        string stage = ReadingMaster.TwelveStage.GetValueOrDefault(tws, "");
        // The palace-specific talent keyed by group and day pillar wins; the group-wide talent
        // applies only when it is missing, and an empty string when neither exists.
        string talent = ReadingMaster.TenGodAtPalace.GetValueOrDefault($"{g}|日柱") ?? ReadingMaster.GroupTalent.GetValueOrDefault(g, "");
        return new SnsTodayBornCard(date, day.Kanji, day.Stem, qi, tws, stage, label, talent);
    }

    /// <summary>1週間。参照命式の空亡にあたる日を可視化。</summary>
    public static SnsWeekCalendarCard BuildWeek(ChartResult referenceChart, DateOnly weekStart)
    {
        List<SnsWeekDayCard> days = new(7);
        for (int i = 0; i < 7; i++)
        {
            // Days run from weekStart through weekStart plus six in order, so a Monday start ends
            // on Sunday.
            DateOnly d = weekStart.AddDays(i);
            Pillar p = ShichuCalculationEngine.DayPillar(d);
            days.Add(new SnsWeekDayCard(d, p.Kanji, Sexagenary.IsVoidBranch(referenceChart.VoidBranches, p.Branch)));
        }

        return new SnsWeekCalendarCard(weekStart, referenceChart.Profile.VoidLabel, days);
    }
}
