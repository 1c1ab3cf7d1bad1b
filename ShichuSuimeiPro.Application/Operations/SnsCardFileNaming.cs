/*
 * Builds the PNG file name for an SNS card from its template, date, size and colour theme, with
 * unlisted enum values falling back to default tokens.
 */
namespace ShichuSuimeiPro.Application.Operations;

/// <summary>SNS 用カードのファイル名生成（`sns_today-fortune_YYYYMMDD_portrait_white.png` 形式）。</summary>
public static class SnsCardFileNaming
{
    /// <summary>例: `sns_today-fortune_20260625_portrait_white.png`。</summary>
    public static string BuildFileName(SnsCardTemplateKind template, DateOnly date, SnsCardSizeKind size, SnsCardColorThemeKind colorTheme)
    {
        // テンプレートやサイズ・色の表記はいずれも小文字とする。
        var templateToken = template switch
        {
            SnsCardTemplateKind.TodayBorn => "today-born",
            SnsCardTemplateKind.WeekCalendar => "week-calendar",
            _ => "today-fortune",
        };
        // Every size other than Portrait becomes square.
        var sizeToken = size == SnsCardSizeKind.Portrait ? "portrait" : "square";
        var themeToken = colorTheme switch
        {
            SnsCardColorThemeKind.Navy => "navy",
            SnsCardColorThemeKind.Kinari => "kinari",
            _ => "white",
        };
        // The date is written as eight digits with no separators, so names for one template sort
        // by day.
        return $"sns_{templateToken}_{date:yyyyMMdd}_{sizeToken}_{themeToken}.png";
    }
}
