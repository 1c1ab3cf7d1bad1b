/*
 * Derives the conception, breath, life-palace and body-palace pillars from a chart's pillars, and
 * lists each pillar's nayin. Both palace pillars need the hour branch. They share PalacePillar,
 * which wraps a palace number into 1..12 and takes the stem from the year stem in the way a month
 * stem is found.
 */
using System.Collections.Generic;
using ShichuSuimeiPro.Core.Domain;

namespace ShichuSuimeiPro.Core.Services;

public static class AuxiliaryStars
{
    public static AuxiliaryPillars Compute(string yearStem, Pillar monthPillar, Pillar dayPillar, Pillar? hourPillar)
    {
        var taigen = Taigen(monthPillar);
        var taisoku = Taisoku(dayPillar);
        Pillar? meikyu = null, shinkyu = null;
        // Without an hour pillar both palaces stay null, and their labels become "—".
        if (hourPillar is not null)
        {
            meikyu = Meikyu(yearStem, monthPillar.Branch, hourPillar.Branch);
            shinkyu = Shinkyu(yearStem, monthPillar.Branch, hourPillar.Branch);
        }
        return new AuxiliaryPillars(
            meikyu, meikyu is null ? "—" : Sexagenary.NayinLabel(meikyu.Index),
            taigen, Sexagenary.NayinLabel(taigen.Index),
            taisoku, Sexagenary.NayinLabel(taisoku.Index),
            shinkyu, shinkyu is null ? "—" : Sexagenary.NayinLabel(shinkyu.Index));
    }

    public static IReadOnlyList<NayinEntry> PillarNayin(Pillar yearPillar, Pillar monthPillar, Pillar dayPillar, Pillar? hourPillar)
    {
        var list = new List<NayinEntry>
        {
            new("年柱", yearPillar.Kanji, Sexagenary.NayinName(yearPillar.Index), Sexagenary.NayinElement(yearPillar.Index)),
            new("月柱", monthPillar.Kanji, Sexagenary.NayinName(monthPillar.Index), Sexagenary.NayinElement(monthPillar.Index)),
            new("日柱", dayPillar.Kanji, Sexagenary.NayinName(dayPillar.Index), Sexagenary.NayinElement(dayPillar.Index)),
        };
        if (hourPillar is not null) list.Add(new("時柱", hourPillar.Kanji, Sexagenary.NayinName(hourPillar.Index), Sexagenary.NayinElement(hourPillar.Index)));
        return list;
    }

    public static Pillar Taigen(Pillar monthPillar)
    {
        // 胎元: 月干の一つ先の干と、月支の三つ先の支
        string stem = Sexagenary.Stems[Sexagenary.Mod(Sexagenary.StemIndex(monthPillar.Stem) + 1, 10)];
        // For example, stem index 9 wraps to 0, and branch index 10 plus 3 wraps to 1.
        string branch = Sexagenary.Branches[Sexagenary.Mod(Sexagenary.BranchIndex(monthPillar.Branch) + 3, 12)];
        return new Pillar(Sexagenary.PillarIndex(stem, branch), stem, branch);
    }

    public static Pillar Taisoku(Pillar dayPillar)
    {
        // 胎息: 日干の干合の相手と、日支の六合の相手
        string stem = Sexagenary.StemCombine(dayPillar.Stem);
        string branch = Sexagenary.BranchCombine(dayPillar.Branch);
        return new Pillar(Sexagenary.PillarIndex(stem, branch), stem, branch);
    }

    public static Pillar Meikyu(string yearStem, string monthBranch, string hourBranch)
    {
        // 命宮: 月支と時支の月数の和が14未満なら14から、それ以外は26から引く
        int hsum = Sexagenary.MonthNumberOfBranch(monthBranch) + Sexagenary.MonthNumberOfBranch(hourBranch);
        // Month numbers 3 and 5 sum to 8, giving 6. Numbers 10 and 6 sum to 16, giving 10. A sum
        // of 26 gives 0, which PalacePillar turns into 12.
        int palace = hsum < 14 ? 14 - hsum : 26 - hsum;
        return PalacePillar(yearStem, palace);
    }

    public static Pillar Shinkyu(string yearStem, string monthBranch, string hourBranch)
    {
        // 身宮: 月支の月数に時支の順位を足し、12を超えれば12を引く
        int ssum = Sexagenary.MonthNumberOfBranch(monthBranch) + Sexagenary.BranchIndex(hourBranch) + 1;
        // BranchIndex + 1 is a 1-based rank. For example, 11 + 4 = 15 gives 3.
        int palace = ssum > 12 ? ssum - 12 : ssum;
        return PalacePillar(yearStem, palace);
    }

    private static Pillar PalacePillar(string yearStem, int palaceNumber)
    {
        // This maps any integer into 1..12: 0 becomes 12, 13 becomes 1 and -1 becomes 11.
        int pn = ((palaceNumber - 1) % 12 + 12) % 12 + 1;
        string branch = Sexagenary.BranchFromMonthNumber(pn);
        // 干は年干から月干と同じ方法で求める
        string stem = Sexagenary.MonthStem(yearStem, pn);
        return new Pillar(Sexagenary.PillarIndex(stem, branch), stem, branch);
    }
}
