/*
 * Builds a lecturer-kit worksheet from a calculated chart in one pass, then turns it into a PDF
 * request. Build picks which answer fields exist from the scope and sets their masking from the
 * level. It gathers all fields into one list only to count them, and attaches hint steps and a
 * quiz from LearningContentBuilder. ToPdfRequest maps each field, hint and quiz item to DTOs,
 * keeps absent optional fields as null, and reads birth date and gender from the chart it is
 * given.
 */
using System.Collections.Generic;
using System.Linq;
using ShichuSuimeiPro.Application.Operations;
using ShichuSuimeiPro.Core.Domain;
using ShichuSuimeiPro.Text;

namespace ShichuSuimeiPro.Presentation.ViewModels;

/// <summary>講師キットのマスク欄・ヒント・問題を 1 度だけ構築し、PDF へ受け渡すモデル。</summary>
public sealed record LecturerKitWorksheet(
    LecturerKitField DayMasterField,
    IReadOnlyList<LecturerKitField> PillarFields,
    IReadOnlyList<LecturerKitField> TenGodFields,
    IReadOnlyList<LecturerKitField> StageFields,
    LecturerKitField? VoidField,
    LecturerKitField? StrengthField,
    LecturerKitField? StructureField,
    IReadOnlyList<LearningStep> HintSteps,
    IReadOnlyList<QuizItem> Quiz,
    int MaskedCellCount,
    int TotalCellCount);

/// <summary>講師キットの学習コンテンツ構築。</summary>
public static class LecturerKitContentBuilder
{
    /// <summary>命式・範囲・難易度から、マスク欄・ヒント・問題を一度に構築する。</summary>
    /// <param name="scope">範囲。Basic 以外で通変星を、Full で十二運・空亡・身強身弱・格局を含める。</param>
    /// <param name="level">難易度。</param>
    public static LecturerKitWorksheet Build(ChartResult chart, LecturerKitScope scope, LecturerKitLevel level)
    {
        // Only the Standard level sets locked. It is the third argument of every field except the
        // day master, and it also decides whether the whole quiz is kept.
        bool locked = level == LecturerKitLevel.Standard;

        // The day master always gets true here, whatever the level.
        var dayMaster = new LecturerKitField("日主（日干）", chart.DayStem, true);
        var pillarCells = new List<LecturerKitField>
        {
            new("年柱", chart.YearPillar.Pillar.Kanji, locked),
            new("月柱", chart.MonthPillar.Pillar.Kanji, locked),
            new("日柱", chart.DayPillar.Pillar.Kanji, locked),
        };
        // Without an hour pillar there are three pillar cells, and the later groups get no hour
        // entries either.
        if (chart.HourPillar is not null)
        {
            pillarCells.Add(new("時柱", chart.HourPillar.Pillar.Kanji, locked));
        }

        var tenGodCells = new List<LecturerKitField>();
        // Basic scope leaves this list empty. The day stem gets no entry here; it appears as the
        // day master field.
        if (scope != LecturerKitScope.Basic)
        {
            // A missing ten god is shown as a dash instead of being left null.
            tenGodCells.Add(new("年干の通変星", chart.YearPillar.StemTenGod ?? "—", locked));
            tenGodCells.Add(new("月干の通変星", chart.MonthPillar.StemTenGod ?? "—", locked));
            if (chart.HourPillar is not null)
            {
                tenGodCells.Add(new("時干の通変星", chart.HourPillar.StemTenGod ?? "—", locked));
            }
        }

        var stageCells = new List<LecturerKitField>();
        LecturerKitField? voidCell = null;
        LecturerKitField? strengthCell = null;
        LecturerKitField? structureCell = null;
        // Stages, void, strength and structure exist only in Full scope. Otherwise the stage list
        // stays empty and the three single fields stay null.
        if (scope == LecturerKitScope.Full)
        {
            stageCells.Add(new("年支の十二運", chart.YearPillar.TwelveStage, locked));
            stageCells.Add(new("月支の十二運", chart.MonthPillar.TwelveStage, locked));
            stageCells.Add(new("日支の十二運", chart.DayPillar.TwelveStage, locked));
            if (chart.HourPillar is not null)
            {
                stageCells.Add(new("時支の十二運", chart.HourPillar.TwelveStage, locked));
            }
            voidCell = new(chart.Profile.VoidLabel, chart.VoidBranches, locked);
            strengthCell = new("身強身弱", chart.Strength.Label, locked);
            structureCell = new("格局", chart.Structure.Name, locked);
        }

        // The combined list sets what is counted. Full scope with an hour pillar gives 1 + 4 + 3 +
        // 4 + 3 = 15 cells; Basic scope without one gives 1 + 3 = 4.
        var cells = new List<LecturerKitField> { dayMaster };
        cells.AddRange(pillarCells);
        cells.AddRange(tenGodCells);
        cells.AddRange(stageCells);
        if (voidCell is not null)
        {
            cells.Add(voidCell);
        }
        if (strengthCell is not null)
        {
            cells.Add(strengthCell);
        }
        if (structureCell is not null)
        {
            cells.Add(structureCell);
        }

        int totalCount = cells.Count;
        // The masked count comes from each field's IsMasked flag, not from the level itself.
        int maskedCount = cells.Count(c => c.IsMasked);

        var hint = LearningContentBuilder.BuildSteps(chart);
        var fullQuiz = LearningContentBuilder.BuildQuiz(chart);
        // Below Standard only the first four questions remain, and Take keeps all of them when the
        // quiz has fewer.
        var quiz = locked ? fullQuiz : fullQuiz.Take(4).ToList();

        return new LecturerKitWorksheet(
            dayMaster,
            pillarCells,
            tenGodCells,
            stageCells,
            voidCell,
            strengthCell,
            structureCell,
            hint,
            quiz,
            MaskedCellCount: maskedCount,
            TotalCellCount: totalCount);
    }

    /// <summary>ワークシートと命式から PDF 出力要求を組み立てる。</summary>
    public static LecturerKitPdfRequest ToPdfRequest(
        this LecturerKitWorksheet worksheet,
        string materialLabel,
        ChartResult chart,
        LecturerKitScope scope,
        LecturerKitLevel level,
        string? outputDirectory,
        FortuneKit.Application.Operations.PractitionerProfile? profile = null,
        bool isTrial = false)
        => new(
            materialLabel,
            chart.Input.BirthDate,
            chart.Input.Gender,
            scope,
            level,
            MapField(worksheet.DayMasterField),
            worksheet.PillarFields.Select(MapField).ToList(),
            worksheet.TenGodFields.Select(MapField).ToList(),
            worksheet.StageFields.Select(MapField).ToList(),
            worksheet.VoidField is null ? null : MapField(worksheet.VoidField),
            worksheet.StrengthField is null ? null : MapField(worksheet.StrengthField),
            worksheet.StructureField is null ? null : MapField(worksheet.StructureField),
            worksheet.HintSteps.Select(MapHint).ToList(),
            worksheet.Quiz.Select(MapQuiz).ToList(),
            outputDirectory,
            profile,
            isTrial);

    /// <summary>
    /// Null optional fields never reach MapField, because ToPdfRequest checks them first and passes
    /// null through.
    /// </summary>
    private static LecturerKitFieldDto MapField(LecturerKitField field) => new(field.Label, field.Answer, field.IsMasked);
    private static LecturerKitHintDto MapHint(LearningStep step) => new(step.No, step.Title, step.Formula, step.Explanation);
    /// <summary>
    /// Choices are rebuilt as new DTOs in the same order, each keeping its label, text and
    /// correctness flag.
    /// </summary>
    private static LecturerKitQuizDto MapQuiz(QuizItem item) => new(
        item.No,
        item.Question,
        item.Choices.Select(c => new LecturerKitQuizChoiceDto(c.Label, c.Text, c.IsCorrect)).ToList(),
        item.AnswerText,
        item.Explanation);
}
