/*
 * Takes the chart's structure (格局). Extreme strength with no opposing force gives a 従格
 * candidate (外格), which YojinAnalyzer turns into a forced 用神. Otherwise the ordinary structure
 * (内格) comes from the month branch: 建禄・月刃・月劫 when the month holds the day stem's own
 * element, else the ten-god of the chosen month hidden stem, picked by transparency
 * (TransparencyFirst) or by the main stem alone (PrincipalFirst). Names are the keys the
 * destiny-profile library and the reading texts use; Classic labels give 七殺格 and 正印格.
 */
using ShichuSuimeiPro.Core.Domain;

namespace ShichuSuimeiPro.Core.Services;

/// <summary>格局の判定（月支蔵干の透干優先・本気優先、建禄・月刃の特例、従格の候補）。</summary>
public static class StructureAnalyzer
{
    public static StructureAssessment Assess(
        string dayStem,
        string monthBranch,
        IReadOnlyList<HiddenStemEntry> monthHiddenStems,
        string[] otherStems,
        StrengthAssessment strength,
        IReadOnlyDictionary<string, int> tenGodGroupCounts,
        StructureMode mode,
        TenGodLabelMode labels)
    {
        int Count(string group) => tenGodGroupCounts.GetValueOrDefault(group);

        // 従格の候補: 極身強で官殺・財が無い、または極身弱で比劫・印が無い命式。
        if (strength.Label == "極身強" && Count("官殺") == 0 && Count("財") == 0)
        {
            return Count("印") > Count("比劫")
                ? new StructureAssessment("従強格（候補）", "外格", $"極身強で官殺・財が無く、印星{Count("印")}が比劫{Count("比劫")}を上回る")
                : new StructureAssessment("従旺格（候補）", "外格", $"極身強で官殺・財が無く、比劫{Count("比劫")}が勢いの中心");
        }
        if (strength.Label == "極身弱" && Count("比劫") + Count("印") == 0)
        {
            // The strongest of the three draining groups decides; ties keep the order 財, 官殺, 食傷.
            var (group, name) = new[] { ("財", "従財格（候補）"), ("官殺", "従殺格（候補）"), ("食傷", "従児格（候補）") }
                .OrderByDescending(g => Count(g.Item1)).First();
            return new StructureAssessment(name, "外格", $"極身弱で日干を助ける比劫・印が無く、{group}{Count(group)}が命式を支配");
        }

        // 月支が日干と同じ五行の特例（建禄・月刃・月劫）。
        if (monthBranch == Sexagenary.RokuBranch(dayStem))
        {
            return new StructureAssessment("建禄格", "内格", $"月支{monthBranch}が日干{dayStem}の禄（建禄）");
        }
        if (monthBranch == Sexagenary.YangBladeBranch(dayStem))
        {
            return new StructureAssessment("月刃格（陽刃格）", "内格", $"月支{monthBranch}が日干{dayStem}の陽刃");
        }
        var main = monthHiddenStems[^1];
        if (Sexagenary.TenGodGroup(Sexagenary.TenGod(dayStem, main.Stem)) == "比劫")
        {
            return new StructureAssessment("月劫格", "内格", $"月支{monthBranch}の本気{main.Stem}が日干と同じ五行（{Sexagenary.TenGod(dayStem, main.Stem)}）");
        }

        // 透干優先: 本気・中気・余気の順に、天干に透った蔵干（比劫を除く）を格に取る。
        var chosen = main;
        var basis = "本気";
        if (mode == StructureMode.TransparencyFirst)
        {
            var visible = monthHiddenStems.Reverse()
                .FirstOrDefault(h => otherStems.Contains(h.Stem) && Sexagenary.TenGodGroup(Sexagenary.TenGod(dayStem, h.Stem)) != "比劫");
            if (visible is not null)
            {
                chosen = visible;
                basis = "透干";
            }
            else
            {
                basis = "透干なしのため本気";
            }
        }
        var god = Sexagenary.ApplyTenGodLabel(labels, Sexagenary.TenGod(dayStem, chosen.Stem));
        return new StructureAssessment(god + "格", "内格", $"月支{monthBranch}の{chosen.Kind}{chosen.Stem}（{god}）を{basis}で採用");
    }
}
