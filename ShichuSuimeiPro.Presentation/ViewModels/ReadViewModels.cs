/*
 * Six immutable records carry chart data as ready-formatted strings; only Percent, IsCurrent and
 * Score stay typed, so arithmetic or sorting must use those.
 */
namespace ShichuSuimeiPro.Presentation.ViewModels;

public sealed record PillarTableRow(string Item, string Year, string Month, string Day, string Hour);
public sealed record HiddenStemRow(string Position, string Branch, string Yoki, string Chuki, string Honki);
public sealed record ElementRow(string Element, string ScoreText, double Percent);
public sealed record LuckRow(string Ages, string StartYear, string Kanji, string TenGod, string Stage, string Note, bool IsCurrent, int Score);
public sealed record AnnualRow(string Year, string Age, string Kanji, string TenGod, string Stage, string Note, bool IsCurrent, int Score);
/// <summary>
/// Edges are equal only when From, To and Category all match, so an edge and its reverse count as
/// different.
/// </summary>
public sealed record RelationEdge(string From, string To, string Category);
