namespace FortuneKit.LocalAi;

/// <summary>AIアシスタントの対話。system の指示（根拠を含む）と質問から回答文を返す。</summary>
public interface ILocalAiChat
{
    Task<string> AskAsync(string systemPrompt, string question, CancellationToken cancellationToken = default);
}
