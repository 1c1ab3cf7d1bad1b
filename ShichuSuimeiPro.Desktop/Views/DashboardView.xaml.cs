/*
 * Only loads its markup; MainWindow creates it once and reuses it.
 */
using System.Windows.Controls;

namespace ShichuSuimeiPro.Desktop.Views;

public partial class DashboardView : UserControl
{
    public DashboardView()
    {
        InitializeComponent();
    }
}
