/*
 * Holds two fixed tables of ten-year luck readings, one keyed by ten-god name and one by
 * twelve-stage name, the ten-year twin of AnnualFlowLibrary. Each entry opens with the first
 * sentence of the matching annual reading, recast from one year to ten, and the ten-god entries
 * add the group reading for a luck period from ReadingMaster.
 */
using ShichuSuimeiPro.Core.Services;

namespace ShichuSuimeiPro.Text.Library;

/// <summary>大運（10年運）の深読み。十神 10 項目と十二運 12 項目。</summary>
public static class LuckCycleFlowLibrary
{
    private static readonly Dictionary<string, PremiumLibraryEntry> LuckTenGodTable =
        AnnualFlowLibrary.TenGodEntries.ToDictionary(e => e.Key,
            e => Entry(e, ReadingMaster.LuckByGroup[Sexagenary.TenGodGroup(e.Key)]));

    private static readonly Dictionary<string, PremiumLibraryEntry> LuckStageTable =
        AnnualFlowLibrary.StageEntries.ToDictionary(e => e.Key, e => Entry(e, ""));

    public static IEnumerable<PremiumLibraryEntry> Entries => LuckTenGodTable.Values.Concat(LuckStageTable.Values);

    public static PremiumLibraryEntry? FindTenGod(string tenGod) => LuckTenGodTable.TryGetValue(tenGod, out var entry) ? entry : null;

    public static PremiumLibraryEntry? FindStage(string stage) => LuckStageTable.TryGetValue(stage, out var entry) ? entry : null;

    /// <summary>年運の冒頭の一文を 10 年の文に置き換え、続く文を添える。題は「比肩の10年」の形。</summary>
    private static PremiumLibraryEntry Entry(PremiumLibraryEntry annual, string more)
    {
        var first = annual.Body[..(annual.Body.IndexOf('。') + 1)].Replace("1年", "10年");
        return new PremiumLibraryEntry("大運の深読み", annual.Key, annual.Key + "の10年", first + more);
    }
}
