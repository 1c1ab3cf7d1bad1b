/*
 * The entry record every premium library table holds, and the short phrases the composed tables
 * (ten-god × palace, ten-god × domain, day-stem pairs, void × domain) build their text from.
 */
namespace ShichuSuimeiPro.Text.Library;

/// <summary>
/// プレミアム解読文の 1 項目（分類・キー・見出し・本文）。with 式で見出しと本文を差し替えられる。
/// </summary>
public sealed record PremiumLibraryEntry(string Category, string Key, string Title, string Body);

/// <summary>ライブラリ本文の組み立てに使う短い語句（用語辞典と同じ意味づけ）。</summary>
internal static class LibraryPhrases
{
    /// <summary>標準表記の十神と、その星の意味（十神の並び順）。</summary>
    public static readonly IReadOnlyDictionary<string, string> TenGod = new Dictionary<string, string>
    {
        ["比肩"] = "自立心・独立・対等な競争心",
        ["劫財"] = "協力と競合の両面・活発な財の出入り",
        ["食神"] = "表現・衣食・おおらかさ",
        ["傷官"] = "才能・鋭さ・批評精神・型破り",
        ["偏財"] = "流動的な財・社交・行動力",
        ["正財"] = "堅実な財・家庭・誠実さ",
        ["偏官"] = "行動力・決断・困難を切り開く力",
        ["正官"] = "責任・規律・社会的信用",
        ["偏印"] = "独自の発想・専門性・探究",
        ["印綬"] = "学び・庇護・知性・母性",
    };

    /// <summary>宮（柱）の並び。</summary>
    public static readonly string[] Palaces = ["年柱", "月柱", "日柱", "時柱"];
}
