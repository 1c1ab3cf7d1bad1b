/*
 * Stand-in for WPF-UI (Wpf.Ui): maps the library's XAML namespace to the stand-in's control and
 * markup namespaces, so XAML that writes xmlns:ui="http://schemas.lepo.co/wpfui/2022/xaml" resolves
 * ui:FluentWindow, ui:ThemesDictionary and ui:ControlsDictionary from this assembly.
 */
using System.Windows.Markup;

[assembly: XmlnsPrefix("http://schemas.lepo.co/wpfui/2022/xaml", "ui")]
[assembly: XmlnsDefinition("http://schemas.lepo.co/wpfui/2022/xaml", "Wpf.Ui.Controls")]
[assembly: XmlnsDefinition("http://schemas.lepo.co/wpfui/2022/xaml", "Wpf.Ui.Markup")]

namespace Wpf.Ui;

/// <summary>
/// Stand-in for the root namespace of WPF-UI: the program imports it (using Wpf.Ui) but uses none
/// of its types, so it only has to exist.
/// </summary>
internal static class NamespaceMarker
{
}
