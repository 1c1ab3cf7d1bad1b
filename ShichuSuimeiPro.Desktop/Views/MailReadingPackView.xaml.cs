/*
 * Code-behind that only loads the mail reading pack's XAML-defined layout.
 */
using System.Windows.Controls;

namespace ShichuSuimeiPro.Desktop.Views;

public partial class MailReadingPackView : UserControl
{
    public MailReadingPackView() => InitializeComponent();
}
