/*
 * Code-behind that only loads the wealth theme's XAML-defined layout.
 */
using System.Windows.Controls;

namespace ShichuSuimeiPro.Desktop.Views;
public partial class ThemeWealthView : UserControl
{
    public ThemeWealthView() => InitializeComponent();
}
