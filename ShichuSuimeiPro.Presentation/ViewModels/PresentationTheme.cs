/*
 * The four chapter topics a presentation can show; YearFortune is the command line's name for
 * ThisYearFortune.
 */
namespace ShichuSuimeiPro.Presentation.ViewModels;

/// <summary>プレゼン章。</summary>
public enum PresentationTheme
{
    ChartMap,
    ThisYearFortune,
    LuckFlow,
    VoidCalendar,
    YearFortune = ThisYearFortune,
}
