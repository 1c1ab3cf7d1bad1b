/*
 * Serves a fixed, ordered list of seven calculation rule sets and swaps in a saved profile for the
 * one editable entry. Both GetAll and GetRequired read the same static array and pass each result
 * through ApplyUserOverride, so the swap happens on every read rather than once at construction.
 * The optional store is the only shared state. It is consulted only for the entry whose id is
 * USER_DEFINED, and without a store the built-in defaults are returned unchanged.
 */
using ShichuSuimeiPro.Core.Domain;

namespace ShichuSuimeiPro.Rulesets;

/// <summary>
/// Instances hold no cache, so a profile saved through the store between calls shows up on the next
/// read.
/// </summary>
public sealed class DefaultRuleSetCatalog : IRuleSetCatalog
{
    /// <summary>
    /// Null when the catalogue was built without a store; ApplyUserOverride then never replaces
    /// anything.
    /// </summary>
    private readonly IUserRuleSetStore? _userStore;

    /// <summary>
    /// Omitting the store is allowed; every read then returns the built-in profiles exactly as
    /// declared below.
    /// </summary>
    public DefaultRuleSetCatalog(IUserRuleSetStore? userStore = null)
    {
        _userStore = userStore;
    }

    /// <summary>
    /// Returns all seven entries in declaration order, the user entry last, as a fresh array so
    /// callers cannot alter the shared list through it.
    /// </summary>
    public IReadOnlyList<RuleSetDescriptor> GetAll()
    {
        // Load runs once per call here, because only the USER_DEFINED element reaches the store;
        // the other six pass straight through.
        return RuleSets.Select(ApplyUserOverride).ToArray();
    }

    /// <summary>
    /// Looks up one entry by exact id and applies the same override as GetAll, so both paths agree
    /// on the user profile.
    /// </summary>
    public RuleSetDescriptor GetRequired(string ruleSetId)
    {
        // The comparison is ordinal and case-sensitive, so "standard_jp" does not match; an
        // unknown, empty or null id finds nothing and throws rather than falling back to a
        // default.
        var found = RuleSets.FirstOrDefault(x => x.RuleSetId == ruleSetId)
                    ?? throw new InvalidOperationException("RuleSet not found: " + ruleSetId);
        return ApplyUserOverride(found);
    }

    /// <summary>
    /// Returns the descriptor untouched for built-in sets; for the editable set it keeps the label,
    /// category, description and Editable flag and substitutes only the profile.
    /// </summary>
    private RuleSetDescriptor ApplyUserOverride(RuleSetDescriptor descriptor)
    {
        // JsonUserRuleSetStore.RuleSetId must equal the id of the last entry below, or saved
        // profiles would never be applied.
        if (descriptor.RuleSetId != JsonUserRuleSetStore.RuleSetId) return descriptor;
        // The store is read on every call; a missing store and a store that returns null both
        // yield null here.
        var saved = _userStore?.Load();
        // Null keeps the built-in default, which matches STANDARD_JP except for its id and name;
        // otherwise the record copy replaces Profile while the static descriptor itself stays
        // unchanged.
        return saved is null ? descriptor : descriptor with { Profile = saved };
    }

    /// <summary>
    /// Declaration order is the order GetAll returns, and each descriptor repeats its id and name
    /// inside its profile. Compared with STANDARD_JP, TAISAN_KEI uses PrincipalFirst structure and
    /// Extended shinsatsu; TOHA_KEI uses ZiSplit and Classic labels;
    /// SHIHEI_CLASSIC uses Classic and Extended; JISSHO_KEI uses TrueSolarTime,
    /// MainOnly and no shinsatsu; TOJI_RESEARCH switches the year at WinterSolstice.
    /// USER_DEFINED is the only editable entry.
    /// </summary>
    private static readonly RuleSetDescriptor[] RuleSets =
    [
        new(
            RuleSetId: "STANDARD_JP",
            DisplayName: "標準（日本通俗式）",
            Category: "standard",
            Editable: false,
            Description: "立春・節入り・0時日替わり・月律分野蔵干・偏官/印綬表記の標準設定。",
            Profile: new CalculationProfile(
                RuleSetId: "STANDARD_JP",
                DisplayName: "標準（日本通俗式）",
                YearBoundary: YearBoundaryMode.Risshun,
                DayBoundary: DayBoundaryMode.Midnight,
                TimeAdjustment: TimeAdjustmentMode.None,
                HiddenStem: HiddenStemMode.MonthlySegments,
                TenGodLabels: TenGodLabelMode.Standard,
                LuckDirection: LuckDirectionMode.GenderYearStem,
                LuckStart: LuckStartMode.ThreeDaysOneYear,
                Strength: StrengthMode.Comprehensive,
                Structure: StructureMode.TransparencyFirst,
                Shinsatsu: ShinsatsuMode.Standard,
                VoidDisplay: VoidDisplayMode.Kuubou
            )
        ),
        new(
            RuleSetId: "TAISAN_KEI",
            DisplayName: "泰山流系",
            Category: "school",
            Editable: false,
            Description: "月律分野蔵干を重視し、神殺を広く採用する系統。格局は月支本気を優先。",
            Profile: new CalculationProfile(
                RuleSetId: "TAISAN_KEI",
                DisplayName: "泰山流系",
                YearBoundary: YearBoundaryMode.Risshun,
                DayBoundary: DayBoundaryMode.Midnight,
                TimeAdjustment: TimeAdjustmentMode.None,
                HiddenStem: HiddenStemMode.MonthlySegments,
                TenGodLabels: TenGodLabelMode.Standard,
                LuckDirection: LuckDirectionMode.GenderYearStem,
                LuckStart: LuckStartMode.ThreeDaysOneYear,
                Strength: StrengthMode.Comprehensive,
                Structure: StructureMode.PrincipalFirst,
                Shinsatsu: ShinsatsuMode.Extended,
                VoidDisplay: VoidDisplayMode.Kuubou
            )
        ),
        new(
            RuleSetId: "TOHA_KEI",
            DisplayName: "透派系",
            Category: "school",
            Editable: false,
            Description: "夜子時（日柱当日・時柱翌日干）と七殺/正印表記を採る系統。透干優先の格局。",
            Profile: new CalculationProfile(
                RuleSetId: "TOHA_KEI",
                DisplayName: "透派系",
                YearBoundary: YearBoundaryMode.Risshun,
                DayBoundary: DayBoundaryMode.ZiSplit,
                TimeAdjustment: TimeAdjustmentMode.None,
                HiddenStem: HiddenStemMode.MonthlySegments,
                TenGodLabels: TenGodLabelMode.Classic,
                LuckDirection: LuckDirectionMode.GenderYearStem,
                LuckStart: LuckStartMode.ThreeDaysOneYear,
                Strength: StrengthMode.Comprehensive,
                Structure: StructureMode.TransparencyFirst,
                Shinsatsu: ShinsatsuMode.Standard,
                VoidDisplay: VoidDisplayMode.Kuubou
            )
        ),
        new(
            RuleSetId: "SHIHEI_CLASSIC",
            DisplayName: "子平古典系",
            Category: "classic",
            Editable: false,
            Description: "七殺/正印の古典表記・神殺拡張・調候重視の古典研究系統。",
            Profile: new CalculationProfile(
                RuleSetId: "SHIHEI_CLASSIC",
                DisplayName: "子平古典系",
                YearBoundary: YearBoundaryMode.Risshun,
                DayBoundary: DayBoundaryMode.Midnight,
                TimeAdjustment: TimeAdjustmentMode.None,
                HiddenStem: HiddenStemMode.MonthlySegments,
                TenGodLabels: TenGodLabelMode.Classic,
                LuckDirection: LuckDirectionMode.GenderYearStem,
                LuckStart: LuckStartMode.ThreeDaysOneYear,
                Strength: StrengthMode.Comprehensive,
                Structure: StructureMode.TransparencyFirst,
                Shinsatsu: ShinsatsuMode.Extended,
                VoidDisplay: VoidDisplayMode.Kuubou
            )
        ),
        new(
            RuleSetId: "JISSHO_KEI",
            DisplayName: "現代実証系",
            Category: "modern",
            Editable: false,
            Description: "真太陽時補正を行い、蔵干は本気のみ、神殺は使わない実証的系統。",
            Profile: new CalculationProfile(
                RuleSetId: "JISSHO_KEI",
                DisplayName: "現代実証系",
                YearBoundary: YearBoundaryMode.Risshun,
                DayBoundary: DayBoundaryMode.Midnight,
                TimeAdjustment: TimeAdjustmentMode.TrueSolarTime,
                HiddenStem: HiddenStemMode.MainOnly,
                TenGodLabels: TenGodLabelMode.Standard,
                LuckDirection: LuckDirectionMode.GenderYearStem,
                LuckStart: LuckStartMode.ThreeDaysOneYear,
                Strength: StrengthMode.Comprehensive,
                Structure: StructureMode.TransparencyFirst,
                Shinsatsu: ShinsatsuMode.None,
                VoidDisplay: VoidDisplayMode.Kuubou
            )
        ),
        new(
            RuleSetId: "TOJI_RESEARCH",
            DisplayName: "冬至基準研究系",
            Category: "research",
            Editable: false,
            Description: "年柱を冬至で切り替える研究比較用（冬至時刻は大雪・小寒の中点近似）。",
            Profile: new CalculationProfile(
                RuleSetId: "TOJI_RESEARCH",
                DisplayName: "冬至基準研究系",
                YearBoundary: YearBoundaryMode.WinterSolstice,
                DayBoundary: DayBoundaryMode.Midnight,
                TimeAdjustment: TimeAdjustmentMode.None,
                HiddenStem: HiddenStemMode.MonthlySegments,
                TenGodLabels: TenGodLabelMode.Standard,
                LuckDirection: LuckDirectionMode.GenderYearStem,
                LuckStart: LuckStartMode.ThreeDaysOneYear,
                Strength: StrengthMode.Comprehensive,
                Structure: StructureMode.TransparencyFirst,
                Shinsatsu: ShinsatsuMode.Standard,
                VoidDisplay: VoidDisplayMode.Kuubou
            )
        ),
        new(
            RuleSetId: "USER_DEFINED",
            DisplayName: "ユーザー定義",
            Category: "custom",
            Editable: true,
            Description: "鑑定士が流派ルール設定画面で組み立てる独自プロファイル。初期値は標準と同じ。",
            Profile: new CalculationProfile(
                RuleSetId: "USER_DEFINED",
                DisplayName: "ユーザー定義",
                YearBoundary: YearBoundaryMode.Risshun,
                DayBoundary: DayBoundaryMode.Midnight,
                TimeAdjustment: TimeAdjustmentMode.None,
                HiddenStem: HiddenStemMode.MonthlySegments,
                TenGodLabels: TenGodLabelMode.Standard,
                LuckDirection: LuckDirectionMode.GenderYearStem,
                LuckStart: LuckStartMode.ThreeDaysOneYear,
                Strength: StrengthMode.Comprehensive,
                Structure: StructureMode.TransparencyFirst,
                Shinsatsu: ShinsatsuMode.Standard,
                VoidDisplay: VoidDisplayMode.Kuubou
            )
        )
    ];
}
