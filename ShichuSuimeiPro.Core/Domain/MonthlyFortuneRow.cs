/*
 * One month's row: term start, pillar and stem ten-god; record equality compares all seven values.
 */
using FortuneKit;

namespace ShichuSuimeiPro.Core.Domain;

public sealed record MonthlyFortuneRow(
    int Year,
    int MonthNumber,
    string TermLabel,
    DateTime TermStartJst,
    Pillar Pillar,
    string StemTenGod,
    string Note);
