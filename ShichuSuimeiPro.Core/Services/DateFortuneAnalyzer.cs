/*
 * Rates one day against a chart. It takes the day's pillar and its relations to each chart pillar,
 * checks whether the day's branch is void and whether the day's element is a helpful or harmful
 * one, and turns these flags into a score. From the flags and score it then derives a mark, a
 * single caution text and a list of reasons.
 */
using ShichuSuimeiPro.Core.Domain;

namespace ShichuSuimeiPro.Core.Services;

/// <summary>日別運の解析（カレンダー併用の要）。その日の干支と命式の関係から印・注意書き・理由をまとめる。</summary>
public static class DateFortuneAnalyzer
{
    public static DateFortune Analyze(ChartResult chart, DateOnly date)
    {
        var pillar = ShichuCalculationEngine.DayPillar(date);
        var hits = StemBranchRelations.DetectAgainst(
            chart.Pillars.Select(p => (p.Position, p.Pillar.Stem, p.Pillar.Branch)).ToArray(),
            "この日", pillar.Stem, pillar.Branch);
        bool isVoid = Sexagenary.IsVoidBranch(chart.VoidBranches, pillar.Branch);
        string dayElement = Sexagenary.StemElement(pillar.Stem);
        // A day counts as favorable when its stem element matches either the primary or the
        // favorable element, and each of these adds only one point.
        bool favorable = dayElement == chart.Yojin.PrimaryElement || dayElement == chart.Yojin.FavorableElement;
        bool unfavorable = dayElement == chart.Yojin.UnfavorableElement;

        bool hasRel(Func<RelationHit, bool> pred) => hits.Any(pred);
        bool clash = hasRel(h => h.Category == "天剋地冲");
        bool fukugin = hasRel(h => h.Category == "伏吟");
        bool plainChong = hasRel(h => h.Category == "冲");
        bool combine = hasRel(h => h.Category is "干合" or "支合" or "三合");
        bool punish = hasRel(h => h.Category is "刑" or "害" or "破");

        var reasons = new List<string>();
        foreach (var h in hits) reasons.Add(h.Kind);

        int score = 0;
        if (combine) score += 2;
        if (favorable) { score++; reasons.Add($"用神（{dayElement}）が巡る日"); }
        // A heavy clash replaces a plain clash rather than adding to it, so a day with both loses
        // 3 points, not 5.
        if (clash) score -= 3; else if (plainChong) score -= 2;
        if (fukugin) score -= 1;
        if (punish) score -= 1;
        if (unfavorable) { score--; reasons.Add($"忌神（{dayElement}）が巡る日"); }
        if (isVoid) { score -= 2; reasons.Add($"{chart.Profile.VoidLabel}の日"); }

        // Any clash or void day gets △ whatever its score. Otherwise the score decides: a
        // combination (+2) with a favorable element (+1) gives 3 and ◎, while a score of 0 or 1
        // gives ○.
        string mark = clash || plainChong || isVoid || score < 0 ? "△" : score >= 2 ? "◎" : "○";
        // Only the first matching condition supplies the caution. A combination with a punishment
        // scores 2 − 1 = 1, so it fails the combination test and gets the friction text.
        string caution = clash ? "大きな変動の日。重要な決断や契約は時期をずらすのが無難です"
            : isVoid ? $"{chart.Profile.VoidLabel}の日。新規より整理・見送りに向きます"
            : plainChong ? "変動の日。環境が動きやすく、大事は慎重に"
            : combine && score >= 2 ? "縁・好機の日。人と会う・始めるのに向きます"
            : fukugin ? "停滞・繰り返しの日。流れに逆らわず整えるのが吉"
            : punish ? "摩擦に注意の日。足元を固めて進めましょう"
            : favorable ? "追い風の日。用神の気が後押しします"
            : "穏やかな日。平常どおり進められます";

        bool quiet = reasons.Count == 0;
        // The joined text is built before the fallback sentence is added, so on a quiet day it is
        // empty while the list still holds one sentence.
        string reasonJoined = string.Join("・", reasons);
        if (quiet) reasons.Add("命式と強い作用はなく、穏やかに過ごせる日です");
        return new DateFortune(date.ToString("yyyy年M月d日", System.Globalization.CultureInfo.InvariantCulture),
            pillar.Kanji, mark, caution, reasons, score, quiet, isVoid, reasonJoined);
    }
}
