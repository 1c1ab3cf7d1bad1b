/*
 * Writes a social post draft without a model: a fixed opening, one bullet per item of the topic
 * summary (items are separated by ／), a fixed closing and the hashtags. Every forbidden term, and
 * each space-separated part of it (surname, given name), is replaced by 〇〇.
 */
using System.Text;

namespace FortuneKit.LocalAi;

/// <summary>AIを使わずに、題材から定型のSNS投稿文を組み立てる。</summary>
public sealed class OfflineSocialPostComposer
{
    public string Compose(string? topicSummary, IReadOnlyList<string>? hashtagSeeds, IReadOnlyList<string>? forbiddenTerms)
    {
        var sb = new StringBuilder();
        sb.AppendLine("今日の四柱推命メモ");
        foreach (var item in (topicSummary ?? "").Split('／', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
            sb.AppendLine("・" + item);
        sb.AppendLine("命式の持ち味を知ると、毎日の選び方が少し楽になります。");
        sb.AppendLine("鑑定のご相談はお気軽にどうぞ。");
        sb.Append(Hashtags(hashtagSeeds));
        var text = sb.ToString().TrimEnd();
        foreach (var part in ForbiddenParts(forbiddenTerms))
            text = text.Replace(part, "〇〇", StringComparison.Ordinal);
        return text;
    }

    /// <summary>ハッシュタグの行（"#a #b"）。</summary>
    internal static string Hashtags(IReadOnlyList<string>? seeds) =>
        string.Join(" ", (seeds ?? []).Where(s => !string.IsNullOrWhiteSpace(s)).Select(s => "#" + s.Trim().TrimStart('#')));

    /// <summary>禁止語そのものと、空白（全角を含む）で区切ったその各部分。長い順。</summary>
    internal static IEnumerable<string> ForbiddenParts(IReadOnlyList<string>? terms) =>
        (terms ?? [])
            .SelectMany(t => new[] { t.Trim() }.Concat(t.Split([' ', '　'], StringSplitOptions.RemoveEmptyEntries)))
            .Where(p => p.Length > 0)
            .Distinct()
            .OrderByDescending(p => p.Length);
}
