/*
 * Builds a date-sorted list of luck changes with dates after fromDate and up to toDate. It gathers
 * yearly switches with any void entry or exit, luck-cycle starts, and monthly term starts. Events
 * on the same date come in the order luck cycle, year, void, month.
 */
using ShichuSuimeiPro.Core.Domain;
using ShichuSuimeiPro.Core.Services;

namespace ShichuSuimeiPro.Core.Services;

public static class FortuneChangeTimelineBuilder
{
    public static IReadOnlyList<ChangeEvent> Build(IShichuCalculationEngine engine, ChartResult chart, DateOnly fromDate, DateOnly toDate)
    {
        var list = new List<ChangeEvent>();
        // An empty or reversed range gives an empty list.
        if (toDate <= fromDate)
        {
            return list;
        }

        var voidLabel = chart.Profile.VoidLabel;
        // Rows start one year before fromDate. For a window inside 2025 this asks for 0 + 3 = 3
        // years, starting with 2024.
        var yearSpan = Math.Max(1, toDate.Year - fromDate.Year + 3);
        var years = engine.BuildAnnualFortuneRange(chart, fromDate.Year - 1, yearSpan);
        // The void check compares each year with the row before it. Starting a year early gives
        // the first year in the window a predecessor.
        AnnualFortuneRow? prev = null;
        foreach (var year in years)
        {
            var switchDate = engine.YearSwitchDate(year.Year);
            if (switchDate > fromDate && switchDate <= toDate)
            {
                list.Add(new ChangeEvent(switchDate, "年運",
                    $"年運が{year.Pillar.Kanji}へ切り替わり",
                    $"{year.StemTenGod}・{year.TwelveStage}（{year.Age}歳）" + (string.IsNullOrEmpty(year.Note) ? "" : "・" + year.Note)));
                // A void event is added only when the void status differs from the previous row,
                // and it takes that year's switch date.
                if (prev != null && prev.IsVoidYear != year.IsVoidYear)
                {
                    list.Add(new ChangeEvent(switchDate, "空亡",
                        year.IsVoidYear ? $"年運が{voidLabel}に入る" : $"年運の{voidLabel}が明ける",
                        year.IsVoidYear ? "現状維持・整理・学びに向く期間の始まり" : "新しいことを動かしやすい時期への切り替わり"));
                }
            }

            // The previous row is updated for every year, including years whose switch date lies
            // outside the window, so the comparison stays consecutive.
            prev = year;
        }

        foreach (var cycle in chart.LuckCycles)
        {
            var switchDate = LuckCycleCalendar.StartDate(chart, cycle);
            if (switchDate.HasValue && switchDate.Value > fromDate && switchDate.Value <= toDate)
            {
                list.Add(new ChangeEvent(switchDate.Value, "大運",
                    $"大運が{cycle.Pillar.Kanji}へ切り替わり",
                    $"{cycle.StartAge}〜{cycle.EndAge}歳・{cycle.StemTenGod}・{cycle.TwelveStage}" + (string.IsNullOrEmpty(cycle.Note) ? "" : "・" + cycle.Note)));
            }
        }

        // 月運は節入りの日付で区切る
        for (var y = fromDate.Year; y <= toDate.Year; y++)
        {
            foreach (var month in engine.BuildMonthlyFortunes(chart, y))
            {
                // Only the date part of the term start is kept. A term beginning exactly on
                // fromDate is excluded, like every other event.
                var d = DateOnly.FromDateTime(month.TermStartJst);
                if (d <= fromDate || d > toDate)
                {
                    continue;
                }

                list.Add(new ChangeEvent(d, "月運",
                    $"月運が{month.TermLabel}（{month.Pillar.Kanji}）へ切り替わり",
                    month.StemTenGod + (string.IsNullOrEmpty(month.Note) ? "" : "・" + month.Note)));
            }
        }

        return list.OrderBy(e => e.Date).ThenBy(e => CategoryOrder(e.Category)).ToList();
    }

    private static int CategoryOrder(string category)
    {
        // Unknown categories get 9, which sorts them after the four named ones on the same date.
        return category switch
        {
            // 大運・年運・空亡・月運
            "大運" => 0,
            "年運" => 1,
            "空亡" => 2,
            "月運" => 3,
            _ => 9,
        };
    }
}

public sealed record ChangeEvent(DateOnly Date, string Category, string Title, string Detail);
