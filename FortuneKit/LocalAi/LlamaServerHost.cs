/*
 * Runs llama.cpp's llama-server next to the program: it is started on first use on 127.0.0.1 with
 * the model and a free port, polled on /health until ready, asked through its OpenAI-style
 * /v1/chat/completions endpoint, and killed on dispose. The AI counts as unavailable when the
 * disable variable is set, the model file or the server program is missing, or the server failed
 * to start.
 */
using System.Diagnostics;
using System.Globalization;
using System.Net.Sockets;
using System.Text;
using System.Text.Json.Nodes;

namespace FortuneKit.LocalAi;

/// <summary>ローカルの llama-server プロセスを起動・管理し、HTTP で文章生成を依頼する。</summary>
public sealed class LlamaServerHost : IDisposable
{
    private static readonly TimeSpan StartTimeout = TimeSpan.FromSeconds(60);
    private readonly LocalAiOptions _options;
    private readonly HttpClient _http = new() { Timeout = TimeSpan.FromMinutes(5) };
    private readonly SemaphoreSlim _startLock = new(1, 1);
    private Process? _process;
    private Uri? _baseUri;
    private bool _startFailed;

    public LlamaServerHost(LocalAiOptions options) => _options = options;

    /// <summary>見つかったモデルファイル。上書き用の環境変数が先、無ければ既定の置き場所。無ければ null。</summary>
    public string? ModelPath
    {
        get
        {
            var overridePath = Environment.GetEnvironmentVariable(_options.ModelOverrideEnvVariable);
            var path = string.IsNullOrWhiteSpace(overridePath) ? _options.DefaultModelPath : overridePath.Trim();
            return File.Exists(path) ? path : null;
        }
    }

    /// <summary>llama-server の実行ファイル。プログラムと同じフォルダに置く。</summary>
    private static string ServerPath =>
        Path.Combine(AppContext.BaseDirectory, OperatingSystem.IsWindows() ? "llama-server.exe" : "llama-server");

    public bool IsAvailable() => UnavailableReason() is null;

    internal string? UnavailableReason()
    {
        var disable = Environment.GetEnvironmentVariable(_options.DisableEnvVariable)?.Trim();
        if (!string.IsNullOrEmpty(disable) && disable != "0" && !disable.Equals("false", StringComparison.OrdinalIgnoreCase))
            return $"環境変数 {_options.DisableEnvVariable} によりAIは無効になっています。";
        if (ModelPath is null) return "AIモデルファイルが見つかりません。";
        if (!File.Exists(ServerPath)) return "llama-server がプログラムと同じフォルダに見つかりません。";
        if (_startFailed) return "llama-server を起動できませんでした。";
        return null;
    }

    /// <summary>system と user の2通で応答を求める。AIが使えない時は null。</summary>
    internal async Task<string?> ChatAsync(string systemPrompt, string userText, int maxTokens, CancellationToken cancellationToken)
    {
        var baseUri = await EnsureStartedAsync(cancellationToken);
        if (baseUri is null) return null;
        var body = new JsonObject
        {
            ["messages"] = new JsonArray(
                new JsonObject { ["role"] = "system", ["content"] = systemPrompt },
                new JsonObject { ["role"] = "user", ["content"] = userText }),
            ["max_tokens"] = maxTokens,
            ["temperature"] = 0.3,
            ["stream"] = false,
        };
        using var content = new StringContent(body.ToJsonString(), Encoding.UTF8, "application/json");
        using var response = await _http.PostAsync(new Uri(baseUri, "v1/chat/completions"), content, cancellationToken);
        response.EnsureSuccessStatusCode();
        var json = JsonNode.Parse(await response.Content.ReadAsStringAsync(cancellationToken));
        return (string?)json?["choices"]?[0]?["message"]?["content"];
    }

    private async Task<Uri?> EnsureStartedAsync(CancellationToken cancellationToken)
    {
        if (!IsAvailable()) return null;
        await _startLock.WaitAsync(cancellationToken);
        try
        {
            if (_process is { HasExited: false } && _baseUri is not null) return _baseUri;
            Stop();
            var port = FreeLoopbackPort();
            var start = new ProcessStartInfo(ServerPath)
            {
                UseShellExecute = false,
                CreateNoWindow = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            foreach (var arg in new[] { "--model", ModelPath!, "--host", "127.0.0.1", "--port", port.ToString(CultureInfo.InvariantCulture), "--ctx-size", "8192" })
                start.ArgumentList.Add(arg);
            _process = Process.Start(start)!;
            // The log is drained and dropped so that a full pipe never blocks the server.
            _process.OutputDataReceived += (_, _) => { };
            _process.ErrorDataReceived += (_, _) => { };
            _process.BeginOutputReadLine();
            _process.BeginErrorReadLine();
            var uri = new Uri($"http://127.0.0.1:{port}/");
            if (await WaitForHealthAsync(_process, uri, cancellationToken)) return _baseUri = uri;
            Stop();
            _startFailed = true;
            return null;
        }
        catch (OperationCanceledException) when (cancellationToken.IsCancellationRequested)
        {
            Stop();
            throw;
        }
        catch (Exception)
        {
            Stop();
            _startFailed = true;
            return null;
        }
        finally
        {
            _startLock.Release();
        }
    }

    private async Task<bool> WaitForHealthAsync(Process process, Uri baseUri, CancellationToken cancellationToken)
    {
        var deadline = DateTime.UtcNow + StartTimeout;
        while (DateTime.UtcNow < deadline && !process.HasExited)
        {
            using var probe = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
            probe.CancelAfter(TimeSpan.FromSeconds(2));
            try
            {
                using var response = await _http.GetAsync(new Uri(baseUri, "health"), probe.Token);
                // While the model loads the server answers 503; 200 means ready.
                if (response.IsSuccessStatusCode) return true;
            }
            catch (Exception ex) when (ex is HttpRequestException || (ex is OperationCanceledException && !cancellationToken.IsCancellationRequested))
            {
                // Not listening yet.
            }
            await Task.Delay(100, cancellationToken);
        }
        return false;
    }

    private static int FreeLoopbackPort()
    {
        var listener = new TcpListener(System.Net.IPAddress.Loopback, 0);
        listener.Start();
        var port = ((System.Net.IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    private void Stop()
    {
        _baseUri = null;
        if (_process is null) return;
        try
        {
            if (!_process.HasExited)
            {
                _process.Kill(entireProcessTree: true);
                _process.WaitForExit(2000);
            }
        }
        catch (InvalidOperationException)
        {
            // Already gone.
        }
        _process.Dispose();
        _process = null;
    }

    public void Dispose()
    {
        Stop();
        _http.Dispose();
    }
}
