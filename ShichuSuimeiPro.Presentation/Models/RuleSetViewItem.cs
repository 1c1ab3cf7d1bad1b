/*
 * Immutable display row for one rule set and its editability flag.
 */
namespace ShichuSuimeiPro.Presentation.Models;

public sealed record RuleSetViewItem(string RuleSetId, string DisplayName, string Description, bool Editable);
