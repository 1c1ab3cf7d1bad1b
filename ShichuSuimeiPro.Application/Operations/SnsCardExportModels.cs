/*
 * Enumerations for social-media card template, size and colour theme. The template values are
 * fixed at one to three. The later names in each enum are the spellings the desktop layer uses for
 * the same values.
 */
using ShichuSuimeiPro.Core.Domain;
using ShichuSuimeiPro.Rulesets;

namespace ShichuSuimeiPro.Application.Operations;

public enum SnsCardTemplateKind
{
    TodayKanji = 1,
    TodayBorn = 2,
    WeekCalendar = 3,
    OneHour = TodayKanji,
    TwoLayer = TodayBorn,
    ThreeLayer = WeekCalendar,
}

public enum SnsCardSizeKind { Square, Portrait, Vertical1080x1920 = Portrait }

/// <summary>Accent は紺地（既定のアクセント色）、Neutral は生成り。</summary>
public enum SnsCardColorThemeKind { White, Navy, Kinari, Accent = Navy, Neutral = Kinari }
