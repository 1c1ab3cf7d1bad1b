/*
 * Twelve-stage × palace readings for the day and month pillars: one entry for each stage in each,
 * composed from the palace's meaning and the stage keyword in ReadingMaster.
 */
using ShichuSuimeiPro.Core.Services;

namespace ShichuSuimeiPro.Text.Library;

/// <summary>十二運×宮位（日柱・月柱）の深読み（24 項目）。</summary>
public static class TwelveStagePalaceLibrary
{
    private static readonly Dictionary<(string Stage, string Palace), PremiumLibraryEntry> Table = BuildTable();

    public static IReadOnlyCollection<PremiumLibraryEntry> Entries => Table.Values;

    /// <summary>十二運名と柱名（日柱・月柱）で引く。見つからなければ null。</summary>
    public static PremiumLibraryEntry? Find(string stage, string palace) =>
        Table.TryGetValue((stage, palace), out var entry) ? entry : null;

    private static Dictionary<(string Stage, string Palace), PremiumLibraryEntry> BuildTable() =>
        (from stage in Sexagenary.TwelveStages
         from palace in new[] { "日柱", "月柱" }
         select new PremiumLibraryEntry(
             "十二運の深読み",
             stage + "|" + palace,
             stage + "×" + palace,
             $"{palace}（{ReadingMaster.Palace[palace]}）に十二運の{stage}が巡る配置で、この宮の事柄にその質が表れます。{ReadingMaster.TwelveStage[stage]}"))
        .ToDictionary(e => (e.Key.Split('|')[0], e.Key.Split('|')[1]));
}
