/*
 * Edition kinds the app distinguishes, as plain enum values.
 */
namespace ShichuSuimeiPro.Presentation.Navigation;

public enum FortuneEditionKind
{
    Pro,
    Standard,
    Learning,
    Trial,
    Premium,
}
