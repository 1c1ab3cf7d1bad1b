namespace FortuneKit.Domain;

/// <summary>性別。既定値（Unknown）は「未設定」を表す。</summary>
public enum Gender
{
    Unknown = 0,
    Male,
    Female,
}
