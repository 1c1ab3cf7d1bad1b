/*
 * Draws a group's pairwise compatibility as a ring. Every member index found in the view model's
 * GroupPairs becomes a node, spaced evenly around a circle, and each pair becomes a line between
 * its two nodes with a score badge at the line's midpoint. The control hosts one Canvas as its
 * only visual and logical child. It rebuilds every shape from scratch when the data context or
 * size changes and on each arrange pass. Edges are added before nodes so the node bubbles paint
 * over the line ends.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using ShichuSuimeiPro.Presentation.ViewModels;

namespace ShichuSuimeiPro.Desktop.Controls;

/// <summary>グループ内のペア相性を円周上のノードとスコア付きエッジで描く。</summary>
public sealed class GroupRelationGraph : Control
{
    /// <summary>
    /// Sole child of the control; Redraw clears and refills it, so no shape survives from one draw
    /// to the next.
    /// </summary>
    private readonly Canvas _canvas = new();

    public GroupRelationGraph()
    {
        AddVisualChild(_canvas);
        AddLogicalChild(_canvas);
        DataContextChanged += (_, _) => Redraw();
        SizeChanged += (_, _) => Redraw();
        MinHeight = 320;
    }

    protected override int VisualChildrenCount => 1;
    protected override Visual GetVisualChild(int index) => _canvas;

    /// <summary>
    /// With unbounded space the control asks for 480 wide and MinHeight tall; otherwise it takes
    /// all the space offered.
    /// </summary>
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
        // Redraws on every arrange as well as on SizeChanged, so the drawing follows the current
        // size.
        Redraw();
        return arrangeBounds;
    }

    private void Redraw()
    {
        _canvas.Children.Clear();
        // Leaves the canvas empty when the DataContext is not a ShellViewModel or has no pairs.
        if (DataContext is not ShellViewModel vm || vm.GroupPairs.Count == 0)
        {
            return;
        }

        // メンバーを名前で一意化（同名には (n) を付ける）
        var nameByIndex = new Dictionary<int, string>();
        // The index is the member's identity, and names may repeat; if one index appears with
        // different names, the last pair seen sets the name.
        foreach (var pair in vm.GroupPairs)
        {
            nameByIndex[pair.AIndex] = pair.A;
            nameByIndex[pair.BIndex] = pair.B;
        }

        var orderedIndices = nameByIndex.Keys.OrderBy(k => k).ToList();
        // One distinct index, such as pairs that only join a member to itself, gives no ring to
        // draw.
        if (orderedIndices.Count < 2) return;

        var nameCount = nameByIndex.Values.GroupBy(v => v).ToDictionary(g => g.Key, g => g.Count());
        var displayLabel = new Dictionary<int, string>();
        var ordinalForName = new Dictionary<string, int>();
        foreach (var idx in orderedIndices)
        {
            var name = nameByIndex[idx];
            // Duplicate names get ordinals in ascending index order: two members named X at
            // indices 2 and 5 become X（1） and X（2）, while a unique name stays bare.
            int ord = ordinalForName.TryGetValue(name, out var cur) ? cur + 1 : 1;
            ordinalForName[name] = ord;
            displayLabel[idx] = nameCount[name] > 1 ? $"{name}（{ord}）" : name;
        }

        var w = ActualWidth <= 0 ? 480 : ActualWidth;
        var h = ActualHeight <= 0 ? MinHeight : ActualHeight;
        var centerX = w / 2;
        var centerY = h / 2;
        // Leaves a 56 px margin for the node bubbles and never goes below 60 px: a 480×320 control
        // gives 320/2 − 56 = 104.
        var radius = Math.Max(60, Math.Min(w, h) / 2 - 56);

        // 円周上に均等配置
        var positions = new Dictionary<int, Point>();
        for (int i = 0; i < orderedIndices.Count; i++)
        {
            // Starting at −π/2 puts the lowest index at the top, and the rest follow clockwise
            // because WPF's Y axis grows downward; four members land top, right, bottom, left.
            var angle = -Math.PI / 2 + (2 * Math.PI * i / orderedIndices.Count);
            positions[orderedIndices[i]] = new Point(centerX + radius * Math.Cos(angle), centerY + radius * Math.Sin(angle));
        }

        // エッジ
        foreach (var pair in vm.GroupPairs)
        {
            if (!positions.TryGetValue(pair.AIndex, out var p1) || !positions.TryGetValue(pair.BIndex, out var p2)) continue;
            var edgeBrush = ChartColors.New(pair.Score >= 80 ? "#22A06B" : pair.Score >= 65 ? "#4F46E5" : pair.Score >= 50 ? "#D8943B" : "#E0504F");
            var isDashed = pair.Score < 50;
            var line = new Line
            {
                X1 = p1.X, Y1 = p1.Y,
                X2 = p2.X, Y2 = p2.Y,
                Stroke = edgeBrush,
                StrokeThickness = pair.Score >= 80 ? 2.6 : pair.Score >= 50 ? 1.8 : 1.4,
                StrokeDashArray = isDashed ? new DoubleCollection { 4, 3 } : null
            };
            _canvas.Children.Add(line);

            var midX = (p1.X + p2.X) / 2;
            var midY = (p1.Y + p2.Y) / 2;
            var tag = new Border
            {
                Background = Brushes.White,
                BorderBrush = edgeBrush,
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(8),
                Padding = new Thickness(5, 0, 5, 0),
                Child = new TextBlock { Text = pair.Score.ToString(), FontSize = 11, Foreground = edgeBrush }
            };
            // Measured with infinite space so DesiredSize is known now and the badge can be
            // centred on the midpoint before the canvas's own layout pass.
            tag.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            Canvas.SetLeft(tag, midX - tag.DesiredSize.Width / 2);
            Canvas.SetTop(tag, midY - tag.DesiredSize.Height / 2);
            _canvas.Children.Add(tag);
        }

        // ノード
        foreach (var idx in orderedIndices)
        {
            var p = positions[idx];
            var node = new Border
            {
                CornerRadius = new CornerRadius(999),
                Background = ChartColors.New("#EEF2FF"),
                BorderBrush = ChartColors.Accent,
                BorderThickness = new Thickness(1.6),
                Padding = new Thickness(12, 8, 12, 8)
            };
            node.Child = new TextBlock
            {
                Text = displayLabel[idx],
                FontSize = 12.5,
                FontWeight = FontWeights.SemiBold,
                Foreground = ChartColors.Ink
            };
            // Same centring as the badges, so each bubble's centre sits exactly on its ring point.
            node.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            Canvas.SetLeft(node, p.X - node.DesiredSize.Width / 2);
            Canvas.SetTop(node, p.Y - node.DesiredSize.Height / 2);
            _canvas.Children.Add(node);
        }
    }
}
