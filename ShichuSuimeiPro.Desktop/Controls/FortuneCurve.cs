/*
 * Plots presenter scores as a polyline over either annual rows or life-period rows, chosen by the
 * Mode property. Each point carries a TenGod caption above it and a bottom label taken from the
 * year or age range. The current point is drawn larger and red. The canvas is cleared and rebuilt
 * whenever Mode, the DataContext or the size changes, and on every arrange.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using ShichuSuimeiPro.Presentation.ViewModels;

namespace ShichuSuimeiPro.Desktop.Controls;

public sealed class FortuneCurve : Control
{
    /// <summary>
    /// Defaults to "luck". Any value other than "annual" plots LuckRows. Changing it calls Redraw
    /// directly, besides marking render as affected.
    /// </summary>
    public static readonly DependencyProperty ModeProperty =
        DependencyProperty.Register(nameof(Mode), typeof(string), typeof(FortuneCurve),
            new FrameworkPropertyMetadata("luck", FrameworkPropertyMetadataOptions.AffectsRender,
                (d, _) => ((FortuneCurve)d).Redraw()));

    private readonly Canvas _canvas = new();

    public FortuneCurve()
    {
        AddVisualChild(_canvas);
        AddLogicalChild(_canvas);
        DataContextChanged += (_, _) => Redraw();
        SizeChanged += (_, _) => Redraw();
        MinHeight = 200;
    }

    public string Mode
    {
        get => (string)GetValue(ModeProperty);
        set => SetValue(ModeProperty, value);
    }

    protected override int VisualChildrenCount => 1;

    protected override Visual GetVisualChild(int index) => _canvas;

    protected override Size MeasureOverride(Size constraint)
    {
        var size = new Size(double.IsInfinity(constraint.Width) ? 560 : constraint.Width,
                            double.IsInfinity(constraint.Height) ? MinHeight : constraint.Height);
        _canvas.Measure(size);
        return size;
    }

    protected override Size ArrangeOverride(Size arrangeBounds)
    {
        _canvas.Arrange(new Rect(arrangeBounds));
        Redraw();
        return arrangeBounds;
    }

    private void Redraw()
    {
        _canvas.Children.Clear();
        if (DataContext is not ShellViewModel vm || vm.Presenter is not { } presenter)
        {
            return;
        }

        // Both sources are projected to the same tuple shape. Item1 is the Year or the Ages text
        // and serves as the x-axis label.
        var points = Mode == "annual"
            ? presenter.AnnualRows.Select(a => (a.Year, a.TenGod, a.Score, a.IsCurrent)).ToArray()
            : presenter.LuckRows.Select(l => (l.Ages, l.TenGod, l.Score, l.IsCurrent)).ToArray();
        if (points.Length == 0)
        {
            return;
        }

        double width = ActualWidth <= 0 ? 560 : ActualWidth;
        double height = ActualHeight <= 0 ? MinHeight : ActualHeight;
        // The bottom 40 pixels are kept for x labels, the top 14 are padding, and 8 pixels of
        // margin sit on each side.
        const double labelArea = 40;
        double plotW = width - 16;
        double plotH = height - 14 - labelArea;
        // Points spread evenly from x = 8 to width - 8. At width 560 with 5 points, index 2 lands
        // at 8 + 544 * 2 / 4 = 280. A single point is centred.
        double X(int index) => points.Length == 1 ? 8 + plotW / 2 : 8 + plotW * index / (points.Length - 1);
        // Scores are clamped to 0 to 100, with 100 at the top. At height 200, plotH is 146, so a
        // score of 50 maps to 14 + 73 = 87.
        double Y(int score) => 14 + plotH * (1 - Math.Clamp(score / 100.0, 0, 1));
        // Gridlines mark scores 0, 50 and 100, using the same mapping as Y.
        foreach (var fraction in new[] { 0.0, 0.5, 1.0 })
        {
            double gy = 14 + plotH * (1 - fraction);
            _canvas.Children.Add(new Line { X1 = 8, Y1 = gy, X2 = width - 8, Y2 = gy, Stroke = ChartColors.Grid, StrokeThickness = 1 });
        }

        // The line is added before the dots, so the dots are drawn on top of it.
        var line = new Polyline { Stroke = ChartColors.Accent, StrokeThickness = 2.4 };
        for (int i = 0; i < points.Length; i++)
        {
            line.Points.Add(new Point(X(i), Y(points[i].Score)));
        }

        _canvas.Children.Add(line);
        for (int i = 0; i < points.Length; i++)
        {
            double cx = X(i);
            double cy = Y(points[i].Score);
            // The current point is 12 pixels across and red. Others are 8 pixels and in the accent
            // colour. A white outline separates each dot from the line.
            var dot = new Ellipse
            {
                Width = points[i].IsCurrent ? 12 : 8,
                Height = points[i].IsCurrent ? 12 : 8,
                Fill = points[i].IsCurrent ? ChartColors.New("#E0504F") : ChartColors.Accent,
                Stroke = Brushes.White,
                StrokeThickness = 1.5
            };
            Canvas.SetLeft(dot, cx - dot.Width / 2);
            Canvas.SetTop(dot, cy - dot.Height / 2);
            _canvas.Children.Add(dot);
            var tenGod = new TextBlock { Text = points[i].TenGod, FontSize = 10, Foreground = ChartColors.Muted };
            tenGod.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            Canvas.SetLeft(tenGod, cx - tenGod.DesiredSize.Width / 2);
            // The TenGod caption sits 20 pixels above the point's centre, horizontally centred on
            // it.
            Canvas.SetTop(tenGod, cy - 20);
            _canvas.Children.Add(tenGod);
            var label = new TextBlock
            {
                Text = points[i].Item1,
                FontSize = 10.5,
                Foreground = points[i].IsCurrent ? ChartColors.Ink : ChartColors.Muted,
                FontWeight = points[i].IsCurrent ? FontWeights.SemiBold : FontWeights.Normal
            };
            label.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            Canvas.SetLeft(label, cx - label.DesiredSize.Width / 2);
            // Labels sit 8 pixels into the reserved bottom band, and the current one is darker and
            // semibold.
            Canvas.SetTop(label, height - labelArea + 8);
            _canvas.Children.Add(label);
        }
    }
}
