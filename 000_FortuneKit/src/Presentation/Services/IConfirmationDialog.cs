namespace FortuneKit.Presentation.Services;

/// <summary>はい／いいえの確認。取り消せない操作（削除など）の前に画面側が呼ぶ。</summary>
public interface IConfirmationDialog
{
    /// <summary>「はい」なら true。</summary>
    bool Confirm(string title, string message);
}
