/*
 * Pairs the luck and annual interaction lists with one summary; equality compares list references.
 */
namespace ShichuSuimeiPro.Core.Domain;

public sealed record FortuneInteractionTimeline(
    IReadOnlyList<FortuneInteraction> LuckRows,
    IReadOnlyList<FortuneInteraction> AnnualRows,
    string Summary);
