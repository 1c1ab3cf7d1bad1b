/*
 * Day-stem pair readings for compatibility: one entry for every ordered pair of the ten stems,
 * composed from the five-element relation between the two stems, the ten-god each is to the other,
 * and, for the five 干合 pairs, the bond that combination stands for.
 */
using ShichuSuimeiPro.Core.Services;

namespace ShichuSuimeiPro.Text.Library;

/// <summary>日干どうしの相性の深読み（A の日干 × B の日干、100 項目）。</summary>
public static class DayStemPairLibrary
{
    private static readonly Dictionary<(string StemA, string StemB), PremiumLibraryEntry> Table = BuildTable();

    public static IReadOnlyCollection<PremiumLibraryEntry> Entries => Table.Values;

    /// <summary>A の日干・B の日干の順で引く。見つからなければ null。</summary>
    public static PremiumLibraryEntry? Find(string stemA, string stemB) =>
        Table.TryGetValue((stemA, stemB), out var entry) ? entry : null;

    private static Dictionary<(string StemA, string StemB), PremiumLibraryEntry> BuildTable() =>
        (from a in Sexagenary.Stems
         from b in Sexagenary.Stems
         select new PremiumLibraryEntry("日干の相性の深読み", a + "|" + b, a + "×" + b, Body(a, b)))
        .ToDictionary(e => (e.Key.Split('|')[0], e.Key.Split('|')[1]));

    private static string Body(string a, string b)
    {
        var ea = $"{a}（{Sexagenary.StemElement(a)}の{Sexagenary.StemPolarity(a)}）";
        var eb = $"{b}（{Sexagenary.StemElement(b)}の{Sexagenary.StemPolarity(b)}）";
        var relation = Sexagenary.ElementRelation(Sexagenary.StemElement(a), Sexagenary.StemElement(b)) switch
        {
            "比和" => $"{ea}と{eb}は同じ五行どうしで、価値観が近く対等に支え合える組み合わせです。",
            "相生・生じる" => $"{ea}が{eb}を生じる相生の関係で、{a}の側が相手を育て支える流れになりやすい二人です。",
            "相生・生じられる" => $"{eb}が{ea}を生じる相生の関係で、{a}の側が相手から支えられる流れになりやすい二人です。",
            "相剋・剋す" => $"{ea}が{eb}を剋す相剋の関係で、{a}の側が主導しやすく、適度な緊張感が互いを磨く組み合わせです。",
            _ => $"{eb}が{ea}を剋す相剋の関係で、{b}の側が主導しやすく、適度な緊張感が互いを磨く組み合わせです。",
        };
        var tenGods = $"{a}から見た{b}は{Sexagenary.TenGod(a, b)}、{b}から見た{a}は{Sexagenary.TenGod(b, a)}にあたります。";
        var bond = Sexagenary.StemCombine(a) == b ? $"また{a}と{b}は干合の組で、自然と引き合い、結びつきの強い縁を表します。" : "";
        return relation + tenGods + bond;
    }
}
