namespace FortuneKit.LocalAi;

/// <summary>鑑定文を、意味を変えずに読みやすく整える。</summary>
public interface ILocalTextPolisher
{
    Task<TextPolishResult> PolishAsync(string text, CancellationToken cancellationToken);
}

/// <summary>仕上げの結果。Mode は画面の状態表示に出す一文、Notes は AI を使わなかった理由など。</summary>
public sealed record TextPolishResult(bool UsedLocalModel, string Mode, string Text, IReadOnlyList<string> Notes);
