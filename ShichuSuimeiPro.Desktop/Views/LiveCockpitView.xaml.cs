/*
 * Ticks the live session once a second while the screen is shown: the timer starts on Loaded and
 * stops on Unloaded, which also stops the view model's own timer.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using ShichuSuimeiPro.Presentation.ViewModels;

namespace ShichuSuimeiPro.Desktop.Views;

public partial class LiveCockpitView : UserControl
{
    private readonly DispatcherTimer _timer;
    public LiveCockpitView()
    {
        InitializeComponent();
        _timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };
        _timer.Tick += OnTick;
        Loaded += (_, _) => _timer.Start();
        Unloaded += OnUnloaded;
    }

    /// <summary>
    /// Runs on the UI thread and does nothing when DataContext isn't a ShellViewModel.
    /// </summary>
    private void OnTick(object? _, EventArgs __) => (DataContext as ShellViewModel)?.LiveCockpit.Tick();

    private void OnUnloaded(object _, RoutedEventArgs __)
    {
        _timer.Stop();
        (DataContext as ShellViewModel)?.LiveCockpit.StopTimerCommand.Execute(null);
    }
}
