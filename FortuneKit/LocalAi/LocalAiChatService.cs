/*
 * Answers assistant questions through the local llama-server; when the AI is unavailable, fails
 * or answers with nothing, the fixed guidance text is returned instead.
 */
namespace FortuneKit.LocalAi;

/// <summary>ローカルAIによるアシスタント回答。使えない時は案内文を返す。</summary>
public sealed class LocalAiChatService : ILocalAiChat
{
    private readonly LlamaServerHost _host;
    private readonly string _unavailableMessage;

    public LocalAiChatService(LlamaServerHost host, string unavailableMessage)
    {
        _host = host;
        _unavailableMessage = unavailableMessage;
    }

    public async Task<string> AskAsync(string systemPrompt, string question, CancellationToken cancellationToken = default)
    {
        try
        {
            var answer = await _host.ChatAsync(systemPrompt, question, 400, cancellationToken);
            if (!string.IsNullOrWhiteSpace(answer)) return answer.Trim();
        }
        catch (Exception) when (!cancellationToken.IsCancellationRequested)
        {
            // The guidance below is the answer whenever the AI cannot give one.
        }
        return _unavailableMessage;
    }
}
