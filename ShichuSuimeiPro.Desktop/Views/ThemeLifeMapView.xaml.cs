/*
 * Code-behind that only loads the life map theme's XAML-defined layout.
 */
using System.Windows.Controls;

namespace ShichuSuimeiPro.Desktop.Views;
public partial class ThemeLifeMapView : UserControl
{
    public ThemeLifeMapView() => InitializeComponent();
}
