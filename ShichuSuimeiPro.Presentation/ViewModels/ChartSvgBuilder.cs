/*
 * Draws the report's charts as SVG text for the PDF: the five-element radar, the luck curve and
 * the relation wheel (in that order, the order the report exporter reads them), and a month's day
 * calendar. The radar, the curve and the calendar draw what the desktop's WPF controls draw
 * (FiveElementRadar, FortuneCurve, DayFortuneCalendar) from the same presenter rows and days, with
 * the same sizes, proportions and colours. The wheel draws RelationGraph's relations between the
 * pillars on the ring of the twelve branches that the report's wheel page describes, with the
 * current luck cycle and year added outside.
 */
using System.Globalization;
using System.Security;
using System.Text;
using ShichuSuimeiPro.Core.Services;

namespace ShichuSuimeiPro.Presentation.ViewModels;

/// <summary>鑑定書PDFに載せる図（SVG）。</summary>
public static class ChartSvgBuilder
{
    /// <summary>
    /// Set once as font-family on the root svg element by Open; text elements do not set their own
    /// family.
    /// </summary>
    private const string Font = "IPAexMincho, 'Yu Mincho', serif";
    private const string Ink = "#1F2430";
    private const string Muted = "#6B7280";
    private const string Grid = "#E6E8EF";
    private const string Accent = "#4F46E5";
    private const string Red = "#E0504F";
    private const string Blue = "#3B82C4";

    /// <summary>[0] 五行レーダー、[1] 大運の運気曲線、[2] 四柱の関係図。</summary>
    public static IReadOnlyList<string> Build(ChartPresenter presenter) =>
        [Radar(presenter.ElementRows), LuckCurve(presenter.LuckRows), RelationWheel(presenter)];

    /// <summary>月の日運カレンダー（日曜始まり、各日に吉凶・干支・通変星・空亡）。</summary>
    public static string DayCalendarSvg(IReadOnlyList<AuspiciousDay> days, int year, int month, string voidLabel)
    {
        // Calendar geometry: 700 wide split into 7 columns of 100, a 24-high weekday header, and
        // 72-high week rows.
        const double width = 700, headerH = 24, cellH = 72;
        var cellW = width / 7;
        // DayOfWeek counts from Sunday as 0, so this is the number of blank cells before day 1 in
        // a Sunday-first grid.
        var leading = (int)new DateTime(year, month, 1).DayOfWeek;
        // This is the ceiling of (blanks + days) / 7. For example, a 31-day month starting on a
        // Saturday gives (6 + 31 + 6) / 7 = 6 rows, and a total height of 24 + 6 × 72 = 456.
        var rows = (leading + DateTime.DaysInMonth(year, month) + 6) / 7;
        var svg = Open(width, headerH + rows * cellH);
        string[] headers = ["日", "月", "火", "水", "木", "金", "土"];
        for (var c = 0; c < 7; c++)
            Text(svg, cellW * c + cellW / 2, 16, headers[c], 12, c == 6 ? Blue : c == 0 ? Red : Muted, "middle", bold: true);
        // Days outside the requested month are skipped. Two entries for the same date would draw
        // on top of each other in one cell.
        foreach (var day in days.Where(d => d.Date.Year == year && d.Date.Month == month))
        {
            // The grid position comes from the blank count. With 6 blanks, day 1 lands at index 6
            // (column 6, row 0) and day 2 at index 7 (column 0, row 1).
            var index = leading + day.Date.Day - 1;
            var column = index % 7;
            var x = cellW * column + 2;
            var y = headerH + (index / 7) * cellH + 2;
            // Only the first character of Rating picks the mark and the fill. An empty rating
            // shows "・", and any mark without a listed fill gets a white cell.
            var rating = day.Rating.Length > 0 ? day.Rating[..1] : "・";
            var fill = rating switch { "◎" => "#E6F4EA", "○" => "#EEF6FF", "△" => "#FCEEEE", _ => "#FFFFFF" };
            // Each cell is inset by 2 on every side, which is why the width and height are reduced
            // by 4.
            svg.Append($"<rect x=\"{N(x)}\" y=\"{N(y)}\" width=\"{N(cellW - 4)}\" height=\"{N(cellH - 4)}\" rx=\"8\" fill=\"{fill}\" stroke=\"{Grid}\"/>");
            Text(svg, x + 6, y + 16, day.Date.Day.ToString(CultureInfo.InvariantCulture), 13, column == 6 ? Blue : column == 0 ? Red : Ink, bold: true);
            // The rating mark is right-aligned 10 units in from the cell's right edge, opposite
            // the day number.
            Text(svg, x + cellW - 10, y + 16, rating, 13, Ink, "end");
            Text(svg, x + 6, y + 34, day.Kanji, 12, Ink);
            Text(svg, x + 6, y + 49, day.TenGod, 10.5, Muted);
            // The void label takes the fourth text line only for days flagged IsVoid; other cells
            // leave that line empty.
            if (day.IsVoid) Text(svg, x + 6, y + 63, voidLabel, 9.5, "#B45309");
        }
        return Close(svg);
    }

    /// <summary>
    /// Draws only when there are at least five rows, and uses the first five. With fewer rows, the
    /// result is an empty svg of the full size.
    /// </summary>
    private static string Radar(IReadOnlyList<ElementRow> rows)
    {
        const double w = 280, h = 240;
        var svg = Open(w, h);
        if (rows.Count >= 5)
        {
            // The radius is min(280, 240) / 2 − 34 = 86, with a floor of 40. The centre is moved
            // down by 4 to leave room for the top label.
            double cx = w / 2, cy = h / 2 + 4, radius = Math.Max(40, Math.Min(w, h) / 2 - 34);
            (double X, double Y) Vertex(double ratio, int i)
            {
                // The first vertex points straight up, and each next one is 72° further clockwise,
                // because y grows downward in SVG.
                var angle = -Math.PI / 2 + 2 * Math.PI * i / 5;
                return (cx + radius * ratio * Math.Cos(angle), cy + radius * ratio * Math.Sin(angle));
            }
            string Points(Func<int, double> ratio) => string.Join(" ", Enumerable.Range(0, 5).Select(i => { var p = Vertex(ratio(i), i); return $"{N(p.X)},{N(p.Y)}"; }));
            // Grid rings are drawn at quarter steps of the full radius; each ring is a pentagon
            // through the five axes.
            foreach (var ring in new[] { 0.25, 0.5, 0.75, 1.0 })
                svg.Append($"<polygon points=\"{Points(_ => ring)}\" fill=\"none\" stroke=\"{Grid}\"/>");
            // The percent is mapped to 0–1 and clamped to a minimum of 0.04, so a 0% element still
            // sits just off the centre. For example, 50% gives 0.5 × 86 = 43 units out.
            double Ratio(int i) => Math.Clamp(rows[i].Percent / 100.0, 0.04, 1);
            for (var i = 0; i < 5; i++)
            {
                var end = Vertex(1, i);
                svg.Append($"<line x1=\"{N(cx)}\" y1=\"{N(cy)}\" x2=\"{N(end.X)}\" y2=\"{N(end.Y)}\" stroke=\"{Grid}\"/>");
                // Labels sit 18% beyond the outer ring; the +5 roughly centres the text baseline
                // on that point.
                var label = Vertex(1.18, i);
                Text(svg, label.X, label.Y + 5, rows[i].Element, 14, ElementColor(rows[i].Element), "middle", bold: true);
            }
            svg.Append($"<polygon points=\"{Points(Ratio)}\" fill=\"{Accent}\" fill-opacity=\"0.16\" stroke=\"{Accent}\" stroke-width=\"2\"/>");
            // The dots are drawn after the filled polygon so they stay on top of its outline.
            for (var i = 0; i < 5; i++)
            {
                var p = Vertex(Ratio(i), i);
                svg.Append($"<circle cx=\"{N(p.X)}\" cy=\"{N(p.Y)}\" r=\"3.5\" fill=\"{ElementColor(rows[i].Element)}\"/>");
            }
        }
        return Close(svg);
    }

    /// <summary>
    /// Draws nothing but the empty svg when there are no rows.
    /// </summary>
    private static string LuckCurve(IReadOnlyList<LuckRow> rows)
    {
        const double width = 560, height = 200, labelArea = 40;
        var svg = Open(width, height);
        if (rows.Count > 0)
        {
            var plotW = width - 16;
            // The plot area is 544 wide and 200 − 14 − 40 = 146 high; the bottom 40 is reserved
            // for the age labels.
            var plotH = height - 14 - labelArea;
            // A single row is centred at x = 280. Otherwise the rows are spread evenly from 8 to
            // 552; for example, 10 rows are about 60.4 apart.
            double X(int i) => rows.Count == 1 ? 8 + plotW / 2 : 8 + plotW * i / (rows.Count - 1);
            // Scores are clamped to 0–100 and y is inverted, so 100 sits at the top line (y = 14)
            // and 50 gives 14 + 73 = 87.
            double Y(int score) => 14 + plotH * (1 - Math.Clamp(score / 100.0, 0, 1));
            // Reference lines are drawn at 0, 50 and 100.
            foreach (var fraction in new[] { 0.0, 0.5, 1.0 })
            {
                var gy = 14 + plotH * (1 - fraction);
                svg.Append($"<line x1=\"8\" y1=\"{N(gy)}\" x2=\"{N(width - 8)}\" y2=\"{N(gy)}\" stroke=\"{Grid}\"/>");
            }
            svg.Append($"<polyline points=\"{string.Join(" ", rows.Select((r, i) => $"{N(X(i))},{N(Y(r.Score))}"))}\" fill=\"none\" stroke=\"{Accent}\" stroke-width=\"2.4\"/>");
            for (var i = 0; i < rows.Count; i++)
            {
                var r = rows[i];
                // The current luck cycle gets a larger red dot; the others get accent dots. The
                // white stroke separates each dot from the line beneath it.
                svg.Append($"<circle cx=\"{N(X(i))}\" cy=\"{N(Y(r.Score))}\" r=\"{(r.IsCurrent ? 6 : 4)}\" fill=\"{(r.IsCurrent ? Red : Accent)}\" stroke=\"#FFFFFF\" stroke-width=\"1.5\"/>");
                Text(svg, X(i), Y(r.Score) - 10, r.TenGod, 10, Muted, "middle");
                // Age labels share one baseline at y = 180, and only the current cycle's label is
                // dark and bold.
                Text(svg, X(i), height - labelArea + 20, r.Ages, 10.5, r.IsCurrent ? Ink : Muted, "middle", bold: r.IsCurrent);
            }
        }
        return Close(svg);
    }

    /// <summary>
    /// 十二支の円環。命式の四支を強調し、命式内の関係（RelationGraph と同じ辺）を弦で結ぶ。
    /// 現在の大運・年運の支は外側に薄く置き、命式との関係を別の色の破線で結ぶ（鑑定書の凡例どおり）。
    /// </summary>
    private static string RelationWheel(ChartPresenter presenter)
    {
        // The wheel is 320 square and centred at 160, with the twelve branches on a ring of radius
        // 108.
        const double size = 320, center = 160, ring = 108;
        var svg = Open(size, size);
        (double X, double Y) At(string branch, double radius)
        {
            // Each step of BranchIndex is 30° around the ring, starting at the top and going
            // clockwise.
            var angle = -Math.PI / 2 + 2 * Math.PI * Sexagenary.BranchIndex(branch) / 12;
            return (center + radius * Math.Cos(angle), center + radius * Math.Sin(angle));
        }
        void Chord(string from, string to, string color, bool dashed)
        {
            // Chord ends are pulled 15 units inside the ring so they stop short of the branch
            // circles.
            var (ax, ay) = At(from, ring - 15);
            var (bx, by) = At(to, ring - 15);
            // The control point is halfway between the chord's midpoint and the centre, so every
            // chord bows toward the middle. Two opposite branches have their midpoint at the
            // centre, so the control point is the centre and the chord is a straight line through
            // it.
            var (cx, cy) = ((ax + bx) / 4 + center / 2, (ay + by) / 4 + center / 2);
            svg.Append($"<path d=\"M {N(ax)} {N(ay)} Q {N(cx)} {N(cy)} {N(bx)} {N(by)}\" fill=\"none\" stroke=\"{color}\" stroke-width=\"{(dashed ? "1.6" : "2.2")}\"{(dashed ? " stroke-dasharray=\"4 3\"" : "")}/>");
        }

        // 命式の四柱（時刻不明の時柱は「—」なので除く）。
        var natal = presenter.PillarLabels.Where(l => l.Value.Length == 2).Select(l => (l.Label, Stem: l.Value[..1], Branch: l.Value[1..])).ToList();
        // When no pillar has the label, FirstOrDefault yields a default tuple whose Branch is
        // null. That is how edges to the missing hour pillar are skipped.
        string? BranchOf(string label) => natal.FirstOrDefault(n => n.Label == label).Branch;
        svg.Append($"<circle cx=\"{N(center)}\" cy=\"{N(center)}\" r=\"{N(ring)}\" fill=\"none\" stroke=\"{Grid}\"/>");
        foreach (var edge in presenter.RelationEdges)
        {
            // An edge is skipped if either end is not a natal pillar, or if both pillars share a
            // branch, because the chord would have zero length.
            if (BranchOf(edge.From) is not { } a || BranchOf(edge.To) is not { } b || a == b) continue;
            Chord(a, b, WheelColor(edge.Category), dashed: false);
        }
        // Each of these is null when no row is marked current; the length check below then skips
        // that period.
        var luck = presenter.LuckRows.FirstOrDefault(l => l.IsCurrent)?.Kanji;
        var annual = presenter.AnnualRows.FirstOrDefault(a => a.IsCurrent)?.Kanji;
        // The luck cycle is drawn in the accent colour and the year in orange. The period text is
        // passed to DetectAgainst, while the marker labels it separately.
        foreach (var (kanji, color, period) in new[] { (luck, Accent, "大運"), (annual, "#D8943B", "流年") })
        {
            if (kanji is not { Length: 2 }) continue;
            var branch = kanji[1..];
            foreach (var hit in StemBranchRelations.DetectAgainst(natal, period, kanji[..1], branch))
            {
                // The natal pillar is read from the last '×'-separated part of Members and mapped
                // to its branch. No chord is drawn when that branch equals the period's own
                // branch.
                if (BranchOf(hit.Members.Split('×')[^1]) is { } target && target != branch) Chord(branch, target, color, dashed: true);
            }
            // The period marker sits 34 units outside the ring, beside its branch, so it does not
            // cover the natal circle.
            var (ox, oy) = At(branch, ring + 34);
            svg.Append($"<circle cx=\"{N(ox)}\" cy=\"{N(oy)}\" r=\"14\" fill=\"{color}\" fill-opacity=\"0.12\" stroke=\"{color}\" stroke-opacity=\"0.6\"/>");
            Text(svg, ox, oy - 2, period == "大運" ? "大運" : "年運", 7.5, color, "middle");
            Text(svg, ox, oy + 9, kanji, 9, color, "middle");
        }
        // Branch circles are drawn last so they sit above the chord ends. Natal branches are
        // tinted and bold, and list every pillar on that branch.
        foreach (var branch in Sexagenary.Branches)
        {
            var (x, y) = At(branch, ring);
            var pillars = natal.Where(n => n.Branch == branch).Select(n => n.Label).ToList();
            var isNatal = pillars.Count > 0;
            svg.Append($"<circle cx=\"{N(x)}\" cy=\"{N(y)}\" r=\"15\" fill=\"{(isNatal ? "#EEF2FF" : "#FFFFFF")}\" stroke=\"{(isNatal ? Accent : Grid)}\" stroke-width=\"{(isNatal ? "2.2" : "1")}\"/>");
            Text(svg, x, y + 5, branch, 14, isNatal ? Ink : Muted, "middle", bold: isNatal);
            if (isNatal)
            {
                var (lx, ly) = At(branch, ring - 30);
                Text(svg, lx, ly + 4, string.Join("・", pillars), 10, Accent, "middle");
            }
        }
        // This notice checks only the natal relation edges, so it can appear alongside dashed luck
        // or year chords.
        if (presenter.RelationEdges.Count == 0) Text(svg, 4, 14, "顕著な干合・支合・冲・刑・害・破はありません", 10, Muted);
        return Close(svg);
    }

    /// <summary>相関図の凡例の色（結びつき・冲・刑害破）。</summary>
    private static string WheelColor(string category) =>
        category.Contains('冲') ? Red
        : category.Contains('合') || category.Contains('会') ? "#22A06B"
        : category is "刑" or "害" or "破" ? "#8A8F98"
        : Muted;

    /// <summary>
    /// Any string that is not one of the five elements falls back to the muted colour.
    /// </summary>
    private static string ElementColor(string element) => element switch
    {
        "木" => "#22A06B",
        "火" => Red,
        "土" => "#D8943B",
        "金" => "#8A8F98",
        "水" => Blue,
        _ => Muted,
    };

    /// <summary>
    /// Width, height and viewBox are equal, so drawing units map one-to-one onto the svg's size.
    /// </summary>
    private static StringBuilder Open(double width, double height) =>
        new($"<svg xmlns=\"http://www.w3.org/2000/svg\" width=\"{N(width)}\" height=\"{N(height)}\" viewBox=\"0 0 {N(width)} {N(height)}\" font-family=\"{Font}\">");

    private static string Close(StringBuilder svg) => svg.Append("</svg>").ToString();

    /// <summary>
    /// The text is passed through SecurityElement.Escape, so characters such as &amp;, &lt; and
    /// quotes in labels are written as XML entities and do not end the element.
    /// </summary>
    private static void Text(StringBuilder svg, double x, double y, string text, double size, string color, string anchor = "start", bool bold = false) =>
        svg.Append($"<text x=\"{N(x)}\" y=\"{N(y)}\" font-size=\"{N(size)}\" fill=\"{color}\" text-anchor=\"{anchor}\"{(bold ? " font-weight=\"bold\"" : "")}>{SecurityElement.Escape(text)}</text>");

    /// <summary>
    /// Formats with invariant culture and at most two decimals, so separators are always '.'. For
    /// example, 43.333 becomes "43.33" and 100.0 becomes "100".
    /// </summary>
    private static string N(double value) => value.ToString("0.##", CultureInfo.InvariantCulture);
}
