namespace ShichuSuimeiPro.Core.Domain;

/// <summary>人生行程の1行</summary>
public sealed record LifeStageRow(
    string Stage,
    string AgeRange,
    string Position,
    string Kanji,
    string TenGod,
    string TwelveStage,
    string Reading);
