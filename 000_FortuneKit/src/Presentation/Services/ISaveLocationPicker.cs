namespace FortuneKit.Presentation.Services;

/// <summary>保存先フォルダの選択。</summary>
public interface ISaveLocationPicker
{
    /// <summary>選んだフォルダ。キャンセルなら null。</summary>
    string? PickFolder(string title, string? initialFolder);
}
