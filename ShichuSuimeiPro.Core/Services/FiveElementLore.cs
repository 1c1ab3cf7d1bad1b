/*
 * Maps each of the five elements to a fixed text naming its organs and the traits tied to them.
 */
namespace ShichuSuimeiPro.Core.Services;

/// <summary>五行ごとの対応（臓腑など）。</summary>
public static class FiveElementLore
{
    public static string Organ(string element)
    {
        // Any input outside the five elements comes back unchanged.
        return element switch
        {
            "木" => "肝・胆・筋・目（のびやかさ・ストレス耐性）",
            "火" => "心・小腸・血脈・舌（循環・気力・睡眠）",
            "土" => "脾・胃・肌肉・口（消化・土台の安定）",
            "金" => "肺・大腸・皮膚・鼻（呼吸・防衛力）",
            "水" => "腎・膀胱・骨・耳（生命力・休息・水分）",
            _ => element,
        };
    }
}
