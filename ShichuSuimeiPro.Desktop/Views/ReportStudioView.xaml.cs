/*
 * Code-behind that only loads the report studio's XAML-defined layout.
 */
using System.Windows.Controls;

namespace ShichuSuimeiPro.Desktop.Views;
public partial class ReportStudioView : UserControl
{
    public ReportStudioView() => InitializeComponent();
}
