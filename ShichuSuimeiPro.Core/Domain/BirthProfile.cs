using FortuneKit.Domain;

namespace ShichuSuimeiPro.Core.Domain;

/// <summary>
/// Client-local birth input.
/// BirthTime null = unknown hour.
/// </summary>
public sealed record BirthProfile(
    string DisplayName,
    DateOnly BirthDate,
    TimeOnly? BirthTime,
    Gender Gender,
    string BirthPlace = "",
    double? LongitudeDegrees = null);
