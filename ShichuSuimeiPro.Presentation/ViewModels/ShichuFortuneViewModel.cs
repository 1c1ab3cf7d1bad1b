namespace ShichuSuimeiPro.Presentation.ViewModels;

/// <summary>六親の表示行（続柄・根拠・星・読み）。</summary>
public sealed record RokushinViewRow(string Relative, string Basis, string Star, string Reading);

/// <summary>十神の偏り（グループ・数・特徴・バー幅）。</summary>
public sealed record TenGodBalanceViewRow(string Group, string Count, string Trait, double BarWidth);

/// <summary>五行の旺衰（五行・状態・注記）。</summary>
public sealed record SeasonalForceViewRow(string Element, string State, string Note);

/// <summary>十二運の配置（段階・年齢幅・位置・干支・十神・十二運・読み）。</summary>
public sealed record LifeStageViewRow(string Stage, string AgeRange, string Position, string Kanji, string TenGod, string TwelveStage, string Reading);
