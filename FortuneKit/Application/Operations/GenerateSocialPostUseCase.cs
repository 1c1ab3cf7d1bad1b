/*
 * Forwards the topic summary, hashtag seeds and forbidden terms unchanged to the social post
 * generator and returns its draft.
 */
using FortuneKit.LocalAi;

namespace FortuneKit.Application.Operations;

/// <summary>
/// SNS投稿文の下書きを作る。引数は画面側の BuildSocialPostTopicSummary()、SocialPostHashtagSeeds、
/// SocialPostForbiddenTerms をそのまま渡す。結果の Text を下書き欄へ、Mode を状態表示へ出す。
/// </summary>
public sealed class GenerateSocialPostUseCase
{
    private readonly ISocialPostGenerator _generator;

    public GenerateSocialPostUseCase(ISocialPostGenerator generator) => _generator = generator;

    /// <summary>
    /// All three inputs are nullable and reach the generator as given, and cancellation passes
    /// straight through.
    /// </summary>
    public Task<SocialPostDraft> ExecuteAsync(
        string? topicSummary,
        IReadOnlyList<string>? hashtagSeeds,
        IReadOnlyList<string>? forbiddenTerms,
        CancellationToken cancellationToken = default) =>
        _generator.GenerateAsync(topicSummary, hashtagSeeds, forbiddenTerms, cancellationToken);
}
