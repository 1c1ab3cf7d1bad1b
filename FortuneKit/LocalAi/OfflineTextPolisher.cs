/*
 * Polishing without a model: line ends are trimmed, runs of blank lines become one, and the
 * closing sentence (trailer) is added once.
 */
namespace FortuneKit.LocalAi;

/// <summary>AIを使わない簡易整形。空白を整え、結びの一文を添える。</summary>
public sealed class OfflineTextPolisher : ILocalTextPolisher
{
    private readonly string _trailer;

    public OfflineTextPolisher(string trailer) => _trailer = trailer;

    public Task<TextPolishResult> PolishAsync(string text, CancellationToken cancellationToken)
    {
        var lines = new List<string>();
        foreach (var raw in text.Replace("\r\n", "\n").Split('\n'))
        {
            // Only line ends are trimmed: a leading full-width space opens a Japanese paragraph.
            var line = raw.TrimEnd();
            if (line.Length == 0 && (lines.Count == 0 || lines[^1].Length == 0)) continue;
            lines.Add(line);
        }
        var body = string.Join("\n", lines).TrimEnd();
        if (!body.Contains(_trailer, StringComparison.Ordinal))
            body = body.Length == 0 ? _trailer : body + "\n\n" + _trailer;
        return Task.FromResult(new TextPolishResult(
            false,
            "AIが利用できないため、簡易整形のみ行いました。",
            body,
            ["オフライン整形: 空白と空行を整え、結びの一文を添えました。"]));
    }
}
