/*
 * Turns a reading into four script chapters. ReadingTextSections.Split cuts the text into headed
 * sections and blank ones are dropped. Each Chapters entry, in fixed order, then gathers every
 * section whose heading contains one of its keywords, along with its minute budget. A section
 * matching no keyword is left out, and one that matches several chapters appears in each of them.
 */
namespace ShichuSuimeiPro.Presentation.ViewModels;

/// <summary>鑑定書本文を章ごとの読み上げ原稿へまとめるビルダー。</summary>
public static class PresentationScriptBuilder
{
    /// <summary>原稿の章(宿命/運気の流れ/テーマ深掘り/まとめ)。
    /// 節の見出しがキーワードを含めば、その章に振り分ける。</summary>
    private static readonly (ScriptChapterKind Kind, string Header, string[] Keywords)[] Chapters =
    [
        (ScriptChapterKind.Shukumei, "宿命", ["命式の全体像", "あなたという人", "性格の核", "内面とエネルギー", "五行バランス", "才能と適性", "仕事・キャリア", "金運・財運", "恋愛・結婚", "家庭・家族", "健康・養生", "特殊星・神殺が示す個性", "七柱・納音からの補足", "寒暖燥湿", "六親法", "通変星バランス", "健康・体質", "旺相休囚死", "空亡の応用", "宮位による人生の四季"]),
        (ScriptChapterKind.UnkiNoNagare, "運気の流れ", ["人生全体の運気の流れ", "現在の運気", "今年・来年の運勢", "後天運の作用"]),
        (ScriptChapterKind.ThemeFukabori, "テーマ深掘り", ["深掘り", "重点"]),
        (ScriptChapterKind.Matome, "まとめ", ["開運の指針", "むすびに"])
    ];

    /// <summary>鑑定時間ごとの「章の配分(分)」。</summary>
    private static readonly Dictionary<int, Dictionary<ScriptChapterKind, int>> MinuteBudgets = new()
    {
        [30] = new() { [ScriptChapterKind.Shukumei] = 8, [ScriptChapterKind.UnkiNoNagare] = 7, [ScriptChapterKind.ThemeFukabori] = 10, [ScriptChapterKind.Matome] = 5 },
        [60] = new() { [ScriptChapterKind.Shukumei] = 15, [ScriptChapterKind.UnkiNoNagare] = 15, [ScriptChapterKind.ThemeFukabori] = 20, [ScriptChapterKind.Matome] = 10 }
    };

    public static IReadOnlyList<int> AvailableCourseMinutes { get; } = [.. MinuteBudgets.Keys.OrderBy(m => m)];

    /// <summary>鑑定書本文を章ごとの「原稿」と「見出し一覧」に転写する。</summary>
    public static IReadOnlyList<ScriptChapter> Build(string readingText, int courseMinutes)
    {
        var sections = ReadingTextSections.Split(readingText).Where(s => !string.IsNullOrWhiteSpace(s.Body)).ToList();
        // Any length other than a listed course falls back to the 60-minute table, so 45 gives 15,
        // 15, 20 and 10 minutes.
        var budget = MinuteBudgets.TryGetValue(courseMinutes, out var b) ? b : MinuteBudgets[60];
        var result = new List<ScriptChapter>(Chapters.Length);
        foreach (var (kind, header, keywords) in Chapters)
        {
            // Matching is an ordinal substring search on the whole heading, brackets included, and
            // it keeps the reading's section order.
            var matched = sections.Where(s => keywords.Any(k => s.Name.Contains(k, StringComparison.Ordinal)))
                .Select(s => new ScriptSection(s.Name, s.Body, FirstSentence(s.Body)))
                .ToList();
            result.Add(new ScriptChapter(kind, header, budget.GetValueOrDefault(kind), matched));
        }
        return result;
    }

    private static string FirstSentence(string body)
    {
        var i = body.IndexOfAny(['。', '\n']);
        // The cut keeps the '。' or newline it found. When none is found (-1), or the body starts
        // with one (0), the whole body is returned.
        return i > 0 ? body[..(i + 1)] : body;
    }
}
