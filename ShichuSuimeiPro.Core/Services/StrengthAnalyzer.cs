/*
 * Judges the day stem's strength (身強弱) from three parts: 得令 (the day element's seasonal state
 * in the month branch), 得地 (roots in the other branches' hidden stems) and 得勢 (helping visible
 * stems). The parts are plain integer points that add up to a 0-100 total, and the total picks one
 * of the five labels 極身強 / 身強 / 中和 / 身弱 / 極身弱 that YojinAnalyzer and the reading texts branch on.
 */
using ShichuSuimeiPro.Core.Domain;

namespace ShichuSuimeiPro.Core.Services;

/// <summary>身強身弱の判定（得令・得地・得勢の3分解）。</summary>
public static class StrengthAnalyzer
{
    public static StrengthAssessment Assess(
        string dayStem,
        string monthBranch,
        IReadOnlyList<(string position, string stem, string branch)> pillars,
        StrengthMode mode)
    {
        var dayElement = Sexagenary.StemElement(dayStem);
        // 旺相休囚死 of the day element in the birth month, as SeasonalStageAnalysis shows it:
        // 旺 and 相 count as 得令.
        var state = SeasonalStageAnalysis.BuildSeasonalForces(monthBranch).Forces.First(f => f.Element == dayElement).State;
        var season = state switch { "旺" => 40, "相" => 30, "休" => 15, "囚" => 5, _ => 0 };

        // 得地: 比劫 or 印 among the hidden stems of the branches other than the month branch
        // (the month is already weighed by 得令). 本気 10, 中気 5, 余気 3 points, at most 30.
        var ground = 0;
        var roots = new List<string>();
        foreach (var (position, _, branch) in pillars.Where(p => p.position != "月柱"))
        {
            foreach (var hidden in Sexagenary.HiddenStems(branch))
            {
                if (!Supports(dayStem, hidden.Stem)) continue;
                ground += hidden.Kind switch { "本気" => 10, "中気" => 5, _ => 3 };
                roots.Add($"{position.Substring(0, 1)}支{branch}の{hidden.Kind}{hidden.Stem}");
            }
        }
        ground = Math.Min(30, ground);

        // 得勢: each visible 比劫 or 印 stem of the other pillars adds 10, at most 30.
        var helpers = pillars.Where(p => p.position != "日柱" && Supports(dayStem, p.stem))
            .Select(p => $"{p.position.Substring(0, 1)}干{p.stem}").ToList();
        var support = Math.Min(30, helpers.Count * 10);

        // 月令重視 weighs the season half as much again and scales the other two down so the total
        // still runs 0-100 (40×1.5 + 60×2/3).
        var total = mode == StrengthMode.MonthFocused
            ? (int)Math.Round(season * 1.5 + (ground + support) * 2 / 3.0, MidpointRounding.AwayFromZero)
            : season + ground + support;
        var label = total switch
        {
            >= 80 => "極身強",
            >= 56 => "身強",
            >= 45 => "中和",
            >= 20 => "身弱",
            _ => "極身弱",
        };

        var detail = $"月令{monthBranch}で日干{dayStem}（{dayElement}）は{state}（{(season >= 30 ? "得令" : "失令")}）{season}点、"
            + $"得地{ground}点（{(roots.Count > 0 ? string.Join("・", roots) : "根なし")}）、"
            + $"得勢{support}点（{(helpers.Count > 0 ? string.Join("・", helpers) : "助けなし")}）、"
            + $"{(mode == StrengthMode.MonthFocused ? "月令重視で" : "")}合計{total}点";
        return new StrengthAssessment(label, total, season, ground, support, detail);
    }

    /// <summary>比劫（同じ五行）か印（日干を生じる五行）なら日干を助ける。</summary>
    private static bool Supports(string dayStem, string stem)
    {
        var group = Sexagenary.TenGodGroup(Sexagenary.TenGod(dayStem, stem));
        return group is "比劫" or "印";
    }
}
