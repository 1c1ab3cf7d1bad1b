/*
 * Code-behind that only loads the relationship theme's XAML-defined layout.
 */
using System.Windows.Controls;

namespace ShichuSuimeiPro.Desktop.Views;
public partial class ThemeRelationshipView : UserControl
{
    public ThemeRelationshipView() => InitializeComponent();
}
