/*
 * Background update check, started once the main window is shown. The update feed is named by the
 * FORTUNEKIT_UPDATE_URL environment variable; without it nothing is contacted. A "{product}" in the
 * address is replaced by the product id. The feed answers JSON {"version": "1.2.0", "url": "..."};
 * when that version is newer than the running program, the user is asked on the UI thread whether
 * to open the download page. Any failure (no network, bad answer, closed window) is ignored: the
 * check must never disturb the program.
 */
using System.Diagnostics;
using System.Net.Http;
using System.Reflection;
using System.Text.Json;
using System.Windows;

namespace FortuneKit.Wpf;

/// <summary>更新の確認。</summary>
public static class UpdatePrompt
{
    public const string UpdateUrlEnvVariable = "FORTUNEKIT_UPDATE_URL";

    /// <summary>裏で更新を確認し、新しい版があれば案内する。</summary>
    public static void StartBackgroundCheck(Window owner, string productId)
    {
        var feed = Environment.GetEnvironmentVariable(UpdateUrlEnvVariable)?.Trim();
        if (string.IsNullOrEmpty(feed)) return;

        var current = Assembly.GetEntryAssembly()?.GetName().Version ?? new Version(0, 0);
        _ = Task.Run(async () =>
        {
            try
            {
                using var http = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
                var json = await http.GetStringAsync(feed.Replace("{product}", Uri.EscapeDataString(productId)));
                using var document = JsonDocument.Parse(json);
                var latest = Version.Parse(document.RootElement.GetProperty("version").GetString()!);
                var page = document.RootElement.GetProperty("url").GetString();
                if (latest <= current || !Uri.TryCreate(page, UriKind.Absolute, out var pageUri)
                    || pageUri.Scheme is not ("https" or "http")) return;

                await owner.Dispatcher.InvokeAsync(() =>
                {
                    var answer = MessageBox.Show(owner,
                        $"新しいバージョン {latest} が公開されています（現在 {current}）。\nダウンロードページを開きますか？",
                        "更新のお知らせ", MessageBoxButton.YesNo, MessageBoxImage.Information);
                    if (answer == MessageBoxResult.Yes)
                        Process.Start(new ProcessStartInfo(pageUri.AbsoluteUri) { UseShellExecute = true });
                });
            }
            catch
            {
                // 更新確認の失敗は利用者に知らせない。
            }
        });
    }
}
