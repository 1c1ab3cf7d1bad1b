/*
 * Immutable results of a two-person comparison: relation hits between the pair, themed rows of
 * score, grade and point, and text notes.
 */
namespace ShichuSuimeiPro.Core.Domain;

public sealed record CompatibilityResult(
    string NameA,
    string NameB,
    IReadOnlyList<RelationHit> PairRelations,
    IReadOnlyList<CompatibilityScoreRow> Scores,
    string ElementComplementNote,
    string VoidOverlapNote,
    string Summary);

public sealed record CompatibilityScoreRow(string Theme, int Score, string Grade, string Point);
