/*
 * Ten-god × palace readings: one entry for each standard ten-god in each of the four pillars,
 * composed from the palace's meaning, the star's meaning and the group reading for that palace in
 * ReadingMaster. Built once when the class is first used and only read afterwards.
 */
using ShichuSuimeiPro.Core.Services;

namespace ShichuSuimeiPro.Text.Library;

/// <summary>十神×宮位（年柱・月柱・日柱・時柱）の深読み（40 項目）。</summary>
public static class TenGodPalaceLibrary
{
    private static readonly Dictionary<(string TenGod, string Palace), PremiumLibraryEntry> Table = BuildTable();

    public static IReadOnlyCollection<PremiumLibraryEntry> Entries => Table.Values;

    /// <summary>標準表記の十神と柱名で引く。見つからなければ null。</summary>
    public static PremiumLibraryEntry? Find(string tenGod, string palace) =>
        Table.TryGetValue((tenGod, palace), out var entry) ? entry : null;

    private static Dictionary<(string TenGod, string Palace), PremiumLibraryEntry> BuildTable() =>
        (from tenGod in LibraryPhrases.TenGod.Keys
         from palace in LibraryPhrases.Palaces
         select new PremiumLibraryEntry(
             "十神×宮位の深読み",
             tenGod + "|" + palace,
             tenGod + "×" + palace,
             $"{palace}は{ReadingMaster.Palace[palace]}を表す宮で、そこに{tenGod}（{LibraryPhrases.TenGod[tenGod]}）が入る配置です。"
             + ReadingMaster.TenGodAtPalaceText(Sexagenary.TenGodGroup(tenGod), palace)))
        .ToDictionary(e => (e.Key.Split('|')[0], e.Key.Split('|')[1]));
}
