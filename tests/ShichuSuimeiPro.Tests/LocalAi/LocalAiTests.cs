/*
 * Runs the polishing, assistant, social-post and model-download jobs through a container that the
 * private Rig wires for each test, and checks which path each job takes. Every AI service in a rig
 * asks the one shared LlamaServerHost, so the rig's mode decides the path of every job in it. Rig
 * owns a fresh temp folder and two uniquely named environment variables, and it must be disposed
 * so that the container goes first and the variables and folder are removed after it. The download
 * test also runs a one-request HttpListener on a free loopback port to serve the model bytes.
 */
using System.Net;
using System.Security.Cryptography;
using FortuneKit.Application.Operations;
using FortuneKit.LocalAi;
using Microsoft.Extensions.DependencyInjection;

namespace ShichuSuimeiPro.Tests.LocalAi;

/// <summary>
/// The four local AI jobs, with the services registered as App.ConfigureServices registers them.
/// "server" runs the llama-server stand-in, which the build puts beside the tests, on a small model
/// file named by the model-override variable; "no-model" has no model; "disabled" sets the disable
/// variable. Each rig uses variable names of its own, so tests do not see each other's settings.
/// </summary>
public sealed class LocalAiTests
{
    /// <summary>
    /// Given to the offline polisher. The polish test expects the result to end with it exactly
    /// when the server was not used.
    /// </summary>
    private const string Trailer = "本鑑定は四柱推命上の傾向整理としてお読みください。";
    /// <summary>
    /// The answer the chat service is built with. In no-model mode the assistant test expects
    /// exactly this text back.
    /// </summary>
    private const string Unavailable = "このPCでは軽量AIが利用できないため、AIによる回答はできません。";

    /// <summary>
    /// Per-test fixture: it builds the options, prepares the model file and variables for the mode,
    /// then registers the same services as the app does.
    /// </summary>
    private sealed class Rig : IDisposable
    {
        public readonly string Dir = Path.Combine(Path.GetTempPath(), "shichu-ai-" + Guid.NewGuid().ToString("N"));
        public readonly LocalAiOptions Options;
        public readonly ServiceProvider Services;

        /// <summary>
        /// By default the download URL points at loopback port 9 and there is no expected hash or
        /// size. Only the download test passes real values.
        /// </summary>
        public Rig(string mode, string downloadUrl = "http://127.0.0.1:9/none", string sha256 = "", long size = 0)
        {
            var id = Guid.NewGuid().ToString("N");
            // A rooted folder name keeps the model under the temp folder (Path.Combine keeps the rooted part).
            Options = new LocalAiOptions(
                AppDataFolderName: Dir,
                DisableEnvVariable: "SHICHU_TEST_DISABLE_LLM_" + id,
                ModelOverrideEnvVariable: "SHICHU_TEST_LLM_MODEL_" + id,
                ModelFileName: "test-model.gguf",
                DownloadUrl: downloadUrl,
                ExpectedSha256: sha256,
                ExpectedByteSize: size);
            Directory.CreateDirectory(Dir);
            // "server" and "disabled" both get a model through the override variable. "disabled"
            // then also sets the disable variable, so the tests show that disabling wins over a
            // present model. "no-model" sets neither variable.
            if (mode is "server" or "disabled")
            {
                var model = Path.Combine(Dir, "override.gguf");
                // The file is written before the variable points at it, so the path already exists
                // when the host is built.
                File.WriteAllText(model, "GGUF");
                Environment.SetEnvironmentVariable(Options.ModelOverrideEnvVariable, model);
            }
            if (mode == "disabled") Environment.SetEnvironmentVariable(Options.DisableEnvVariable, "1");

            var services = new ServiceCollection();
            services.AddSingleton<LlamaServerHost>(_ => new LlamaServerHost(Options));
            // The polisher is given the offline polisher with the trailer as its fallback. The
            // polish test sees that fallback in every mode except "server".
            services.AddSingleton<ILocalTextPolisher>(sp => new LlamaServerTextPolisher(
                sp.GetRequiredService<LlamaServerHost>(),
                systemPrompt: "あなたは四柱推命の鑑定文を整える日本語の編集者です。",
                fallback: new OfflineTextPolisher(Trailer)));
            services.AddSingleton<ILocalAiChat>(sp => new LocalAiChatService(sp.GetRequiredService<LlamaServerHost>(), Unavailable));
            services.AddTransient<AskAiAssistantUseCase>();
            services.AddSingleton<OfflineSocialPostComposer>();
            // Post drafting falls back to OfflineSocialPostComposer, which is also a singleton of
            // this container.
            services.AddSingleton<ISocialPostGenerator>(sp => new LlamaServerSocialPostGenerator(
                sp.GetRequiredService<LlamaServerHost>(),
                sp.GetRequiredService<OfflineSocialPostComposer>()));
            services.AddTransient<GenerateSocialPostUseCase>();
            services.AddTransient<PolishReadingTextUseCase>();
            Services = services.BuildServiceProvider();
        }

        public T Get<T>() where T : notnull => Services.GetRequiredService<T>();

        public void Dispose()
        {
            // Disposing the container disposes the host, which kills the server process.
            Services.Dispose();
            Environment.SetEnvironmentVariable(Options.DisableEnvVariable, null);
            Environment.SetEnvironmentVariable(Options.ModelOverrideEnvVariable, null);
            // The folder is deleted last because the override model file lives inside Dir.
            Directory.Delete(Dir, recursive: true);
        }
    }

    [Theory]
    [InlineData("server")]
    [InlineData("no-model")]
    [InlineData("disabled")]
    public async Task PolishReadingText_UsesServerOrOfflinePolisher(string mode)
    {
        using var rig = new Rig(mode);
        // The first sentence ends in two spaces, and four line breaks come before the second. In
        // every mode the expected start drops the spaces and keeps only two breaks.
        var text = "【性格・資質】\n月柱の食神が示すとおり、表現力に恵まれます。  \n\n\n\n日柱の十二運は長生です。";

        var result = await rig.Get<PolishReadingTextUseCase>().ExecuteAsync(text);

        Assert.Equal(mode == "server", rig.Get<LlamaServerHost>().IsAvailable());
        Assert.Equal(mode == "server", result.UsedLocalModel);
        Assert.StartsWith("【性格・資質】\n月柱の食神が示すとおり、表現力に恵まれます。\n\n日柱の十二運は長生です。", result.Text);
        // The offline path appends the trailer and reports more than one note. The server path
        // does neither.
        Assert.Equal(mode != "server", result.Text.EndsWith(Trailer));
        Assert.Equal(mode != "server", result.Notes.Count > 1);
    }

    [Theory]
    [InlineData("server")]
    [InlineData("no-model")]
    public async Task AskAssistant_AnswersThroughServerOrGivesGuidance(string mode)
    {
        using var rig = new Rig(mode);
        // The system prompt carries a guide section and a glossary section. In server mode the
        // answer is expected to start with the glossary entry for the asked term.
        var system = "あなたは親切なアシスタントです。\n【ガイド】\n・PDFの保存先は設定画面で変えられます。\n【用語辞典】\n・用神：命式の釣り合いを整える五行です。\n";

        var answer = await rig.Get<AskAiAssistantUseCase>().ExecuteAsync("用神って何ですか？", system);

        if (mode == "server") Assert.StartsWith("用神：命式の釣り合いを整える五行です。", answer);
        else Assert.Equal(Unavailable, answer);
    }

    /// <summary>
    /// In the second row the topic itself holds part of the excluded name, and the model is
    /// expected not to be used even though the server is available. In every row the name must be
    /// gone and the hashtags must appear space-joined with a '#' prefix.
    /// </summary>
    [Theory]
    [InlineData("server", "日干: 甲（木）／身強身弱: 身強", true)]
    [InlineData("server", "太郎さんの日干: 甲（木）／身強身弱: 身強", false)]
    [InlineData("disabled", "日干: 甲（木）／身強身弱: 身強", false)]
    public async Task GenerateSocialPost_KeepsTopicAndHashtagsWithoutTheName(string mode, string topic, bool usesModel)
    {
        using var rig = new Rig(mode);

        var draft = await rig.Get<GenerateSocialPostUseCase>().ExecuteAsync(topic, ["日干いまの星", "四柱推命鑑定"], ["サンプル 太郎"]);

        Assert.Equal(usesModel, draft.UsedLocalModel);
        Assert.Contains("日干: 甲（木）", draft.Text);
        Assert.Contains("#日干いまの星 #四柱推命鑑定", draft.Text);
        Assert.DoesNotContain("太郎", draft.Text);
        Assert.DoesNotContain("サンプル", draft.Text);
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public async Task DownloadModel_KeepsOnlyAFileOfTheExpectedSizeAndHash(bool hashMatches)
    {
        var payload = new byte[300_000];
        new Random(7).NextBytes(payload);
        // On a mismatch the expected hash is taken over the bytes {1,2,3}, so the size still
        // matches and only the hash check fails.
        var sha = Convert.ToHexString(SHA256.HashData(hashMatches ? payload : [1, 2, 3]));

        // Binding to port 0 lets the OS pick a free port. The probe is then stopped so the
        // HttpListener can take that port number.
        var probe = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        using var server = new HttpListener();
        server.Prefixes.Add($"http://127.0.0.1:{port}/");
        server.Start();
        // Answers exactly one request, with a Content-Length equal to the payload size.
        var serving = Task.Run(async () =>
        {
            var ctx = await server.GetContextAsync();
            ctx.Response.ContentLength64 = payload.Length;
            await ctx.Response.OutputStream.WriteAsync(payload);
            ctx.Response.Close();
        });

        // The rig runs in "no-model" mode so the host has no model before the download. Afterwards
        // the host's ModelPath is expected to equal the target path only on success.
        using var rig = new Rig("no-model", $"http://127.0.0.1:{port}/model.gguf", sha, payload.Length);
        var downloader = new LocalModelDownloader(rig.Options);

        var ok = await downloader.DownloadAsync();
        // Awaited so the serving task has finished before the listener is disposed.
        await serving;

        Assert.Equal(hashMatches, ok);
        Assert.Equal(hashMatches, downloader.IsModelPresent());
        Assert.Equal(hashMatches, File.Exists(downloader.TargetPath));
        // No temporary file is left beside the target.
        Assert.Equal(hashMatches ? 1 : 0, Directory.GetFiles(Path.GetDirectoryName(downloader.TargetPath)!).Length);
        Assert.Equal(hashMatches, rig.Get<LlamaServerHost>().ModelPath == downloader.TargetPath);
    }
}
