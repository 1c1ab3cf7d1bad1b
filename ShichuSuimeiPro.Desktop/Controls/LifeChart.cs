/*
 * Plots luck periods as a polyline of score against age. Each row's start age is parsed from its
 * Ages text, and its point sits at the middle of that ten-year span. Dots and stem-branch labels
 * sit on the line, with age and ten-god labels in a strip below. A dashed vertical marker shows
 * the age at the chart's annual base year. The control owns one Canvas, which Redraw empties and
 * rebuilds on data-context change, on resize and on every arrange. Layout uses fixed margins: 8 px
 * left and right, 16 px at the top, and a 44 px bottom strip for the two text rows.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using ShichuSuimeiPro.Presentation.ViewModels;

namespace ShichuSuimeiPro.Desktop.Controls;

/// <summary>大運軌跡の折れ線グラフ。Canvasに各セグメントを描画します。</summary>
public sealed class LifeChart : Control
{
    private readonly Canvas _canvas = new();

    public LifeChart()
    {
        AddVisualChild(_canvas);
        AddLogicalChild(_canvas);
        DataContextChanged += (_, _) => Redraw();
        SizeChanged += (_, _) => Redraw();
        MinHeight = 220;
    }

    protected override int VisualChildrenCount => 1;
    protected override Visual GetVisualChild(int index) => _canvas;

    /// <summary>
    /// Falls back to 900 wide and MinHeight tall only when the offered space is unbounded.
    /// </summary>
    protected override Size MeasureOverride(Size constraint)
    {
        var desired = new Size(
            double.IsInfinity(constraint.Width) ? 900 : constraint.Width,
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
        // Draws nothing without a Presenter or with no luck rows.
        if (DataContext is not ShellViewModel vm || vm.Presenter is null) return;
        var rows = vm.Presenter.LuckRows;
        if (rows.Count == 0) return;

        var width = ActualWidth <= 0 ? 900 : ActualWidth;
        var height = ActualHeight <= 0 ? MinHeight : ActualHeight;
        // For a 900×220 control the plot area is 884 × 160.
        var plotW = width - 8 - 8;
        var plotH = height - 16 - 44;

        var ages = rows.Select(r => ParseStartAge(r.Ages)).ToArray();
        var minAge = ages.Min();
        // Adding 10 makes the last period's full decade fit: start ages 4, 14, … 74 give an axis
        // from 4 to 84.
        var maxAge = ages.Max() + 10;

        // Maps age linearly across the plot. With the 4–84 axis and plotW 884, age 9 maps to 8 +
        // 884·5/80 = 63.25.
        double XAge(double age) => 8 + plotW * ((age - minAge) / Math.Max(1, (maxAge - minAge)));
        // Scores are clamped to 0–100, so 100 sits on the top edge (y = 16) and 0 on the bottom; a
        // score of 75 with plotH 160 gives y = 56.
        double ScoreY(int score) => 16 + plotH * (1.0 - Math.Clamp(score / 100.0, 0.0, 1.0));

        // ガイド線
        foreach (var level in new[] { 0.0, 0.5, 1.0 })
        {
            // Guide lines at scores 0, 50 and 100.
            var y = 16 + plotH * (1 - level);
            _canvas.Children.Add(new Line
            {
                X1 = 8, Y1 = y, X2 = width - 8, Y2 = y,
                Stroke = ChartColors.Grid, StrokeThickness = 1
            });
        }

        // 曲線
        var points = new Polyline();
        for (int i = 0; i < rows.Count; i++)
        {
            // Adding 5 centres each point in its decade.
            var age = ages[i] + 5;
            points.Points.Add(new Point(XAge(age), ScoreY(rows[i].Score)));
        }
        points.Stroke = ChartColors.Accent;
        points.StrokeThickness = 2.4;
        _canvas.Children.Add(points);

        // ドットとラベル
        for (int i = 0; i < rows.Count; i++)
        {
            var ageStart = ages[i];
            var x = XAge(ageStart + 5);
            var y = ScoreY(rows[i].Score);

            // The current period gets a larger red dot.
            var dot = new Ellipse
            {
                Width = rows[i].IsCurrent ? 12 : 8,
                Height = rows[i].IsCurrent ? 12 : 8,
                Fill = rows[i].IsCurrent ? ChartColors.New("#E0504F") : ChartColors.Accent,
                Stroke = Brushes.White,
                StrokeThickness = 1.5
            };
            Canvas.SetLeft(dot, x - dot.Width / 2);
            Canvas.SetTop(dot, y - dot.Height / 2);
            _canvas.Children.Add(dot);

            var label = new TextBlock
            {
                Text = rows[i].Kanji,
                FontSize = 11,
                Foreground = ChartColors.Ink
            };
            label.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            Canvas.SetLeft(label, x - label.DesiredSize.Width / 2);
            // Stem-branch text sits 22 px above the point.
            Canvas.SetTop(label, y - 22);
            _canvas.Children.Add(label);

            var ageLabel = new TextBlock
            {
                Text = $"{ageStart}歳",
                FontSize = 10,
                Foreground = rows[i].IsCurrent ? ChartColors.Ink : ChartColors.Muted,
                FontWeight = rows[i].IsCurrent ? FontWeights.SemiBold : FontWeights.Normal
            };
            ageLabel.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            Canvas.SetLeft(ageLabel, x - ageLabel.DesiredSize.Width / 2);
            // Age label 8 px into the bottom strip; the ten-god label below it sits at 22 px.
            Canvas.SetTop(ageLabel, height - 44 + 8);
            _canvas.Children.Add(ageLabel);

            var god = new TextBlock
            {
                Text = rows[i].TenGod,
                FontSize = 9.5,
                Foreground = ChartColors.Muted
            };
            god.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            Canvas.SetLeft(god, x - god.DesiredSize.Width / 2);
            Canvas.SetTop(god, height - 44 + 22);
            _canvas.Children.Add(god);
        }

        // 現在位置のマーカー
        var currentAge = vm.LastChart!.AnnualBaseYear - vm.LastChart.Input.BirthDate.Year;
        // The marker is drawn only when that age lies on the plotted axis.
        if (currentAge >= minAge && currentAge <= maxAge)
        {
            var x = XAge(currentAge);
            _canvas.Children.Add(new Line
            {
                X1 = x, Y1 = 16, X2 = x, Y2 = 16 + plotH,
                Stroke = ChartColors.New("#E0504F"),
                StrokeThickness = 1.4,
                StrokeDashArray = new DoubleCollection { 3, 3 }
            });
        }
    }

    /// <summary>
    /// Keeps the text before the first '-' and parses only its digits: "4-13" → 4 and "14歳-23歳" →
    /// 14. With no '-' every digit in the string is joined, and text with no digits gives 0.
    /// </summary>
    private static int ParseStartAge(string ages)
    {
        var idx = ages.IndexOf('-');
        if (int.TryParse(new string((idx > 0 ? ages.Substring(0, idx) : ages).Where(char.IsDigit).ToArray()), out var v))
        {
            return v;
        }

        return 0;
    }
}
