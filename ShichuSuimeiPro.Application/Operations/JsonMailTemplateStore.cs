/*
 * Saves and reloads the mail template set (greeting, closing, disclaimer) as indented camelCase
 * JSON at one fixed path. Loading never yields null: a missing or unreadable file gives the
 * built-in templates. The templates may hold {customerName} and {category}, which the caller
 * fills in.
 */
using System.Text.Json;

namespace ShichuSuimeiPro.Application.Operations;

/// <summary>メール鑑定の定型文（冒頭のあいさつ・結び・免責文）。</summary>
public sealed record MailTemplateSet(string Greeting, string Closing, string Disclaimer);

/// <summary>端末内に JSON ファイルとしてメール鑑定の定型文を保存する実装。</summary>
public sealed class JsonMailTemplateStore : IMailTemplateStore
{
    private static readonly JsonSerializerOptions Options = new(JsonSerializerDefaults.Web) { WriteIndented = true };

    /// <summary>保存がないときの定型文。</summary>
    private static readonly MailTemplateSet Defaults = new(
        Greeting: "{customerName}様\n\nこのたびは「{category}」のご相談をお寄せいただき、誠にありがとうございます。{customerName}様の命式を拝見し、読み解いた内容をお届けいたします。",
        Closing: "最後までお読みいただき、ありがとうございました。ご不明な点がございましたら、どうぞお気軽にご返信ください。{customerName}様の歩みが穏やかで実り多いものとなりますよう、心よりお祈り申し上げます。",
        Disclaimer: "本鑑定は四柱推命に基づく傾向の整理であり、将来の結果を保証するものではありません。医療・法律・税務・投資など専門領域の判断は各分野の専門家へご相談ください。");

    private readonly string _path;

    public JsonMailTemplateStore(string path) => _path = path;

    public MailTemplateSet Load()
    {
        try
        {
            return File.Exists(_path) ? JsonSerializer.Deserialize<MailTemplateSet>(File.ReadAllText(_path), Options) ?? Defaults : Defaults;
        }
        catch
        {
            // A malformed or unreadable file is read like a missing one.
            return Defaults;
        }
    }

    public void Save(MailTemplateSet templates)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(_path)!);
        File.WriteAllText(_path, JsonSerializer.Serialize(templates, Options));
    }
}
