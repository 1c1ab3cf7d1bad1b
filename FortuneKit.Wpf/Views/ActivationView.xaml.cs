/*
 * Only loads its markup; the shell's view model (FortuneShellViewModelBase) comes in as DataContext.
 */
using System.Windows.Controls;

namespace FortuneKit.Wpf.Views;

public partial class ActivationView : UserControl
{
    public ActivationView()
    {
        InitializeComponent();
    }
}
