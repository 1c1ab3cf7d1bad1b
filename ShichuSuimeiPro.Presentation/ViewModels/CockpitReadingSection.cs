namespace ShichuSuimeiPro.Presentation.ViewModels;

/// <summary>コクピット読みの1節。見出し＋本文の素直な構造体。</summary>
public sealed record CockpitReadingSection(string Heading, string Body);
