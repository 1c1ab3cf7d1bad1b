/*
 * Shapes a themed reading into a mail body near the requested length. The reading is split into
 * its 【見出し】 sections; the sections that speak to the chosen category are taken first, then
 * the others in the order of the text, until the body reaches the lower bound (target -10%). A
 * section that would pass the upper bound (target +10%) is cut after the last full stop that still
 * fits. The chosen sections keep the reading's own order. Line breaks are not counted as
 * characters.
 */
namespace ShichuSuimeiPro.Application.Readings;

/// <summary>メール本文の下書き（本文・字数・目標の下限と上限・使った見出し）。</summary>
public sealed record MailDraft(string Text, int CharCount, int LowerBound, int UpperBound, IReadOnlyList<string> UsedHeadings);

/// <summary>メール鑑定の相談カテゴリに合わせ、鑑定文から目標字数の本文を組む。</summary>
public static class MailDraftBuilder
{
    /// <summary>相談カテゴリ（ID・表示名・鑑定文を作るときのテーマ）。</summary>
    public sealed record CategoryOption(string Id, string Label, string ReadingTheme);

    // 各カテゴリで優先する見出しの語（ライブ鑑定コックピットのテーマ絞り込みと同じ語）と、英語の別名。
    private static readonly (CategoryOption Option, string[] Aliases, string[] Headings)[] Table =
    [
        (new("general", "総合鑑定", "総合"), ["overall"], ["総合所見", "命式の全体像", "人生全体の運気の流れ", "開運の指針", "総合の重点", "むすびに"]),
        (new("love", "恋愛", "恋愛"), ["romance"], ["恋愛・結婚", "六親法", "恋愛の深掘り", "家庭・家族", "ご相談テーマ"]),
        (new("marriage", "結婚", "結婚"), [], ["恋愛・結婚", "六親法", "結婚の深掘り", "家庭・家族", "ご相談テーマ"]),
        (new("work", "仕事", "仕事"), ["career"], ["仕事・キャリア", "才能と適性", "仕事の深掘り", "ご相談テーマ"]),
        (new("jobchange", "転職", "転職"), ["job"], ["仕事・キャリア", "転職の深掘り", "現在の運気", "今年・来年の運勢", "ご相談テーマ"]),
        (new("health", "健康", "健康"), [], ["健康・養生", "健康・体質", "健康の深掘り", "ご相談テーマ"]),
        (new("money", "金運", "金運"), ["wealth"], ["金運・財運", "金運の深掘り", "ご相談テーマ"]),
    ];

    public static IReadOnlyList<CategoryOption> Categories { get; } = Table.Select(t => t.Option).ToList();

    /// <summary>ID で選ぶ。未知の ID は先頭（総合鑑定）。</summary>
    public static CategoryOption ResolveCategory(string? id) =>
        Categories.FirstOrDefault(c => string.Equals(c.Id, id, StringComparison.OrdinalIgnoreCase)) ?? Categories[0];

    /// <summary>ID・別名・表示名・テーマ語（「恋愛運」など語を含む言い方も可）から選ぶ。空や不明は総合鑑定。</summary>
    public static CategoryOption ResolveCategoryFromLoose(string? text)
    {
        var t = (text ?? "").Trim();
        if (t.Length == 0) return Categories[0];
        return Table.FirstOrDefault(c => string.Equals(c.Option.Id, t, StringComparison.OrdinalIgnoreCase)
                || c.Aliases.Any(a => string.Equals(a, t, StringComparison.OrdinalIgnoreCase))
                || t.Contains(c.Option.ReadingTheme, StringComparison.Ordinal)
                || t.Contains(c.Option.Label, StringComparison.Ordinal)).Option
            ?? Categories[0];
    }

    /// <summary>鑑定文 text から、カテゴリの節を優先して目標 targetChars 字（±10%）の本文を組む。</summary>
    public static MailDraft Build(string text, string categoryId, int targetChars)
    {
        if (string.IsNullOrWhiteSpace(text)) throw new ArgumentException("Reading text is required.", nameof(text));
        ArgumentOutOfRangeException.ThrowIfNegativeOrZero(targetChars);

        var lower = (int)Math.Round(targetChars * 0.9);
        var upper = (int)Math.Round(targetChars * 1.1);
        var headings = Table.First(c => c.Option == ResolveCategory(categoryId)).Headings;
        var sections = Split(text);
        // カテゴリの節を先に、残りは本文の順に候補へ並べる。
        var order = sections.Select((s, i) => (s, i))
            .OrderBy(x => headings.Any(h => x.s.Heading.Contains(h, StringComparison.Ordinal)) ? 0 : 1)
            .ThenBy(x => x.i)
            .ToList();

        var chosen = new SortedDictionary<int, (string Heading, string Body)>();
        var count = 0;
        foreach (var (s, i) in order)
        {
            if (count >= lower) break;
            var room = upper - count - Count(s.Heading) - 2;
            var body = Count(s.Body) <= room ? s.Body : CutAtSentence(s.Body, room);
            if (body.Length == 0) continue;
            chosen[i] = (s.Heading, body);
            count += Count(s.Heading) + 2 + Count(body);
        }

        var draft = string.Join("\n\n", chosen.Values.Select(c => $"【{c.Heading}】\n{c.Body}"));
        return new MailDraft(draft, Count(draft), lower, upper, chosen.Values.Select(c => c.Heading).ToList());
    }

    /// <summary>字数（改行は数えない）。</summary>
    private static int Count(string s) => s.Count(c => c != '\n' && c != '\r');

    /// <summary>room 字に収まる最後の「。」までを残す。</summary>
    private static string CutAtSentence(string body, int room)
    {
        var cut = 0;
        var n = 0;
        for (var i = 0; i < body.Length && n < room; i++)
        {
            if (body[i] != '\n' && body[i] != '\r') n++;
            if (body[i] == '。') cut = i + 1;
        }

        return body[..cut].TrimEnd();
    }

    /// <summary>「【見出し】」の行ごとに節へ分ける（最初の見出しより前は捨てる）。見出しは括弧を除いた語。</summary>
    private static List<(string Heading, string Body)> Split(string text)
    {
        var result = new List<(string Heading, string Body)>();
        string? heading = null;
        var body = new List<string>();
        foreach (var raw in text.Replace("\r\n", "\n").Split('\n').Append("【】"))
        {
            if (!raw.StartsWith('【') || !raw.Contains('】'))
            {
                body.Add(raw);
                continue;
            }

            if (heading is not null && string.Join("\n", body).Trim() is { Length: > 0 } b) result.Add((heading, b));
            heading = raw.Trim().TrimStart('【').TrimEnd('】');
            body.Clear();
        }

        return result;
    }
}
