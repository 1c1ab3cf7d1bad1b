/*
 * Lets the user choose the folder a file is saved to; the WPF shell answers it with a folder
 * dialog.
 */
namespace FortuneKit.Presentation.Services;

/// <summary>保存先フォルダの選択。</summary>
public interface ISaveLocationPicker
{
    /// <summary>選ばれたフォルダ。キャンセルのときは null。</summary>
    string? PickFolder(string title, string? initialFolder);
}
