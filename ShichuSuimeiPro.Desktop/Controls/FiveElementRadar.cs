/*
 * Draws a five-axis radar chart of the presenter's ElementRows on a Canvas. The canvas is the
 * control's only visual and logical child and is cleared and repainted on every DataContext
 * change, size change and arrange. Only the first five rows are drawn, each row's Percent setting
 * how far its vertex lies from the centre. The element name labels and the vertex dots are
 * coloured per element.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using ShichuSuimeiPro.Presentation.ViewModels;

namespace ShichuSuimeiPro.Desktop.Controls;

public sealed class FiveElementRadar : Control
{
    private readonly Canvas _canvas = new();

    public FiveElementRadar()
    {
        AddVisualChild(_canvas);
        AddLogicalChild(_canvas);
        DataContextChanged += (_, _) => Redraw();
        SizeChanged += (_, _) => Redraw();
        MinHeight = 240;
    }

    protected override int VisualChildrenCount => 1;

    protected override Visual GetVisualChild(int index) => _canvas;

    protected override Size MeasureOverride(Size constraint)
    {
        var size = new Size(double.IsInfinity(constraint.Width) ? 280 : constraint.Width,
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

        var rows = presenter.ElementRows;
        // With fewer than five rows the chart stays blank.
        if (rows.Count < 5)
        {
            return;
        }

        double w = ActualWidth <= 0 ? 280 : ActualWidth;
        double h = ActualHeight <= 0 ? MinHeight : ActualHeight;
        // The centre sits 4 pixels below the middle. The radius leaves 34 pixels of margin for
        // labels but never drops below 40. At 280 by 240 it is min(280, 240) / 2 - 34 = 86.
        double cx = w / 2, cy = h / 2 + 4;
        double radius = Math.Max(40, Math.Min(w, h) / 2 - 34);
        const int count = 5;
        Point Vertex(double ratio, int i)
        {
            // Axis 0 points straight up (-π/2), and each later axis turns a further 72 degrees
            // clockwise on screen, because y grows downward.
            double angle = -Math.PI / 2 + 2 * Math.PI * i / count;
            return new Point(cx + radius * ratio * Math.Cos(angle), cy + radius * ratio * Math.Sin(angle));
        }

        // Concentric pentagons at quarter steps of the full radius form the background scale.
        foreach (var ring in new[] { 0.25, 0.5, 0.75, 1.0 })
        {
            var grid = new Polygon
            {
                Stroke = ChartColors.Grid,
                StrokeThickness = 1,
                Fill = Brushes.Transparent
            };
            for (int i = 0; i < count; i++)
            {
                grid.Points.Add(Vertex(ring, i));
            }

            _canvas.Children.Add(grid);
        }

        for (int i = 0; i < count; i++)
        {
            var end = Vertex(1, i);
            _canvas.Children.Add(new Line { X1 = cx, Y1 = cy, X2 = end.X, Y2 = end.Y, Stroke = ChartColors.Grid, StrokeThickness = 1 });
            // Labels sit at 118% of the radius, outside the outer ring. Each is measured first so
            // its centre, not its top-left corner, lands on that point.
            var label = Vertex(1.18, i);
            var text = new TextBlock
            {
                Text = rows[i].Element,
                FontSize = 14,
                FontWeight = FontWeights.SemiBold,
                Foreground = ChartColors.Element(rows[i].Element)
            };
            text.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            Canvas.SetLeft(text, label.X - text.DesiredSize.Width / 2);
            Canvas.SetTop(text, label.Y - text.DesiredSize.Height / 2);
            _canvas.Children.Add(text);
        }

        var shape = new Polygon
        {
            Stroke = ChartColors.Accent,
            StrokeThickness = 2,
            Fill = ChartColors.New("#4F46E5")
        };
        // The fill is drawn at 16% opacity so the grid stays visible through the polygon.
        shape.Fill!.Opacity = 0.16;
        for (int i = 0; i < count; i++)
        {
            // Percent is read as 0 to 100 and clamped to 4% to 100% of the radius. Zero still
            // leaves a small visible vertex, and values over 100 stop at the outer ring.
            double ratio = Math.Clamp(rows[i].Percent / 100.0, 0.04, 1);
            shape.Points.Add(Vertex(ratio, i));
        }

        _canvas.Children.Add(shape);
        for (int i = 0; i < count; i++)
        {
            // The same clamped ratio as the polygon, so each dot sits on its vertex. The 3.5
            // offset centres the 7-pixel dot.
            var point = Vertex(Math.Clamp(rows[i].Percent / 100.0, 0.04, 1), i);
            var dot = new Ellipse { Width = 7, Height = 7, Fill = ChartColors.Element(rows[i].Element) };
            Canvas.SetLeft(dot, point.X - 3.5);
            Canvas.SetTop(dot, point.Y - 3.5);
            _canvas.Children.Add(dot);
        }
    }
}
