/*
 * Kanji joins stem and branch, so 甲 and 子 give 甲子.
 */
namespace ShichuSuimeiPro.Core.Domain;

public sealed record Pillar(int Index, string Stem, string Branch)
{
    public string Kanji => Stem + Branch;
}

public sealed record HiddenStemEntry(string Stem, string Kind, int Days);
