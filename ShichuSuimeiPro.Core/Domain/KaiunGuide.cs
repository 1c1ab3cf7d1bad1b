/*
 * Advice for one element, where every field, including Basis, is plain text.
 */
namespace ShichuSuimeiPro.Core.Domain;

public sealed record KaiunGuide(
    string Element,
    string Basis,
    string Colors,
    string Direction,
    string Season,
    string Foods,
    string Action,
    string Aptitude);
