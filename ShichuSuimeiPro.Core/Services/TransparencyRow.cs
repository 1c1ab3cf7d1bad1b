/*
 * Two table-row records with identical fields: position, stem, status and detail.
 */
namespace ShichuSuimeiPro.Core.Services;

public sealed record TransparencyRow(string Position, string Stem, string Status, string Detail);
public sealed record RootRow(string Position, string Stem, string Status, string Detail);
