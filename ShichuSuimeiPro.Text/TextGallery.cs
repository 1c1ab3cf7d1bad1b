/*
 * Two immutable records pairing a date with text fields for daily social-media cards, compared by
 * value.
 */
namespace ShichuSuimeiPro.Text;

public sealed record SnsTodayKanjiCard(
    DateOnly Date,
    string Kanji,
    string Mark,
    string Headline);

public sealed record SnsTodayBornCard(
    DateOnly Date,
    string Kanji,
    string DayStem,
    string ElementLabel,
    string TwelveStage,
    string TwelveStageMeaning,
    string TenGod,
    string TenGodMeaning);
