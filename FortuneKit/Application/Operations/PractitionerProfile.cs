namespace FortuneKit.Application.Operations;

/// <summary>
/// 鑑定者のブランディング（屋号・ロゴ・透かし・アクセント色・印影の文字・免責文）。PDF と SNS カードに載る。
/// </summary>
public sealed record PractitionerProfile(
    string StudioName,
    string LogoPath,
    string WatermarkPath,
    string AccentHexColor,
    string InkStampCharacter,
    string Disclaimer,
    string PractitionerName = "",
    string PractitionerContact = "")
{
    /// <summary>屋号（表紙・フッター・カードに出す名前）。</summary>
    public string Brand => StudioName;

    /// <summary>アクセント色（#RRGGBB）。</summary>
    public string AccentColorHex => AccentHexColor;
}
