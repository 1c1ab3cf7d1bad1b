/*
 * Each row is an immutable positional record with only string members, so all formatting,
 * including dates and numbers, happens before a row is built.
 */
namespace ShichuSuimeiPro.Presentation.ViewModels;

public sealed record MonthlyRow(string Term, string Start, string Kanji, string TenGod, string Note);
public sealed record LabelValueRow(string Label, string Value);
public sealed record AuxiliaryRow(string Name, string Kanji, string Nayin, string Meaning);
public sealed record EvidenceRow(string Position, string Subject, string Status, string Detail);
public sealed record NayinViewRow(string Position, string Kanji, string Name, string Element);
public sealed record FortuneFlowRow(string Label, string Kanji, string TenGod, string Quality, string Relations, string Headline);
/// <summary>
/// Year and Age are text, so any numeric ordering must happen first.
/// </summary>
public sealed record LongTermAnnualRow(string Year, string Age, string Kanji, string TenGod, string Stage, string Note);
