/*
 * Stand-in for WPF-UI's Wpf.Ui.Controls.FluentWindow: the window base class of the program's main
 * window. The real one draws a Mica/Fluent frame; this one is a plain Window that takes its
 * background and text colours from the theme brushes that ThemesDictionary supplies.
 */
using System.Windows;
using System.Windows.Controls;

namespace Wpf.Ui.Controls;

/// <summary>Fluent 風のメインウィンドウ（スタンドイン：通常の Window）。</summary>
public class FluentWindow : Window
{
    public FluentWindow()
    {
        SetResourceReference(BackgroundProperty, "ApplicationBackgroundBrush");
        SetResourceReference(ForegroundProperty, "TextFillColorPrimaryBrush");
    }
}
