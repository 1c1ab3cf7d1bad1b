/*
 * Turns the chart's 用神 into everyday open-luck advice: the five-element correspondences (colour,
 * direction, season, taste and food, activity, fitting fields) of the primary element, with the
 * favourable element named in the basis. The tables follow the common 五行配当.
 */
using ShichuSuimeiPro.Core.Domain;

namespace ShichuSuimeiPro.Core.Services;

/// <summary>用神の五行から開運の指針（色・方位・季節・食・行動・適性）を引く。</summary>
public static class KaiunGuideAnalyzer
{
    private static readonly Dictionary<string, (string Colors, string Direction, string Season, string Foods, string Action, string Aptitude)> Table =
        new(StringComparer.Ordinal)
        {
            ["木"] = ("青・緑", "東", "春", "酸味、青菜・新芽・柑橘", "朝の散歩や植物の世話、新しい学びを始める", "教育・出版・福祉・植物や木材に関わる分野"),
            ["火"] = ("赤・紫", "南", "夏", "苦味、香ばしく焼いたもの・温かい料理", "日光を浴び、人前に出て発信する", "芸術・広告・美容・ITや光熱など火と光に関わる分野"),
            ["土"] = ("黄・茶", "中央（住まいの中心）", "土用（季節の変わり目）", "甘味、根菜・穀物", "生活リズムを整え、住環境と土台を固める", "不動産・建設・農業・仲介や信用を扱う分野"),
            ["金"] = ("白・金", "西", "秋", "辛味、白い食材・香辛料", "整理整頓と良い道具選び、約束や規律を明確にする", "金融・法律・機械・精密な技術を扱う分野"),
            ["水"] = ("黒・紺", "北", "冬", "塩味（鹹味）、海藻・魚介・汁物", "十分な休息と睡眠、水辺で過ごし情報を吸収する", "研究・物流・貿易・飲食など流れと知恵を扱う分野"),
        };

    public static KaiunGuide Build(YojinAssessment yojin)
    {
        var element = yojin.PrimaryElement;
        var t = Table[element];
        var basis = $"用神{element}を補い、喜神{yojin.FavorableElement}を味方につけ、忌神{yojin.UnfavorableElement}の過剰を避けることが開運の軸です。";
        return new KaiunGuide(element, basis, t.Colors, t.Direction, t.Season, t.Foods, t.Action, t.Aptitude);
    }
}
