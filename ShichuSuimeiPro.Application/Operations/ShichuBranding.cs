using FortuneKit.Application.Operations;

namespace ShichuSuimeiPro.Application.Operations;

/// <summary>印影・屋号などの初期値。</summary>
public static class ShichuBranding
{
    /// <summary>鑑定者プロフィールの初期値。</summary>
    public static PractitionerProfile DefaultProfile { get; } = new(
        StudioName: "四柱推命 鑑定",
        LogoPath: "",
        WatermarkPath: "",
        AccentHexColor: "#09243E",
        InkStampCharacter: "命",
        Disclaimer: "本書は四柱推命に基づく傾向の整理であり、将来の結果を保証するものではありません。医療・法律・税務・投資など専門領域の判断は各分野の専門家へご相談ください。");
}
