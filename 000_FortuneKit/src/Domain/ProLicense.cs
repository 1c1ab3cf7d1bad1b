namespace FortuneKit.Domain;

/// <summary>検証済みライセンス（帳票の依頼に添える）。</summary>
public sealed record ProLicense;
