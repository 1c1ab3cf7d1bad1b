/*
 * Turns a birth profile and a set of school options into a full four-pillar chart and its fortune
 * tables. Calculate first shifts the birth time by longitude and, optionally, the equation of
 * time. That corrected instant then drives every later step: year basis, solar-term lookup, day
 * and hour dates, boundary warnings and luck start. The solar-term provider is the only shared
 * state, and all term boundaries and Risshun lookups go through it. The public helpers
 * BuildAnnualFortuneRange and BuildMonthlyFortunes rebuild tables later from a finished
 * ChartResult, reusing its day stem, void branches and labels.
 */
using FortuneKit.Domain;
using ShichuSuimeiPro.Core.Domain;

namespace ShichuSuimeiPro.Core.Services;

public sealed class ShichuCalculationEngine : IShichuCalculationEngine
{
    /// <summary>
    /// Source of every solar-term boundary, Risshun and approximate winter solstice. All pillar
    /// boundaries depend on it.
    /// </summary>
    private readonly ISolarTermProvider _solarTerms;
    /// <summary>
    /// Reference meridian for the longitude offset. It is also the fallback longitude, which gives
    /// a zero offset. JST (UTC+9) is defined on this meridian.
    /// </summary>
    private const double StandardMeridianDegrees = 135.0;

    public ShichuCalculationEngine(ISolarTermProvider solarTerms)
    {
        _solarTerms = solarTerms;
    }

    /// <summary>
    /// Order matters: the corrected time must exist before the year, month, day and hour are
    /// resolved. The warnings list is shared by all helpers and collects messages in call order.
    /// </summary>
    public ChartResult Calculate(BirthProfile profile, CalculationProfile calc, int? baseYear = null)
    {
        var warnings = new List<string>();
        var (effective, timeNote) = ApplyTimeAdjustment(profile, calc, warnings);
        var yearBasis = ResolveYearBasis(effective, calc, warnings);

        var yearPillar = YearPillar(yearBasis);
        // previous is the last term starting at or before the corrected time and sets the month
        // branch. next is only used for forward luck start.
        var previous = _solarTerms.FindPreviousOrEqual(effective);
        var next = _solarTerms.FindNext(effective);
        // The month stem always comes from the Risshun-based solar year, not from yearBasis. So
        // the WinterSolstice and CalendarYear modes change only the year pillar, never the month
        // stem.
        var solarYearStem = YearPillar(SolarYearOf(effective)).Stem;
        var monthStem = Sexagenary.MonthStem(solarYearStem, previous.SolarMonthIndex + 1);
        var monthPillar = new Pillar(Sexagenary.PillarIndex(monthStem, previous.MonthBranch), monthStem, previous.MonthBranch);

        var (dayDate, ziDate) = ResolveDayDates(profile, effective, calc, warnings);
        var dayPillar = DayPillar(dayDate);

        Pillar? hourPillar = null;
        if (profile.BirthTime is { } hourTime)
        {
            // The hour branch comes from the corrected time. Its stem comes from ziDate's day
            // stem, which under ZiSplit is the next day while the day pillar stays on the current
            // day.
            var hi = HourBranchIndex(TimeOnly.FromDateTime(effective));
            var stem = Sexagenary.HourStem(DayPillar(ziDate).Stem, hi);
            var branch = Sexagenary.Branches[hi];
            hourPillar = new Pillar(Sexagenary.PillarIndex(stem, branch), stem, branch);
        }
        else
        {
            // Without a birth time, ApplyTimeAdjustment used noon uncorrected, so term and year
            // boundaries were judged at 12:00 local.
            warnings.Add("出生時刻未入力のため、時柱は未計算です。節入り判定は正午を参考にしています。");
        }
        AddBoundaryWarnings(profile, effective, calc, previous, next, warnings);

        // Clamped at zero, so a term starting later on the birth day still counts as day 0. The
        // same count weights the hidden stems of all four branches.
        var daysAfterSetsu = Math.Max(0, (effective.Date - previous.StartJst.Date).Days);
        var voidBranches = Sexagenary.VoidBranches(dayPillar.Index);
        var yearDetail = BuildDetail("年柱", yearPillar, dayPillar.Stem, daysAfterSetsu, calc, voidBranches, isDay: false);
        var monthDetail = BuildDetail("月柱", monthPillar, dayPillar.Stem, daysAfterSetsu, calc, voidBranches, isDay: false);
        var dayDetail = BuildDetail("日柱", dayPillar, dayPillar.Stem, daysAfterSetsu, calc, voidBranches, isDay: true);
        var hourDetail = hourPillar is null ? null : BuildDetail("時柱", hourPillar, dayPillar.Stem, daysAfterSetsu, calc, voidBranches, isDay: false);

        // Fixed order year, month, day, hour, with Japanese position labels. Later steps filter on
        // "日柱", so the labels act as keys.
        var pillarTuples = new List<(string position, string stem, string branch)>
        {
            ("年柱", yearPillar.Stem, yearPillar.Branch),
            ("月柱", monthPillar.Stem, monthPillar.Branch),
            ("日柱", dayPillar.Stem, dayPillar.Branch),
        };
        if (hourPillar is not null)
        {
            pillarTuples.Add(("時柱", hourPillar.Stem, hourPillar.Branch));
        }

        var relations = StemBranchRelations.Detect(pillarTuples);
        var shinsatsuStar = ShinsatsuCatalog.Detect(
            dayPillar.Stem, dayPillar.Kanji, monthPillar.Branch,
            pillarTuples.Select(p => (p.position, p.branch)).ToArray(),
            yearPillar.Branch, dayPillar.Branch, calc.Shinsatsu);
        // Local helper adds a star for each pillar whose visible stem equals the stem returned for
        // the month branch. A null stem means that branch has no such star, and several matching
        // pillars give several hits.
        if (calc.Shinsatsu != ShinsatsuMode.None)
        {
            void AddMajorStar(string? stem, string name, string meaning)
            {
                if (stem is null)
                {
                    return;
                }
                var hits = pillarTuples.Where(p => p.stem == stem)
                    .Select(p => new ShinsatsuHit(name, p.position, "月支" + monthPillar.Branch, meaning)).ToArray();
                if (hits.Length > 0)
                {
                    // Concat builds a new array rather than mutating, so the two calls each extend
                    // the result in turn.
                    shinsatsuStar = shinsatsuStar.Concat(hits).ToArray();
                }
            }
            AddMajorStar(ShinsatsuCatalog.TentokuStem(monthPillar.Branch), "天徳貴人", "災いを和らげる徳の吉神");
            AddMajorStar(ShinsatsuCatalog.GetsutokuStem(monthPillar.Branch), "月徳貴人", "徳によって守られる吉神");
        }

        var elementScores = BuildElementScores(pillarTuples);
        var tenGodGroupCounts = BuildTenGodGroupCounts(dayPillar.Stem, pillarTuples);
        var strength = StrengthAnalyzer.Assess(dayPillar.Stem, monthPillar.Branch, pillarTuples, calc.Strength);
        var otherStems = pillarTuples.Where(p => p.position != "日柱").Select(p => p.stem).ToArray();
        var structure = StructureAnalyzer.Assess(dayPillar.Stem, monthPillar.Branch, Sexagenary.HiddenStems(monthPillar.Branch), otherStems, strength, tenGodGroupCounts, calc.Structure, calc.TenGodLabels);
        var yojin = YojinAnalyzer.Assess(dayPillar.Stem, monthPillar.Branch, strength, tenGodGroupCounts, elementScores, structure);
        var supplement = YojinAnalyzer.AssessSupplement(elementScores);
        var auxiliary = AuxiliaryStars.Compute(solarYearStem, monthPillar, dayPillar, hourPillar);
        var nayin = AuxiliaryStars.PillarNayin(yearPillar, monthPillar, dayPillar, hourPillar);

        var (direction, startAge, startDescription) = ResolveLuckStart(profile, calc, yearPillar, dayPillar, effective, previous, next);
        var luckCycles = BuildLuckCycles(direction, startAge, monthPillar, dayPillar.Stem, profile.BirthDate.Year, voidBranches, calc);
        // Without baseYear, the current solar year is taken from the machine's local clock via
        // DateTime.Now.
        var annualBase = baseYear ?? SolarYearOf(DateOnly.FromDateTime(DateTime.Now));
        var annuals = BuildAnnualFortunes(annualBase, profile.BirthDate.Year, dayPillar, voidBranches, calc);

        var interactions = FortuneInteractionAnalyzer.Build(pillarTuples, luckCycles, annuals, yojin);
        var kaiun = KaiunGuideAnalyzer.Build(yojin);
        var climate = ClimateAnalyzer.Build(monthPillar.Branch, pillarTuples.Select(p => p.branch).ToArray(), elementScores);
        var rokushin = PersonAnalysis.BuildRokushin(dayPillar.Stem, profile.Gender, yearDetail, monthDetail, dayDetail, hourDetail);
        var balance = PersonAnalysis.BuildTenGodBalance(tenGodGroupCounts);
        var health = PersonAnalysis.BuildHealth(elementScores);
        var pillarDetails = new List<PillarDetail> { yearDetail, monthDetail, dayDetail };
        if (hourDetail is not null)
        {
            pillarDetails.Add(hourDetail);
        }
        var seasonal = SeasonalStageAnalysis.BuildSeasonalForces(monthPillar.Branch);
        var voidApp = SeasonalStageAnalysis.BuildVoidApplication(pillarDetails, relations, calc.VoidLabel);
        var lifeStages = SeasonalStageAnalysis.BuildLifeStages(yearDetail, monthDetail, dayDetail, hourDetail);
        // annuals cover base−1 to base+8, so the filter and Take(2) keep the base year and the
        // year after it.
        var voidGuide = SeasonalStageAnalysis.BuildVoidFortuneGuide(voidBranches, calc.VoidLabel, luckCycles, annuals.Where(a => a.Year >= annualBase).Take(2).ToList());

        return new ChartResult(
            profile, calc, effective, timeNote, yearDetail, monthDetail, dayDetail, hourDetail, voidBranches,
            relations, shinsatsuStar, elementScores, strength, structure, yojin, auxiliary, nayin,
            direction, startAge, startDescription, luckCycles, annuals, warnings,
            _solarTerms.MasterVersion, interactions, kaiun, climate, rokushin, balance, health,
            seasonal, voidApp, lifeStages, supplement, voidGuide)
        { AnnualBaseYear = annualBase };
    }

    /// <summary>fromYearから数えてyears年分（1〜120年）の年運一覧を作る。</summary>
    public IReadOnlyList<AnnualFortuneRow> BuildAnnualFortuneRange(ChartResult chart, int fromYear, int years)
    {
        // Row count is clamped, for example years 0 gives one row and 500 gives 120 rows.
        var count = Math.Clamp(years, 1, 120);
        var rows = new List<AnnualFortuneRow>(count);
        var dayStem = chart.DayPillar.Pillar.Stem;
        for (var k = 0; k < count; k++)
        {
            var year = fromYear + k;
            // Same cycle formula as YearPillar, using the calendar year with no Risshun split.
            var pillar = Sexagenary.PillarFromIndex(Sexagenary.Mod(year - 4, 60) + 1);
            var god = Sexagenary.ApplyTenGodLabel(chart.Profile.TenGodLabels, Sexagenary.TenGod(dayStem, pillar.Stem));
            var stage = Sexagenary.TwelveStage(dayStem, pillar.Branch);
            var isVoid = Sexagenary.IsVoidBranch(chart.VoidBranches, pillar.Branch);
            var notes = new List<string>();
            if (isVoid) { notes.Add(chart.Profile.VoidLabel + "年"); }
            // The branch six places away on the 12-cycle is the clashing one. For example, day
            // branch index 2 matches year branch index 8, and index 9 matches (9+6)%12 = 3.
            if (Sexagenary.BranchIndex(pillar.Branch) == (Sexagenary.BranchIndex(chart.DayPillar.Pillar.Branch) + 6) % 12)
            {
                notes.Add("日支と冲");
            }
            // Age is the calendar-year difference, floored at 0 for years before birth. Notes are
            // joined with "／".
            rows.Add(new AnnualFortuneRow(year, Math.Max(0, year - chart.Input.BirthDate.Year), pillar, god, stage, isVoid, string.Join("／", notes)));
        }
        return rows;
    }

    /// <summary>指定年に節入りする節ごとの月運一覧。節月の干支を月柱として扱う。</summary>
    public IReadOnlyList<MonthlyFortuneRow> BuildMonthlyFortunes(ChartResult chart, int year)
    {
        // The window runs to late February of the next year, then is sorted and capped at 14
        // entries. Only terms starting within the year itself become rows, at most 12.
        var terms = _solarTerms.Terms
            .Where(t => t.StartJst >= new DateTime(year, 1, 1) && t.StartJst < new DateTime(year + 1, 2, 28))
            .OrderBy(t => t.StartJst)
            .Take(14)
            .ToList();
        var rows = new List<MonthlyFortuneRow>(12);
        foreach (var term in terms.Where(t => t.StartJst.Year == year).Take(12))
        {
            // A term with SolarMonthIndex 11 starting in calendar year Y belongs to the solar year
            // that began at Y−1's Risshun. Its month stem is therefore derived from
            // YearPillar(Y−1).
            var solarYear = term.SolarMonthIndex == 11 ? term.StartJst.Year - 1 : term.StartJst.Year;
            var monthStem = Sexagenary.MonthStem(YearPillar(solarYear).Stem, term.SolarMonthIndex + 1);
            var monthPillar = new Pillar(Sexagenary.PillarIndex(monthStem, term.MonthBranch), monthStem, term.MonthBranch);
            var god = Sexagenary.ApplyTenGodLabel(chart.Profile.TenGodLabels, Sexagenary.TenGod(chart.DayStem, monthStem));
            var note = Sexagenary.IsVoidBranch(chart.VoidBranches, term.MonthBranch) ? chart.Profile.VoidLabel + "該当月" : "";
            // The month number shown is 1-based, and the label is the term name followed by "〜" to
            // mark its start.
            rows.Add(new MonthlyFortuneRow(term.StartJst.Year, term.SolarMonthIndex + 1, term.TermName + "〜", term.StartJst, monthPillar, god, note));
        }
        return rows;
    }

    public Pillar DayPillarFor(DateOnly date) => DayPillar(date);

    /// <summary>
    /// この年の立春（年の巡りが切り替わる瞬間）の日付。年運の入力欄を自動更新する境界に使う。
    /// </summary>
    public DateOnly YearSwitchDate(int year)
    {
        // If the provider has no Risshun for the year, it throws InvalidOperationException. A
        // fixed 4 February of that year is used instead.
        try
        {
            return DateOnly.FromDateTime(_solarTerms.FindRisshun(year).StartJst);
        }
        catch (InvalidOperationException)
        {
            return new DateOnly(year, 2, 4);
        }
    }

    /// <summary>日付が属する四柱推命の年（立春切替）。</summary>
    public int SolarYearOf(DateOnly date) =>
        date < YearSwitchDate(date.Year) ? date.Year - 1 : date.Year;

    /// <summary>
    /// This overload compares the exact instant against Risshun. If the provider cannot supply
    /// Risshun, it falls back to the date-based overload and its fixed-date default.
    /// </summary>
    private int SolarYearOf(DateTime jst)
    {
        try
        {
            var risshun = _solarTerms.FindRisshun(jst.Year).StartJst;
            return jst < risshun ? jst.Year - 1 : jst.Year;
        }
        catch (InvalidOperationException)
        {
            return SolarYearOf(DateOnly.FromDateTime(jst));
        }
    }

    /// <summary>
    /// Maps any year into index 1–60, rising by one per year and wrapping after 60. For example,
    /// year 64 gives Mod(60,60)+1 = 1 and year 65 gives 2.
    /// </summary>
    public static Pillar YearPillar(int year) => Sexagenary.PillarFromIndex(Sexagenary.Mod(year - 4, 60) + 1);

    /// <summary>
    /// Day index follows the Julian Day Number modulo 60 with a fixed offset. Consecutive dates
    /// therefore step the index by one, wrapping 60→1.
    /// </summary>
    public static Pillar DayPillar(DateOnly date)
    {
        var jdn = JulianDayNumber(date);
        return Sexagenary.PillarFromIndex(Sexagenary.Mod(jdn + 49, 60) + 1);
    }

    /// <summary>出生時刻から時柱の十二支インデックス（0=子…11=亥）。</summary>
    public static int HourBranchIndex(TimeOnly time)
    {
        // Seconds are included, so 00:59:59 stays just below the 01:00 boundary.
        var fractionalHours = time.Hour + time.Minute / 60.0 + time.Second / 3600.0;
        // Branches are two hours wide and begin at odd hours. For example, 23:30 gives
        // floor(24.5/2) = 12, and %12 = 0. 01:00 gives 1, and 22:59 gives floor(11.99) = 11.
        return (int)Math.Floor((fractionalHours + 1) / 2) % 12;
    }

    private (DateTime Effective, string Note) ApplyTimeAdjustment(BirthProfile profile, CalculationProfile calc, List<string> warnings)
    {
        // Noon stands in for a missing time, and such profiles are returned uncorrected below.
        var time = profile.BirthTime ?? new TimeOnly(12, 0);
        var local = profile.BirthDate.ToDateTime(time);
        if (calc.TimeAdjustment == TimeAdjustmentMode.None || profile.BirthTime is null)
        {
            return (local, calc.TimeAdjustment == TimeAdjustmentMode.None ? "JST（補正なし）" : "JST（時刻未入力のため補正なし）");
        }

        var resolved = BirthPlaces.ResolveLongitude(profile.BirthPlace);
        // An explicit longitude wins over the place lookup. If neither is available, 135° gives a
        // zero longitude offset.
        var longitude = profile.LongitudeDegrees ?? resolved ?? StandardMeridianDegrees;
        if (profile.LongitudeDegrees is null && resolved is not null)
        {
            warnings.Add($"出生地「{BirthPlaces.ResolveName(profile.BirthPlace)}」を経度{longitude:0.0}°として真太陽時補正しました。");
        }
        // Four minutes per degree, so 139.7° gives (4.7)×4 = +18.8 minutes. A longitude west of
        // 135° moves the time earlier.
        var longitudeMinutes = (longitude - StandardMeridianDegrees) * 4.0;
        // The equation of time is added only in TrueSolarTime mode. Other non-None modes apply the
        // longitude offset alone.
        var equationOfTime = calc.TimeAdjustment == TimeAdjustmentMode.TrueSolarTime ? EquationOfTimeMinutes(local.DayOfYear) : 0;
        var totalMinutes = longitudeMinutes + equationOfTime;
        // Corrections can cross midnight, moving the effective date and therefore the day pillar
        // and term lookups.
        var effective = local.AddMinutes(totalMinutes);
        if (profile.LongitudeDegrees is null && resolved is null)
        {
            warnings.Add("出生地の経度が特定できないため、東経135度（明石）として補正しています。");
        }
        var note = calc.TimeAdjustment == TimeAdjustmentMode.TrueSolarTime
            ? $"真太陽時補正 {totalMinutes:+0.0;-0.0}分（経度{longitudeMinutes:+0.0;-0.0}分・均時差{equationOfTime:+0.0;-0.0}分）"
            : $"経度補正 {longitudeMinutes:+0.0;-0.0}分";
        return (effective, note);
    }

    /// <summary>通日から均時差（分）を近似式で求める。</summary>
    private static double EquationOfTimeMinutes(int dayOfYear)
    {
        // The angle is zero at day 81. There the result is 9.87·0 − 7.53·1 − 0 = −7.53 minutes.
        var radians = 2 * Math.PI * (dayOfYear - 81) / 364.0;
        return 9.87 * Math.Sin(2 * radians) - 7.53 * Math.Cos(radians) - 1.5 * Math.Sin(radians);
    }

    /// <summary>年柱の基準となる年を年境界モード（立春・冬至・暦年）に従って決める。</summary>
    private int ResolveYearBasis(DateTime effective, CalculationProfile calc, List<string> warnings)
    {
        switch (calc.YearBoundary)
        {
            case YearBoundaryMode.WinterSolstice:
                warnings.Add("冬至基準（研究比較用）です。冬至時刻は大雪と小寒の中点による近似のため、境界±1日は要確認です。");
                var previousSolstice = _solarTerms.ApproximateWinterSolstice(effective.Year - 1);
                var currentSolstice = _solarTerms.ApproximateWinterSolstice(effective.Year);
                // Before last year's solstice the instant belongs to the previous year. On or
                // after this year's solstice it already counts as next year.
                if (effective < previousSolstice) { return effective.Year - 1; }
                if (effective >= currentSolstice) { return effective.Year + 1; }
                return effective.Year;
            case YearBoundaryMode.CalendarYear:
                warnings.Add("暦年基準（1月1日切替）の比較用設定です。標準の立春基準とは年柱が変わる場合があります。");
                return effective.Year;
            default:
                // Unlike YearSwitchDate, no fallback applies here, so a missing Risshun propagates
                // as an exception to the caller.
                var risshun = _solarTerms.FindRisshun(effective.Year);
                return effective < risshun.StartJst ? effective.Year - 1 : effective.Year;
        }
    }

    /// <summary>
    /// 日柱の日付と、時干の算出に使う日付を判定する。23時以降（夜子の刻）の扱いを日付切替モードで分岐する
    ///（四柱推命・命理学派の相違の大きい箇所）。
    /// </summary>
    private static (DateOnly DayPillarDate, DateOnly ZiReferenceDate) ResolveDayDates(
        BirthProfile profile, DateTime effective, CalculationProfile calc, List<string> warnings)
    {
        var date = DateOnly.FromDateTime(effective);
        // Only an entered time at 23:00 or later in corrected time reaches the mode switch. A
        // 22:50 entry corrected by +18.8 minutes qualifies.
        if (profile.BirthTime is null || effective.Hour < 23)
        {
            return (date, date);
        }

        switch (calc.DayBoundary)
        {
            case DayBoundaryMode.LateZiNextDay:
                warnings.Add("23時以降のため、日柱を翌日として計算しました（日替わり23時の流派設定）。");
                // Both the day pillar and the hour-stem day move forward.
                return (date.AddDays(1), date.AddDays(1));
            case DayBoundaryMode.ZiSplit:
                warnings.Add("夜子時のため、日柱は当日のまま時柱のみ翌日干で計算しました（夜子時の流派設定）。");
                // The day pillar stays on the current date, while the hour stem uses the next
                // day's stem.
                return (date, date.AddDays(1));
            default:
                return (date, date);
        }
    }

    private static PillarDetail BuildDetail(string position, Pillar pillar, string dayStem, int daysAfterSetsu, CalculationProfile calc, string voidBranches, bool isDay)
    {
        var hidden = Sexagenary.HiddenStems(pillar.Branch);
        // MainOnly always picks the main hidden stem. Otherwise the hidden stem is chosen by how
        // many days have passed since the month term.
        var weighted = calc.HiddenStem == HiddenStemMode.MainOnly
            ? Sexagenary.MainHiddenStem(pillar.Branch)
            : Sexagenary.HiddenStemByDays(pillar.Branch, daysAfterSetsu);
        // The day pillar gets no ten-god for its visible stem, since that stem is the reference
        // itself. Its hidden stem still gets one.
        var god = isDay ? null : Sexagenary.ApplyTenGodLabel(calc.TenGodLabels, Sexagenary.TenGod(dayStem, pillar.Stem));
        var weightedGod = Sexagenary.ApplyTenGodLabel(calc.TenGodLabels, Sexagenary.TenGod(dayStem, weighted));
        var stage = Sexagenary.TwelveStage(dayStem, pillar.Branch);
        // The void flag is never set on the day pillar, because the void branches are derived from
        // it.
        return new PillarDetail(position, pillar, hidden, weighted, god, weightedGod, stage, !isDay && Sexagenary.IsVoidBranch(voidBranches, pillar.Branch));
    }

    private static IReadOnlyDictionary<string, double> BuildElementScores(IReadOnlyList<(string position, string stem, string branch)> pillars)
    {
        // Every element starts at zero, so elements absent from the chart still appear with 0.
        var dictionary = Sexagenary.Elements.ToDictionary(e => e, _ => 0d, StringComparer.Ordinal);
        foreach (var (_, stem, branch) in pillars)
        {
            dictionary[Sexagenary.StemElement(stem)] += 1.0;
            foreach (var hidden in Sexagenary.HiddenStems(branch))
            {
                // Visible stems add 1.0, main hidden stems ("本気") add 1.0 and other hidden stems
                // add 0.5. A branch with three hidden stems plus its visible stem therefore adds
                // 1+1+0.5+0.5 = 3.
                dictionary[Sexagenary.StemElement(hidden.Stem)] += hidden.Kind == "本気" ? 1.0 : 0.5;
            }
        }
        return dictionary;
    }

    private static Dictionary<string, int> BuildTenGodGroupCounts(string dayStem, IReadOnlyList<(string position, string stem, string branch)> pillars)
    {
        // All five groups are preset to zero, so absent groups still appear in the result.
        var counts = new Dictionary<string, int>(StringComparer.Ordinal) { ["比劫"] = 0, ["食傷"] = 0, ["財"] = 0, ["官殺"] = 0, ["印"] = 0 };
        foreach (var (position, stem, branch) in pillars)
        {
            // The day stem is skipped as the reference point, but the day branch's main hidden
            // stem is counted. Four pillars give 3+4 = 7 counts, and three pillars give 2+3 = 5.
            if (position != "日柱")
            {
                counts[Sexagenary.TenGodGroup(Sexagenary.TenGod(dayStem, stem))]++;
            }
            counts[Sexagenary.TenGodGroup(Sexagenary.TenGod(dayStem, Sexagenary.MainHiddenStem(branch)))]++;
        }
        return counts;
    }

    /// <summary>大運の順逆と起運年齢を求める（3日=1年）。</summary>
    private (LuckDirection Direction, double? StartAge, string Description) ResolveLuckStart(
        BirthProfile profile, CalculationProfile calc, Pillar yearPillar, Pillar dayPillar, DateTime effective, SetsuTerm previousTerm, SetsuTerm nextTerm)
    {
        // An unset gender value leaves the direction unknown. BuildLuckCycles then returns no
        // rows.
        if (profile.Gender == default(Gender))
        {
            return (LuckDirection.Unknown, null, "性別未指定のため大運の順逆は未確定です。");
        }

        var isYang = Sexagenary.IsYangStem(calc.LuckDirection == LuckDirectionMode.GenderDayStem ? dayPillar.Stem : yearPillar.Stem);
        // Forward for a male with a yang stem or a female with a yin stem. Every other combination
        // runs backward.
        var forward = (profile.Gender == Gender.Male && isYang) || (profile.Gender == Gender.Female && !isYang);
        // Three days of distance to the relevant term count as one year. For example, 45 days
        // gives 15.0.
        var rawAge = Math.Abs(((forward ? nextTerm : previousTerm).StartJst - effective).TotalDays) / 3.0;
        double startAge;
        string description;
        if (calc.LuckStart == LuckStartMode.RoundToYear)
        {
            // Rounded half away from zero with a floor of 1. For example, 1.2 days gives 0.4,
            // which rounds to 0 and is raised to 1.
            startAge = Math.Max(1.0, Math.Round(rawAge, MidpointRounding.AwayFromZero));
            description = $"起運 {startAge:0}歳（整数年丸め・{(forward ? "順行" : "逆行")}）";
        }
        else
        {
            startAge = Math.Round(rawAge, 2, MidpointRounding.AwayFromZero);
            var months = LuckCycleCalendar.StartMonths(startAge);
            // Months from LuckCycleCalendar are split into years and a remainder. For example, 182
            // months shows as 15 years 2 months.
            description = $"起運 {months / 12}歳{months % 12}か月（3日=1年・{(forward ? "順行" : "逆行")}）";
        }
        return (forward ? LuckDirection.Forward : LuckDirection.Backward, startAge, description);
    }

    private static IReadOnlyList<LuckCycleRow> BuildLuckCycles(LuckDirection direction, double? startAge, Pillar monthPillar, string dayStem, int birthYear, string voidBranches, CalculationProfile calc)
    {
        if (direction == LuckDirection.Unknown || startAge is null)
        {
            return Array.Empty<LuckCycleRow>();
        }

        var rows = new List<LuckCycleRow>();
        var step = direction == LuckDirection.Forward ? 1 : -1;
        var startYears = LuckCycleCalendar.StartMonths(startAge.Value) / 12;
        for (var k = 0; k < 10; k++)
        {
            // Steps from the month pillar, with the first row one step away. Mod keeps the index
            // in 1–60: month index 60 forward gives Mod(60,60)+1 = 1, and index 1 backward gives
            // Mod(−1,60)+1 = 60.
            var pillar = Sexagenary.PillarFromIndex(Sexagenary.Mod(monthPillar.Index - 1 + step * (k + 1), 60) + 1);
            // Only whole years of the start age are used, and each later row starts ten years on.
            // Ten rows cover about a century.
            var fromAge = startYears + k * 10;
            var god = Sexagenary.ApplyTenGodLabel(calc.TenGodLabels, Sexagenary.TenGod(dayStem, pillar.Stem));
            var stage = Sexagenary.TwelveStage(dayStem, pillar.Branch);
            var note = Sexagenary.IsVoidBranch(voidBranches, pillar.Branch) ? calc.VoidLabel + "運" : "";
            // The calendar start year adds the age to the calendar birth year, with no Risshun
            // adjustment.
            rows.Add(new LuckCycleRow(fromAge, fromAge + 9, birthYear + fromAge, pillar, god, stage, note));
        }
        return rows;
    }

    private static IReadOnlyList<AnnualFortuneRow> BuildAnnualFortunes(int baseYear, int birthYear, Pillar dayPillar, string voidBranches, CalculationProfile calc)
    {
        var rows = new List<AnnualFortuneRow>();
        // Ten rows, from the year before the base year to eight years after it.
        for (var year = baseYear - 1; year <= baseYear + 8; year++)
        {
            var pillar = YearPillar(year);
            var god = Sexagenary.ApplyTenGodLabel(calc.TenGodLabels, Sexagenary.TenGod(dayPillar.Stem, pillar.Stem));
            var stage = Sexagenary.TwelveStage(dayPillar.Stem, pillar.Branch);
            var isVoid = Sexagenary.IsVoidBranch(voidBranches, pillar.Branch);
            var notes = new List<string>();
            if (isVoid) { notes.Add(calc.VoidLabel + "年"); }
            if (Sexagenary.BranchIndex(pillar.Branch) == (Sexagenary.BranchIndex(dayPillar.Branch) + 6) % 12)
            {
                notes.Add("日支と冲");
            }
            // Notes here are joined with "・".
            rows.Add(new AnnualFortuneRow(year, Math.Max(0, year - birthYear), pillar, god, stage, isVoid, string.Join("・", notes)));
        }
        return rows;
    }

    private static void AddBoundaryWarnings(BirthProfile profile, DateTime effective, CalculationProfile calc, SetsuTerm previousTerm, SetsuTerm nextTerm, List<string> warnings)
    {
        // Checks the distance from the previous and to the next term's start, taken from the
        // corrected time.
        var nearTerm = Math.Abs((effective - previousTerm.StartJst).TotalDays) <= 1.0 ? previousTerm
            : (nextTerm.StartJst - effective).TotalDays <= 1.0 ? nextTerm : null;
        if (nearTerm is not null)
        {
            warnings.Add("節入り（" + nearTerm.TermName + "）境界の±1日以内です。出生時刻と万年暦の確認を推奨します。");
        }
        if (profile.BirthTime is null)
        {
            return;
        }

        // Seconds are dropped, so the distance is measured in whole minutes.
        var minutes = effective.Hour * 60 + effective.Minute;
        var nearest = Enumerable.Range(0, 12)
            .Select(i => i * 120 + 60)
            .Min(boundary =>
            {
                var diff = Math.Abs(minutes - boundary);
                // Distance is circular across midnight. For 00:45, the distance to 60 is 15, which
                // triggers a warning. For 23:50 (1430), the distance to 1380 is 50, and to 60 it
                // is min(1370, 70) = 70.
                return Math.Min(diff, 1440 - diff);
            });
        if (nearest <= 20)
        {
            warnings.Add("時辰境界の±20分以内です。真太陽時・出生地の経度確認を推奨します。");
        }
    }

    private static int JulianDayNumber(DateOnly date)
    {
        // Uses the standard Gregorian-to-JDN conversion with integer division. adjust is 1 only
        // for January and February, so month 1 becomes month 10 of a year starting in March. March
        // gives adjust 0 and month 0, which puts any leap day at the end of the counted year.
        var adjust = (14 - date.Month) / 12;
        var year = date.Year + 4800 - adjust;
        var month = date.Month + 12 * adjust - 3;
        return date.Day + (153 * month + 2) / 5 + 365 * year + year / 4 - year / 100 + year / 400 - 32045;
    }
}
