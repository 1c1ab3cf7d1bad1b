/*
 * Code-behind that only loads the career theme's XAML-defined layout.
 */
using System.Windows.Controls;

namespace ShichuSuimeiPro.Desktop.Views;
public partial class ThemeCareerView : UserControl
{
    public ThemeCareerView() => InitializeComponent();
}
