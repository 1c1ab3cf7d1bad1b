/*
 * Hands reading text to the local text polisher and returns its result, with cancellation passed
 * through unchanged.
 */
using FortuneKit.LocalAi;

namespace FortuneKit.Application.Operations;

/// <summary>鑑定文の「AI文章仕上げ」。結果の Text を編集欄へ、Mode を状態表示へ出す。</summary>
public sealed class PolishReadingTextUseCase
{
    private readonly ILocalTextPolisher _polisher;

    public PolishReadingTextUseCase(ILocalTextPolisher polisher) => _polisher = polisher;

    public Task<TextPolishResult> ExecuteAsync(string text, CancellationToken cancellationToken = default) =>
        _polisher.PolishAsync(text, cancellationToken);
}
