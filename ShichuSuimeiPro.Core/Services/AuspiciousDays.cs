/*
 * Builds one entry per calendar day of a month, combining the date's fortune analysis with that
 * day's pillar and its ten-god label against the chart's day stem.
 */
using System;
using System.Collections.Generic;
using ShichuSuimeiPro.Core.Domain;

namespace ShichuSuimeiPro.Core.Services;

/// <summary>月内の各日の吉凶を評価する補助的な表示（十神・空亡判定）。</summary>
public sealed record AuspiciousDay(DateOnly Date, string Kanji, string TenGod, int Score, string Rating, string Note, bool IsVoid);

public static class AuspiciousDayCalculator
{
    /// <summary>指定月の各日について、日柱の吉凶を相対評価する（参考表示用）。</summary>
    public static IReadOnlyList<AuspiciousDay> ForMonth(ChartResult chart, int year, int month)
    {
        // An out-of-range year or month returns an empty list instead of throwing.
        if (year is < 1 or > 9998 || month is < 1 or > 12) return Array.Empty<AuspiciousDay>();
        int days = DateTime.DaysInMonth(year, month);
        var list = new List<AuspiciousDay>(days);
        for (int d = 1; d <= days; d++)
        {
            var date = new DateOnly(year, month, d);
            var fortune = DateFortuneAnalyzer.Analyze(chart, date);
            var pillar = ShichuCalculationEngine.DayPillar(date);

            // The ◎ and △ marks take precedence. Every other mark is split by score: 1 or more is
            // rated good, anything lower is plain.
            string rating = fortune.Mark switch
            {
                "◎" => "◎ 最良",
                "△" => "△ 要注意",
                _ => fortune.Score >= 1 ? "○ 良" : "・ 平",
            };
            string god = Sexagenary.ApplyTenGodLabel(chart.Profile.TenGodLabels, Sexagenary.TenGod(chart.DayStem, pillar.Stem));
            list.Add(new AuspiciousDay(date, pillar.Kanji, god, fortune.Score, rating, fortune.CalendarNote, fortune.IsVoidDay));
        }
        return list;
    }
}
