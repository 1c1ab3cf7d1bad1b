using System.Collections.Generic;

namespace ShichuSuimeiPro.Core.Domain;

/// <summary>空亡を大運・年運に重ねる対象探し</summary>
public sealed record VoidFortuneGuide(
    string VoidBranches,
    string VoidLabel,
    string GroupReading,
    IReadOnlyList<VoidFortuneHit> DayunHits,
    IReadOnlyList<VoidFortuneHit> AnnualHits,
    string Summary,
    IReadOnlyList<VoidFortuneHit> DoubleVoidYears);

/// <summary>対象の1件</summary>
public sealed record VoidFortuneHit(string Label, string Kanji, bool IsVoid);
