/*
 * Splits reading text lazily into (heading, body) pairs, one pair per heading line, where each
 * body is the trimmed text up to the next heading.
 */
namespace ShichuSuimeiPro.Presentation.ViewModels;

/// <summary>鑑定書本文を「【見出し】本文」の節に分ける共通処理です（読み上げ台本・スライド整理が共有）。</summary>
public static class ReadingTextSections
{
    /// <summary>【見出し】ごとに本文を分ける（先頭の【見出し】より前の本文は捨てる）。</summary>
    public static IEnumerable<(string Name, string Body)> Split(string text)
    {
        var lines = text.Replace("\r\n", "\n").Split('\n');
        string? name = null;
        var body = new System.Text.StringBuilder();
        foreach (var raw in lines)
        {
            // A heading line must begin with '【' with no leading space, and the whole trimmed
            // line, including any text after '】', becomes the name.
            if (raw.StartsWith('【') && raw.Contains('】'))
            {
                if (name is not null)
                    yield return (name!, body.ToString().Trim());
                name = raw.Trim();
                body.Clear();
            }
            else
            {
                body.AppendLine(raw);
            }
        }
        if (name is not null)
            yield return (name!, body.ToString().Trim());
    }
}
