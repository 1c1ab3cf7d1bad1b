/*
 * Settings of the on-device AI: the variables that disable it or point at another model file,
 * and the model's file name, download source, SHA-256 and byte size.
 */
namespace FortuneKit.LocalAi;

/// <summary>軽量AI（llama-server と GGUF モデル）の設定。</summary>
public sealed record LocalAiOptions(
    string AppDataFolderName,
    string DisableEnvVariable,
    string ModelOverrideEnvVariable,
    string ModelFileName,
    string DownloadUrl,
    string ExpectedSha256,
    long ExpectedByteSize)
{
    /// <summary>モデルの既定の置き場所: %LOCALAPPDATA%\{AppDataFolderName}\models\{ModelFileName}。</summary>
    internal string DefaultModelPath => Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), AppDataFolderName, "models", ModelFileName);
}
