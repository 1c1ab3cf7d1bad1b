/*
 * Polishes a reading text through the local llama-server. When the AI is unavailable, answers
 * with an empty text or fails, the offline polisher's result is returned with the reason added
 * to its notes.
 */
namespace FortuneKit.LocalAi;

/// <summary>ローカルAIによる鑑定文の仕上げ。使えない時はオフラインの簡易整形へ切り替える。</summary>
public sealed class LlamaServerTextPolisher : ILocalTextPolisher
{
    private readonly LlamaServerHost _host;
    private readonly string _systemPrompt;
    private readonly OfflineTextPolisher _fallback;

    public LlamaServerTextPolisher(LlamaServerHost host, string systemPrompt, OfflineTextPolisher fallback)
    {
        _host = host;
        _systemPrompt = systemPrompt;
        _fallback = fallback;
    }

    public async Task<TextPolishResult> PolishAsync(string text, CancellationToken cancellationToken)
    {
        var reason = _host.UnavailableReason();
        if (reason is null)
        {
            try
            {
                // Japanese text takes about one token per character; twice the length leaves room.
                var polished = await _host.ChatAsync(_systemPrompt, text, Math.Clamp(text.Length * 2, 256, 4096), cancellationToken);
                if (!string.IsNullOrWhiteSpace(polished))
                    return new TextPolishResult(true, "ローカルAIで文章を仕上げました。", polished.Trim(), []);
                reason = _host.UnavailableReason() ?? "AIの応答が空でした。";
            }
            catch (Exception ex) when (!cancellationToken.IsCancellationRequested)
            {
                reason = $"AIの応答でエラーが発生しました: {ex.Message}";
            }
        }

        var offline = await _fallback.PolishAsync(text, cancellationToken);
        return offline with { Notes = [reason, .. offline.Notes] };
    }
}
