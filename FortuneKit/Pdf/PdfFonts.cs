/*
 * Registers bundled font files with QuestPDF under a family name, at most once per family and
 * path. It also counts the pages of a written PDF by scanning its raw bytes for page objects.
 */
using System.Text;
using System.Text.RegularExpressions;
using QuestPDF.Drawing;

namespace FortuneKit.Pdf;

/// <summary>同梱フォントの登録。無いファイルは飛ばす（文字は描画側でシステムの和文フォントに置き換わる）。</summary>
public static class PdfFonts
{
    /// <summary>
    /// Keys have the form family|path. The set is also the lock object, so concurrent callers
    /// register each file only once.
    /// </summary>
    private static readonly HashSet<string> Registered = [];

    /// <summary>fontDirectory 内の files を family の名前で一度だけ登録する。</summary>
    public static void EnsureRegistered(string family, string fontDirectory, string[] files)
    {
        lock (Registered)
        {
            foreach (var file in files)
            {
                var path = Path.Combine(fontDirectory, file);
                // Missing files are skipped. Add returning false means this family and path were
                // registered before, so the file is not opened again.
                if (!File.Exists(path) || !Registered.Add(family + "|" + path)) continue;
                using var stream = File.OpenRead(path);
                FontManager.RegisterFontWithCustomName(family, stream);
            }
        }
    }
}

/// <summary>書き出した PDF の頁数を数える。</summary>
public static partial class PdfPageCounter
{
    /// <summary>
    /// Latin1 maps each byte to exactly one char, so the binary file can be searched as text and no
    /// byte is lost in decoding.
    /// </summary>
    public static int Count(string pdfPath)
        => PageObject().Count(Encoding.Latin1.GetString(File.ReadAllBytes(pdfPath)));

    // 頁オブジェクト（/Type /Page）。頁ツリーの /Type /Pages は数えない。
    [GeneratedRegex(@"/Type\s*/Page(?![A-Za-z])")]
    private static partial Regex PageObject();
}
