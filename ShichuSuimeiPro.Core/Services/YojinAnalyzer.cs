/*
 * Picks the primary, favorable and unfavorable elements for a chart, plus a reason text, from
 * fixed offsets around Sexagenary.Elements. Assess tries, in order, a forced choice for recognised
 * external structures, then strong labels, then weak labels, then the seasonal table.
 * AssessSupplement uses only element scores to find a clash mediator and a curbing element.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ShichuSuimeiPro.Core.Domain;

namespace ShichuSuimeiPro.Core.Services;

public static class YojinAnalyzer
{
    /// <summary>
    /// Ten rows keyed by day stem, each holding twelve one- or two-stem entries. An entry is picked
    /// by the month column that Assess computes.
    /// </summary>
    private static readonly Dictionary<string, string[]> ChokoTable =
        new(StringComparer.Ordinal)
        {
            ["甲"] = ["丙癸", "庚丙", "庚丁", "癸丁", "癸丁", "癸丁", "庚丁", "庚丁", "庚甲", "庚丁", "丁庚", "丁庚"],
            ["乙"] = ["丙癸", "丙癸", "癸丙", "癸", "癸丙", "癸丙", "丙癸", "癸丙", "癸辛", "丙戊", "丙", "丙"],
            ["丙"] = ["壬庚", "壬己", "壬甲", "壬庚", "壬庚", "壬庚", "壬戊", "壬癸", "甲壬", "甲戊", "壬戊", "壬甲"],
            ["丁"] = ["甲庚", "庚甲", "甲庚", "甲庚", "壬庚", "甲壬", "甲庚", "甲庚", "甲庚", "甲庚", "甲庚", "甲庚"],
            ["戊"] = ["丙甲", "丙甲", "甲丙", "甲丙", "壬甲", "癸丙", "丙癸", "丙癸", "甲丙", "甲丙", "丙甲", "丙甲"],
            ["己"] = ["丙庚", "甲癸", "丙癸", "癸丙", "癸丙", "癸丙", "丙癸", "丙癸", "甲丙", "丙甲", "丙甲", "丙甲"],
            ["庚"] = ["戊甲", "丁甲", "甲丁", "壬戊", "壬癸", "丁甲", "丁甲", "丁丙", "甲壬", "丁丙", "丁甲", "丙丁"],
            ["辛"] = ["己壬", "壬甲", "壬甲", "壬甲", "壬己", "壬庚", "壬甲", "壬甲", "壬甲", "壬丙", "丙戊", "丙壬"],
            ["壬"] = ["庚丙", "戊辛", "甲庚", "壬辛", "癸庚", "辛甲", "戊丁", "甲庚", "甲丙", "戊丙", "戊丙", "丙丁"],
            ["癸"] = ["辛丙", "庚辛", "丙辛", "辛", "庚辛", "庚辛", "丁甲", "辛丙", "辛甲", "庚辛", "丙辛", "丙丁"],
        };

    public static YojinAssessment Assess(
        string dayStem,
        string monthBranch,
        StrengthAssessment strength,
        IReadOnlyDictionary<string, int> tenGodGroupCounts,
        IReadOnlyDictionary<string, double> elementScores,
        StructureAssessment? structure = null)
    {
        string dayEl = Sexagenary.StemElement(dayStem);
        var elements = Sexagenary.Elements;
        int m = Array.IndexOf(elements, dayEl);
        // These are offsets +1 to +4 around the five-element ring, wrapped by % 5. For example,
        // with m = 3, output is index 4, wealth 0, official 1 and seal 2.
        string output = elements[(m + 1) % 5], wealth = elements[(m + 2) % 5], official = elements[(m + 3) % 5], seal = elements[(m + 4) % 5];
        // This moves branch index 2 to column 0. Mod keeps the column in 0..11, so branch index 1
        // maps to 11 rather than -1.
        int mi = Sexagenary.Mod(Sexagenary.BranchIndex(monthBranch) - 2, 12);
        // A day stem outside the table's keys throws here. The entry is looked up on every path
        // because it always ends up in the result.
        string choko = ChokoTable[dayStem][mi];

        string primary, favorable, unfavorable, reason;
        (string, string, string, string)? forced = null;
        if (structure?.Category == "外格")
        {
            // Only these five name prefixes force a choice. Any other external structure yields
            // null and falls through to the strength rules.
            forced = structure.Name switch
            {
                var n when n.StartsWith("従旺格", StringComparison.Ordinal) => (dayEl, seal, official, $"比劫（{dayEl}）の勢いに従い、これを剋す官殺（{official}）を忌む"),
                var n when n.StartsWith("従強格", StringComparison.Ordinal) => (seal, dayEl, wealth, $"印星（{seal}）の勢いに従い、これを剋す財（{wealth}）を忌む"),
                var n when n.StartsWith("従児格", StringComparison.Ordinal) => (output, wealth, seal, $"食傷（{output}）の勢いに従い、これを剋す印星（{seal}）を忌む"),
                var n when n.StartsWith("従財格", StringComparison.Ordinal) => (wealth, output, dayEl, $"財（{wealth}）の勢いに従い、これを奪う比劫（{dayEl}）を忌む"),
                var n when n.StartsWith("従殺格", StringComparison.Ordinal) => (official, wealth, output, $"官殺（{official}）の勢いに従い、これを剋す食傷（{output}）を忌む"),
                _ => null,
            };
        }

        if (forced is { } f)
        {
            (primary, favorable, unfavorable, var forceNote) = f;
            reason = structure!.Name + "のため、" + forceNote + "方針を用神候補とする（従格が成立しない場合は扶抑で見直す）";
        }
        else
        {
        if (strength.Label is "身強" or "極身強")
        {
            // 抑える候補を十神のグループで比較
            var pairs = new[] { (official, "官殺"), (output, "食傷"), (wealth, "財") };
            // Ranks candidates by group count, then by element score. The sort is stable, so full
            // ties keep the order official, output, wealth.
            var pick = pairs.OrderByDescending(c => tenGodGroupCounts.GetValueOrDefault(c.Item2))
                            .ThenByDescending(c => elementScores.GetValueOrDefault(c.Item1))
                            .First();
            primary = pick.Item1;
            // favorable is official, unless official was the pick; in that case it is output.
            favorable = pairs.First(c => c.Item1 != pick.Item1).Item1;
            unfavorable = dayEl;
            reason = $"身強のため日干{dayStem}（{dayEl}）を抑泄する{pick.Item2}（{pick.Item1}）を用神候補とする";
        }
        else if (strength.Label is "身弱" or "極身弱")
        {
            int inCount = tenGodGroupCounts.GetValueOrDefault("印"), companionCount = tenGodGroupCounts.GetValueOrDefault("比劫");
            // A tie, including two missing counts read as zero, favours the seal.
            if (inCount >= companionCount)
            {
                primary = seal; favorable = dayEl;
                reason = $"身弱のため日干{dayStem}（{dayEl}）を生じる印星（{seal}）を用神候補とする";
            }
            else
            {
                primary = dayEl; favorable = seal;
                reason = $"身弱のため日干と同気の比劫（{dayEl}）を用神候補とする";
            }
            unfavorable = new[] { ("官殺", official), ("財", wealth), ("食傷", output) }
                .OrderByDescending(t => tenGodGroupCounts.GetValueOrDefault(t.Item1)).First().Item2;
        }
        else
        {
            // Any other label ends up here, and only the entry's first stem sets primary.
            // favorable is four steps on, the same offset that gives seal.
            string cho = Sexagenary.StemElement(choko.Substring(0, 1));
            primary = cho;
            favorable = elements[(Array.IndexOf(elements, cho) + 4) % 5];
            unfavorable = elementScores.Where(kv => kv.Key != primary && kv.Key != favorable).OrderByDescending(kv => kv.Value).First().Key;
            reason = $"中和に近いため調候（{choko}）を優先し、{cho}を整える方針とする";
        }
        }

        return new YojinAssessment(primary, favorable, unfavorable, choko, reason + " / 調候参考: " + choko + "（窮通宝鑑系の通説要約）");
    }

    public static YojinSupplement AssessSupplement(IReadOnlyDictionary<string, double> elementScores)
    {
        var elements = Sexagenary.Elements;
        double Score(int i) => elementScores.GetValueOrDefault(elements[i]);
        // Only pairs in which both scores are at least 2 qualify. The strict > keeps the earliest
        // i on ties. For example, scores 3 and 2.5 give s = 2.5, and the mediator is the element
        // between them.
        double bestScore = 0; int mediator = -1, ca = -1, cb = -1;
        for (int i = 0; i < 5; i++)
        {
            int opp = (i + 2) % 5; // i剋opp
            double s = Math.Min(Score(i), Score(opp));
            if (Score(i) >= 2 && Score(opp) >= 2 && s > bestScore) { bestScore = s; mediator = (i + 1) % 5; ca = i; cb = opp; }
        }
        bool hasMediator = mediator >= 0;
        string mediatorElement = hasMediator ? elements[mediator] : "—";
        string conflictNote = hasMediator
            ? $"{elements[ca]}と{elements[cb]}が強く相剋しています。間を取り持つ{mediatorElement}が通関用神となり、対立を和らげて気を流します。"
            : "強く相剋する二気の対立はなく、通関用神は特に必要ありません。";

        int excessIdx = Enumerable.Range(0, 5).OrderByDescending(i => Score(i)).First();
        // Since j controls j+2, the element at excess+3 controls excess. For example, excess 1
        // gives medicine 4, and (4+2)%5 = 1.
        int medicineIdx = (excessIdx + 3) % 5;
        string medicineNote = $"命式で最も過剰なのは{elements[excessIdx]}の気（病）です。これを抑える{elements[medicineIdx]}の気が薬となり、偏りを整えます。"
                              + $"病の{elements[excessIdx]}が強い時期や、薬の{elements[medicineIdx]}が巡る運で、バランスが動きます。";

        return new YojinSupplement(hasMediator, mediatorElement, conflictNote, elements[excessIdx], elements[medicineIdx], medicineNote);
    }
}
