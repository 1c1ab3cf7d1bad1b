/*
 * Loads the practice screen's layout and lets callers pick its tab by zero-based index.
 */
using System.Windows.Controls;
using ShichuSuimeiPro.Presentation.Navigation;

namespace ShichuSuimeiPro.Desktop.Views;

public partial class PracticeView : UserControl
{
    public PracticeView()
    {
        InitializeComponent();
    }

    public void SelectTab(int index) => Tabs.SelectedIndex = index;
}
