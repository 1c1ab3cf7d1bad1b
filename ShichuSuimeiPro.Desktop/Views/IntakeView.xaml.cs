/*
 * Code-behind that only loads the intake screen's XAML-defined layout.
 */
using System.Windows.Controls;

namespace ShichuSuimeiPro.Desktop.Views;

public partial class IntakeView : UserControl
{
    public IntakeView() => InitializeComponent();
}
