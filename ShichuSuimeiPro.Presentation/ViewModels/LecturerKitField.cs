namespace ShichuSuimeiPro.Presentation.ViewModels;

/// <summary>
/// 講師向けの1項目。ラベル・答え・伏せるかどうかを持つ。
/// </summary>
public sealed record LecturerKitField(string Label, string Answer, bool IsMasked);
