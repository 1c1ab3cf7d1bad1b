/*
 * The edition this build is. This source is the premium build (the PDF exporter's IsPremiumBuild is
 * true as well). It says what the build is, not whether it is licensed: a build without a valid
 * licence still runs as the trial, which FortuneShellViewModelBase.IsTrial decides.
 */
namespace ShichuSuimeiPro.Presentation.Navigation;

/// <summary>ビルドのエディション。</summary>
public static class AppEdition
{
    public static FortuneEditionKind Kind => FortuneEditionKind.Premium;

    public static bool IsPremium => Kind == FortuneEditionKind.Premium;

    /// <summary>プロ以上（プロ・プレミアム）。</summary>
    public static bool IsProLevel => Kind is FortuneEditionKind.Pro or FortuneEditionKind.Premium;

    public static bool IsStandard => Kind == FortuneEditionKind.Standard;
}
