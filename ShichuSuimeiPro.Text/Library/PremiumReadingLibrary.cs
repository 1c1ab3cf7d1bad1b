/*
 * Serves as a single read-only entry point over the premium reading tables, passing each lookup
 * key to the matching table and returning its entry or null. Ten-god lookups first map 七殺 to 偏官
 * and 正印 to 印綬, so the tables only need to hold the standard labels. The returned text is then
 * rewritten back to the label the caller asked for. AllEntries joins every table once, on first
 * use. Only BuildCompatibilitySectionText checks the Enabled switch; the Find methods answer
 * whether it is on or off.
 */
using System;
using System.Collections.Generic;

namespace ShichuSuimeiPro.Text.Library;

/// <summary>
/// 四柱推命のプレミアム解読文ライブラリの統括。
/// ライブラリは参照専用（読み取り専用）。
/// </summary>
public static class PremiumReadingLibrary
{
    /// <summary>
    /// Every call returns the same cached list. It holds the tables' own entries with their
    /// standard ten-god labels, not relabeled copies.
    /// </summary>
    public static IEnumerable<PremiumLibraryEntry> AllEntries() => AllEntriesLazy.Value;

    /// <summary>
    /// Any other label passes through unchanged, including unknown or empty strings, so the table
    /// lookup alone decides whether they match.
    /// </summary>
    private static string StandardLabel(string tenGod) =>
        tenGod == "七殺" ? "偏官" : tenGod == "正印" ? "印綬" : tenGod;

    /// <summary>
    /// Makes a copy with the record with-expression, so the table's entry itself is never changed.
    /// Example: a request for 七殺 looks up 偏官, and in the copy every ordinal occurrence of 偏官 in
    /// Title and Body becomes 七殺. A null entry, or a request that is already a standard label, is
    /// returned as is.
    /// </summary>
    private static PremiumLibraryEntry? WithLabel(string requestedLabel, PremiumLibraryEntry? entry)
    {
        var std = StandardLabel(requestedLabel);
        if (entry is null || std == requestedLabel)
        {
            return entry;
        }
        return entry with
        {
            Title = entry.Title.Replace(std, requestedLabel, StringComparison.Ordinal),
            Body = entry.Body.Replace(std, requestedLabel, StringComparison.Ordinal)
        };
    }

    public static PremiumLibraryEntry? FindTenGodPalace(string tenGod, string palace)
        => WithLabel(tenGod, TenGodPalaceLibrary.Find(StandardLabel(tenGod), palace));

    public static PremiumLibraryEntry? FindTenGodDomain(string tenGod, string domain)
        => WithLabel(tenGod, TenGodDomainLibrary.Find(StandardLabel(tenGod), domain));

    public static PremiumLibraryEntry? FindDayStemPair(string stemA, string stemB)
        => DayStemPairLibrary.Find(stemA, stemB);

    public static PremiumLibraryEntry? FindTwelveStagePalace(string stage, string palace)
        => TwelveStagePalaceLibrary.Find(stage, palace);

    public static PremiumLibraryEntry? FindVoidDomain(string voidBranches, string domain)
        => VoidDomainLibrary.Find(voidBranches, domain);

    public static PremiumLibraryEntry? FindShinsatsuDeep(string name)
        => ShinsatsuDeepLibrary.Find(name);

    public static PremiumLibraryEntry? FindRelationCombo(string kind, string scope)
        => RelationComboLibrary.Find(kind, scope);

    public static PremiumLibraryEntry? FindLuckDecadeTenGod(string tenGod)
        => WithLabel(tenGod, LuckCycleFlowLibrary.FindTenGod(StandardLabel(tenGod)));

    public static PremiumLibraryEntry? FindLuckDecadeStage(string stage)
        => LuckCycleFlowLibrary.FindStage(stage);

    public static PremiumLibraryEntry? FindAnnualTenGod(string tenGod)
        => WithLabel(tenGod, AnnualFlowLibrary.FindTenGod(StandardLabel(tenGod)));

    public static PremiumLibraryEntry? FindAnnualStage(string stage)
        => AnnualFlowLibrary.FindStage(stage);

    public static PremiumLibraryEntry? FindStrength(string label)
        => DestinyProfileLibrary.FindStrength(label);

    public static PremiumLibraryEntry? FindStructure(string name)
        => DestinyProfileLibrary.FindStructure(name);

    public static PremiumLibraryEntry? FindYojinElement(string element)
        => DestinyProfileLibrary.FindYojinElement(element);

    public static PremiumLibraryEntry? FindAvoidElement(string element)
        => DestinyProfileLibrary.FindAvoidElement(element);

    public static PremiumLibraryEntry? FindElementStrong(string element)
        => DestinyProfileLibrary.FindElementStrong(element);

    public static PremiumLibraryEntry? FindElementWeak(string element)
        => DestinyProfileLibrary.FindElementWeak(element);

    public static PremiumLibraryEntry? FindDayStemEssence(string dayStem)
        => DayStemEssenceLibrary.Find(dayStem);

    public static string? BuildCompatibilitySectionText(string stemA, string stemB)
    {
        if (!Enabled)
        {
            return null;
        }
        var entry = FindDayStemPair(stemA, stemB);
        return entry is null ? null : $"【日干の相性の深読み　{stemA}×{stemB}】\n{entry.Body}\n";
    }

    /// <summary>
    /// A Lazy built from a factory is thread-safe by default, so the tables are joined at most
    /// once, even when the first calls arrive at the same time.
    /// </summary>
    private static readonly Lazy<IReadOnlyList<PremiumLibraryEntry>> AllEntriesLazy =
        new(BuildAllEntries);

    /// <summary>
    /// The result keeps the AddRange order below, one table after another, and each table's entries
    /// come in that table's own enumeration order.
    /// </summary>
    private static IReadOnlyList<PremiumLibraryEntry> BuildAllEntries()
    {
        var all = new List<PremiumLibraryEntry>();
        all.AddRange(TenGodPalaceLibrary.Entries);
        all.AddRange(TenGodDomainLibrary.Entries);
        all.AddRange(DayStemPairLibrary.Entries);
        all.AddRange(TwelveStagePalaceLibrary.Entries);
        all.AddRange(VoidDomainLibrary.Entries);
        all.AddRange(ShinsatsuDeepLibrary.Entries);
        all.AddRange(RelationComboLibrary.Entries);
        all.AddRange(LuckCycleFlowLibrary.Entries);
        all.AddRange(AnnualFlowLibrary.Entries);
        all.AddRange(DestinyProfileLibrary.Entries);
        all.AddRange(DayStemEssenceLibrary.Entries);
        return all;
    }

    /// <summary>
    /// プレミアム解読文ライブラリ参照による上乗せの有効／無効を切り替える。
    /// </summary>
    public static bool Enabled { get; set; }
}
