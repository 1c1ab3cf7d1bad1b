/*
 * Contracts for a lecturer kit PDF. The request carries the material label, birth data, the scope
 * and level, the worksheet cells (each with its answer and mask flag), the hint steps and the quiz.
 * The result record lives in LecturerKitPdfResult.cs.
 */
using FortuneKit.Application.Operations;
using FortuneKit.Domain;
using ShichuSuimeiPro.Core.Domain;
using ShichuSuimeiPro.Core.Services;
using ShichuSuimeiPro.Rulesets;

namespace ShichuSuimeiPro.Application.Operations;

/// <summary>
/// Chooses how much of the chart the kit covers, named from pillars only up to full. The later
/// names are the spellings the screens and the command line use for the same three ranges.
/// </summary>
public enum LecturerKitScope
{
    PillarsOnly,
    ToTenGod,
    Full,
    Basic = PillarsOnly,
    IncludeTenGodAndStaff = ToTenGod,
    PillarsPlusTenGod = ToTenGod,
    FullDiagram = Full,
}

/// <summary>難易度。中級（Standard）は主要値を伏せる。</summary>
public enum LecturerKitLevel
{
    Beginner,
    Intermediate,
    Introduction = Beginner,
    Standard = Intermediate,
}

/// <summary>穴埋め欄 1 つ（項目名・答え・伏せるかどうか）。</summary>
public sealed record LecturerKitFieldDto(string Label, string Answer, bool IsMasked);

/// <summary>読み解きのヒント 1 段。</summary>
public sealed record LecturerKitHintDto(string No, string Title, string Formula, string Explanation);

/// <summary>確認問題の選択肢。</summary>
public sealed record LecturerKitQuizChoiceDto(string Label, string Text, bool IsCorrect);

/// <summary>確認問題 1 問。</summary>
public sealed record LecturerKitQuizDto(
    string No,
    string Question,
    IReadOnlyList<LecturerKitQuizChoiceDto> Choices,
    string AnswerText,
    string Explanation);

/// <summary>
/// The void, strength and structure fields are null unless the scope is Full; Profile, IsTrial
/// and DesignThemeId may be omitted.
/// </summary>
public sealed record LecturerKitPdfRequest(
    string MaterialLabel,
    DateOnly Birth,
    Gender Gender,
    LecturerKitScope Scope,
    LecturerKitLevel Level,
    LecturerKitFieldDto DayMasterField,
    IReadOnlyList<LecturerKitFieldDto> PillarFields,
    IReadOnlyList<LecturerKitFieldDto> TenGodFields,
    IReadOnlyList<LecturerKitFieldDto> StageFields,
    LecturerKitFieldDto? VoidField,
    LecturerKitFieldDto? StrengthField,
    LecturerKitFieldDto? StructureField,
    IReadOnlyList<LecturerKitHintDto> HintSteps,
    IReadOnlyList<LecturerKitQuizDto> Quiz,
    string? OutputDirectory,
    PractitionerProfile? Profile = null,
    bool IsTrial = false,
    string? DesignThemeId = null);

public interface ILecturerKitPdfExporter
{
    LecturerKitPdfResult Export(LecturerKitPdfRequest request);
}
