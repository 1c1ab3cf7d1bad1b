using FortuneKit.Application.Operations;
using ShichuSuimeiPro.Core.Domain;

namespace ShichuSuimeiPro.Application.Operations;

/// <summary>SNS 用カード生成の入力仕様（四柱推命版。Core ChartResult に依存する薄いモデルを Application 層に置く）。</summary>
public sealed record SnsCardExportRequest(
    SnsCardTemplateKind Template,
    ChartResult ReferenceChart,
    DateOnly Date,
    SnsCardSizeKind Size,
    SnsCardColorThemeKind ColorTheme,
    PractitionerProfile Profile,
    string OutputDirectory);

/// <summary>SNS 用カード生成の結果。</summary>
public sealed record SnsCardExportResult(string OutputPath, int Width, int Height, long FileSizeBytes);
