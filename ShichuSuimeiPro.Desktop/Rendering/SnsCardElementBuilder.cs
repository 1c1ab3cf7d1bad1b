/*
 * Assembles, without rendering, a WPF element tree for one share card: a two-row grid with the
 * template's content on top and a brand footer below. Build picks the theme's background, text and
 * muted brushes, asks SnsContentBuilder for the card data of the chosen template, and passes both
 * to one of three panel builders. Those builders size every font as a fraction of the card width
 * and every gap as a fraction of its height, so one layout scales between the square and tall
 * sizes. All text goes through one helper, and measuring, arranging and rendering are left to the
 * caller.
 */
namespace ShichuSuimeiPro.Desktop.Rendering;

using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ShichuSuimeiPro.Application.Operations;
using ShichuSuimeiPro.Core.Domain;
using ShichuSuimeiPro.Text;

/// <summary>
/// SNSカード画像を表す要素を WPF で組み立てるビルダ。
/// </summary>
/// <remarks>
/// テンプレ3種（今日の干支と運気ヒント・今日生まれの人の星・今週の暦）／配色3種
/// （ベーシック／アクセント／ニュートラル）を指定サイズで組み立てる。
/// 描画と保存は <c>SnsCardImageExporter</c> が行う。
/// </remarks>
public static class SnsCardElementBuilder
{
    /// <summary>
    /// SNSカード画像の <see cref="FrameworkElement"/> を組み立てる（描画処理はしない）。
    /// </summary>
    /// <param name="chart">命式表。</param>
    /// <param name="template">テンプレ種別。</param>
    /// <param name="date">ベースの日付。</param>
    /// <param name="theme">配色テーマ。</param>
    /// <param name="profile">フッタに載せる流派情報。</param>
    /// <param name="width">画像幅（ピクセル）。</param>
    /// <param name="height">画像高さ（ピクセル）。</param>
    /// <returns>組み立て済み要素。</returns>
    public static FrameworkElement Build(
        ChartResult chart,
        SnsCardTemplateKind template,
        DateOnly date,
        SnsCardColorThemeKind theme,
        FortuneKit.Application.Operations.PractitionerProfile profile,
        double width,
        double height)
    {
        // The three brushes are passed to every panel and to the footer, so the theme is chosen in
        // one place; muted is used for captions, dividers and the void mark.
        var (bg, fg, muted) = ThemeColors(theme);
        // Padding scales with width: at 1080 pixels it is 75.6, used around the content and on
        // three sides of the footer.
        var pad = width * 0.07d;

        var root = new Grid
        {
            Width = width,
            Height = height,
            Background = bg,
        };
        // The content row takes all the height left after the footer row, which sizes to its own
        // content; the content panels centre themselves vertically inside it.
        root.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
        root.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

        // An unrecognised template yields an empty TextBlock, so the card then shows only the
        // background and footer.
        FrameworkElement inner = template switch
        {
            SnsCardTemplateKind.TodayKanji => BuildTodayKanji(SnsContentBuilder.BuildTodayKanji(chart, date), fg, muted, width, height),
            SnsCardTemplateKind.TodayBorn => BuildTodayBorn(SnsContentBuilder.BuildTodayBorn(date), fg, muted, width, height),
            SnsCardTemplateKind.WeekCalendar => BuildWeekCalendar(SnsContentBuilder.BuildWeek(chart, date), fg, muted, width, height),
            _ => new TextBlock(),
        };
        // The bottom margin is cut to 40 % of the padding (30.24 at width 1080), so the content
        // sits closer to the footer divider than to the top edge.
        inner.Margin = new Thickness(pad, pad, pad, pad * 0.4);
        Grid.SetRow(inner, 0);
        root.Children.Add(inner);

        // The footer gets the same padding, so its side edges line up with the content above it.
        var footer = BuildFooter(profile, fg, muted, pad);
        Grid.SetRow(footer, 1);
        root.Children.Add(footer);

        return root;
    }

    /// <summary>
    /// Accent takes its background from the default branding profile's accent hex, not from the
    /// profile passed to Build, and pairs it with white text; any theme other than Accent or
    /// Neutral falls through to the basic white-background scheme.
    /// </summary>
    private static (Brush bg, Brush fg, Brush muted) ThemeColors(SnsCardColorThemeKind theme) => theme switch
    {
        SnsCardColorThemeKind.Accent => (Brush(ShichuBranding.DefaultProfile.AccentColorHex), Brushes.White, Brush(185, 194, 208)),
        SnsCardColorThemeKind.Neutral => (Brush(243, 235, 221), Brush(31, 36, 48), Brush(124, 115, 99)),
        _ => (Brushes.White, Brush(31, 36, 48), Brush(107, 114, 128)),
    };

    private static SolidColorBrush Brush(byte r, byte g, byte b) => new(Color.FromRgb(r, g, b));

    /// <summary>
    /// Parses a hex string through ColorConverter; a string it cannot parse throws here, before any
    /// element is built.
    /// </summary>
    private static SolidColorBrush Brush(string hex)
        => new((Color)ColorConverter.ConvertFromString(hex));

    /// <summary>
    /// Stacks caption, large sign, mark and headline. At width 1080 the sign's font is 280.8 and
    /// the caption's 45.36; gaps are height fractions, so the tall size spreads the lines further
    /// apart.
    /// </summary>
    private static FrameworkElement BuildTodayKanji(SnsTodayKanjiCard card, Brush fg, Brush muted, double width, double height)
    {
        var panel = new StackPanel { VerticalAlignment = VerticalAlignment.Center };
        panel.Children.Add(Text($"{card.Date:yyyy年M月d日}の干支と運気ヒント", fontSize: width * 0.042, fg: muted, alignment: TextAlignment.Center));
        panel.Children.Add(Text(card.Kanji, fontSize: width * 0.26, fg: fg, alignment: TextAlignment.Center, bold: true, margin: new Thickness(0, height * 0.03, 0, 0)));
        panel.Children.Add(Text(card.Mark, fontSize: width * 0.09, fg: fg, alignment: TextAlignment.Center, bold: true, margin: new Thickness(0, height * 0.02, 0, 0)));
        // Only the headline wraps; the caption, sign and mark always stay on one line.
        panel.Children.Add(Text(card.Headline, fontSize: width * 0.042, fg: fg, alignment: TextAlignment.Center, wrap: true, margin: new Thickness(0, height * 0.05, 0, 0)));
        return panel;
    }

    /// <summary>
    /// Same centred stack with a smaller sign (0.20 of width), followed by two pairs, each a bold
    /// label and then a wrapping explanation set 1 % of the height below it.
    /// </summary>
    private static FrameworkElement BuildTodayBorn(SnsTodayBornCard card, Brush fg, Brush muted, double width, double height)
    {
        var panel = new StackPanel { VerticalAlignment = VerticalAlignment.Center };
        panel.Children.Add(Text($"{card.Date:yyyy年M月d日}生まれの人の星", fontSize: width * 0.042, fg: muted, alignment: TextAlignment.Center));
        panel.Children.Add(Text(card.Kanji, fontSize: width * 0.20, fg: fg, alignment: TextAlignment.Center, bold: true, margin: new Thickness(0, height * 0.02, 0, 0)));
        panel.Children.Add(Text($"日主 {card.DayStem}（{card.ElementLabel}）", fontSize: width * 0.05, fg: fg, alignment: TextAlignment.Center, bold: true, margin: new Thickness(0, height * 0.02, 0, 0)));
        panel.Children.Add(Text("十二運：" + card.TwelveStage, fontSize: width * 0.042, fg: fg, alignment: TextAlignment.Center, bold: true, margin: new Thickness(0, height * 0.03, 0, 0)));
        panel.Children.Add(Text(card.TwelveStageMeaning, fontSize: width * 0.036, fg: fg, alignment: TextAlignment.Center, wrap: true, margin: new Thickness(0, height * 0.01, 0, 0)));
        panel.Children.Add(Text("日座の十神：" + card.TenGod, fontSize: width * 0.042, fg: fg, alignment: TextAlignment.Center, bold: true, margin: new Thickness(0, height * 0.03, 0, 0)));
        panel.Children.Add(Text(card.TenGodMeaning, fontSize: width * 0.036, fg: fg, alignment: TextAlignment.Center, wrap: true, margin: new Thickness(0, height * 0.01, 0, 0)));
        return panel;
    }

    /// <summary>
    /// Builds a header, a table with one row per day and a wrapping footnote that explains the void
    /// label.
    /// </summary>
    private static FrameworkElement BuildWeekCalendar(SnsWeekCalendarCard card, Brush fg, Brush muted, double width, double height)
    {
        var panel = new StackPanel { VerticalAlignment = VerticalAlignment.Center };
        panel.Children.Add(Text("今週の暦", fontSize: width * 0.075, fg: fg, alignment: TextAlignment.Center, bold: true));
        // The range always runs from WeekStart to six days later, whatever the number of entries
        // in Days; the bottom margin separates the header from the table.
        panel.Children.Add(Text($"{card.WeekStart:yyyy年M月d日}〜{card.WeekStart.AddDays(6):M月d日}", fontSize: width * 0.04, fg: muted, alignment: TextAlignment.Center, margin: new Thickness(0, height * 0.01, 0, height * 0.03)));

        // 日ごとの表組み（日付と曜日・干支・表示記号）
        var grid = new Grid();
        // One equal-height row per day; with an empty Days list no cells are added, and only the
        // header and note appear.
        for (var i = 0; i < card.Days.Count; i++)
        {
            grid.RowDefinitions.Add(new RowDefinition());
        }

        // Star widths 1 : 1.2 : 0.8 share the inner width out of 3 units; at width 1080 the inner
        // width is 928.8, giving columns of 309.6, 371.52 and 247.68.
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1.2, GridUnitType.Star) });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.8, GridUnitType.Star) });

        for (var i = 0; i < card.Days.Count; i++)
        {
            var day = card.Days[i];
            var dow = JapaneseDayOfWeek(day.Date);
            var dateLabel = Text($"{day.Date:M/d}（{dow}）", fontSize: width * 0.038, fg: fg, alignment: TextAlignment.Left);
            Grid.SetRow(dateLabel, i);
            Grid.SetColumn(dateLabel, 0);
            grid.Children.Add(dateLabel);

            var kanji = Text(day.Kanji, fontSize: width * 0.045, fg: fg, alignment: TextAlignment.Center, bold: true);
            Grid.SetRow(kanji, i);
            Grid.SetColumn(kanji, 1);
            grid.Children.Add(kanji);

            // Days that are not void get an empty string, so every row holds the same three cells.
            var mark = Text(day.IsVoid ? card.VoidLabel : "", fontSize: width * 0.032, fg: muted, alignment: TextAlignment.Center);
            Grid.SetRow(mark, i);
            Grid.SetColumn(mark, 2);
            grid.Children.Add(mark);

            // A divider goes in every row but the last, so no line is drawn beneath the final day.
            if (i < card.Days.Count - 1)
            {
                // Bottom-only 1-pixel border with no background, spanning all three columns of the
                // same row, so it draws a line under the row without covering its text.
                var border = new Border { BorderBrush = muted, BorderThickness = new Thickness(0, 0, 0, 1), Opacity = 0.35 };
                Grid.SetRow(border, i);
                Grid.SetColumnSpan(border, 3);
                grid.Children.Add(border);
            }
        }

        panel.Children.Add(grid);

        // The note embeds the card's void label, so it names whatever label SnsContentBuilder
        // supplied.
        var note = Text(
            $"{card.VoidLabel}の日は新規より整理・見送りに向く目安の日です（四柱推命の枠内のみの判定・暦注や方位は扱いません）。",
            fontSize: width * 0.026,
            fg: muted,
            alignment: TextAlignment.Center,
            wrap: true,
            margin: new Thickness(0, height * 0.03, 0, 0));
        panel.Children.Add(note);
        return panel;
    }

    /// <summary>
    /// Draws a divider and one line of brand text under the content, with the given padding on the
    /// left, right and bottom but none on top.
    /// </summary>
    private static FrameworkElement BuildFooter(
        FortuneKit.Application.Operations.PractitionerProfile profile,
        Brush fg,
        Brush muted,
        double pad)
    {
        var panel = new StackPanel { Margin = new Thickness(pad, 0, pad, pad) };
        panel.Children.Add(new Border { BorderBrush = muted, BorderThickness = new Thickness(0, 1, 0, 0), Opacity = 0.4, Margin = new Thickness(0, 0, 0, 10) });
        // A blank or whitespace-only practitioner name leaves the brand alone; otherwise the brand
        // and the name are joined with a full-width space.
        var footerText = string.IsNullOrWhiteSpace(profile.PractitionerName)
            ? profile.Brand
            : profile.Brand + "　" + profile.PractitionerName;
        // The footer font is a fixed 22 rather than a width fraction, so it keeps the same size on
        // both card sizes.
        panel.Children.Add(Text(footerText, fontSize: 22, fg: fg, alignment: TextAlignment.Center, bold: true));
        return panel;
    }

    /// <summary>
    /// Every text element is built here, so weight, wrapping and margin defaults live in one place,
    /// and Stretch lets TextAlignment centre text across the full panel width. Font size never
    /// drops below 10; at 0.026 of width that limit applies only to widths under about 385.
    /// </summary>
    private static TextBlock Text(
        string text,
        double fontSize,
        Brush fg,
        TextAlignment alignment,
        bool bold = false,
        bool wrap = false,
        Thickness? margin = null)
        => new()
        {
            Text = text,
            FontSize = Math.Max(10, fontSize),
            Foreground = fg,
            FontWeight = bold ? FontWeights.Bold : FontWeights.Normal,
            TextAlignment = alignment,
            HorizontalAlignment = HorizontalAlignment.Stretch,
            TextWrapping = wrap ? TextWrapping.Wrap : TextWrapping.NoWrap,
            Margin = margin ?? new Thickness(0),
        };

    /// <summary>
    /// Maps each date to the one-kanji weekday shown in the table; the empty fallback applies only
    /// to values outside the seven defined days.
    /// </summary>
    private static string JapaneseDayOfWeek(DateOnly date)
        => date.DayOfWeek switch
        {
            DayOfWeek.Sunday => "日",
            DayOfWeek.Monday => "月",
            DayOfWeek.Tuesday => "火",
            DayOfWeek.Wednesday => "水",
            DayOfWeek.Thursday => "木",
            DayOfWeek.Friday => "金",
            DayOfWeek.Saturday => "土",
            _ => "",
        };
}
