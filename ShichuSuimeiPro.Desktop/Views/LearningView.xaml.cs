/*
 * Code-behind that only loads the learning screen's XAML-defined layout.
 */
using System.Windows.Controls;

namespace ShichuSuimeiPro.Desktop.Views;
public partial class LearningView : UserControl
{
    public LearningView() => InitializeComponent();
}
