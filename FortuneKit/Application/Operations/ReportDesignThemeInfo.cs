namespace FortuneKit.Application.Operations;

/// <summary>PDF デザインテーマの選択肢（ID と表示名）。</summary>
public sealed record ReportDesignThemeInfo(string Id, string DisplayName);
