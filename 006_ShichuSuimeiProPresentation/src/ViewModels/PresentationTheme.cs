/*
 * The four chapter topics a presentation can show.
 */
namespace ShichuSuimeiPro.Presentation.ViewModels;

/// <summary>プレゼン章。</summary>
public enum PresentationTheme
{
    ChartMap,
    ThisYearFortune,
    LuckFlow,
    VoidCalendar,
}
