using System.Collections.Generic;

namespace ShichuSuimeiPro.Core.Domain;

/// <summary>十二運星（12ステージ）による人生行程</summary>
public sealed record LifeStages(IReadOnlyList<LifeStageRow> Rows, string Summary);
