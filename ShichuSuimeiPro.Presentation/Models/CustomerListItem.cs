namespace ShichuSuimeiPro.Presentation.Models;

/// <summary>顧客一覧の 1 行（読み取り専用表示）。</summary>
public sealed record CustomerListItem(
    string CustomerId,
    string DisplayName,
    string Kana,
    DateOnly BirthDate,
    TimeOnly? BirthTime,
    string GenderLabel,
    string LastReading,
    string BirthPlace = "");
