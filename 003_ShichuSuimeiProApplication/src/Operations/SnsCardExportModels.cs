/*
 * Enumerations for social-media card template, size and colour theme. The template values are
 * fixed at one to three.
 */
using ShichuSuimeiPro.Core.Domain;
using ShichuSuimeiPro.Rulesets;

namespace ShichuSuimeiPro.Application.Operations;

public enum SnsCardTemplateKind
{
    TodayKanji = 1,
    TodayBorn = 2,
    WeekCalendar = 3
}

public enum SnsCardSizeKind { Square, Portrait }

public enum SnsCardColorThemeKind { White, Navy, Kinari }
