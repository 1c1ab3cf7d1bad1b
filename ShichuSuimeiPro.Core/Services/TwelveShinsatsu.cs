/*
 * Names one of twelve spirit influences for each given branch, measured from the kousatsu branch
 * of a basis branch. The basis picks the kousatsu index, and each target branch's index distance
 * from it selects both a name and a meaning. One hit is returned per input branch, in input order.
 */
using ShichuSuimeiPro.Core.Domain;

namespace ShichuSuimeiPro.Core.Services;

/// <summary>
/// 十二神殺。基準支から求めた劫殺の支と対象支の 12 支インデックス差で算出する。
/// 基準支から劫殺の支へのマッピング:
///   子申辰→巳 / 午寅戌→亥 / 丑巳酉→寅 / 亥卯未→申
/// </summary>
public static class TwelveShinsatsu
{
    /// <summary>
    /// Names and Meanings are parallel arrays, so the same offset indexes both and their order must
    /// stay aligned.
    /// </summary>
    private static readonly string[] Names =
    {
        "劫殺", "災殺", "天殺", "地殺", "年殺（咸池）", "月殺",
        "亡神", "将星", "攀鞍", "駅馬", "六害", "華蓋",
    };

    private static readonly string[] Meanings =
    {
        "外からの急な変化・損失に注意", "対立・災い。慎重さが吉", "天からの試練。受け身になりやすい", "足元の変動。基盤の見直し",
        "色情・人気・遊興。魅力が強まる", "消耗・別離。休養を意識", "内からの消耗・油断。守りを固める", "リーダー運・統率。中心に立つ星",
        "出世・補佐。地位が上がる", "移動・旅行・転居。活動的", "対人の妨げ・障害。調整が必要", "孤高・芸術・宗教性。精神世界",
    };

    /// <summary>
    /// A branch outside the twelve listed throws, so Detect fails before producing any hits.
    /// </summary>
    private static int KousatsuBranchIndex(string basisBranch) => basisBranch switch
    {
        "子" or "申" or "辰" => Sexagenary.BranchIndex("巳"),
        "午" or "寅" or "戌" => Sexagenary.BranchIndex("亥"),
        "丑" or "巳" or "酉" => Sexagenary.BranchIndex("寅"),
        "亥" or "卯" or "未" => Sexagenary.BranchIndex("申"),
        _ => throw new ArgumentException($"Unknown branch: {basisBranch}", nameof(basisBranch)),
    };

    public static IReadOnlyList<ShinsatsuHit> Detect(
        string basisName, string basisBranch, IReadOnlyList<(string Position, string Branch)> branches)
    {
        var kousatsuIndex = KousatsuBranchIndex(basisBranch);
        var hits = new List<ShinsatsuHit>();
        foreach (var (position, branch) in branches)
        {
            // The index difference is reduced with Mod by 12 before it indexes the twelve-entry
            // arrays; a branch equal to the kousatsu branch gives 0, "劫殺", and one step after
            // gives 1, "災殺".
            var offset = Sexagenary.Mod(Sexagenary.BranchIndex(branch) - kousatsuIndex, 12);
            hits.Add(new ShinsatsuHit(Names[offset], position, basisName + basisBranch + "基準", Meanings[offset]));
        }

        return hits;
    }
}
