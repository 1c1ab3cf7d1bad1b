/*
 * Draws the four pillars as square nodes in a row near the bottom and each relation edge from the
 * presenter as a quadratic arc above them, labelled with its category at the arc's control point.
 * Pillar names in Order key both node positions and edge endpoints, so an edge whose From or To is
 * not one of those four strings is skipped. As in the other charts, one Canvas is cleared and
 * refilled on data-context change, resize and arrange. Arcs go in before nodes so the nodes cover
 * their ends. When there are no edges, a note at the top-left stands in for the arcs.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using ShichuSuimeiPro.Presentation.ViewModels;

namespace ShichuSuimeiPro.Desktop.Controls;

/// <summary>年月日時の四柱関係図。干合・支合・冲・刑・害・破を4本の柱ノード上の線として描く。</summary>
public sealed class RelationGraph : Control
{
    /// <summary>
    /// Left-to-right slot order and the keys that edges must use; the distance between two indices
    /// sets an arc's height.
    /// </summary>
    private static readonly string[] Order = ["年", "月", "日", "時"];

    private readonly Canvas _canvas = new();

    public RelationGraph()
    {
        AddVisualChild(_canvas);
        AddLogicalChild(_canvas);
        DataContextChanged += (_, _) => Redraw();
        SizeChanged += (_, _) => Redraw();
        MinHeight = 220;
    }

    protected override int VisualChildrenCount => 1;
    protected override Visual GetVisualChild(int index) => _canvas;

    protected override Size MeasureOverride(Size constraint)
    {
        var desired = new Size(
            double.IsInfinity(constraint.Width) ? 480 : constraint.Width,
            double.IsInfinity(constraint.Height) ? MinHeight : constraint.Height);
        _canvas.Measure(desired);
        return desired;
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
        if (DataContext is not ShellViewModel vm || vm.Presenter is null) return;

        var width = ActualWidth <= 0 ? 480 : ActualWidth;
        var height = ActualHeight <= 0 ? MinHeight : ActualHeight;
        var labels = vm.Presenter.PillarLabels;
        // Node centres sit 64 px above the bottom, so the 60 px nodes leave 34 px below them.
        var baseY = height - 64;
        const double nodeSize = 60;
        // Four equal slots, each with a node centred in it: a width of 480 gives centres at 60,
        // 180, 300 and 420.
        var slotWidth = width / 4;

        var positions = new System.Collections.Generic.Dictionary<string, Point>();
        for (int i = 0; i < 4; i++)
        {
            positions[Order[i]] = new Point((slotWidth * i) + (slotWidth / 2), baseY);
        }

        // エッジ
        foreach (var edge in vm.Presenter.RelationEdges)
        {
            if (!positions.TryGetValue(edge.From, out var fromPoint) || !positions.TryGetValue(edge.To, out var toPoint)) continue;
            var brush = ChartColors.Relation(edge.Category);
            var distance = Math.Abs(IndexOf(edge.From) - IndexOf(edge.To));
            // Pillars farther apart get taller arcs: adjacent pillars raise the control point 68
            // px, and year to hour raises it 124 px. A quadratic curve peaks at half that offset,
            // so the label floats above the arc's apex.
            var arc = 40 + (distance * 28);
            var midPoint = new Point((fromPoint.X + toPoint.X) / 2, baseY - (nodeSize / 2) - arc);

            // Each arc starts and ends at the top centre of its nodes.
            var path = new PathFigure { StartPoint = new Point(fromPoint.X, baseY - (nodeSize / 2)) };
            path.Segments.Add(new QuadraticBezierSegment(midPoint, new Point(toPoint.X, baseY - (nodeSize / 2)), true));
            var geom = new PathGeometry();
            geom.Figures.Add(path);
            // Clash-type categories (冲, 刑, 害, 破) are thinner and dashed; any other category is
            // solid and 2.2 px.
            var isThin = edge.Category is "冲" or "刑" or "害" or "破";
            _canvas.Children.Add(new System.Windows.Shapes.Path
            {
                Data = geom,
                Stroke = brush,
                StrokeThickness = isThin ? 1.6 : 2.2,
                StrokeDashArray = isThin ? new DoubleCollection { 4, 3 } : null
            });

            // ラベル
            var tag = new Border
            {
                Background = Brushes.White,
                BorderBrush = brush,
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(8),
                Padding = new Thickness(6, 1, 6, 1),
                Child = new TextBlock { Text = edge.Category, FontSize = 11, Foreground = brush }
            };
            // Measured now so the label can be centred on the control point.
            tag.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            Canvas.SetLeft(tag, midPoint.X - (tag.DesiredSize.Width / 2));
            Canvas.SetTop(tag, midPoint.Y - (tag.DesiredSize.Height / 2));
            _canvas.Children.Add(tag);
        }

        // ノード
        for (int i = 0; i < 4; i++)
        {
            var point = positions[Order[i]];
            // Reads labels by slot index, so PillarLabels is taken to follow Order; a missing
            // entry shows a dash.
            var node = new Border
            {
                Width = nodeSize,
                Height = nodeSize,
                CornerRadius = new CornerRadius(12),
                Background = ChartColors.New("#EEF2FF"),
                BorderBrush = ChartColors.AccentSoft,
                BorderThickness = new Thickness(1.4),
                Child = new StackPanel
                {
                    Children =
                    {
                        new TextBlock { Text = Order[i] + "柱", FontSize = 11, Foreground = ChartColors.Muted, HorizontalAlignment = System.Windows.HorizontalAlignment.Center },
                        new TextBlock { Text = (labels.Count > i ? labels[i].Value : "—"), FontSize = 18, FontWeight = FontWeights.SemiBold, Foreground = ChartColors.Ink, HorizontalAlignment = System.Windows.HorizontalAlignment.Center }
                    },
                    VerticalAlignment = System.Windows.VerticalAlignment.Center
                }
            };
            Canvas.SetLeft(node, point.X - (nodeSize / 2));
            Canvas.SetTop(node, point.Y - (nodeSize / 2));
            _canvas.Children.Add(node);
        }

        // The nodes are still drawn when there are no edges; only this note is added.
        if (vm.Presenter.RelationEdges.Count == 0)
        {
            var note = new TextBlock
            {
                Text = "顕著な干合・支合・冲・刑・害・破はありません",
                FontSize = 12,
                Foreground = ChartColors.Muted
            };
            Canvas.SetLeft(note, 4);
            Canvas.SetTop(note, 8);
            _canvas.Children.Add(note);
        }
    }

    /// <summary>
    /// Returns −1 for an unknown name, but edges only reach this call after both endpoints are
    /// found in the lookup.
    /// </summary>
    private static int IndexOf(string pillar) => Array.IndexOf(Order, pillar);
}
