/*
 * Loads the rule-set screen; SelectTabFor shows the second tab for MasterDataManagement and the
 * first for any other screen.
 */
using System.Windows.Controls;
using ShichuSuimeiPro.Presentation.Navigation;

namespace ShichuSuimeiPro.Desktop.Views;

public partial class RuleSetView : UserControl
{
    public RuleSetView()
    {
        InitializeComponent();
    }

    public void SelectTabFor(AppScreen screen) => Tabs.SelectedIndex = screen == AppScreen.MasterDataManagement ? 1 : 0;
}
