/*
 * Display width choices for the life map: ten years, twenty years, or lifetime.
 */
namespace ShichuSuimeiPro.Presentation.ViewModels;

/// <summary>人生マップの表示幅。</summary>
public enum ThemeLifeMapRangeMode
{
    TenYears,
    TwentyYears,
    Lifetime,
}
