/*
 * Passes a question and its per-question system prompt to the local AI chat.
 */
using FortuneKit.LocalAi;

namespace FortuneKit.Application.Operations;

/// <summary>AIアシスタントへの質問。systemPrompt は画面側が質問ごとに組み立てた指示と根拠。</summary>
public sealed class AskAiAssistantUseCase
{
    private readonly ILocalAiChat _chat;

    public AskAiAssistantUseCase(ILocalAiChat chat) => _chat = chat;

    /// <summary>
    /// The argument order is swapped on the way through: AskAsync takes the system prompt first and
    /// the question second.
    /// </summary>
    public Task<string> ExecuteAsync(string question, string systemPrompt, CancellationToken cancellationToken = default) =>
        _chat.AskAsync(systemPrompt, question, cancellationToken);
}
