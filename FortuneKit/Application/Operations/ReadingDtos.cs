namespace FortuneKit.Application.Operations;

/// <summary>鑑定文。DraftText は編集前の下書き、DeliveryText はお渡し用の本文、QualityWarnings は品質チェックの指摘。</summary>
public sealed record ReadingTextDto(string DraftText, string DeliveryText, IReadOnlyList<string> QualityWarnings);

/// <summary>帳票の明細表の一行（グループ・項目・値・補足）。</summary>
public sealed record ReadingLineDto(string Group, string Label, string Value, string Note);
