namespace ShichuSuimeiPro.Core.Services;

/// <summary>出生地（経度）。真太陽時補正に使用する。</summary>
public sealed record BirthPlace(string Name, double Longitude);
