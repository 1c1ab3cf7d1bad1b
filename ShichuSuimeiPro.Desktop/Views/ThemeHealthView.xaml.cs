/*
 * Code-behind that only loads the health theme's XAML-defined layout.
 */
using System.Windows.Controls;

namespace ShichuSuimeiPro.Desktop.Views;
public partial class ThemeHealthView : UserControl
{
    public ThemeHealthView() => InitializeComponent();
}
