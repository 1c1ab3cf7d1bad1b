/*
 * Code-behind that only loads the perpetual calendar's XAML-defined layout.
 */
using System.Windows.Controls;

namespace ShichuSuimeiPro.Desktop.Views;
public partial class PerpetualCalendarView : UserControl
{
    public PerpetualCalendarView() => InitializeComponent();
}
