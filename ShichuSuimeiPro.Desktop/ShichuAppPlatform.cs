/*
 * Holds the shared settings for local storage, licensing and the on-device AI model. All per-user
 * files sit under the local application data folder. CreateDataOptions builds the SQLite options,
 * and environment variables can override the database folder and key before profile-based defaults
 * apply.
 */
using System.IO;
using FortuneKit.Data.Sqlite;
using FortuneKit.LocalAi;
using FortuneKit.Security;

namespace ShichuSuimeiPro.Desktop;

internal static class ShichuAppPlatform
{
    public const string AppDataFolderName = "ShichuSuimeiPro";
    /// <summary>
    /// Each path below is recomputed from this root on every access, so all of them stay in the
    /// same folder.
    /// </summary>
    public static string LocalAppDataRoot => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), AppDataFolderName);
    public static string LicenseTokenPath => Path.Combine(LocalAppDataRoot, "license.token");
    public static string AppStatePath => Path.Combine(LocalAppDataRoot, "app-state.json");
    public static string PractitionerProfilePath => Path.Combine(LocalAppDataRoot, "practitioner-profile.json");
    public static string ReportLayoutPath => Path.Combine(LocalAppDataRoot, "report-layout.json");
    public static string CockpitNoteStorePath => Path.Combine(LocalAppDataRoot, "cockpit-notes.json");
    public static string MailTemplateStorePath => Path.Combine(LocalAppDataRoot, "mail-templates.json");
    /// <summary>
    /// Embedded public key in the same PEM form that GenerateKeys prints for pasting into the app.
    /// </summary>
    public const string LicensePublicKeyPem =
        "-----BEGIN PUBLIC KEY-----\n"
        + "MFkwEwYHKoZIzj0CAQYIKoZIzj0DAQcDQgAEUyFtfAzaEkySuoo49PxMYW3v6eeM\n"
        + "ASdGOljyL3g+7lUOdeXfNbrEAeU/7LnooSOSXW+Ul8Fw4az0loYfSLUrzw==\n"
        + "-----END PUBLIC KEY-----";
    /// <summary>
    /// Asks for smoother polite Japanese while leaving meaning, technical terms and 【】 section
    /// headings unchanged, and forbids new claims, predictions or repetition.
    /// </summary>
    public const string PolisherSystemPrompt =
        "あなたは四柱推命の鑑定文を整える日本語の編集者です。"
        + "渡された鑑定文を、意味・事実・占いの判断を一切変えずに、"
        + "より自然で読みやすい敬体の日本語へ整えてください。"
        + "食神・傷官・印綬・十二運・長生・空亡などの占い専門用語は"
        + "意味を解釈し直さず、そのままの表記で残すこと。"
        + "新しい主張・断定・運勢の予言・誇張は決して追加しないこと。"
        + "同じ内容を繰り返さないこと。"
        + "セクション見出し【...】と文章の構成はそのまま保つこと。"
        + "出力は整えた鑑定文の本文のみとし、説明や前置き・箇条書き化は行わないこと。";
    public const string OfflinePolisherTrailer =
        "本鑑定は四柱推命上の傾向整理としてお読みください。";
    public const string ChatUnavailableGuidance =
        "このPCでは軽量AIが利用できないため、AIによる回答はできません。"
        + "操作方法は「お読みください」ガイド、占いの用語は「流派・マスタ」→「用語辞典」をご覧ください。";

    public static SqliteDataOptions CreateDataOptions()
    {
        // A blank or whitespace-only value counts as unset. A set value is trimmed and used as the
        // folder, and the file name is always shichu-suimei-pro.db.
        var dataDir = Environment.GetEnvironmentVariable("SHICHU_PRO_DATA_DIR");
        var dbPath = Path.Combine(
            string.IsNullOrWhiteSpace(dataDir) ? Path.Combine(LocalAppDataRoot, "Data") : dataDir.Trim(),
            "shichu-suimei-pro.db");
        var envKey = Environment.GetEnvironmentVariable("SHICHU_PRO_DB_KEY");
        // The key follows the same rule: a non-blank variable wins, and otherwise the profile's own
        // random key is used.
        var effectiveKey = !string.IsNullOrWhiteSpace(envKey)
            ? envKey.Trim()
            : GetOrCreateLocalDatabaseKey();
        return new SqliteDataOptions(dbPath, effectiveKey);
    }

    private static string GetOrCreateLocalDatabaseKey()
    {
        // 32 random bytes as 64 hex characters, made on first use and kept in db.key under the
        // profile's folder (readable by the user only), so the same user on the same machine always
        // gets the same key and nobody can recompute it from the user and machine names.
        var keyPath = Path.Combine(LocalAppDataRoot, "db.key");
        if (File.Exists(keyPath)) return File.ReadAllText(keyPath).Trim();
        Directory.CreateDirectory(LocalAppDataRoot);
        var key = Convert.ToHexString(System.Security.Cryptography.RandomNumberGenerator.GetBytes(32));
        File.WriteAllText(keyPath, key);
        if (!OperatingSystem.IsWindows()) File.SetUnixFileMode(keyPath, UnixFileMode.UserRead | UnixFileMode.UserWrite);
        return key;
    }

    /// <summary>
    /// Options passed to the local AI code: the variables that disable it or override the model,
    /// plus the model file name, its source and its expected SHA-256 and byte size.
    /// </summary>
    public static LocalAiOptions LocalAi { get; } = new(
        AppDataFolderName: AppDataFolderName,
        DisableEnvVariable: "SHICHU_PRO_DISABLE_LLM",
        ModelOverrideEnvVariable: "SHICHU_PRO_LLM_MODEL",
        ModelFileName: "qwen2.5-1.5b-instruct-q4_k_m.gguf",
        DownloadUrl: "https://huggingface.co/Qwen/Qwen2.5-1.5B-Instruct-GGUF/resolve/main/qwen2.5-1.5b-instruct-q4_k_m.gguf",
        ExpectedSha256: "6a1a2eb6d15622bf3c96857206351ba97e1af16c30d7a74ee38970e434e9407e",
        ExpectedByteSize: 1117320736);

    public static BackupFormatOptions BackupFormat { get; } = new(
        LegacyMagic: "SHICHU_BACKUP_V1",
        AadContext: "ShichuSuimeiProBackup",
        DefaultFileName: "shichu-suimei-pro");
}
