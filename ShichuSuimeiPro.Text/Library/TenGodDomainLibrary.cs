/*
 * Ten-god × domain readings: one entry for each standard ten-god in each of the five life domains
 * the theme deep-dives ask for. Love, work and relationships take the group readings in
 * ReadingMaster; health and money take the two short group tables below.
 */
using ShichuSuimeiPro.Core.Services;

namespace ShichuSuimeiPro.Text.Library;

/// <summary>十神×領域（恋愛・結婚／仕事・適職／健康・養生／金運・財／対人・家族）の深読み（50 項目）。</summary>
public static class TenGodDomainLibrary
{
    /// <summary>十神グループごとの養生の目安。</summary>
    private static readonly IReadOnlyDictionary<string, string> GroupHealth = new Dictionary<string, string>
    {
        ["比劫"] = "頑張りがきく分、無理を重ねやすい星です。休む日を先に決めておくと、体力を長く保てます。",
        ["食傷"] = "楽しみや食を通じて心身がほぐれる星です。食べ過ぎや夜更かしを控え、気持ちを発散する時間を持つと整います。",
        ["財"] = "動くほど活力が出る一方、忙しさで生活が乱れやすい星です。食事と睡眠の時間を一定に保つことが養生になります。",
        ["官殺"] = "責任や緊張を抱え込みやすい星です。気を張り続けず、こまめに力を抜く習慣が心身を守ります。",
        ["印"] = "考え込みやすく、頭の疲れが体に出やすい星です。適度に体を動かし、学びと休息の釣り合いを取ると安定します。",
    };

    /// <summary>十神グループごとの財の傾向。</summary>
    private static readonly IReadOnlyDictionary<string, string> GroupWealth = new Dictionary<string, string>
    {
        ["比劫"] = "自力で稼ぐ力がある反面、交際費や貸し借りで出ていきやすい星です。出費の線引きを決めておくと財が残ります。",
        ["食傷"] = "技能や表現が収入につながる星です。好きなことを形にして届けるほど、財が後からついてきます。",
        ["財"] = "お金を動かし増やす感覚に恵まれた星です。入る流れが大きい分、大きな支出は一呼吸置いて判断すると安定します。",
        ["官殺"] = "信用と立場が収入を支える星です。任された役割を誠実に果たすことが、安定した実入りに結びつきます。",
        ["印"] = "知識や資格が財を呼ぶ星です。学びへの投資が、時間をかけて確かな収入源に育ちます。",
    };

    /// <summary>領域ごとの読み（十神グループ → 文）。</summary>
    private static readonly (string Domain, IReadOnlyDictionary<string, string> ByGroup)[] Domains =
    [
        ("恋愛・結婚", ReadingMaster.GroupLove),
        ("仕事・適職", ReadingMaster.GroupWork),
        ("健康・養生", GroupHealth),
        ("金運・財", GroupWealth),
        ("対人・家族", ReadingMaster.GroupSocial),
    ];

    /// <summary>
    /// Static initializers run in textual order, so Domains, GroupHealth and GroupWealth are
    /// already set when BuildTable runs here. Moving this field above them would leave BuildTable
    /// reading null. The table has ten ten-gods times five domains, 50 entries.
    /// </summary>
    private static readonly Dictionary<(string TenGod, string Domain), PremiumLibraryEntry> Table = BuildTable();

    /// <summary>
    /// A read-only view of the dictionary's values, not a copy. The order is not guaranteed to
    /// follow the ten-god or domain order.
    /// </summary>
    public static IReadOnlyCollection<PremiumLibraryEntry> Entries => Table.Values;

    /// <summary>標準表記の十神と領域名で引く。見つからなければ null。</summary>
    public static PremiumLibraryEntry? Find(string tenGod, string domain) =>
        Table.TryGetValue((tenGod, domain), out var entry) ? entry : null;

    /// <summary>
    /// Each key is written as "tenGod|domain" and split back on '|' into the lookup tuple. This
    /// works because no ten-god or domain name contains '|'. A group that is missing from any
    /// domain's ByGroup dictionary makes the indexer throw while the type initializes, and a
    /// repeated key would make ToDictionary throw.
    /// </summary>
    private static Dictionary<(string TenGod, string Domain), PremiumLibraryEntry> BuildTable() =>
        (from tenGod in LibraryPhrases.TenGod.Keys
         from d in Domains
         select new PremiumLibraryEntry(
             "十神の深読み",
             tenGod + "|" + d.Domain,
             tenGod + "×" + d.Domain,
             $"{d.Domain}の面では、{tenGod}（{LibraryPhrases.TenGod[tenGod]}）の質がこう表れます。" + d.ByGroup[Sexagenary.TenGodGroup(tenGod)]))
        .ToDictionary(e => (e.Key.Split('|')[0], e.Key.Split('|')[1]));
}
