namespace FortuneKit.LocalAi;

/// <summary>
/// SNS投稿文の下書きを作る。topicSummary は命式の判断だけを並べた題材（人名を含まない）、
/// hashtagSeeds は付けるハッシュタグ（# は無くてよい）、forbiddenTerms は下書きに出してはいけない語（お客様の名前）。
/// </summary>
public interface ISocialPostGenerator
{
    Task<SocialPostDraft> GenerateAsync(
        string? topicSummary,
        IReadOnlyList<string>? hashtagSeeds,
        IReadOnlyList<string>? forbiddenTerms,
        CancellationToken cancellationToken = default);
}

/// <summary>SNS投稿文の下書き。Mode は画面の状態表示に出す一文。</summary>
public sealed record SocialPostDraft(string Text, bool UsedLocalModel, string Mode);
