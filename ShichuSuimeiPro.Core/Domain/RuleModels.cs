/*
 * Selectable chart rules held in one immutable record, each rule an enum choice. Variants come
 * from copying a profile with a with-expression.
 */
namespace ShichuSuimeiPro.Core.Domain;

public sealed record CalculationProfile(
    string RuleSetId,
    string DisplayName,
    YearBoundaryMode YearBoundary = YearBoundaryMode.Risshun,
    DayBoundaryMode DayBoundary = DayBoundaryMode.Midnight,
    TimeAdjustmentMode TimeAdjustment = TimeAdjustmentMode.None,
    HiddenStemMode HiddenStem = HiddenStemMode.MonthlySegments,
    TenGodLabelMode TenGodLabels = TenGodLabelMode.Standard,
    LuckDirectionMode LuckDirection = LuckDirectionMode.GenderYearStem,
    LuckStartMode LuckStart = LuckStartMode.ThreeDaysOneYear,
    StrengthMode Strength = StrengthMode.Comprehensive,
    StructureMode Structure = StructureMode.TransparencyFirst,
    ShinsatsuMode Shinsatsu = ShinsatsuMode.Standard,
    VoidDisplayMode VoidDisplay = VoidDisplayMode.Kuubou)
{
    /// <summary>
    /// Only the id and display name are set, so every rule keeps its constructor default: Risshun
    /// year boundary, midnight day boundary, no time adjustment, and Kuubou void display.
    /// </summary>
    public static CalculationProfile Standard { get; } = new(
        RuleSetId: "STANDARD_JP",
        DisplayName: "標準（日本通俗式）");

    /// <summary>
    /// Tenchusatsu selects the first label. Any other value, Kuubou included, gives the second.
    /// </summary>
    public string VoidLabel => VoidDisplay == VoidDisplayMode.Tenchusatsu ? "天中殺" : "空亡";
}

public enum YearBoundaryMode { Risshun, WinterSolstice, CalendarYear }
public enum DayBoundaryMode { Midnight, LateZiNextDay, ZiSplit }
public enum TimeAdjustmentMode { None, LongitudeOnly, TrueSolarTime }
public enum HiddenStemMode { MonthlySegments, MainOnly }
public enum TenGodLabelMode { Standard, Classic }
public enum LuckDirectionMode { GenderYearStem, GenderDayStem }
/// <summary>
/// This enum is a computed direction, not a rule setting. Unknown is the zero value, so an unset
/// field of this type reads as Unknown.
/// </summary>
public enum LuckDirection { Unknown, Forward, Backward }
public enum LuckStartMode { ThreeDaysOneYear, RoundToYear }
public enum StrengthMode { Comprehensive, MonthFocused }
public enum StructureMode { TransparencyFirst, PrincipalFirst }
public enum ShinsatsuMode { None, Standard, Extended }
public enum VoidDisplayMode { Kuubou, Tenchusatsu }
