/*
 * Immutable record pairing an app screen with its menu label and glyph.
 */
namespace ShichuSuimeiPro.Presentation.Navigation;

public sealed record NavItem(AppScreen Screen, string Label, string Glyph);
