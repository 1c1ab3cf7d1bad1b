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
        // Example: SeasonalStages selects tab 5, while ChartWorkbench itself and any other screen
        // select tab 0.
        Tabs.SelectedIndex = screen switch
        {
            AppScreen.ChartDetails => 1,
            AppScreen.AdvancedTechniques => 2,
            AppScreen.FortuneInsights => 3,
            AppScreen.PersonReading => 4,
            AppScreen.SeasonalStages => 5,
            AppScreen.RelationWheel => 6,
            _ => 0
        };
    }
}
