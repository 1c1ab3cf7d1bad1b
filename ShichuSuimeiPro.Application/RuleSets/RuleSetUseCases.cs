/*
 * Use cases over the rule-set catalogue and the user rule-set store: list every rule set, read the
 * user-defined profile (the catalogue already puts the saved one in place of the default), and
 * save it.
 */
using ShichuSuimeiPro.Core.Domain;
using ShichuSuimeiPro.Rulesets;

namespace ShichuSuimeiPro.Application.RuleSets;

/// <summary>選べる流派（ルールセット）の一覧。</summary>
public sealed class GetRuleSetsUseCase
{
    private readonly IRuleSetCatalog _catalog;

    public GetRuleSetsUseCase(IRuleSetCatalog catalog) => _catalog = catalog;

    public IReadOnlyList<RuleSetDescriptor> Execute() => _catalog.GetAll();
}

/// <summary>ユーザー定義流派の計算設定（未保存なら既定値）。</summary>
public sealed class GetUserRuleSetUseCase
{
    private readonly IRuleSetCatalog _catalog;

    public GetUserRuleSetUseCase(IRuleSetCatalog catalog) => _catalog = catalog;

    public CalculationProfile Execute() => _catalog.GetRequired(JsonUserRuleSetStore.RuleSetId).Profile;
}

/// <summary>ユーザー定義流派の計算設定を保存する。</summary>
public sealed class SaveUserRuleSetUseCase
{
    private readonly IUserRuleSetStore _store;

    public SaveUserRuleSetUseCase(IUserRuleSetStore store) => _store = store;

    public void Execute(CalculationProfile profile) => _store.Save(profile);
}
