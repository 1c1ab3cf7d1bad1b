/*
 * Offers the on-device AI model before the main window opens. When the model is neither in its
 * place nor named by the override variable, and the AI is not switched off by the disable
 * variable, the user is asked whether to fetch it; on yes a small window shows a running progress
 * bar while LocalModelDownloader fetches and checks the file, and the outcome is told afterwards.
 * Declining or a failed download only leaves the AI off: the program starts either way.
 */
using System.IO;
using System.Windows;
using System.Windows.Controls;
using FortuneKit.LocalAi;

namespace FortuneKit.Wpf;

/// <summary>軽量AIモデルの確認とダウンロード画面。</summary>
public static class ModelDownloadDialog
{
    /// <summary>モデルが無ければダウンロードを勧め、進行中はプログレスを表示する。</summary>
    public static void EnsureModel(LocalAiOptions options)
    {
        var disable = Environment.GetEnvironmentVariable(options.DisableEnvVariable)?.Trim();
        if (!string.IsNullOrEmpty(disable) && disable != "0" && !disable.Equals("false", StringComparison.OrdinalIgnoreCase)) return;
        var overridePath = Environment.GetEnvironmentVariable(options.ModelOverrideEnvVariable)?.Trim();
        if (!string.IsNullOrEmpty(overridePath) && File.Exists(overridePath)) return;

        var downloader = new LocalModelDownloader(options);
        if (downloader.IsModelPresent()) return;

        var sizeMb = options.ExpectedByteSize / (1024 * 1024);
        var answer = MessageBox.Show(
            $"AIアシスタント用の軽量AIモデル（約{sizeMb:N0}MB）がまだありません。\n今ダウンロードしますか？\n\n保存先: {downloader.TargetPath}",
            "軽量AIモデル", MessageBoxButton.YesNo, MessageBoxImage.Question);
        if (answer != MessageBoxResult.Yes) return;

        var ok = false;
        string? error = null;
        var window = new Window
        {
            Title = "軽量AIモデルのダウンロード",
            Width = 420,
            SizeToContent = SizeToContent.Height,
            ResizeMode = ResizeMode.NoResize,
            WindowStartupLocation = WindowStartupLocation.CenterScreen,
            Content = new StackPanel
            {
                Margin = new Thickness(16),
                Children =
                {
                    new TextBlock { Text = "ダウンロードしています。しばらくお待ちください…", Margin = new Thickness(0, 0, 0, 8) },
                    new ProgressBar { IsIndeterminate = true, Height = 16 },
                },
            },
        };
        window.Loaded += async (_, _) =>
        {
            try
            {
                ok = await downloader.DownloadAsync();
            }
            catch (Exception ex)
            {
                error = ex.Message;
            }
            window.Close();
        };
        window.ShowDialog();

        MessageBox.Show(
            ok ? "軽量AIモデルを用意しました。" : "軽量AIモデルを用意できませんでした。" + (error is null ? "（サイズまたはチェックサムが一致しません）" : "\n" + error),
            "軽量AIモデル", MessageBoxButton.OK, ok ? MessageBoxImage.Information : MessageBoxImage.Warning);
    }
}
