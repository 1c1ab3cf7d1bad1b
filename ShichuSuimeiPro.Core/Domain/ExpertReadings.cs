using System.Collections.Generic;

namespace ShichuSuimeiPro.Core.Domain;

/// <summary>
/// One entry of the 六親 (six relations): the spouse, parents, siblings and others
/// around the chart's self.
/// </summary>
public sealed record RokushinEntry(string Relative, string Basis, string Star, string Reading);

/// <summary>
/// The 六親 for one chart, with the spouse star and whether it is present.
/// </summary>
public sealed record RokushinResult(
    IReadOnlyList<RokushinEntry> Entries,
    string SpouseStar,
    bool SpouseStarPresent,
    string Summary);

/// <summary>
/// One row of <see cref="TenGodBalance"/>: a Ten God group, its count, and the trait it stands for.
/// </summary>
public sealed record TenGodBalanceRow(string Group, int Count, string Trait);

/// <summary>
/// 十星バランス分析 — which Ten God groups a chart leans on and which it lacks.
/// </summary>
public sealed record TenGodBalance(
    IReadOnlyList<TenGodBalanceRow> Rows,
    IReadOnlyList<string> Strongest,
    IReadOnlyList<string> Missing,
    string Summary);

/// <summary>
/// 五行から見た健康分析 — the chart's weakest and strongest element mapped onto the body.
/// </summary>
public sealed record HealthBalance(
    string WeakElement,
    string WeakOrgan,
    string StrongElement,
    string StrongOrgan,
    string Care,
    string Summary);

/// <summary>
/// One element's state within <see cref="SeasonalForces"/>.
/// </summary>
public sealed record SeasonalForce(string Element, string State, string Note);

/// <summary>
/// 五行の時期別強弱 — the season, its ruling element, and the state of each element in it.
/// </summary>
public sealed record SeasonalForces(
    string SeasonLabel,
    string RulingElement,
    IReadOnlyList<SeasonalForce> Forces,
    string Summary);
