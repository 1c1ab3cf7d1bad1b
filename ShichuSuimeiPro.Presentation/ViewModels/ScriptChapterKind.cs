/*
 * The four chapter kinds used by the seven-day course script.
 */
namespace ShichuSuimeiPro.Presentation.ViewModels;

/// <summary>7日講座の章。</summary>
public enum ScriptChapterKind
{
    Shukumei,
    UnkiNoNagare,
    ThemeFukabori,
    Matome,
}
