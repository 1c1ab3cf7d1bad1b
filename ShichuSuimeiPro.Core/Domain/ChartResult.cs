/*
 * An immutable record gathers every computed part of a chart, so consumers read one value instead
 * of calling each calculator. Beyond its positional properties, it adds three derived views: an
 * ordered pillar sequence, a day-stem shortcut and an annual base year that can be set with an
 * initializer.
 */

namespace ShichuSuimeiPro.Core.Domain;

public sealed record ChartResult(
    BirthProfile Input,
    CalculationProfile Profile,
    DateTime EffectiveBirthDateTime,
    string TimeAdjustmentNote,
    PillarDetail YearPillar,
    PillarDetail MonthPillar,
    PillarDetail DayPillar,
    PillarDetail? HourPillar,
    string VoidBranches,
    IReadOnlyList<RelationHit> Relations,
    IReadOnlyList<ShinsatsuHit> Shinsatsu,
    IReadOnlyDictionary<string, double> ElementScores,
    StrengthAssessment Strength,
    StructureAssessment Structure,
    YojinAssessment Yojin,
    AuxiliaryPillars Auxiliary,
    IReadOnlyList<NayinEntry> PillarNayin,
    LuckDirection LuckDirection,
    double? LuckStartAgeYears,
    string LuckStartNote,
    IReadOnlyList<LuckCycleRow> LuckCycles,
    IReadOnlyList<AnnualFortuneRow> AnnualFortunes,
    IReadOnlyList<string> Warnings,
    string MasterVersion,
    FortuneInteractionTimeline FortuneInteractions,
    KaiunGuide Kaiun,
    ClimateBalance Climate,
    RokushinResult Rokushin,
    TenGodBalance TenGodBalance,
    HealthBalance Health,
    SeasonalForces SeasonalForces,
    VoidApplication VoidApplication,
    LifeStages LifeStages,
    YojinSupplement YojinSupplement,
    VoidFortuneGuide VoidFortuneGuide)
{
    /// <summary>
    /// Backing field for AnnualBaseYear; zero, the int default, marks it as unset.
    /// </summary>
    private readonly int _annualBaseYear;

    /// <summary>
    /// An iterator, so the sequence is rebuilt on every enumeration and always runs year, month,
    /// day, then hour.
    /// </summary>
    public IEnumerable<PillarDetail> Pillars
    {
        get
        {
            yield return YearPillar;
            yield return MonthPillar;
            yield return DayPillar;
            // A chart without an hour pillar yields three items rather than four.
            if (HourPillar is not null)
            {
                yield return HourPillar;
            }
        }
    }

    public string DayStem => DayPillar.Pillar.Stem;

    /// <summary>
    /// 年運表の起点年。未指定 (0) の場合は <see cref="DateTime.Now"/> の年を用いる。
    /// </summary>
    public int AnnualBaseYear
    {
        // The fallback is read again on each access, so an unset value follows the clock rather
        // than being fixed when the record is built.
        get => _annualBaseYear != 0 ? _annualBaseYear : DateTime.Now.Year;
        init => _annualBaseYear = value;
    }
}
