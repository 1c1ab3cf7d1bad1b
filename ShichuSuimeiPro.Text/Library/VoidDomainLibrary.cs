/*
 * Void × domain readings: one entry for each of the six void branch pairs in work and in love and
 * family, composed from the season the pair stands for and how that shows in the domain.
 */
namespace ShichuSuimeiPro.Text.Library;

/// <summary>空亡の組 × 領域（仕事・恋愛・家庭）の深読み（12 項目）。</summary>
public static class VoidDomainLibrary
{
    /// <summary>空亡の組が重ねられる季節の性質。</summary>
    private static readonly IReadOnlyDictionary<string, string> Season = new Dictionary<string, string>
    {
        ["戌亥"] = "秋から冬へ移り、形にしたものを手放して内省と次の準備に向かう",
        ["申酉"] = "秋の実りを収穫し、形を整えて締めくくる",
        ["午未"] = "夏の盛りから土用へ向かい、外へ出した勢いをいったん整える",
        ["辰巳"] = "春の終わりから夏へ、準備してきたものが動き出す",
        ["寅卯"] = "春の芽吹きとともに、始まり伸びていく",
        ["子丑"] = "冬の底で蓄え、静かに力をためて春を待つ",
    };

    /// <summary>領域ごとの活かし方。</summary>
    private static readonly IReadOnlyDictionary<string, string> Domain = new Dictionary<string, string>
    {
        ["仕事"] = "仕事では、慣例や周囲の評価に合わせるより、自分なりの基準と段取りで進めるほうが手応えを得やすいでしょう。",
        ["恋愛・家庭"] = "恋愛や家庭では、形や世間体にとらわれず、二人の間の実感と言葉を大切にすると関係が落ち着きます。",
    };

    private static readonly Dictionary<(string VoidBranches, string Domain), PremiumLibraryEntry> Table =
        (from v in Season
         from d in Domain
         select new PremiumLibraryEntry("空亡の深読み", v.Key + "|" + d.Key, v.Key + "×" + d.Key,
             $"{v.Key}の空亡は、{v.Value}時期の性質を帯びています。{d.Value}"))
        .ToDictionary(e => (e.Key.Split('|')[0], e.Key.Split('|')[1]));

    public static IReadOnlyCollection<PremiumLibraryEntry> Entries => Table.Values;

    /// <summary>空亡の 2 支（「戌亥」等）と領域名で引く。見つからなければ null。</summary>
    public static PremiumLibraryEntry? Find(string voidBranches, string domain) =>
        Table.TryGetValue((voidBranches, domain), out var entry) ? entry : null;
}
