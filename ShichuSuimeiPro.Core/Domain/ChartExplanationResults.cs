/*
 * Immutable records carry the results of a chart reading, with no logic of their own, so each
 * holds only values set when it is built and compares by value.
 */
using System.Collections.Generic;

namespace ShichuSuimeiPro.Core.Domain;

/// <summary>
/// SelectedHiddenStem is stored as its own string next to the full HiddenStems list, so readers
/// need not pick one from the list.
/// </summary>
public sealed record PillarDetail(
    string Position,
    Pillar Pillar,
    IReadOnlyList<HiddenStemEntry> HiddenStems,
    string SelectedHiddenStem,
    string StemTenGod,
    string HiddenStemTenGod,
    string TwelveStage,
    bool IsVoidBranch);

public sealed record RelationHit(
    string Category,
    string Kind,
    string Members,
    string Note);

public sealed record ShinsatsuHit(
    string Name,
    string Position,
    string Basis,
    string Meaning);

public sealed record StrengthAssessment(
    string Label,
    int TotalScore,
    int SeasonScore,
    int GroundScore,
    int SupportScore,
    string Detail);

public sealed record StructureAssessment(
    string Name,
    string Category,
    string Basis);

public sealed record NayinEntry(
    string Position,
    string Kanji,
    string Name,
    string Element);
