using ShichuSuimeiPro.Core.Domain;

namespace ShichuSuimeiPro.Core.Services;

/// <summary>万年暦の1日分（年柱・月柱・日柱と節入り・空亡の情報）。</summary>
public sealed record PerpetualCalendarDay(
    DateOnly Date,
    Pillar YearPillar,
    Pillar MonthPillar,
    Pillar DayPillar,
    bool IsSetsuDay,
    string SetsuLabel,
    bool IsVoidDay);

/// <summary>万年暦の1か月分。</summary>
public sealed record PerpetualCalendarMonth(
    int Year,
    int Month,
    IReadOnlyList<PerpetualCalendarDay> Days);
