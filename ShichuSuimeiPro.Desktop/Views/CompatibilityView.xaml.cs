/*
 * Loads its markup; SelectTab does nothing unless the root content is a TabControl.
 */
using System.Windows.Controls;

namespace ShichuSuimeiPro.Desktop.Views;

public partial class CompatibilityView : UserControl
{
    public CompatibilityView()
    {
        InitializeComponent();
    }

    public void SelectTab(int index)
    {
        if (Content is TabControl tabs) tabs.SelectedIndex = index;
    }
}
