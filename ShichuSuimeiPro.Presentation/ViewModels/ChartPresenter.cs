/*
 * Converts one computed chart result, plus a separately supplied list of monthly fortune rows,
 * into display strings and row records ready for binding. The constructor does all the work once:
 * it formats scalar fields and calls static Build helpers, each of which reads the chart and
 * returns an array of rows. After construction nearly every property is fixed. Only the day-stem
 * summary, the warning text and the current luck and annual rows are recomputed on each read from
 * stored values. Absent hour pillars and empty lists are shown as — rather than left blank.
 */
using ShichuSuimeiPro.Core.Domain;
using ShichuSuimeiPro.Core.Services;

namespace ShichuSuimeiPro.Presentation.ViewModels;

/// <summary>
/// ChartResult を画面に出す表形式へ変換する。計算結果は触らない。
/// </summary>
public sealed class ChartPresenter
{
    /// <summary>
    /// Kept so that Chart and DayStemSummary can read the result after construction; every other
    /// property is captured once in the constructor.
    /// </summary>
    private readonly ChartResult _chart;

    /// <summary>
    /// monthlyFortunes is not taken from the chart; it is mapped one-to-one into MonthlyRows in the
    /// order given.
    /// </summary>
    public ChartPresenter(ChartResult chart,
        IReadOnlyList<MonthlyFortuneRow> monthlyFortunes)
    {
        _chart = chart;
        // A missing birth time prints 時刻不明 in place of the HH:mm time, and the gender text comes
        // from GenderLabel.
        CustomerLine = $"{chart.Input.DisplayName} 様（{chart.Input.BirthDate:yyyy/MM/dd} {chart.Input.BirthTime?.ToString("HH:mm") ?? "時刻不明"}・{GenderLabel(chart.Input.Gender)}）";
        VoidText = $"{chart.VoidBranches}{chart.Profile.VoidLabel}";
        StrengthText = $"{chart.Strength.Label}（{chart.Strength.TotalScore}点）";
        StrengthDetail = chart.Strength.Detail;
        StructureText = chart.Structure.Name;
        StructureBasis = $"{chart.Structure.Category}／{chart.Structure.Basis}";
        YojinText = $"用神 {chart.Yojin.PrimaryElement} ・ 喜神 {chart.Yojin.FavorableElement} ・ 忌神 {chart.Yojin.UnfavorableElement}";
        YojinDetail = chart.Yojin.Detail;
        var ys = chart.YojinSupplement;
        // The conduit half switches on HasTsukan, so a chart without one still shows the label
        // followed by なし; the illness and remedy half is always appended after the separator.
        YojinSupplementText = (ys.HasTsukan ? $"通関用神：{ys.TsukanElement}　／　" : "通関用神：なし　／　")
                              + $"病：{ys.ByoElement}・薬：{ys.YakuElement}";
        // The conduit note is prefixed, with a single space, only when HasTsukan is true;
        // otherwise only the illness and remedy note remains.
        YojinSupplementNote = (ys.HasTsukan ? ys.TsukanNote + " " : "") + ys.ByoyakuNote;
        ChokoText = chart.Yojin.ChokoStems;
        LuckStartNote = chart.LuckStartNote;
        TimeAdjustmentNote = chart.TimeAdjustmentNote;
        MasterVersion = chart.MasterVersion;
        SeasonScoreText = $"{chart.Strength.SeasonScore}点";
        GroundScoreText = $"{chart.Strength.GroundScore}点";
        SupportScoreText = $"{chart.Strength.SupportScore}点";
        WarningLines = chart.Warnings;
        Relations = chart.Relations;
        Shinsatsu = chart.Shinsatsu;
        PillarRows = BuildPillarRows(chart);
        HiddenRows = BuildHiddenRows(chart);
        ElementRows = BuildElementRows(chart);
        LuckRows = BuildLuckRows(chart);
        AnnualRows = BuildAnnualRows(chart);
        // Each term start is formatted as M/d HH:mm, so a term beginning at 9:05 on the fourth day
        // of the second month shows as 2/4 09:05.
        MonthlyRows = monthlyFortunes.Select(m => new MonthlyRow(
            m.TermLabel, m.TermStartJst.ToString("M/d HH:mm"), m.Pillar.Kanji, m.StemTenGod, m.Note)).ToArray();
        ProfileRows = BuildProfileRows(chart.Profile);
        AuxiliaryRows = BuildAuxiliaryRows(chart);
        NayinRows = chart.PillarNayin.Select(n => new NayinViewRow(n.Position, n.Kanji, n.Name, n.Element)).ToArray();
        // Position, stem and branch of every pillar are collected once, in chart order, and shared
        // by the transparency, root and twelve-spirit tables below.
        var posStems = chart.Pillars.Select(p => (p.Position, p.Pillar.Stem, p.Pillar.Branch)).ToArray();
        TransparencyRows = StrengthEvidence.Transparency(posStems)
            .Select(r => new EvidenceRow(r.Position, r.Stem, r.Status, r.Detail)).ToArray();
        RootRows = StrengthEvidence.Roots(posStems)
            .Select(r => new EvidenceRow(r.Position, r.Stem, r.Status, r.Detail)).ToArray();
        // Detection is anchored on the day branch under the label 日支 and compared against every
        // pillar's branch. The status column is filled with an empty string because each hit
        // carries only a name and a meaning.
        TwelveShinsatsuRows = TwelveShinsatsu
            .Detect("日支", chart.DayPillar.Pillar.Branch,
                posStems.Select(p => (p.Position, p.Branch)).ToArray())
            .Select(s => new EvidenceRow(s.Position, s.Name, "", s.Meaning)).ToArray();
        RelationEdges = BuildRelationEdges(chart);
        // Always four rows in year, month, day, hour order; the hour value falls back to — when
        // the hour pillar is absent.
        PillarLabels = new[]
        {
            new LabelValueRow("年", chart.YearPillar.Pillar.Kanji),
            new LabelValueRow("月", chart.MonthPillar.Pillar.Kanji),
            new LabelValueRow("日", chart.DayPillar.Pillar.Kanji),
            new LabelValueRow("時", chart.HourPillar?.Pillar.Kanji ?? "—"),
        };
        // Luck-cycle and annual interactions go through the same MapFlow, so both tables share one
        // row shape.
        LuckFlowRows = chart.FortuneInteractions.LuckRows.Select(MapFlow).ToArray();
        AnnualFlowRows = chart.FortuneInteractions.AnnualRows.Select(MapFlow).ToArray();
        FortuneFlowSummary = chart.FortuneInteractions.Summary;
        var k = chart.Kaiun;
        KaiunElement = k.Element;
        KaiunBasis = k.Basis;
        KaiunColors = k.Colors;
        KaiunDirection = k.Direction;
        KaiunSeason = k.Season;
        KaiunFoods = k.Foods;
        KaiunAction = k.Action;
        KaiunAptitude = k.Aptitude;
        var cl = chart.Climate;
        ClimateWarmCold = cl.WarmColdVerdict;
        ClimateDryWet = cl.DryWetVerdict;
        // The exact value なし is replaced by a balanced-chart message; any other element name is
        // wrapped into an advice sentence.
        ClimateNeeded = cl.NeededElement == "なし" ? "バランス良好（補いは不要）" : $"{cl.NeededElement}の気を補うと整う";
        // Scores use the 0.# format, so 2.0 prints as 2 and 1.24 as 1.2.
        ClimateScores = $"暖 {cl.WarmScore:0.#}／寒 {cl.ColdScore:0.#}　・　燥 {cl.DryScore:0.#}／湿 {cl.WetScore:0.#}";
        ClimateSummary = cl.Summary;
        RokushinRows = chart.Rokushin.Entries
            .Select(r => new RokushinViewRow(r.Relative, r.Basis, r.Star, r.Reading)).ToArray();
        // Whether or not the spouse star is present, its name is always shown, followed by one of
        // two fixed phrases.
        RokushinSpouse = $"{chart.Rokushin.SpouseStar}："
            + (chart.Rokushin.SpouseStarPresent ? "命式にあり" : "命式の表には目立たない");
        RokushinSummary = chart.Rokushin.Summary;
        // The divisor is at least 1, which covers both an empty list and all-zero counts. Each bar
        // is count / max × 180, so with a largest count of 4, a count of 2 gets 90 and a count of
        // 0 gets 0.
        int tgMax = Math.Max(1, chart.TenGodBalance.Rows.Count == 0 ? 1
            : chart.TenGodBalance.Rows.Max(r => r.Count));
        TenGodRows = chart.TenGodBalance.Rows.Select(r => new TenGodBalanceViewRow(
            r.Group, r.Count == 0 ? "—" : $"{r.Count}", r.Trait,
            Math.Round(r.Count / (double)tgMax * 180.0))).ToArray();
        TenGodSummary = chart.TenGodBalance.Summary;
        HealthWeak = $"{chart.Health.WeakElement}（{chart.Health.WeakOrgan}）";
        HealthStrong = $"{chart.Health.StrongElement}（{chart.Health.StrongOrgan}）";
        HealthCare = chart.Health.Care;
        HealthSummary = chart.Health.Summary;
        SeasonalForceRows = chart.SeasonalForces.Forces
            .Select(f => new SeasonalForceViewRow(f.Element, f.State, f.Note)).ToArray();
        SeasonalLabel = $"{chart.SeasonalForces.SeasonLabel}／当令 {chart.SeasonalForces.RulingElement}";
        SeasonalSummary = chart.SeasonalForces.Summary;
        VoidApplicationSummary = chart.VoidApplication.Summary;
        // The release note is shown only when IsReleased is true; otherwise a fixed no-release
        // sentence is used.
        VoidReleaseNote = chart.VoidApplication.IsReleased
            ? chart.VoidApplication.ReleaseNote
            : "解空なし（テーマはそのまま）";
        LifeStageRows = chart.LifeStages.Rows.Select(s => new LifeStageViewRow(
            s.Stage, s.AgeRange, s.Position, s.Kanji, s.TenGod, s.TwelveStage, s.Reading)).ToArray();
        LifeStageSummary = chart.LifeStages.Summary;
    }

    /// <summary>
    /// An interaction with no relations shows —; otherwise the relations are joined with ／, for
    /// example two entries become A／B.
    /// </summary>
    private static FortuneFlowRow MapFlow(FortuneInteraction r) => new(
        r.Label, r.Kanji, r.TenGod, r.Quality,
        r.Relations.Count == 0 ? "—" : string.Join("／", r.Relations), r.Headline);

    public ChartResult Chart => _chart;

    /// <summary>
    /// Recomputed on every read from the stored chart, combining the day stem with its element and
    /// polarity.
    /// </summary>
    public string DayStemSummary => $"日主 {_chart.DayStem}（{Sexagenary.StemElement(_chart.DayStem)}の{Sexagenary.StemPolarity(_chart.DayStem)}）";

    public string CustomerLine { get; }
    public string VoidText { get; }
    public string StrengthText { get; }
    public string StrengthDetail { get; }
    public string StructureText { get; }
    public string StructureBasis { get; }
    public string YojinText { get; }
    public string YojinDetail { get; }
    /// <summary>通関・病薬の要約行。</summary>
    public string YojinSupplementText { get; }
    public string YojinSupplementNote { get; }
    public string ChokoText { get; }
    public string LuckStartNote { get; }
    public string TimeAdjustmentNote { get; }
    public string MasterVersion { get; }
    /// <summary>根拠品質ブロックの当令・得地・得助（旺衰の 3 分解）。</summary>
    public string SeasonScoreText { get; }
    public string GroundScoreText { get; }
    public string SupportScoreText { get; }
    public IReadOnlyList<string> WarningLines { get; }
    /// <summary>
    /// Each warning gets a leading ・ and the lines are joined with a newline; an empty list yields
    /// a fixed no-warnings message instead of blank text.
    /// </summary>
    public string WarningText => WarningLines.Count == 0 ? "警告はありません。" : string.Join("\n", WarningLines.Select(w => "・" + w));
    public bool HasWarnings => WarningLines.Count > 0;

    public IReadOnlyList<PillarTableRow> PillarRows { get; }
    public IReadOnlyList<HiddenStemRow> HiddenRows { get; }
    public IReadOnlyList<ElementRow> ElementRows { get; }
    public IReadOnlyList<RelationHit> Relations { get; }
    public IReadOnlyList<ShinsatsuHit> Shinsatsu { get; }
    public IReadOnlyList<LuckRow> LuckRows { get; }
    public IReadOnlyList<AnnualRow> AnnualRows { get; }
    /// <summary>
    /// When no row is marked current, this falls back to the first row, so it is null only when the
    /// list is empty; the same holds for the annual version below.
    /// </summary>
    public LuckRow? CurrentLuckRow => LuckRows.FirstOrDefault(l => l.IsCurrent) ?? LuckRows.FirstOrDefault();
    public AnnualRow? CurrentAnnualRow => AnnualRows.FirstOrDefault(a => a.IsCurrent) ?? AnnualRows.FirstOrDefault();

    public IReadOnlyList<MonthlyRow> MonthlyRows { get; }
    public IReadOnlyList<LabelValueRow> ProfileRows { get; }
    public IReadOnlyList<AuxiliaryRow> AuxiliaryRows { get; }
    public IReadOnlyList<NayinViewRow> NayinRows { get; }
    public IReadOnlyList<RelationEdge> RelationEdges { get; }
    public IReadOnlyList<LabelValueRow> PillarLabels { get; }
    /// <summary>旺衰計算の透干表。</summary>
    public IReadOnlyList<EvidenceRow> TransparencyRows { get; }
    /// <summary>旺衰計算の通根表。</summary>
    public IReadOnlyList<EvidenceRow> RootRows { get; }
    /// <summary>日支起点の十二神殺。</summary>
    public IReadOnlyList<EvidenceRow> TwelveShinsatsuRows { get; }
    /// <summary>大運・流年の柱と命式の干支の関係。</summary>
    public IReadOnlyList<FortuneFlowRow> LuckFlowRows { get; }
    public IReadOnlyList<FortuneFlowRow> AnnualFlowRows { get; }
    public string FortuneFlowSummary { get; }
    public string KaiunElement { get; }
    public string KaiunBasis { get; }
    public string KaiunColors { get; }
    public string KaiunDirection { get; }
    public string KaiunSeason { get; }
    public string KaiunFoods { get; }
    public string KaiunAction { get; }
    public string KaiunAptitude { get; }
    public string ClimateWarmCold { get; }
    public string ClimateDryWet { get; }
    public string ClimateNeeded { get; }
    public string ClimateScores { get; }
    public string ClimateSummary { get; }
    public IReadOnlyList<RokushinViewRow> RokushinRows { get; }
    public string RokushinSpouse { get; }
    public string RokushinSummary { get; }
    public IReadOnlyList<TenGodBalanceViewRow> TenGodRows { get; }
    public string TenGodSummary { get; }
    public string HealthWeak { get; }
    public string HealthStrong { get; }
    public string HealthCare { get; }
    public string HealthSummary { get; }
    public IReadOnlyList<SeasonalForceViewRow> SeasonalForceRows { get; }
    public string SeasonalLabel { get; }
    public string SeasonalSummary { get; }
    public string VoidApplicationSummary { get; }
    public string VoidReleaseNote { get; }
    public IReadOnlyList<LifeStageViewRow> LifeStageRows { get; }
    public string LifeStageSummary { get; }

    /// <summary>
    /// Builds seven rows with one column per pillar. In the day column, the stem ten-god row shows
    /// （日主） and the void row shows 基準 instead of values read from the day pillar. Every other cell
    /// goes through Cell, so a missing hour pillar shows —.
    /// </summary>
    private static IReadOnlyList<PillarTableRow> BuildPillarRows(ChartResult c)
    {
        var y = c.YearPillar; var m = c.MonthPillar; var d = c.DayPillar; var h = c.HourPillar;
        return new[]
        {
            new PillarTableRow("天干", Cell(y, x => x.Pillar.Stem), Cell(m, x => x.Pillar.Stem), Cell(d, x => x.Pillar.Stem), Cell(h, x => x.Pillar.Stem)),
            new PillarTableRow("地支", Cell(y, x => x.Pillar.Branch), Cell(m, x => x.Pillar.Branch), Cell(d, x => x.Pillar.Branch), Cell(h, x => x.Pillar.Branch)),
            new PillarTableRow("蔵干（選択）", Cell(y, x => x.SelectedHiddenStem), Cell(m, x => x.SelectedHiddenStem), Cell(d, x => x.SelectedHiddenStem), Cell(h, x => x.SelectedHiddenStem)),
            new PillarTableRow("通変星（天干）", Cell(y, x => x.StemTenGod ?? "—"), Cell(m, x => x.StemTenGod ?? "—"), "（日主）", Cell(h, x => x.StemTenGod ?? "—")),
            new PillarTableRow("通変星（蔵干）", Cell(y, x => x.HiddenStemTenGod), Cell(m, x => x.HiddenStemTenGod), Cell(d, x => x.HiddenStemTenGod), Cell(h, x => x.HiddenStemTenGod)),
            new PillarTableRow("十二運", Cell(y, x => x.TwelveStage), Cell(m, x => x.TwelveStage), Cell(d, x => x.TwelveStage), Cell(h, x => x.TwelveStage)),
            new PillarTableRow(c.Profile.VoidLabel, Cell(y, x => x.IsVoidBranch ? c.Profile.VoidLabel : "—"), Cell(m, x => x.IsVoidBranch ? c.Profile.VoidLabel : "—"), "基準", Cell(h, x => x.IsVoidBranch ? c.Profile.VoidLabel : "—")),
        };
    }

    /// <summary>
    /// Calls the selector only when a pillar is present and returns — for a null pillar, so
    /// selectors never receive null.
    /// </summary>
    internal static string Cell(PillarDetail? d, Func<PillarDetail, string> selector) => d is not null ? selector(d) : "—";

    private static IReadOnlyList<HiddenStemRow> BuildHiddenRows(ChartResult c)
    {
        var list = new List<HiddenStemRow>();
        // Looks up the first hidden stem of the given kind; when none exists, for example a branch
        // with no 中気 entry, the cell shows —, and otherwise it reads like 甲（7日）.
        string Find(PillarDetail detail, string kind)
        {
            var e = detail.HiddenStems.FirstOrDefault(h => h.Kind == kind);
            return e is null ? "—" : $"{e.Stem}（{e.Days}日）";
        }
        // Every pillar in c.Pillars produces exactly one row, whatever its count, with its columns
        // in 余気, 中気, 本気 order.
        foreach (var detail in c.Pillars)
            list.Add(new HiddenStemRow(detail.Position, detail.Pillar.Branch, Find(detail, "余気"), Find(detail, "中気"), Find(detail, "本気")));
        return list;
    }

    private static IReadOnlyList<ElementRow> BuildElementRows(ChartResult c)
    {
        // Bars are scaled to the highest score, and the 0.001 floor avoids dividing by zero when
        // every score is zero. With a max of 8 and a value of 3.2, the bar is 40 and the text is
        // 3.2.
        double max = Math.Max(0.001, c.ElementScores.Values.Max());
        // Rows follow the order of Sexagenary.Elements, and an element missing from the score map
        // shows as 0.
        return Sexagenary.Elements.Select(e =>
        {
            double v = c.ElementScores.GetValueOrDefault(e);
            return new ElementRow(e, v.ToString("0.#"), Math.Round(v / max * 100));
        }).ToArray();
    }

    // 十二運のおおまかな強弱度合い（見やすさのため相対化。星そのものは計算結果）。
    private static IReadOnlyList<LuckRow> BuildLuckRows(ChartResult c)
    {
        // The age is the plain difference of years, with no birthday check. If the difference is
        // 35, a cycle from 31 to 40 is marked current because both bounds are inclusive.
        int currentAge = c.AnnualBaseYear - c.Input.BirthDate.Year;
        return c.LuckCycles.Select(l => new LuckRow(
            $"{l.StartAge}-{l.EndAge}歳", $"{l.StartYear}年〜",
            l.Pillar.Kanji, l.StemTenGod, l.TwelveStage, l.Note,
            IsCurrent: currentAge >= l.StartAge && currentAge <= l.EndAge,
            Score: StageScore(l.TwelveStage))).ToArray();
    }

    /// <summary>
    /// Only the fortune whose year equals AnnualBaseYear is marked current, and bar length comes
    /// from StageScore.
    /// </summary>
    private static IReadOnlyList<AnnualRow> BuildAnnualRows(ChartResult c)
        => c.AnnualFortunes.Select(a => new AnnualRow(
            $"{a.Year}年", $"{a.Age}歳", a.Pillar.Kanji, a.StemTenGod, a.TwelveStage, a.Note,
            IsCurrent: a.Year == c.AnnualBaseYear,
            Score: StageScore(a.TwelveStage))).ToArray();

    /// <summary>十二運から強弱バーの長さ（0-100の相対値）を得る。</summary>
    public static int StageScore(string stage) => stage switch
    {
        "帝旺" => 95, "建禄" => 88, "冠帯" => 78, "長生" => 72, "養" => 62,
        "胎" => 52, "衰" => 50, "沐浴" => 46, "病" => 40, "墓" => 36, "死" => 30, "絶" => 24,
        _ => 50,
    };

    /// <summary>
    /// Converts relation members written as two sides joined by × into edges between pillar labels.
    /// For example, 年支×日支 becomes an edge from 年 to 日 with the relation's category.
    /// </summary>
    private static IReadOnlyList<RelationEdge> BuildRelationEdges(ChartResult c)
    {
        var edges = new List<RelationEdge>();
        foreach (var r in c.Relations)
        {
            var parts = r.Members.Split('×');
            // Entries with one side, or with three or more sides, are skipped rather than split
            // into several edges.
            if (parts.Length != 2) continue;
            string? a = ShortPillar(parts[0]); string? b = ShortPillar(parts[1]);
            // Sides that name no pillar, or a relation inside a single pillar, produce no edge.
            if (a is null || b is null || a == b) continue;
            edges.Add(new RelationEdge(a, b, r.Category));
        }
        return edges;
    }

    /// <summary>
    /// Only the first character after trimming decides the result; any text not starting with 年, 月,
    /// 日 or 時 gives null.
    /// </summary>
    private static string? ShortPillar(string text)
    {
        string t = text.Trim();
        return t.StartsWith("年") ? "年" : t.StartsWith("月") ? "月" : t.StartsWith("日") ? "日" : t.StartsWith("時") ? "時" : null;
    }

    /// <summary>
    /// 命宮 and 身宮 may be null and then show —（時刻不明）; 胎元 and 胎息 are always read directly.
    /// </summary>
    private static IReadOnlyList<AuxiliaryRow> BuildAuxiliaryRows(ChartResult c)
    {
        var a = c.Auxiliary;
        return new[]
        {
            new AuxiliaryRow("命宮", a.Meikyu?.Kanji ?? "—（時刻不明）", a.MeikyuNayin, "精神・仕事運の宮（子平の月数＋時数法）"),
            new AuxiliaryRow("胎元", a.Taigen.Kanji, a.TaigenNayin, "受胎時の柱。体質・素質"),
            new AuxiliaryRow("胎息", a.Taisoku.Kanji, a.TaisokuNayin, "日柱の干合支合。隠れた縁"),
            new AuxiliaryRow("身宮", a.Shinkyu?.Kanji ?? "—（時刻不明）", a.ShinkyuNayin, "財・現実運の宮（子平の月数＋時数法）"),
        };
    }

    /// <summary>
    /// Produces ten setting rows in a fixed order. Each switch maps the explicitly listed enum
    /// values and lets the default arm label everything else, so a new enum value would silently
    /// show the default text.
    /// </summary>
    private static IReadOnlyList<LabelValueRow> BuildProfileRows(CalculationProfile p)
    {
        var year = new LabelValueRow("年柱切替", p.YearBoundary switch
        {
            YearBoundaryMode.WinterSolstice => "冬至切替（近似）",
            YearBoundaryMode.CalendarYear => "1月1日切替",
            _ => "立春切替",
        });
        var day = new LabelValueRow("日柱切替", p.DayBoundary switch
        {
            DayBoundaryMode.LateZiNextDay => "23時日替わり",
            DayBoundaryMode.ZiSplit => "夜子時区分",
            _ => "0時日替わり",
        });
        var tm = new LabelValueRow("時刻補正", p.TimeAdjustment switch
        {
            TimeAdjustmentMode.LongitudeOnly => "経度補正",
            TimeAdjustmentMode.TrueSolarTime => "真太陽時",
            _ => "JSTのまま",
        });
        // Two-way settings use a single comparison, so any value other than the named one shows
        // the alternative label.
        var hd = new LabelValueRow("蔵干方式", p.HiddenStem == HiddenStemMode.MainOnly ? "本気のみ" : "月律分野");
        var tg = new LabelValueRow("通変星表記", p.TenGodLabels == TenGodLabelMode.Classic ? "七殺・正印" : "偏官・印綬");
        var ss = new LabelValueRow("神殺", p.Shinsatsu switch
        {
            ShinsatsuMode.None => "不使用",
            ShinsatsuMode.Extended => "拡張セット",
            _ => "標準セット",
        });
        var lk = new LabelValueRow("大運順逆", p.LuckDirection == LuckDirectionMode.GenderDayStem ? "日干陰陽×性別" : "年干陰陽×性別");
        var ls = new LabelValueRow("起運計算", p.LuckStart == LuckStartMode.RoundToYear ? "整数年へ丸め" : "3日=1年（端数あり）");
        var st = new LabelValueRow("格局", p.Structure == StructureMode.PrincipalFirst ? "月支本気優先" : "透干優先");
        var vd = new LabelValueRow("空亡表記", p.VoidDisplay == VoidDisplayMode.Tenchusatsu ? "天中殺" : "空亡");
        return new[] { year, day, tm, hd, tg, ss, lk, ls, st, vd };
    }

    /// <summary>
    /// Any value other than Male or Female, including an unset one, is labelled 性別未指定.
    /// </summary>
    private static string GenderLabel(FortuneKit.Domain.Gender g) => g switch
    {
        FortuneKit.Domain.Gender.Male => "男性",
        FortuneKit.Domain.Gender.Female => "女性",
        _ => "性別未指定",
    };
}
