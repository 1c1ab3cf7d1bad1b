/*
 * Only loads its markup; the shell's view model (FortuneShellViewModelBase) comes in as DataContext.
 */
using System.Windows.Controls;

namespace FortuneKit.Wpf.Views;

public partial class SocialPostView : UserControl
{
    public SocialPostView()
    {
        InitializeComponent();
    }
}
