/*
 * Draws a month calendar grid from the shell view model's AuspiciousDays, one cell per day showing
 * the day number, rating mark, Kanji, TenGod and a void marker. The control hosts a single Grid as
 * its only visual and logical child and rebuilds all of its rows, columns and cells on every
 * Redraw. A DataContext change moves the collection subscription to the new view model and redraws
 * at once. Later collection changes are coalesced into one background-priority redraw, so a burst
 * of edits rebuilds the grid only once.
 */
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using ShichuSuimeiPro.Presentation.ViewModels;

namespace ShichuSuimeiPro.Desktop.Controls;

public sealed class DayFortuneCalendar : Control
{
    private readonly Grid _root = new();
    /// <summary>
    /// The collection currently subscribed to, kept so the handler can be detached from it when the
    /// DataContext changes.
    /// </summary>
    private INotifyCollectionChanged? _observed;
    /// <summary>
    /// True while a redraw is already posted to the dispatcher, so further change notifications add
    /// no more.
    /// </summary>
    private bool _redrawQueued;

    public DayFortuneCalendar()
    {
        AddVisualChild(_root);
        AddLogicalChild(_root);
        DataContextChanged += (_, _) => { Rebind(); Redraw(); };
        MinHeight = 360;
    }

    private void Rebind()
    {
        // Detaching first keeps a collection from the old DataContext from still triggering
        // redraws, and stops repeated rebinds from stacking handlers on the same collection.
        if (_observed is not null)
        {
            _observed.CollectionChanged -= OnDaysChanged;
        }

        _observed = (DataContext as ShellViewModel)?.AuspiciousDays;
        if (_observed is not null)
        {
            _observed.CollectionChanged += OnDaysChanged;
        }
    }

    private void OnDaysChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
        // Every notification in a burst (for example a Clear followed by many Adds) lands here,
        // but only the first one posts work.
        if (_redrawQueued)
        {
            return;
        }

        _redrawQueued = true;
        Dispatcher.BeginInvoke(new Action(() =>
        {
            // The flag is cleared before redrawing, so a change made after the queued redraw has
            // started queues another one.
            _redrawQueued = false;
            Redraw();
        }), DispatcherPriority.Background);
    }

    protected override int VisualChildrenCount => 1;

    protected override Visual GetVisualChild(int index) => _root;

    protected override Size MeasureOverride(Size constraint)
    {
        _root.Measure(constraint);
        // Under an unbounded constraint the control asks for 700 wide and its MinHeight tall.
        // Otherwise it takes the whole offered size.
        return new Size(double.IsInfinity(constraint.Width) ? 700 : constraint.Width,
                        double.IsInfinity(constraint.Height) ? MinHeight : constraint.Height);
    }

    protected override Size ArrangeOverride(Size arrangeBounds)
    {
        _root.Arrange(new Rect(arrangeBounds));
        return arrangeBounds;
    }

    private void Redraw()
    {
        _root.Children.Clear();
        _root.RowDefinitions.Clear();
        _root.ColumnDefinitions.Clear();
        // With no view model, no presenter or no days, the grid is left empty after the clear
        // above.
        if (DataContext is not ShellViewModel vm || vm.Presenter is null || vm.AuspiciousDays.Count == 0)
        {
            return;
        }

        var days = vm.AuspiciousDays;
        var first = days[0].Date;
        // The weekday of the first of the month (Sunday = 0) gives the number of blank cells
        // before day 1. The month comes from the first entry only.
        int leading = (int)new DateTime(first.Year, first.Month, 1).DayOfWeek;
        // Ceiling of cells over 7: a month starting on Wednesday (leading 3) with 31 days gives (3
        // + 31 + 6) / 7 = 5 week rows, below the auto-height header row.
        int rowCount = (leading + days.Count + 6) / 7;
        for (int c = 0; c < 7; c++)
        {
            _root.ColumnDefinitions.Add(new ColumnDefinition());
        }

        _root.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        for (int r = 0; r < rowCount; r++)
        {
            _root.RowDefinitions.Add(new RowDefinition());
        }

        // Columns run Sunday to Saturday, matching DayOfWeek order. Saturday's header is blue,
        // Sunday's red, and the others muted.
        string[] headers = { "日", "月", "火", "水", "木", "金", "土" };
        for (int c = 0; c < 7; c++)
        {
            var header = new TextBlock
            {
                Text = headers[c],
                FontSize = 12,
                FontWeight = FontWeights.SemiBold,
                Foreground = c == 6 ? ChartColors.New("#3B82C4")
                             : c == 0 ? ChartColors.New("#E0504F")
                             : ChartColors.Muted,
                HorizontalAlignment = HorizontalAlignment.Center,
                Margin = new Thickness(0, 0, 0, 6)
            };
            Grid.SetRow(header, 0);
            Grid.SetColumn(header, c);
            _root.Children.Add(header);
        }

        var today = DateOnly.FromDateTime(DateTime.Now);
        foreach (var day in days)
        {
            // Placement uses the day of the month, not the position in the list. With leading 3,
            // day 1 has index 3 (row 1, column 3) and day 31 has index 33 (row 5, column 5). Row 0
            // is the header.
            int index = leading + day.Date.Day - 1;
            int row = index / 7 + 1;
            int column = index % 7;
            // Only the first character of the rating is shown and used to choose the fill. An
            // empty rating shows "・" and falls to the white default.
            string rating = day.Rating.Length > 0 ? day.Rating[..1] : "・";
            string fill = rating switch
            {
                "◎" => "#E6F4EA",
                "○" => "#EEF6FF",
                "△" => "#FCEEEE",
                _ => "#FFFFFF"
            };
            var box = new Border
            {
                Margin = new Thickness(2),
                CornerRadius = new CornerRadius(8),
                Background = ChartColors.New(fill),
                BorderBrush = day.Date == today ? ChartColors.Accent : ChartColors.Grid,
                BorderThickness = new Thickness(day.Date == today ? 2 : 1),
                Padding = new Thickness(6, 4, 6, 4)
            };
            var stack = new StackPanel();
            var head = new DockPanel { LastChildFill = false };
            var dayText = new TextBlock
            {
                Text = day.Date.Day.ToString(),
                FontSize = 13,
                FontWeight = FontWeights.SemiBold,
                Foreground = column == 6 ? ChartColors.New("#3B82C4")
                             : column == 0 ? ChartColors.New("#E0504F")
                             : ChartColors.Ink
            };
            DockPanel.SetDock(dayText, Dock.Left);
            head.Children.Add(dayText);
            var ratingText = new TextBlock
            {
                Text = rating,
                FontSize = 13,
                Foreground = ChartColors.Ink
            };
            DockPanel.SetDock(ratingText, Dock.Right);
            head.Children.Add(ratingText);
            stack.Children.Add(head);
            stack.Children.Add(new TextBlock { Text = day.Kanji, FontSize = 12, Foreground = ChartColors.Ink });
            stack.Children.Add(new TextBlock { Text = day.TenGod, FontSize = 10.5, Foreground = ChartColors.Muted });
            // The "空亡" line is added only for void days, so those cells are one line taller.
            if (day.IsVoid)
            {
                stack.Children.Add(new TextBlock { Text = "空亡", FontSize = 9.5, Foreground = ChartColors.New("#B45309") });
            }

            box.Child = stack;
            Grid.SetRow(box, row);
            Grid.SetColumn(box, column);
            _root.Children.Add(box);
        }
    }
}
