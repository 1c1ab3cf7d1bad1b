/*
 * Code-behind that only loads the PDF screen's XAML-defined layout.
 */
using System.Windows.Controls;

namespace ShichuSuimeiPro.Desktop.Views;
public partial class PdfView : UserControl
{
    public PdfView() => InitializeComponent();
}
