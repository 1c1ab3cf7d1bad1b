/*
 * 寒暖燥湿 (the chart's climate, 調候): every branch carries fixed warm/cold/dry/wet points by its
 * season (the month branch, the season itself, counts three times), and fire and water in the element scores add warmth and
 * dryness or cold and wetness. A side is a bias once it leads the other by Threshold points; a cold
 * or wet bias needs 火, a warm or dry one needs 水, and no bias gives なし. PeriodQuality rates a
 * luck-cycle or month branch by whether its own points ease or deepen that bias.
 */
using ShichuSuimeiPro.Core.Domain;

namespace ShichuSuimeiPro.Core.Services;

/// <summary>寒暖燥湿（調候）のバランスと、巡る支の適否。</summary>
public static class ClimateAnalyzer
{
    private const double Threshold = 3.0;

    /// <summary>支ごとの（暖, 寒, 燥, 湿）。冬は寒湿、夏は暖燥、辰丑は湿土、未戌は燥土。</summary>
    private static readonly Dictionary<string, (double Warm, double Cold, double Dry, double Wet)> BranchClimate =
        new(StringComparer.Ordinal)
        {
            ["子"] = (0, 2, 0, 2), ["丑"] = (0, 2, 0, 2), ["寅"] = (1, 0, 0, 0.5),
            ["卯"] = (1, 0, 0, 1), ["辰"] = (1, 0, 0, 2), ["巳"] = (2, 0, 1, 0),
            ["午"] = (2, 0, 2, 0), ["未"] = (2, 0, 2, 0), ["申"] = (0, 1, 1, 0),
            ["酉"] = (0, 1, 1, 0), ["戌"] = (0, 1, 2, 0), ["亥"] = (0, 2, 0, 1),
        };

    public static ClimateBalance Build(string monthBranch, string[] allPillarBranches, IReadOnlyDictionary<string, double> elementScores)
    {
        double warm = 0, cold = 0, dry = 0, wet = 0;
        // The month branch appears among all branches too, so adding it twice more triples it.
        foreach (var branch in allPillarBranches.Append(monthBranch).Append(monthBranch))
        {
            var c = BranchClimate[branch];
            warm += c.Warm; cold += c.Cold; dry += c.Dry; wet += c.Wet;
        }
        var fire = elementScores.GetValueOrDefault("火");
        var water = elementScores.GetValueOrDefault("水");
        warm += fire * 0.5; dry += fire * 0.3;
        cold += water * 0.5; wet += water * 0.3;

        var warmCold = warm - cold >= Threshold ? "暖" : cold - warm >= Threshold ? "寒" : "寒暖中和";
        var dryWet = dry - wet >= Threshold ? "燥" : wet - dry >= Threshold ? "湿" : "燥湿中和";
        // The warm/cold axis decides first; dryness or wetness decides only when it is balanced.
        var needed = warmCold == "寒" ? "火" : warmCold == "暖" ? "水" : dryWet == "湿" ? "火" : dryWet == "燥" ? "水" : "なし";
        var summary = $"月支{monthBranch}生まれで、命式全体は暖{warm:0.#}／寒{cold:0.#}・燥{dry:0.#}／湿{wet:0.#}です。"
            + (needed == "なし"
                ? "寒暖燥湿の偏りは小さく、調候のための補いは特に必要ありません。"
                : $"{(warmCold != "寒暖中和" ? warmCold : dryWet)}に偏るため、{needed}の気で{(needed == "火" ? "温め乾かす" : "冷まし潤す")}と命式の気候が整います。");
        return new ClimateBalance(Math.Round(warm, 1), Math.Round(cold, 1), Math.Round(dry, 1), Math.Round(wet, 1), warmCold, dryWet, needed, summary);
    }

    /// <summary>巡ってくる支（大運・月運）が命式の寒暖燥湿の偏りを和らげるか、強めるか。</summary>
    public static string PeriodQuality(string branch, ClimateBalance climate)
    {
        var c = BranchClimate[branch];
        if (climate.NeededElement == "なし")
        {
            return Math.Abs(c.Warm - c.Cold) >= 2 || Math.Abs(c.Dry - c.Wet) >= 2 ? "調候は安定（季節の偏りに注意）" : "調候は安定";
        }
        // 火 is needed for a cold or wet chart, so warmth and dryness help; 水 the other way round.
        var help = climate.NeededElement == "火" ? (c.Warm - c.Cold) + (c.Dry - c.Wet) : (c.Cold - c.Warm) + (c.Wet - c.Dry);
        return help > 0 ? $"調候に適う（{climate.NeededElement}の気を補う）"
            : help < 0 ? "調候に反する（偏りを強める）"
            : "調候に中立";
    }
}
