/*
 * One period's reading; record equality compares Relations by list reference, not by its contents.
 */
namespace ShichuSuimeiPro.Core.Domain;

public sealed record FortuneInteraction(
    string Period,
    string Label,
    string Kanji,
    string TenGod,
    string Quality,
    IReadOnlyList<string> Relations,
    string Headline);
