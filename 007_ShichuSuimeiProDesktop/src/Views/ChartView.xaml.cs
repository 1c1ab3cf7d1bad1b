/*
 * Maps chart sub-screens to tab positions in the single ChartView that MainWindow reuses for all
 * of them.
 */
using System.Windows.Controls;
using ShichuSuimeiPro.Presentation.Navigation;

namespace ShichuSuimeiPro.Desktop.Views;

public partial class ChartView : UserControl
{
    public ChartView()
    {
        InitializeComponent();
    }

    public void SelectTabFor(AppScreen screen)
    {
        // Example: ChartTenGods selects tab 5, while Chart itself and any other screen select tab
        // 0.
        Tabs.SelectedIndex = screen switch
        {
            AppScreen.ChartBody => 1,
            AppScreen.ChartPalace => 2,
            AppScreen.ChartPillars => 3,
            AppScreen.ChartLearn => 4,
            AppScreen.ChartTenGods => 5,
            AppScreen.ChartKouDan => 6,
            _ => 0
        };
    }
}
