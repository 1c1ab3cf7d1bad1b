/*
 * Asks the local llama-server for a social post draft from the topic summary and hashtags. The
 * offline composer's draft is used when the AI is unavailable, fails, answers with nothing, or
 * writes one of the forbidden terms (the customer's name). Hashtags the AI left out are appended.
 */
namespace FortuneKit.LocalAi;

/// <summary>ローカルAIによるSNS投稿文の下書き。応答が得られない時は定型文を使う。</summary>
public sealed class LlamaServerSocialPostGenerator : ISocialPostGenerator
{
    private const string SystemPrompt =
        "あなたは四柱推命の鑑定士がSNSに投稿する短い文章の下書きを書く、日本語のアシスタントです。"
        + "渡された題材だけを根拠に、140字程度の親しみやすい敬体の投稿文を1つ書いてください。"
        + "人名や個人が分かる情報は書かないこと。断定的な予言や不安をあおる表現はしないこと。"
        + "出力は投稿文の本文のみとし、最後に渡されたハッシュタグを付けること。";

    private readonly LlamaServerHost _host;
    private readonly OfflineSocialPostComposer _composer;

    public LlamaServerSocialPostGenerator(LlamaServerHost host, OfflineSocialPostComposer composer)
    {
        _host = host;
        _composer = composer;
    }

    public async Task<SocialPostDraft> GenerateAsync(
        string? topicSummary,
        IReadOnlyList<string>? hashtagSeeds,
        IReadOnlyList<string>? forbiddenTerms,
        CancellationToken cancellationToken = default)
    {
        var hashtags = OfflineSocialPostComposer.Hashtags(hashtagSeeds);
        var mode = "AIが利用できないため、定型文で下書きを作りました。";
        try
        {
            var user = $"題材: {topicSummary ?? "四柱推命のひとこと"}\nハッシュタグ: {hashtags}";
            var draft = (await _host.ChatAsync(SystemPrompt, user, 300, cancellationToken))?.Trim();
            if (!string.IsNullOrEmpty(draft))
            {
                if (!OfflineSocialPostComposer.ForbiddenParts(forbiddenTerms).Any(p => draft.Contains(p, StringComparison.Ordinal)))
                {
                    var missing = hashtags.Split(' ', StringSplitOptions.RemoveEmptyEntries).Where(t => !draft.Contains(t, StringComparison.Ordinal));
                    var text = string.Join(" ", new[] { draft }.Concat(missing));
                    return new SocialPostDraft(text, true, "ローカルAIで下書きを作りました。");
                }
                mode = "AIの下書きにお名前が含まれたため、定型文で下書きを作りました。";
            }
        }
        catch (Exception) when (!cancellationToken.IsCancellationRequested)
        {
            // The offline draft below stands in for a failed AI call.
        }
        return new SocialPostDraft(_composer.Compose(topicSummary, hashtagSeeds, forbiddenTerms), false, mode);
    }
}
