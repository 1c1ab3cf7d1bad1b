/*
 * Asks the user a yes/no question before a destructive step (e.g. deleting a customer); the view
 * models call it and the WPF shell answers it with a message box.
 */
namespace FortuneKit.Presentation.Services;

/// <summary>はい／いいえの確認。</summary>
public interface IConfirmationDialog
{
    /// <summary>「はい」が選ばれたとき true。</summary>
    bool Confirm(string title, string message);
}
