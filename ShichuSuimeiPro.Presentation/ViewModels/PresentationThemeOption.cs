namespace ShichuSuimeiPro.Presentation.ViewModels;

/// <summary>表示テーマとラベルの組。</summary>
public sealed record PresentationThemeOption(PresentationTheme Theme, string Label);
