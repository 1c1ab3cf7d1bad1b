/*
 * Defines the catalogue entry record, the read-only catalogue contract and the load/save contract
 * for the single user profile.
 */
using ShichuSuimeiPro.Core.Domain;

namespace ShichuSuimeiPro.Rulesets;

public sealed record RuleSetDescriptor(
    string RuleSetId,
    string DisplayName,
    string Category,
    bool Editable,
    string Description,
    CalculationProfile Profile
);

public interface IRuleSetCatalog
{
    IReadOnlyList<RuleSetDescriptor> GetAll();

    RuleSetDescriptor GetRequired(string ruleSetId);
}

public interface IUserRuleSetStore
{
    CalculationProfile? Load();

    void Save(CalculationProfile profile);
}
