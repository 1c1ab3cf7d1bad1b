/*
 * Starts the desktop app and also works as a headless command-line tool. OnStartup pins the
 * calendar, applies the skin and builds the dependency-injection container in ConfigureServices.
 * It then tests the arguments in a fixed order: the first switch that matches runs its task, calls
 * Shutdown with an exit code and returns before any window exists. The tasks handle licenses, the
 * AI model, self-tests, PNG rendering of a screen, and PDF, image, text and calendar exports, and
 * most write a JSON result file next to their output. Most tasks share the single ShellViewModel
 * from the container, and EnsureChartComputed waits on it until a chart exists. With no switch
 * matched, the main window opens, and OnExit disposes the container.
 */
using System.Globalization;
using System.IO;
using System.Windows;
using FortuneKit.Application.Operations;
using FortuneKit.Application.Startup;
using FortuneKit.Data.Sqlite;
using FortuneKit.Diagnostics;
using FortuneKit.Licensing;
using FortuneKit.LocalAi;
using FortuneKit.Security;
using FortuneKit.Wpf;
using Microsoft.Extensions.DependencyInjection;
using ShichuSuimeiPro.Application;
using ShichuSuimeiPro.Application.Batch;
using ShichuSuimeiPro.Application.Operations;
using ShichuSuimeiPro.Application.Readings;
using ShichuSuimeiPro.Application.RuleSets;
using ShichuSuimeiPro.Core.Domain;
using ShichuSuimeiPro.Core.Services;
using FortuneKit.Application.Customers;
using FortuneKit.Application.Practice;
using ShichuSuimeiPro.Presentation.ViewModels;
using ShichuSuimeiPro.Rulesets;
using ShichuSuimeiPro.Text;
using Wpf.Ui;

namespace ShichuSuimeiPro.Desktop;

/// <summary>
/// App.xaml のコードビハインド。WPF-UI テーマを初期化してから MainWindow を表示する。
/// </summary>
public partial class App : System.Windows.Application
{
    /// <summary>
    /// Upper bound shared by both life-map exports for --years. Values 1 through 20 pass. A value
    /// such as 0 or 21 makes the export print an error to stderr and return false, which OnStartup
    /// turns into exit code 1.
    /// </summary>
    private const int MaxThemeLifeMapCliYears = 20;
    /// <summary>
    /// Built in OnStartup and disposed in OnExit. It is null until OnStartup reaches
    /// BuildServiceProvider, which is why OnExit disposes it with a null-conditional call.
    /// </summary>
    private ServiceProvider? _serviceProvider;

    /// <summary>
    /// The order of steps matters. The calendar and skin are set before any dates are formatted or
    /// controls are created. The container must exist before the first command-line branch, because
    /// every branch resolves services from it. Because each matched branch returns at once, a
    /// command line carrying two task switches runs only the one tested first below.
    /// </summary>
    protected override void OnStartup(StartupEventArgs e)
    {
        // 起動直後にグレゴリオ暦へ固定し、計算と画面表示の日付のズレを防ぐ。
        AppCulture.EnsureGregorianCalendar();

        // Called after the calendar is pinned, so handlers of the Startup event that the base
        // class raises already see the Gregorian calendar.
        base.OnStartup(e);

        // FortuneKit 共通スキンを WPF-UI テーマの上に被せる。
        FortuneSkin.Apply(this);
        // IsActive is read after Apply, so the accent color is overridden only when the shared
        // skin actually took effect.
        if (FortuneSkin.IsActive)
        {
            // WPF-UI のアクセントを、深緑系のアクセント色へ上書きする。
            Wpf.Ui.Appearance.ApplicationAccentColorManager.Apply(
                System.Windows.Media.Color.FromRgb(0x0E, 0x6E, 0x5C),
                Wpf.Ui.Appearance.ApplicationTheme.Light);
        }

        // Static switch for the premium text library, tied to the edition flag. It is assigned
        // before any service or view model is resolved, so anything built afterwards reads the
        // final value.
        ShichuSuimeiPro.Text.Library.PremiumReadingLibrary.Enabled = Presentation.Navigation.AppEdition.IsPremium;

        // One provider serves every branch below. Singletons such as ShellViewModel and MainWindow
        // are created on first resolution, so command-line branches that never ask for MainWindow
        // never construct it.
        var services = new ServiceCollection();
        ConfigureServices(services);
        _serviceProvider = services.BuildServiceProvider();

        // The learning progress file sits under the per-user local app-data root. This static
        // default is assigned before any branch resolves a view model, so view models created
        // later can read it.
        ShichuSuimeiPro.Presentation.ViewModels.LearningViewModel.DefaultProgressFilePath =
            Path.Combine(ShichuAppPlatform.LocalAppDataRoot, "learning-progress.json");

        // --license-keygen carries a directory value. TryGetArgValue returns null when the switch
        // is absent, or when it is the last argument with no value, so in both cases control falls
        // through to the next check.
        var keygenOutputDirectory = TryGetArgValue(e.Args, "--license-keygen");
        if (keygenOutputDirectory is not null)
        {
            LicenseCli.GenerateKeys(keygenOutputDirectory);
            // Exit code 0 follows any normal return from LicenseCli, and the window code further
            // down is not reached.
            Shutdown(0);
            return;
        }

        // Unlike keygen, this switch is a bare flag found with LINQ Contains, which needs an
        // exact, case-sensitive match. Its values are read separately from --key, --request,
        // --reason and --out, which TryGetArgValue matches case-insensitively. If no reason is
        // given, "purchase" is used.
        if (e.Args.Contains("--license-issue"))
        {
            LicenseCli.IssueToken(
                privateKeyPath: TryGetArgValue(e.Args, "--key"),
                requestCode: TryGetArgValue(e.Args, "--request"),
                reason: TryGetArgValue(e.Args, "--reason") ?? "purchase",
                outPath: TryGetArgValue(e.Args, "--out"));
            Shutdown(0);
            return;
        }

        // 大量ライセンス発行を省力化するバッチ生成。
        if (e.Args.Contains("--license-batch"))
        {
            // --count falls back to 100 when it is missing or is not an integer. Otherwise the
            // parsed number is passed on unchanged, e.g. --count 250 gives 250 and --count abc
            // gives 100.
            var batchCount = int.TryParse(TryGetArgValue(e.Args, "--count"), out var parsedBatchCount)
                ? parsedBatchCount : 100;
            // Batch generation shares --key and --out with single issuing. The token prefix
            // defaults to SSP when --prefix is absent.
            LicenseCli.GenerateBatch(
                privateKeyPath: TryGetArgValue(e.Args, "--key"),
                count: batchCount,
                outPath: TryGetArgValue(e.Args, "--out"),
                prefix: TryGetArgValue(e.Args, "--prefix") ?? "SSP");
            Shutdown(0);
            return;
        }

        // --license-request writes a manual activation request code to the given file and then
        // exits. The use case is resolved from the container, so this branch goes through the
        // registered license services.
        var requestOutputPath = TryGetArgValue(e.Args, "--license-request");
        if (requestOutputPath is not null)
        {
            // The machine key joins the machine name and the Windows user name with a pipe, e.g.
            // HOST|user. The same computer under another account therefore yields a different key
            // and a different request code.
            var machineKey = Environment.MachineName + "|" + Environment.UserName;
            var request = _serviceProvider
                .GetRequiredService<CreateManualActivationRequestUseCase>()
                .Execute("PRO-LICENSE", machineKey);
            // Only the RequestCode property is written, and File.WriteAllText replaces any
            // existing file at that path.
            File.WriteAllText(requestOutputPath, request.RequestCode);
            Shutdown(0);
            return;
        }

        // ヘッドレスライセンスアクティベーション（画面を使わずに署名付きライセンスを配置する）。
        var activateRequestPath = TryGetArgValue(e.Args, "--license-activate");
        if (activateRequestPath is not null)
        {
            // The path is trimmed of surrounding whitespace before activation. TryGetArgValue
            // itself only strips quotes, and only in the key=value form.
            var outcome = _serviceProvider
                .GetRequiredService<ActivateLicenseUseCase>()
                .Execute(activateRequestPath.Trim());

            // One status line serves both the console and the optional file: ACTIVATED or FAILED,
            // then a colon and the outcome's Detail text.
            var line = outcome.IsActivated
                ? $"ACTIVATED: {outcome.Detail}"
                : $"FAILED: {outcome.Detail}";
            Console.WriteLine(line);
            var activateOutPath = TryGetArgValue(e.Args, "--out");
            if (activateOutPath is not null)
            {
                // The file copy ends with a newline, while the console copy gets its newline from
                // WriteLine.
                File.WriteAllText(activateOutPath, line + Environment.NewLine);
            }

            // The exit code carries the result: 0 when activated and 1 otherwise, so a calling
            // script can branch on it without parsing the text.
            Shutdown(outcome.IsActivated ? 0 : 1);
            return;
        }

        // AIモデルのヘッドレスダウンロード（--download-model <path>）。
        if (e.Args.Contains("--download-model"))
        {
            // The branch is entered through an exact Contains match, so a bare --download-model
            // with no value still downloads. In that case resultPath is null, no result file is
            // written, and only the exit code reports the outcome. The key=value form does not
            // enter this branch.
            var resultPath = TryGetArgValue(e.Args, "--download-model");
            // The downloader is built directly from the platform's local-AI settings rather than
            // resolved from the container.
            var downloader = new LocalModelDownloader(ShichuAppPlatform.LocalAi);
            var sw = System.Diagnostics.Stopwatch.StartNew();
            bool ok;
            string details;
            try
            {
                // Task.Run moves the async download to a pool thread before the UI thread blocks
                // on it. The download's continuations therefore do not need the dispatcher that
                // this blocked thread owns.
                ok = Task.Run(() => downloader.DownloadAsync()).GetAwaiter().GetResult();
                // A single summary line, e.g. "OK present=True target=<path> elapsed=00:01:23.4".
                // It shows whether the model file is present after the attempt and how long the
                // attempt took.
                details =
                    $"{(ok ? "OK" : "FAIL")} present={downloader.IsModelPresent()} target={downloader.TargetPath} elapsed={sw.Elapsed}";
            }
            catch (Exception ex)
            {
                // Any exception is reduced to its message and counted as a failure. The result
                // file is still written, and the process exits with 1 instead of crashing.
                ok = false;
                details = "ERROR: " + ex.Message;
            }

            if (resultPath is not null)
            {
                File.WriteAllText(resultPath, details);
            }

            // Exit code 0 for a successful download, and 1 for a failed one or an exception.
            Shutdown(ok ? 0 : 1);
            return;
        }

        var selfTestOutputPath = TryGetArgValue(e.Args, "--self-test");
        if (selfTestOutputPath is not null)
        {
            // The exit code is 0 whatever the PASS or FAIL verdict written inside the JSON, so
            // callers must read the file for the result.
            RunSelfTest(_serviceProvider, selfTestOutputPath);
            Shutdown(0);
            return;
        }

        var aiTestPath = TryGetArgValue(e.Args, "--ai-test");
        if (aiTestPath is not null)
        {
            // The polish test writes its JSON to the given path and exits 0 even when the local
            // model was not used. UsedLocalModel in the file tells the two cases apart.
            RunAiTest(_serviceProvider, aiTestPath);
            Shutdown(0);
            return;
        }

        // AIチャット機能の確認用。ShellViewModel 経由で質問を1件送り、回答と所要時間を書き出す。
        var chatTestPath = TryGetArgValue(e.Args, "--chat-test");
        if (chatTestPath is not null)
        {
            // --q overrides the question sent to the chat. Without it, a fixed default question is
            // sent.
            RunChatTest(_serviceProvider, chatTestPath, TryGetArgValue(e.Args, "--q") ?? "用神って何ですか？");
            Shutdown(0);
            return;
        }

        // SNS投稿文生成の確認用。ShellViewModel の GenerateSocialPostCommand を、
        // 画面操作からではなく直接叩く。
        var socialTestPath = TryGetArgValue(e.Args, "--social-test");
        if (socialTestPath is not null)
        {
            // Exits 0 once the JSON is written, even if no draft was produced. SocialPostStatus
            // and DraftLength in the file show the outcome.
            RunSocialPostTest(_serviceProvider, socialTestPath);
            Shutdown(0);
            return;
        }

        var renderPath = TryGetArgValue(e.Args, "--render-ui");
        if (renderPath is not null)
        {
            // The screen defaults to "chart". Birth date, name, rule set, life-map range and
            // selected year are all optional, and each overrides the shell only when it is not
            // blank.
            RenderUi(
                _serviceProvider,
                renderPath,
                TryGetArgValue(e.Args, "--screen") ?? "chart",
                TryGetArgValue(e.Args, "--birth"),
                TryGetArgValue(e.Args, "--name"),
                TryGetArgValue(e.Args, "--ruleset"),
                TryGetArgValue(e.Args, "--lifemap-range"),
                TryGetArgValue(e.Args, "--selected-year"));
            Shutdown(0);
            return;
        }

        // リリース確認用のサンプル鑑定書PDFを、サンプルデータだけでヘッドレス出力する。
        var sampleOutputDirectory = TryGetArgValue(e.Args, "--export-sample-pdf");
        if (sampleOutputDirectory is not null)
        {
            // --trial is a bare flag checked with Contains. --pdf-kind selects the report kind,
            // and --design-theme is passed through to the exporter.
            ExportSamplePdf(
                _serviceProvider,
                sampleOutputDirectory,
                TryGetArgValue(e.Args, "--pdf-kind"),
                e.Args.Contains("--trial"),
                TryGetArgValue(e.Args, "--design-theme"));
            Shutdown(0);
            return;
        }

        // 干支万年暦（プロPrem専用機能）のヘッドレス確認用PDF出力。
        var calendarOutputDirectory = TryGetArgValue(e.Args, "--export-calendar-pdf");
        if (calendarOutputDirectory is not null)
        {
            // --year is optional, and the export uses the current year when it is missing or does
            // not parse.
            ExportPerpetualCalendarPdf(_serviceProvider, calendarOutputDirectory, TryGetArgValue(e.Args, "--year"));
            Shutdown(0);
            return;
        }

        // 目的別択日レポート（プロPrem専用機能）のヘッドレス確認用PDF出力。--from/--days は任意。
        var takujitsuOutputDirectory = TryGetArgValue(e.Args, "--export-takujitsu-pdf");
        if (takujitsuOutputDirectory is not null)
        {
            // The purpose defaults to a fixed business-opening label. --from and --days are handed
            // over as raw text and parsed inside the export.
            ExportTakujitsuReportPdf(
                _serviceProvider,
                takujitsuOutputDirectory,
                TryGetArgValue(e.Args, "--purpose") ?? "開業・契約",
                TryGetArgValue(e.Args, "--from"),
                TryGetArgValue(e.Args, "--days"));
            Shutdown(0);
            return;
        }

        // 年間開運手帳（12ヶ月カレンダー付き年間手帳）のヘッドレス確認用PDF出力。--year は任意。
        var techoOutputDirectory = TryGetArgValue(e.Args, "--export-techo-pdf");
        if (techoOutputDirectory is not null)
        {
            // Without --year the notebook covers the current calendar year.
            ExportKaiunTechoPdf(_serviceProvider, techoOutputDirectory, TryGetArgValue(e.Args, "--year"));
            Shutdown(0);
            return;
        }

        // リピーター差分レポートのヘッドレス確認用PDF出力。--from は任意。
        var diffOutputDirectory = TryGetArgValue(e.Args, "--export-diff-pdf");
        if (diffOutputDirectory is not null)
        {
            // --from is handed over as raw text. When it parses, the report also lists the changes
            // from that day up to today.
            ExportDiffReportPdf(_serviceProvider, diffOutputDirectory, TryGetArgValue(e.Args, "--from"));
            Shutdown(0);
            return;
        }

        // 月運深掘りレポートのヘッドレス確認用PDF出力。--year は任意。
        var monthlyOutputDirectory = TryGetArgValue(e.Args, "--export-monthly-pdf");
        if (monthlyOutputDirectory is not null)
        {
            // Without --year the monthly report covers the current calendar year.
            ExportMonthlyDeepReportPdf(_serviceProvider, monthlyOutputDirectory, TryGetArgValue(e.Args, "--year"));
            Shutdown(0);
            return;
        }

        // 流派比較レポート（対象1人を全流派で並べた専用PDF）のヘッドレス確認用PDF出力。
        var rulesetOutputDirectory = TryGetArgValue(e.Args, "--export-ruleset-pdf");
        if (rulesetOutputDirectory is not null)
        {
            // No options here: the comparison covers the shell's current chart across every rule
            // set the reading use case compares.
            ExportRuleSetComparisonPdf(_serviceProvider, rulesetOutputDirectory);
            Shutdown(0);
            return;
        }

        // 家族相性マトリクスPDF（3〜6人）のヘッドレス確認用PDF出力。--family-count は任意。
        var familyMatrixOutputDirectory = TryGetArgValue(e.Args, "--export-family-pdf");
        if (familyMatrixOutputDirectory is not null)
        {
            // --family-count is clamped to the family-matrix member limits inside the export.
            ExportFamilyMatrixPdf(_serviceProvider, familyMatrixOutputDirectory, TryGetArgValue(e.Args, "--family-count"));
            Shutdown(0);
            return;
        }

        // メール鑑定パックのヘッドレス確認用PDF出力。--chars は任意（既定 2000）、--theme は任意。
        // 画面上のコピー表示欄と同じ下書き本文を使う。
        var mailOutputDirectory = TryGetArgValue(e.Args, "--export-mail-draft");
        if (mailOutputDirectory is not null)
        {
            // --chars is the target length of the draft, and --theme is resolved loosely to a mail
            // category inside the export.
            ExportMailDraftPdf(
                _serviceProvider,
                mailOutputDirectory,
                TryGetArgValue(e.Args, "--chars"),
                TryGetArgValue(e.Args, "--theme"));
            Shutdown(0);
            return;
        }

        // 講師向け教材PDF。--birth / --level / --scope は任意。
        var lecturerKitOutputDirectory = TryGetArgValue(e.Args, "--export-lecturer-kit");
        if (lecturerKitOutputDirectory is not null)
        {
            // Birth date, level and scope are optional. Unknown values fall back to a fixed
            // default date, the introduction level and the full diagram.
            ExportLecturerKitPdf(
                _serviceProvider,
                lecturerKitOutputDirectory,
                TryGetArgValue(e.Args, "--birth"),
                TryGetArgValue(e.Args, "--level"),
                TryGetArgValue(e.Args, "--scope"));
            Shutdown(0);
            return;
        }

        // フォローセンター（顧客DBを走査し、転機に入る人の一覧とお便りPDFを作る）の
        // ヘッドレス確認用。--months は任意（1〜3）。
        var followUpOutputDirectory = TryGetArgValue(e.Args, "--export-followup");
        if (followUpOutputDirectory is not null)
        {
            // --months is clamped to 1 through 3 inside the export and defaults to 1.
            ExportFollowUpPdf(_serviceProvider, followUpOutputDirectory, TryGetArgValue(e.Args, "--months"));
            Shutdown(0);
            return;
        }

        // 鑑定準備シートPDF（指定日の予約一覧を1枚にまとめる）のヘッドレス確認用。--date は任意。
        var prepSheetOutputDirectory = TryGetArgValue(e.Args, "--export-prepsheet");
        if (prepSheetOutputDirectory is not null)
        {
            // --date selects which day's appointments are gathered, and it falls back to today.
            ExportPrepSheetPdf(_serviceProvider, prepSheetOutputDirectory, TryGetArgValue(e.Args, "--date"));
            Shutdown(0);
            return;
        }

        // 鑑定文のテキスト/RTF書き出しのヘッドレス確認用。
        // --format は txt または rtf（既定 txt）。
        var textReportOutputDirectory = TryGetArgValue(e.Args, "--export-text");
        if (textReportOutputDirectory is not null)
        {
            // Any --format other than rtf or word produces plain text.
            ExportTextReport(_serviceProvider, textReportOutputDirectory, TryGetArgValue(e.Args, "--format"));
            Shutdown(0);
            return;
        }

        // 予約のカレンダー書き出し（.ics エクスポート）のヘッドレス確認用。
        // --from は基準日（解析できない時は今日）、--days は窓の長さ（既定31）。
        var icsOutputDirectory = TryGetArgValue(e.Args, "--export-ics");
        if (icsOutputDirectory is not null)
        {
            // --from falls back to today when it is missing or does not parse, and --days is
            // raised to at least 1.
            ExportIcsCalendar(
                _serviceProvider,
                icsOutputDirectory,
                TryGetArgValue(e.Args, "--from"),
                TryGetArgValue(e.Args, "--days"));
            Shutdown(0);
            return;
        }

        // SNS投稿素材スタジオ（SNS画像エクスポート）のヘッドレス確認用。
        // --template は 1|2|3（既定 1）、--size は square|portrait（既定 square）、
        // --color は white|navy|kinari（既定 white）、--week を付けると週間分も出す。--date は任意。
        var snsOutputDirectory = TryGetArgValue(e.Args, "--export-sns");
        if (snsOutputDirectory is not null)
        {
            // --week is a bare flag checked with Contains. When it is present, the week of images
            // is exported instead of a single one.
            ExportSnsImages(
                _serviceProvider,
                snsOutputDirectory,
                TryGetArgValue(e.Args, "--date"),
                TryGetArgValue(e.Args, "--template"),
                TryGetArgValue(e.Args, "--size"),
                TryGetArgValue(e.Args, "--color"),
                e.Args.Contains("--week"));
            Shutdown(0);
            return;
        }

        // Premium一括量産のヘッドレス確認用。
        // --kinds は techo|diff|monthly（既定は全部）、--year は対象の年（既定=今年）。
        var batchOutputDirectory = TryGetArgValue(e.Args, "--export-batch");
        if (batchOutputDirectory is not null)
        {
            // --kinds is parsed by PremiumBatchKinds, and --year falls back to the current year.
            ExportPremiumBatch(
                _serviceProvider,
                batchOutputDirectory,
                TryGetArgValue(e.Args, "--kinds"),
                TryGetArgValue(e.Args, "--year"));
            Shutdown(0);
            return;
        }

        // テーマ別ライフマップPDF。--years は1〜20（既定 10）。
        // --birth / --name / --design-theme は任意。
        var lifeMapOutputDirectory = TryGetArgValue(e.Args, "--export-lifemap-pdf");
        if (lifeMapOutputDirectory is not null)
        {
            // Among the export branches, only the two life-map ones return a success flag. So only
            // they can end the process with exit code 1: on a non-premium edition, a --years value
            // out of range, or an empty output path.
            var ok = ExportLifeMapPdf(
                _serviceProvider,
                lifeMapOutputDirectory,
                TryGetArgValue(e.Args, "--years"),
                TryGetArgValue(e.Args, "--birth"),
                TryGetArgValue(e.Args, "--name"),
                TryGetArgValue(e.Args, "--design-theme"));
            Shutdown(ok ? 0 : 1);
            return;
        }

        // テーマ別ライフマップ個別のPDF。
        // --theme は wealth|health|relationship|career、--years は1〜20、--birth/--name/--design-theme は
        // --export-lifemap-pdf と同じ。
        var themeOutputDirectory = TryGetArgValue(e.Args, "--export-theme-pdf");
        if (themeOutputDirectory is not null)
        {
            // Same rules as the combined life-map export, plus a --theme check. A missing or
            // unknown theme returns false before anything is written.
            var ok = ExportThemeDetailPdf(
                _serviceProvider,
                themeOutputDirectory,
                TryGetArgValue(e.Args, "--theme"),
                TryGetArgValue(e.Args, "--years"),
                TryGetArgValue(e.Args, "--birth"),
                TryGetArgValue(e.Args, "--name"),
                TryGetArgValue(e.Args, "--design-theme"));
            Shutdown(ok ? 0 : 1);
            return;
        }

        // AI対応エディションは、表示前に軽量AIモデルの有無を確認する。
        if (Presentation.Navigation.AppEdition.IsProLevel)
        {
            // This runs only on the interactive path, after every command-line branch has already
            // returned, so headless runs are not held up by the model dialog.
            ModelDownloadDialog.EnsureModel(ShichuAppPlatform.LocalAi);
        }

        // 起動時に開く画面を指定する引数。
        var screenName = TryGetArgValue(e.Args, "--open-screen");
        // The shell is resolved before the window, so a screen requested with --open-screen is
        // already selected when the window is created and shown.
        var shell = _serviceProvider.GetRequiredService<ShellViewModel>();
        if (screenName is not null)
        {
            // unlockForVerification is false here, so --open-screen changes the starting screen
            // without touching the activation state.
            ApplyScreen(shell, screenName, unlockForVerification: false);
        }

        // MainWindow is a container singleton. Closing it shuts the application down explicitly,
        // whatever the application's shutdown mode is.
        var window = _serviceProvider.GetRequiredService<MainWindow>();
        window.Closed += (_, _) => Shutdown();
        window.Show();

        // バックグラウンドの更新確認。
        UpdatePrompt.StartBackgroundCheck(window, "shichu-suimei-pro");
    }

    /// <summary>
    /// Disposing the provider also disposes the disposable services it created. The ?. covers a
    /// shutdown that happens before the provider was built.
    /// </summary>
    protected override void OnExit(ExitEventArgs e)
    {
        _serviceProvider?.Dispose();
        base.OnExit(e);
    }

    /// <summary>
    /// Registers all services with Microsoft.Extensions.DependencyInjection. Singletons, including
    /// ShellViewModel and MainWindow, are shared by every branch of OnStartup within one process.
    /// Use cases are transient, so each GetRequiredService call returns a new instance. Factory
    /// lambdas run on first resolution, not here, so a failure in a store or provider constructor
    /// appears when that service is first requested.
    /// </summary>
    private static void ConfigureServices(IServiceCollection services)
    {
        services.AddSingleton<IEnvironmentProbe>(_ => new SystemEnvironmentProbe("ShichuSuimeiPro"));
        services.AddSingleton<IDiagnosticsService, DiagnosticsService>();
        services.AddSingleton<ILicenseService, LicenseService>();
        // The license manager receives the license service, a public key passed inline as PEM
        // text, and the token file path from the platform settings.
        services.AddSingleton<ILicenseManager>(sp => new LicenseManager(
            sp.GetRequiredService<ILicenseService>(),
            embeddedPublicKeyPem:
                "-----BEGIN PUBLIC KEY-----\nMFkwEwYHKoZIzj0CAQYIKoZIzj0DAQcDQgAEUyFtfAzaEkySuoo49PxMYW3v6eeM\nASdGOljyL3g+7lUOdeXfNbrEAeU/7LnooSOSXW+Ul8Fw4az0loYfSLUrzw==\n-----END PUBLIC KEY-----",
            tokenPath: ShichuAppPlatform.LicenseTokenPath));
        services.AddSingleton<IUserRuleSetStore>(_ => new JsonUserRuleSetStore());
        services.AddSingleton<IRuleSetCatalog>(sp => new DefaultRuleSetCatalog(sp.GetRequiredService<IUserRuleSetStore>()));
        // The solar-term provider is built once, from the CSV path next to the executable. Because
        // registration uses a factory, the file is read on the first resolution of
        // ISolarTermProvider rather than when the provider is built.
        services.AddSingleton<ISolarTermProvider>(_ => CsvSolarTermProvider.LoadOrFallback(GetBundledSolarTermMasterPath()));
        services.AddSingleton<ShichuSuimeiPro.Core.Services.IShichuCalculationEngine, ShichuSuimeiPro.Core.Services.ShichuCalculationEngine>();
        services.AddSingleton<IProfessionalReadingTextGenerator, ProfessionalReadingTextGenerator>();
        services.AddSingleton<ICompatibilityReadingTextGenerator, CompatibilityReadingTextGenerator>();
        services.AddSingleton<IReportLayoutStore>(_ => new JsonReportLayoutStore(ShichuAppPlatform.ReportLayoutPath));
        services.AddSingleton<IReadingReportExporter, ShichuSuimeiPro.Pdf.SimplePdfReportExporter>();
        // The previewer is not a separate object: the factory casts the exporter singleton.
        // SimplePdfReportExporter must therefore keep implementing IReadingReportPreviewer, or
        // resolving the previewer throws InvalidCastException.
        services.AddSingleton<IReadingReportPreviewer>(sp => (IReadingReportPreviewer)sp.GetRequiredService<IReadingReportExporter>());
        services.AddSingleton<IPerpetualCalendarPdfExporter, ShichuSuimeiPro.Pdf.PerpetualCalendarPdfExporter>();
        services.AddSingleton<ITakujitsuReportPdfExporter, ShichuSuimeiPro.Pdf.TakujitsuReportPdfExporter>();
        services.AddSingleton<IKaiunTechoPdfExporter, ShichuSuimeiPro.Pdf.KaiunTechoPdfExporter>();
        services.AddSingleton<IDiffReportPdfExporter, ShichuSuimeiPro.Pdf.DiffReportPdfExporter>();
        services.AddSingleton<IMonthlyDeepReportPdfExporter, ShichuSuimeiPro.Pdf.MonthlyDeepReportPdfExporter>();
        services.AddSingleton<IRuleSetComparisonPdfExporter, ShichuSuimeiPro.Pdf.RuleSetComparisonPdfExporter>();
        services.AddSingleton<IFamilyMatrixPdfExporter, ShichuSuimeiPro.Pdf.FamilyMatrixPdfExporter>();
        services.AddSingleton<IMailTemplateStore>(_ => new JsonMailTemplateStore(ShichuAppPlatform.MailTemplateStorePath));
        services.AddSingleton<IMailReadingPdfExporter, ShichuSuimeiPro.Pdf.MailReadingPdfExporter>();
        services.AddSingleton<ILecturerKitPdfExporter, ShichuSuimeiPro.Pdf.LecturerKitPdfExporter>();
        services.AddSingleton<IFollowUpLetterPdfExporter, ShichuSuimeiPro.Pdf.FollowUpLetterPdfExporter>();
        services.AddSingleton<IPrepSheetPdfExporter, ShichuSuimeiPro.Pdf.PrepSheetPdfExporter>();
        services.AddSingleton<ITextReportExporter, ShichuSuimeiPro.Pdf.TextReportExporter>();
        services.AddSingleton<IIcsExporter, ShichuSuimeiPro.Pdf.IcsExporter>();
        services.AddSingleton<ILifeMapPdfExporter, ShichuSuimeiPro.Pdf.LifeMapPdfExporter>();
        services.AddSingleton<IThemeDetailPdfExporter, ShichuSuimeiPro.Pdf.ThemeDetailPdfExporter>();
        services.AddSingleton<ISnsCardImageExporter, ShichuSuimeiPro.Desktop.Rendering.SnsCardImageExporter>();
        services.AddSingleton<ICockpitNoteStore>(_ => new JsonCockpitNoteStore(ShichuAppPlatform.CockpitNoteStorePath));
        services.AddSingleton<FortuneKit.Presentation.Services.IConfirmationDialog, FortuneKit.Wpf.Services.WpfConfirmationDialog>();
        services.AddTransient<DeleteCustomerUseCase>();
        // One LlamaServerHost instance is shared by the text polisher, the chat service and the
        // social post generator. The test branches read ModelPath and IsAvailable from this same
        // instance.
        services.AddSingleton<LlamaServerHost>(_ => new LlamaServerHost(ShichuAppPlatform.LocalAi));
        // The polisher is given an offline polisher as its fallback. Which of the two produced the
        // text is reported back through UsedLocalModel and Mode, as recorded by the AI test.
        services.AddSingleton<ILocalTextPolisher>(sp => new LlamaServerTextPolisher(
            sp.GetRequiredService<LlamaServerHost>(),
            systemPrompt: ShichuAppPlatform.PolisherSystemPrompt,
            fallback: new OfflineTextPolisher(ShichuAppPlatform.OfflinePolisherTrailer)));
        services.AddSingleton<ILocalAiChat>(
            sp => new LocalAiChatService(
                sp.GetRequiredService<LlamaServerHost>(),
                ShichuAppPlatform.ChatUnavailableGuidance));
        services.AddTransient<AskAiAssistantUseCase>();
        // The offline composer is registered as its own singleton so that the factory of the
        // social post generator below can resolve it as the fallback.
        services.AddSingleton<OfflineSocialPostComposer>();
        // SNS投稿文の生成。軽量AIの応答が得られない時はオフラインの定型文面を使う。
        services.AddSingleton<ISocialPostGenerator>(sp => new LlamaServerSocialPostGenerator(
            sp.GetRequiredService<LlamaServerHost>(),
            sp.GetRequiredService<OfflineSocialPostComposer>()));
        // Transient social post use case; each resolution gets its own instance over the shared
        // generator singleton.
        services.AddTransient<GenerateSocialPostUseCase>();
        services.AddSingleton<IPractitionerProfileStore>(
            _ => new JsonPractitionerProfileStore(
                ShichuAppPlatform.PractitionerProfilePath,
                ShichuBranding.DefaultProfile));
        services.AddSingleton<IAppStateStore>(_ => new JsonAppStateStore(ShichuAppPlatform.AppStatePath));
        services.AddSingleton<FortuneKit.Presentation.Services.ISaveLocationPicker, FortuneKit.Wpf.Services.WpfSaveLocationPicker>();

        // Data options are created once, when the services are registered, and added as an
        // instance. The backup service reads DatabasePath from that same instance, so backups and
        // the SQLite repositories point at one database file.
        var dataOptions = ShichuAppPlatform.CreateDataOptions();
        services.AddSingleton(dataOptions);
        services.AddSingleton<IApplicationBackupService>(provider => new EncryptedBackupService(
            provider.GetRequiredService<SqliteDataOptions>().DatabasePath,
            ShichuAppPlatform.BackupFormat));
        services.AddSingleton<ISqliteConnectionFactory, SqliteConnectionFactory>();
        services.AddSingleton<ICustomerRepository, FortuneKit.Data.Customers.SqliteCustomerRepository>();
        services.AddSingleton<IPracticeRepository, FortuneKit.Data.Practice.SqlitePracticeRepository>();

        // Every use case is transient. Code that needs the same instance twice has to keep its own
        // reference rather than resolve it again.
        services.AddTransient<RunFirstDiagnosticsUseCase>();
        services.AddTransient<CreateManualActivationRequestUseCase>();
        services.AddTransient<GetLicenseStatusUseCase>();
        services.AddTransient<ActivateLicenseUseCase>();
        services.AddTransient<GetRuleSetsUseCase>();
        services.AddTransient<GetUserRuleSetUseCase>();
        services.AddTransient<SaveUserRuleSetUseCase>();
        services.AddTransient<GetStartupRouteUseCase>();
        services.AddTransient<InitializeCustomerStoreUseCase>();
        services.AddTransient<SearchCustomersUseCase>();
        services.AddTransient<CreateCustomerUseCase>();
        services.AddTransient<UpdateCustomerUseCase>();
        services.AddTransient<CreateReadingSessionUseCase>();
        services.AddTransient<ExecuteReadingUseCase>();
        services.AddTransient<ExportPdfReportUseCase>();
        services.AddTransient<CreateBackupUseCase>();
        services.AddTransient<RestoreBackupUseCase>();
        services.AddTransient<PolishReadingTextUseCase>();
        services.AddTransient<InitializePracticeStoreUseCase>();
        services.AddTransient<CreateAppointmentUseCase>();
        services.AddTransient<ListAppointmentsUseCase>();
        services.AddTransient<GetRevenueSummaryUseCase>();
        services.AddTransient<GetMonthlyRevenueUseCase>();
        services.AddTransient<ListReadingSessionsUseCase>();
        services.AddTransient<BatchReadingUseCase>();

        // ShellViewModel と MainWindow は単一インスタンスで登録する。
        services.AddSingleton<ShellViewModel>();
        services.AddSingleton<MainWindow>();
    }

    /// <summary>
    /// 太陽黄経のデータ（CSV）を、exe と同じ場所にある resources/ の下から探す。
    /// 読めない時は簡易的な計算へ退避する。
    /// </summary>
    private static string GetBundledSolarTermMasterPath() =>
        Path.Combine(AppContext.BaseDirectory, "resources", "masters", "solar_terms_setsu_jst_1900_2100.csv");

    /// <summary>
    /// Accepts both "--key value" and "--key=value". The key is compared case-insensitively, and
    /// the first match from the left wins. With [--out, a.txt] and key --out the result is a.txt.
    /// With [--out="a b.txt"] it is a b.txt, because surrounding quotes are trimmed in the = form
    /// only. The result is null when nothing matches.
    /// </summary>
    private static string? TryGetArgValue(string[] args, string key)
    {
        for (var index = 0; index < args.Length; index++)
        {
            // The length check keeps index + 1 inside the array. The next argument is returned as
            // it stands even if it is itself a switch, e.g. [--out, --year, 2024] gives "--year".
            if (args[index].Equals(key, StringComparison.OrdinalIgnoreCase)
                && index + 1 < args.Length)
            {
                return args[index + 1];
            }

            if (args[index].StartsWith(key + "=", StringComparison.OrdinalIgnoreCase))
            {
                // The slice skips the key and the equals sign. With key --year (6 characters),
                // "--year=2024" is sliced from index 7 and yields "2024".
                return args[index][(key.Length + 1)..].Trim('"');
            }
        }

        return null;
    }

    /// <summary>
    /// Drives the shared shell into the requested state and renders MainWindow to a PNG that is
    /// 1600 pixels wide. The steps run in this order: intake overrides, life-map range, per-screen
    /// precomputation, selected year, presentation options, screen and inner tabs. Last comes an
    /// optional month switch that first saves a "before" image. Each step only mutates the
    /// singleton shell, so the later capture shows their combined effect.
    /// </summary>
    private static void RenderUi(
        IServiceProvider provider,
        string path,
        string screen,
        string? birth,
        string? name,
        string? ruleSetId,
        string? lifeMapRangeText = null,
        string? selectedYearText = null)
    {
        var shell = provider.GetRequiredService<ShellViewModel>();
        if (!string.IsNullOrWhiteSpace(birth))
        {
            shell.IntakeBirthDateText = birth.Trim();
        }

        if (!string.IsNullOrWhiteSpace(name))
        {
            shell.IntakeDisplayName = name.Trim();
        }

        if (!string.IsNullOrWhiteSpace(ruleSetId))
        {
            shell.SelectedRuleSetId = ruleSetId.Trim();
        }

        // テーマ別ライフマップの表示範囲を画面確認用に切り替える。
        if (!string.IsNullOrWhiteSpace(lifeMapRangeText))
        {
            // The range text is lower-cased and matched to one of three modes, and anything
            // unrecognised selects ten years. E.g. "20年" gives TwentyYears, "Life" gives Lifetime,
            // and "5" gives TenYears.
            var mode = lifeMapRangeText.Trim().ToLowerInvariant() switch
            {
                "20" or "twenty" or "20y" or "20年" => ThemeLifeMapRangeMode.TwentyYears,
                "lifetime" or "life" or "一生" => ThemeLifeMapRangeMode.Lifetime,
                _ => ThemeLifeMapRangeMode.TenYears,
            };
            // The same mode is pushed into all five theme view models, so every life-map screen
            // shows the same span. First throws if a view model offers no option with that mode.
            shell.ThemeLifeMap.SelectedRangeOption = shell.ThemeLifeMap.RangeOptions.First(o => o.Mode == mode);
            shell.ThemeWealth.SelectedRangeOption = shell.ThemeWealth.RangeOptions.First(o => o.Mode == mode);
            shell.ThemeHealth.SelectedRangeOption = shell.ThemeHealth.RangeOptions.First(o => o.Mode == mode);
            shell.ThemeRelationship.SelectedRangeOption = shell.ThemeRelationship.RangeOptions.First(o => o.Mode == mode);
            shell.ThemeCareer.SelectedRangeOption = shell.ThemeCareer.RangeOptions.First(o => o.Mode == mode);
        }

        // 画面ごとに、撮影前に必要な計算を済ませておく。
        var takujitsuTab = screen.Equals("takujitsu", StringComparison.OrdinalIgnoreCase);
        var groupTab = screen.Equals("group", StringComparison.OrdinalIgnoreCase);
        // Compatibility precomputation covers the compatibility screen and every life-map and
        // theme screen, including any name starting with "theme-". The last three names are
        // compared with ==, which is case-sensitive, unlike the other comparisons.
        var compatibilityTab = screen.Equals("compatibility", StringComparison.OrdinalIgnoreCase)
            || screen.Equals("lifemap", StringComparison.OrdinalIgnoreCase)
            || screen.Equals("theme-lifemap", StringComparison.OrdinalIgnoreCase)
            || screen.Equals("themes", StringComparison.OrdinalIgnoreCase)
            || screen.StartsWith("theme-", StringComparison.OrdinalIgnoreCase)
            || screen == "wealth" || screen == "relationship" || screen == "career";
        var toolsTab = screen.Equals("tools", StringComparison.OrdinalIgnoreCase);
        var mailTab = screen.Equals("mail", StringComparison.OrdinalIgnoreCase);
        if (groupTab)
        {
            // Selects the first three group members, or fewer if the list is shorter, before
            // computing group compatibility, so the captured group tab has a result to show.
            foreach (var member in shell.GroupMembers.Take(3))
            {
                member.IsSelected = true;
            }

            shell.ComputeGroupCompatibilityCommand.Execute(null);
        }

        if (compatibilityTab)
        {
            // One-to-one compatibility is computed directly on the shell, so the compatibility and
            // life-map screens are populated before capture.
            shell.ComputeOneToOneCompatibility();
        }

        if (toolsTab)
        {
            // The tools tab shows sexagenary lookup and mail draft output, so both commands run
            // before capture.
            shell.LookupSexagenaryCommand.Execute(null);
            shell.GenerateMailDraftCommand.Execute(null);
        }

        // メール鑑定パックでは下書きを生成しておく。
        if (mailTab)
        {
            shell.MailReadingPack.GenerateDraftCommand.Execute(null);
        }

        // A selected year is applied only to the four single-theme screens. For any other screen,
        // a year that parses is ignored, and a year that does not parse skips this block.
        if (!string.IsNullOrWhiteSpace(selectedYearText) && int.TryParse(selectedYearText, out var selectedYear))
        {
            // Here the screen is trimmed and lower-cased, so " Wealth" matches. The tab flags
            // above compared the untrimmed text.
            switch (screen.Trim().ToLowerInvariant())
            {
                case "wealth" or "theme-wealth":
                    shell.ThemeWealth.ApplySelectedYear(selectedYear);
                    break;
                case "health" or "theme-health":
                    shell.ThemeHealth.ApplySelectedYear(selectedYear);
                    break;
                case "relationship" or "theme-relationship":
                    shell.ThemeRelationship.ApplySelectedYear(selectedYear);
                    break;
                case "career" or "theme-career":
                    shell.ThemeCareer.ApplySelectedYear(selectedYear);
                    break;
            }
        }

        // プレゼンテーションモードは --present-theme / --present-tab で表示テーマとタブを選ぶ。
        if (screen.Equals("presentation", StringComparison.OrdinalIgnoreCase))
        {
            // Presentation options are read straight from the process command line rather than
            // passed in, so they act only when RenderUi is reached from OnStartup's own arguments.
            var presentTheme = TryGetArgValue(Environment.GetCommandLineArgs(), "--present-theme");
            if (presentTheme is not null)
            {
                // An unrecognised theme name falls back to the chart map. If --present-theme is
                // absent, the theme is left as the shell had it.
                shell.Presentation.SelectedTheme = presentTheme.Trim().ToLowerInvariant() switch
                {
                    "year" or "this-year" or "thisyear" => PresentationTheme.YearFortune,
                    "luck" or "luck-flow" or "luckflow" => PresentationTheme.LuckFlow,
                    "void" or "calendar" or "void-calendar" => PresentationTheme.VoidCalendar,
                    _ => PresentationTheme.ChartMap,
                };
            }

            var presentTab = TryGetArgValue(Environment.GetCommandLineArgs(), "--present-tab");
            // Only the value "script" switches tabs. Any other --present-tab value leaves the tab
            // selection alone.
            if (presentTab is not null && presentTab.Equals("script", StringComparison.OrdinalIgnoreCase))
            {
                shell.Presentation.ShowScriptTabCommand.Execute(null);
            }
        }

        // Maps the screen name handed to ApplyScreen. Takujitsu and tools live under practice, and
        // group under compatibility. Other names pass through unchanged, and ApplyScreen sends
        // unknown ones to the chart workbench.
        var shellTab = takujitsuTab ? "practice" : groupTab ? "compatibility" : toolsTab ? "practice" : screen;
        // With unlockForVerification set, the shell is marked activated so that locked screens
        // render with content, except when the target is an activation screen.
        ApplyScreen(shell, shellTab, unlockForVerification: true);
        var window = provider.GetRequiredService<MainWindow>();
        // Inner tab indexes: on the practice screen, tab 1 for takujitsu, 2 for tools and 0
        // otherwise. On the compatibility screen, tab 1 for group and 0 otherwise.
        window.RequestPracticeTab(takujitsuTab ? 1 : toolsTab ? 2 : 0);
        window.RequestCompatibilityTab(groupTab ? 1 : 0);
        // The height falls back to 920 when --render-height is missing or not a number. The width
        // is fixed at 1600 for both captures.
        var renderHeight = double.TryParse(
            TryGetArgValue(Environment.GetCommandLineArgs(), "--render-height"), out var parsedHeight) ? parsedHeight : 920;

        // --calendar-month 指定時は、切替前の画面を _before.png に書き出してから対象月へ切り替える。
        var calendarMonth = TryGetArgValue(Environment.GetCommandLineArgs(), "--calendar-month");
        if (!string.IsNullOrWhiteSpace(calendarMonth))
        {
            // The before image sits in the same folder and takes the target's base name plus
            // "_before.png", e.g. out/chart.png gives out/chart_before.png.
            var before = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(path))!,
                Path.GetFileNameWithoutExtension(path) + "_before.png");
            window.RenderToPng(before, 1600, renderHeight);
            // The month text is trimmed and handed to the shell before the refresh command runs,
            // so the refresh reads the new month.
            shell.AuspiciousMonthText = calendarMonth.Trim();
            shell.RefreshAuspiciousDaysCommand.Execute(null);
            // A DispatcherFrame is pushed until a callback queued at Render priority runs. Queued
            // work of higher priority, such as data binding updates, is processed first, so the
            // second capture shows the switched month rather than the old layout.
            var frame = new System.Windows.Threading.DispatcherFrame();
            window.Dispatcher.BeginInvoke(
                System.Windows.Threading.DispatcherPriority.Render,
                new Action(() => frame.Continue = false));
            System.Windows.Threading.Dispatcher.PushFrame(frame);
        }

        // The final capture goes to the requested path, overwriting any file already there.
        window.RenderToPng(path, 1600, renderHeight);
    }

    /// <summary>
    /// Builds a sample report from a fixed intake, waits for the reading, then exports one report
    /// kind through IReadingReportExporter and writes the exporter's result as indented JSON. The
    /// compatibility kind computes a second fixed chart directly with the engine. The other kinds
    /// use the shell's chart, its monthly fortunes and its presenter. --trial and --design-theme
    /// are passed straight into the request.
    /// </summary>
    private static void ExportSamplePdf(IServiceProvider provider, string outputDirectory, string? kindText, bool isTrial = false, string? designThemeId = null)
    {
        var directory = Path.GetFullPath(outputDirectory);
        Directory.CreateDirectory(directory);

        // A missing or unknown --pdf-kind becomes Standard. Annual is recognised, but it takes the
        // non-compatibility path and shares the standard result file name.
        var kind = (kindText ?? "").Trim().ToLowerInvariant() switch
        {
            "summary" or "digest" or "要約" or "要約版" => ReportExportKind.Summary,
            "annual" or "年運" => ReportExportKind.Annual,
            "相性" or "compatibility" => ReportExportKind.Compatibility,
            "一生" or "lifetime" or "lifelong" or "一生鑑定書" => ReportExportKind.Lifetime,
            _ => ReportExportKind.Standard
        };

        var shell = provider.GetRequiredService<ShellViewModel>();
        // The intake fields are set before the reading command runs, because the command reads
        // them to build the chart.
        shell.IntakeDisplayName = "サンプル 太郎";
        shell.IntakeBirthDateText = "1985/06/15";
        shell.IntakeBirthTimeText = "10:30";
        shell.IntakeGenderText = "男";
        shell.ExecuteReadingCommand.Execute(null);
        // Polls PreviewText every 100 ms for at most 100 attempts, about ten seconds. This gives
        // the reading command time to finish any work it does after Execute returns.
        for (var attempt = 0; attempt < 100 && string.IsNullOrEmpty(shell.PreviewText); attempt++)
        {
            Thread.Sleep(100);
        }

        // If no chart appeared within the wait, the export stops with an exception instead of
        // writing an empty report.
        var chart = shell.LastChart ?? throw new InvalidOperationException(
            "Chart calculation failed for sample PDF.");

        var exporter = provider.GetRequiredService<IReadingReportExporter>();
        var profile = provider.GetRequiredService<IPractitionerProfileStore>().Load();
        string subjectName;
        string title;
        string sections;
        IReadOnlyList<ReadingLineDto> lines;
        IReadOnlyList<string>? svgs = null;
        string? calendarSvg = null;
        string? calendarMonthLabel = null;
        string? oldCalendarDateText = null;
        if (kind == ReportExportKind.Compatibility)
        {
            var engine = provider.GetRequiredService<IShichuCalculationEngine>();
            // The second chart uses the same rule set as the shell's current selection, so both
            // charts in the pair are computed alike.
            var ruleSet = provider.GetRequiredService<IRuleSetCatalog>().GetRequired(shell.SelectedRuleSetId);
            var chartB = engine.Calculate(new ShichuSuimeiPro.Core.Domain.BirthProfile(
                "サンプル 花子",
                new DateOnly(1988, 3, 20),
                new TimeOnly(14, 0),
                FortuneKit.Domain.Gender.Female),
                ruleSet.Profile);
            // The analysis result feeds both the narrative text and the report lines, so they
            // describe the same pairing.
            var compatibilityResult = CompatibilityAnalyzer.Analyze(chart, chartB);
            var compatGenerator = provider.GetRequiredService<ICompatibilityReadingTextGenerator>();

            subjectName = "サンプル 太郎様＆サンプル 花子様";
            title = "相性鑑定";
            sections = compatGenerator.Generate(chart, chartB, compatibilityResult);
            lines = ShellViewModel.BuildCompatibilityReportLines(chart, chartB, compatibilityResult);
        }
        else
        {
            // Non-compatibility kinds use the delivery text generated for the general theme as the
            // report body.
            var generated = provider.GetRequiredService<IProfessionalReadingTextGenerator>().Generate(chart, "総合");
            var now = DateTime.Now;
            // The day calendar uses the month of the machine clock, so runs in different months
            // produce different calendar pages.
            var days = AuspiciousDayCalculator.ForMonth(chart, now.Year, now.Month);

            subjectName = "サンプル 太郎";
            title = "総合鑑定";
            sections = generated.DeliveryText;
            lines = ShellViewModel.BuildReportLines(chart, shell.MonthlyFortunes);

            if (kind == ReportExportKind.Lifetime)
            {
                var engine = provider.GetRequiredService<ShichuSuimeiPro.Core.Services.IShichuCalculationEngine>();
                // The lifetime kind appends the lifetime lines after the standard ones, rather
                // than replacing them.
                lines = lines.Concat(ShellViewModel.BuildLifetimeReportLines(chart, engine)).ToList();
            }

            // 命式盤のSVGを添える
            svgs = shell.Presenter is null ? null : ChartSvgBuilder.Build(shell.Presenter);
            // The calendar SVG marks days with the chart's void label, for the same current month
            // that the day list was built for.
            calendarSvg = ChartSvgBuilder.DayCalendarSvg(days, now.Year, now.Month, chart.Profile.VoidLabel);
            calendarMonthLabel = $"{now.Year}年{now.Month}月の日運カレンダー";
            // The old-calendar label is null when the conversion gives no result.
            oldCalendarDateText = JapaneseOldCalendar.ToOldCalendar(chart.Input.BirthDate)?.Format();
        }

        // GetAwaiter().GetResult() blocks the calling thread until the async export finishes. A
        // blank design theme is sent as null.
        var result = exporter.ExportAsync(new ReportExportRequest(
            subjectName,
            title,
            shell.SelectedRuleSetName,
            sections,
            lines,
            directory,
            kind,
            profile,
            chartSvgs: svgs,
            isTrial: isTrial,
            dayCalendarSvg: calendarSvg,
            dayCalendarTitle: calendarMonthLabel,
            oldCalendarLabel: oldCalendarDateText,
            designThemeId: string.IsNullOrWhiteSpace(designThemeId) ? null : designThemeId.Trim())).GetAwaiter().GetResult();

        // The result file name follows the kind. Summary, compatibility and lifetime get their own
        // names, and standard and annual share one.
        var fileName = kind switch
        {
            ReportExportKind.Summary => "sample-summary-pdf-result.json",
            ReportExportKind.Compatibility => "sample-compatibility-pdf-result.json",
            ReportExportKind.Lifetime => "sample-lifetime-pdf-result.json",
            _ => "sample-standard-pdf-result.json"
        };

        File.WriteAllText(
            Path.Combine(directory, fileName),
            System.Text.Json.JsonSerializer.Serialize(result, new System.Text.Json.JsonSerializerOptions { WriteIndented = true }),
            System.Text.Encoding.UTF8);
    }

    /// <summary>
    /// Premium-only. Other editions print a message to stderr and return, and the caller still
    /// exits with 0. The year falls back to the current year, and the chart comes from the shell,
    /// computing it first if needed.
    /// </summary>
    private static void ExportPerpetualCalendarPdf(
        IServiceProvider provider,
        string outputDirectory,
        string? yearText)
    {
        if (!Presentation.Navigation.AppEdition.IsPremium)
        {
            Console.Error.WriteLine("干支万年暦PDFはプロプレミアム版限定の機能です。");
            return;
        }

        var year = int.TryParse(yearText, out var y) ? y : DateTime.Now.Year;
        var directory = Path.GetFullPath(outputDirectory);
        Directory.CreateDirectory(directory);

        var shell = provider.GetRequiredService<ShellViewModel>();
        var chart = EnsureChartComputed(shell);

        var exporter = provider.GetRequiredService<IPerpetualCalendarPdfExporter>();
        var profile = provider.GetRequiredService<IPractitionerProfileStore>().Load();

        var result = exporter.Export(new PerpetualCalendarPdfRequest(
            year,
            directory,
            chart,
            profile));

        File.WriteAllText(
            Path.Combine(directory, "calendar-pdf-result.json"),
            System.Text.Json.JsonSerializer.Serialize(
                result,
                new System.Text.Json.JsonSerializerOptions { WriteIndented = true }),
            System.Text.Encoding.UTF8);
    }

    /// <summary>
    /// Premium-only. --from is parsed with the invariant culture, so a yyyy-MM-dd value is read the
    /// same on every machine, and it falls back to today. --days falls back to 30. The request
    /// carries the shell chart's display name, so the report is made for whoever the shell
    /// currently holds.
    /// </summary>
    private static void ExportTakujitsuReportPdf(
        IServiceProvider provider,
        string outputDirectory,
        string purpose,
        string? fromText,
        string? daysText)
    {
        if (!Presentation.Navigation.AppEdition.IsPremium)
        {
            Console.Error.WriteLine("目的別択日レポートPDFはプロプレミアム版限定の機能です。");
            return;
        }

        var fromDate = DateOnly.TryParse(fromText, System.Globalization.CultureInfo.InvariantCulture,
            System.Globalization.DateTimeStyles.None, out var d) ? d : DateOnly.FromDateTime(DateTime.Now);
        // The day count is passed on without a lower or upper bound, so the exporter receives
        // exactly what was typed.
        var days = int.TryParse(daysText, out var daysValue) ? daysValue : 30;

        var directory = Path.GetFullPath(outputDirectory);
        Directory.CreateDirectory(directory);

        var shell = provider.GetRequiredService<ShellViewModel>();
        var chart = EnsureChartComputed(shell);

        var exporter = provider.GetRequiredService<ITakujitsuReportPdfExporter>();
        var profile = provider.GetRequiredService<IPractitionerProfileStore>().Load();

        var result = exporter.Export(new TakujitsuReportPdfRequest(
            chart.Input.DisplayName,
            purpose,
            fromDate,
            days,
            chart,
            directory,
            profile));

        File.WriteAllText(
            Path.Combine(directory, "takujitsu-pdf-result.json"),
            System.Text.Json.JsonSerializer.Serialize(
                result,
                new System.Text.Json.JsonSerializerOptions { WriteIndented = true }),
            System.Text.Encoding.UTF8);
    }

    /// <summary>
    /// Premium-only notebook for one year. It combines the engine's monthly fortunes, the annual
    /// fortune for that year and twelve month calendars into one request.
    /// </summary>
    private static void ExportKaiunTechoPdf(
        IServiceProvider provider,
        string outputDirectory,
        string? yearText)
    {
        if (!Presentation.Navigation.AppEdition.IsPremium)
        {
            Console.Error.WriteLine("年間開運手帳PDFはプロプレミアム版限定の機能です。");
            return;
        }

        var year = int.TryParse(yearText, out var y) ? y : DateTime.Now.Year;
        var directory = Path.GetFullPath(outputDirectory);
        Directory.CreateDirectory(directory);

        var shell = provider.GetRequiredService<ShellViewModel>();
        var chart = EnsureChartComputed(shell);
        var engine = provider.GetRequiredService<IShichuCalculationEngine>();

        var exporter = provider.GetRequiredService<IKaiunTechoPdfExporter>();
        var profile = provider.GetRequiredService<IPractitionerProfileStore>().Load();

        var monthlyFortunes = engine.BuildMonthlyFortunes(chart, year);
        // The annual range is requested for a single year starting at year, so element 0 is that
        // year's fortune.
        var annual = engine.BuildAnnualFortuneRange(chart, year, 1)[0];
        var calendarSvgs = new List<string>(12);
        // Calendars are added in month order, January to December, so index 0 of calendarSvgs is
        // January.
        for (var m = 1; m <= 12; m++)
        {
            var days = AuspiciousDayCalculator.ForMonth(chart, year, m);
            calendarSvgs.Add(ChartSvgBuilder.DayCalendarSvg(days, year, m, chart.Profile.VoidLabel));
        }

        var result = exporter.Export(new KaiunTechoPdfRequest(
            chart.Input.DisplayName,
            year,
            chart,
            monthlyFortunes,
            annual,
            calendarSvgs,
            directory,
            profile));

        File.WriteAllText(
            Path.Combine(directory, "techo-pdf-result.json"),
            System.Text.Json.JsonSerializer.Serialize(
                result,
                new System.Text.Json.JsonSerializerOptions { WriteIndented = true }),
            System.Text.Encoding.UTF8);
    }

    /// <summary>
    /// Premium-only change report. Without a valid --from, fromDate equals today, hasFromDate is
    /// false and the list of past changes is empty. With a valid --from, the changes from that day
    /// up to today are built from the chart. Upcoming changes cover today through six months ahead
    /// in both cases.
    /// </summary>
    private static void ExportDiffReportPdf(
        IServiceProvider provider,
        string outputDirectory,
        string? fromText)
    {
        if (!Presentation.Navigation.AppEdition.IsPremium)
        {
            Console.Error.WriteLine("リピーター差分レポートPDFはプロプレミアム版限定の機能です。");
            return;
        }

        var directory = Path.GetFullPath(outputDirectory);
        Directory.CreateDirectory(directory);

        var shell = provider.GetRequiredService<ShellViewModel>();
        var chart = EnsureChartComputed(shell);
        var engine = provider.GetRequiredService<IShichuCalculationEngine>();
        var exporter = provider.GetRequiredService<IDiffReportPdfExporter>();
        var profile = provider.GetRequiredService<IPractitionerProfileStore>().Load();

        var today = DateOnly.FromDateTime(DateTime.Now);
        var hasFromDate = DateOnly.TryParse(fromText, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out var parsedFrom);
        var fromDate = hasFromDate ? parsedFrom : today;

        // --from 指定時は、その日から今日までの変化を命式から直接組み立てる。
        IReadOnlyList<ChangeEvent> sinceLastCheckEvents = hasFromDate
            ? FortuneChangeTimelineBuilder.Build(engine, chart, fromDate, today)
            : Array.Empty<ChangeEvent>();
        var upcomingEvents = FortuneChangeTimelineBuilder.Build(engine, chart, today, today.AddMonths(6));

        var result = exporter.Export(new DiffReportPdfRequest(
            chart.Input.DisplayName,
            fromDate,
            today,
            hasFromDate,
            sinceLastCheckEvents,
            upcomingEvents,
            directory,
            profile));

        File.WriteAllText(
            Path.Combine(directory, "diff-pdf-result.json"),
            System.Text.Json.JsonSerializer.Serialize(
                result,
                new System.Text.Json.JsonSerializerOptions { WriteIndented = true }),
            System.Text.Encoding.UTF8);
    }

    /// <summary>
    /// Premium-only. It computes the monthly fortunes for one year from the shell's chart and
    /// exports them in a single request.
    /// </summary>
    private static void ExportMonthlyDeepReportPdf(
        IServiceProvider provider,
        string outputDirectory,
        string? yearText)
    {
        if (!Presentation.Navigation.AppEdition.IsPremium)
        {
            Console.Error.WriteLine("月運深掘りレポートPDFはプロプレミアム版限定の機能です。");
            return;
        }

        var year = int.TryParse(yearText, out var y) ? y : DateTime.Now.Year;
        var directory = Path.GetFullPath(outputDirectory);
        Directory.CreateDirectory(directory);

        var shell = provider.GetRequiredService<ShellViewModel>();
        var chart = EnsureChartComputed(shell);

        var engine = provider.GetRequiredService<IShichuCalculationEngine>();
        var exporter = provider.GetRequiredService<IMonthlyDeepReportPdfExporter>();
        var profile = provider.GetRequiredService<IPractitionerProfileStore>().Load();

        var monthlyFortunes = engine.BuildMonthlyFortunes(chart, year);

        var result = exporter.Export(new MonthlyDeepReportPdfRequest(
            chart.Input.DisplayName,
            year,
            chart,
            monthlyFortunes,
            directory,
            profile));

        File.WriteAllText(
            Path.Combine(directory, "monthly-deep-report-pdf-result.json"),
            System.Text.Json.JsonSerializer.Serialize(
                result,
                new System.Text.Json.JsonSerializerOptions { WriteIndented = true }),
            System.Text.Encoding.UTF8);
    }

    /// <summary>
    /// Premium-only comparison of every rule set for the shell's current subject. Each comparison
    /// row is joined with its catalog descriptor to add category and description text.
    /// </summary>
    private static void ExportRuleSetComparisonPdf(IServiceProvider provider, string outputDirectory)
    {
        if (!Presentation.Navigation.AppEdition.IsPremium)
        {
            Console.Error.WriteLine("流派比較レポートPDFはプロプレミアム版限定の機能です。");
            return;
        }

        var directory = Path.GetFullPath(outputDirectory);
        Directory.CreateDirectory(directory);

        var shell = provider.GetRequiredService<ShellViewModel>();
        var chart = EnsureChartComputed(shell);

        var rows = provider.GetRequiredService<ExecuteReadingUseCase>()
            .CompareAllRuleSets(chart.Input);

        var catalog = provider.GetRequiredService<IRuleSetCatalog>();
        // ToDictionary throws if the catalog returns two descriptors with the same RuleSetId.
        var descriptors = catalog.GetAll().ToDictionary(d => d.RuleSetId, d => d);
        var entries = rows.Select(r =>
        {
            // A row whose rule set is not in the catalog still appears, with an empty category and
            // description.
            var found = descriptors.TryGetValue(r.RuleSetId, out var d);
            return new ShichuSuimeiPro.Application.Operations.RuleSetComparisonPdfEntry(
                r.RuleSetId, r.DisplayName, found ? d!.Category : "", found ? d!.Description : "",
                r.YearPillar, r.MonthPillar, r.DayPillar, r.HourPillar,
                r.Structure, r.Yojin, r.VoidBranches, r.DifferenceMemo);
        }).ToList();

        var exporter = provider.GetRequiredService<IRuleSetComparisonPdfExporter>();
        var profile = provider.GetRequiredService<IPractitionerProfileStore>().Load();

        var result = exporter.Export(new RuleSetComparisonPdfRequest(
            chart.Input.DisplayName,
            entries,
            directory,
            profile));

        File.WriteAllText(
            Path.Combine(directory, "ruleset-comparison-pdf-result.json"),
            System.Text.Json.JsonSerializer.Serialize(
                result,
                new System.Text.Json.JsonSerializerOptions { WriteIndented = true }),
            System.Text.Encoding.UTF8);
    }

    /// <summary>
    /// Premium-only family matrix built from the customer database. It takes the first customers
    /// returned by an empty search, computes each one's chart with the STANDARD_JP rule set, and
    /// exports the matrix titled with a fixed family label. It stops with a message when fewer than
    /// the minimum number of members are found.
    /// </summary>
    private static void ExportFamilyMatrixPdf(IServiceProvider provider, string outputDirectory, string? countText)
    {
        if (!Presentation.Navigation.AppEdition.IsPremium)
        {
            Console.Error.WriteLine("家族相性マトリクスPDFはプロプレミアム版限定の機能です。");
            return;
        }

        var directory = Path.GetFullPath(outputDirectory);
        Directory.CreateDirectory(directory);

        // A parsed count is clamped to the member limits, e.g. a count above the maximum becomes
        // MaxMembers. A missing or non-numeric count also becomes MaxMembers.
        var requestedCount = int.TryParse(countText, out var countValue) ? Math.Clamp(countValue, FamilyMatrixLimits.MinMembers, FamilyMatrixLimits.MaxMembers) : FamilyMatrixLimits.MaxMembers;

        // An empty search text with a limit of 100 and offset 0. Take then keeps the requested
        // number, so the first customers in search order become the members.
        var customers = provider.GetRequiredService<SearchCustomersUseCase>()
            .ExecuteAsync(new CustomerSearchQuery("", 100, 0)).GetAwaiter().GetResult()
            .Take(requestedCount).ToList();
        if (customers.Count < FamilyMatrixLimits.MinMembers)
        {
            Console.Error.WriteLine(
                $"家族相性マトリクスPDFには顧客が最低{FamilyMatrixLimits.MinMembers}名必要です（顧客DBには現在{customers.Count}名しか登録されていません）。");
            return;
        }

        var engine = provider.GetRequiredService<IShichuCalculationEngine>();
        var ruleSet = provider.GetRequiredService<IRuleSetCatalog>().GetRequired("STANDARD_JP");
        var members = customers.Select(c => new FamilyMatrixMember(
            c.DisplayName,
            engine.Calculate(new BirthProfile(c.DisplayName, c.BirthDate, c.BirthTime, c.Gender), ruleSet.Profile))).ToList();

        var exporter = provider.GetRequiredService<IFamilyMatrixPdfExporter>();
        var profile = provider.GetRequiredService<IPractitionerProfileStore>().Load();

        var result = exporter.Export(new FamilyMatrixPdfRequest("ご家族", members, directory, profile));

        File.WriteAllText(
            Path.Combine(directory, "family-matrix-pdf-result.json"),
            System.Text.Json.JsonSerializer.Serialize(result, new System.Text.Json.JsonSerializerOptions { WriteIndented = true }),
            System.Text.Encoding.UTF8);
    }

    /// <summary>
    /// Premium-only mail pack. It generates the reading text for the category's theme through
    /// ExecuteReadingUseCase and trims it to the target length with MailDraftBuilder. It then
    /// writes the same draft twice, as plain text wrapped in the stored templates and as a PDF,
    /// followed by a JSON summary.
    /// </summary>
    private static void ExportMailDraftPdf(IServiceProvider provider, string outputDirectory, string? charsText, string? themeText)
    {
        if (!Presentation.Navigation.AppEdition.IsPremium)
        {
            Console.Error.WriteLine("メール鑑定パックはプロプレミアム版限定の機能です。");
            return;
        }

        var directory = Path.GetFullPath(outputDirectory);
        Directory.CreateDirectory(directory);

        // The target length falls back to 2000 characters and is passed to the builder unchanged.
        var requestedChars = int.TryParse(charsText, out var charsValue) ? charsValue : 2000;
        var category = MailDraftBuilder.ResolveCategoryFromLoose(themeText);

        var shell = provider.GetRequiredService<ShellViewModel>();
        var chart = EnsureChartComputed(shell);
        // The body comes from a fresh reading run with the category's theme and the shell's rule
        // set, not from the shell's on-screen preview text.
        var result = MailDraftBuilder.Build(
            provider.GetRequiredService<ExecuteReadingUseCase>()
                .Execute(chart.Input, shell.SelectedRuleSetId, category.ReadingTheme).Text.DeliveryText,
            category.Id,
            requestedChars);

        // メール鑑定パック画面と同じ文面をファイルへ書く。
        var mailTemplate = provider.GetRequiredService<IMailTemplateStore>().Load();
        var customerName = chart.Input.DisplayName;
        // Greeting, body, closing and disclaimer are joined with blank lines. Each template part
        // has its {customerName} and {category} placeholders filled.
        var mailText = $"{Fill(mailTemplate.Greeting)}\n\n{result.Text}\n\n{Fill(mailTemplate.Closing)}\n\n{Fill(mailTemplate.Disclaimer)}";
        // This local function captures customerName and category. C# allows calling it above its
        // declaration, and both captured values are assigned before the first call.
        string Fill(string t) => t.Replace("{customerName}", customerName).Replace("{category}", category.Label);
        File.WriteAllText(Path.Combine(directory, "mail-draft.txt"), mailText, System.Text.Encoding.UTF8);

        // 同じ下書きで送付用のPDFも書く。
        var profile = provider.GetRequiredService<IPractitionerProfileStore>().Load();
        var mailPdf = provider.GetRequiredService<IMailReadingPdfExporter>().Export(new MailReadingPdfRequest(
            customerName,
            category.Label,
            requestedChars,
            result.Text,
            Fill(mailTemplate.Greeting),
            Fill(mailTemplate.Closing),
            Fill(mailTemplate.Disclaimer),
            directory,
            profile));

        // WithinBounds is true when the character count lies between the builder's lower and upper
        // bounds, both inclusive. SectionCount counts the headings the builder used.
        File.WriteAllText(
            Path.Combine(directory, "mail-draft-result.json"),
            System.Text.Json.JsonSerializer.Serialize(
                new
                {
                    Category = category.Label,
                    TargetChars = requestedChars,
                    result.CharCount,
                    result.LowerBound,
                    result.UpperBound,
                    WithinBounds = result.CharCount >= result.LowerBound && result.CharCount <= result.UpperBound,
                    SectionCount = result.UsedHeadings.Count,
                    OutputPath = mailPdf.OutputPath,
                    PageCount = mailPdf.PageCount,
                },
                new System.Text.Json.JsonSerializerOptions { WriteIndented = true }),
            System.Text.Encoding.UTF8);
    }

    /// <summary>
    /// Premium-only teaching kit. It computes a chart directly with the engine, with no birth time
    /// and the standard calculation profile, so the shell's intake is not involved. The worksheet
    /// builder then masks cells according to scope and level, and the result JSON reports masked
    /// and total cell counts.
    /// </summary>
    private static void ExportLecturerKitPdf(
        IServiceProvider provider,
        string outputDirectory,
        string? birthText,
        string? levelText,
        string? scopeText)
    {
        if (!Presentation.Navigation.AppEdition.IsPremium)
        {
            Console.Error.WriteLine("講師キットPDFはプロプレミアム版限定の機能です。");
            return;
        }

        var directory = Path.GetFullPath(outputDirectory);
        Directory.CreateDirectory(directory);

        var birthDate = DateOnly.TryParse(birthText, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out var parsed)
            ? parsed
            : new DateOnly(1985, 6, 15);
        // Level text is lower-cased, and everything except the intermediate aliases selects the
        // introduction level.
        var level = (levelText ?? "").Trim().ToLowerInvariant() switch
        {
            "intermediate" or "中級" => LecturerKitLevel.Intermediate,
            _ => LecturerKitLevel.Introduction
        };
        // The "full" aliases and the fallback both choose the full diagram, so a missing or
        // unknown scope behaves like full.
        var scope = (scopeText ?? "").Trim().ToLowerInvariant() switch
        {
            "pillarsonly" or "四柱のみ" => LecturerKitScope.PillarsOnly,
            "totengod" or "通変星まで" => LecturerKitScope.PillarsPlusTenGod,
            "full" or "全部" => LecturerKitScope.FullDiagram,
            _ => LecturerKitScope.FullDiagram
        };

        var engine = provider.GetRequiredService<IShichuCalculationEngine>();
        var chart = engine.Calculate(new BirthProfile("教材用命式", birthDate, null, FortuneKit.Domain.Gender.Male), ShichuSuimeiPro.Core.Domain.CalculationProfile.Standard);

        var worksheet = LecturerKitContentBuilder.Build(chart, scope, level);
        var request = LecturerKitContentBuilder.ToPdfRequest(worksheet, "教材用命式", chart, scope, level, directory);
        var exporter = provider.GetRequiredService<ILecturerKitPdfExporter>();
        var result = exporter.Export(request);

        File.WriteAllText(
            Path.Combine(directory, "lecturer-kit-result.json"),
            System.Text.Json.JsonSerializer.Serialize(
                new
                {
                    Scope = scope.ToString(),
                    Level = level.ToString(),
                    MaskedCellCount = worksheet.MaskedCellCount,
                    TotalCellCount = worksheet.TotalCellCount,
                    OutputPath = result.OutputPath,
                    PageCount = result.PageCount,
                },
                new System.Text.Json.JsonSerializerOptions { WriteIndented = true }),
            System.Text.Encoding.UTF8);
    }

    /// <summary>
    /// Premium-only follow-up run over up to 500 customers. It detects upcoming events for the next
    /// one to three months and writes a dashboard JSON. It then produces one letter PDF for a
    /// single customer, or a placeholder letter when there is nobody to address, and writes that
    /// result as a second JSON.
    /// </summary>
    private static void ExportFollowUpPdf(IServiceProvider provider, string outputDirectory, string? monthsText)
    {
        if (!Presentation.Navigation.AppEdition.IsPremium)
        {
            Console.Error.WriteLine("フォローセンターPDFはプロプレミアム版限定の機能です。");
            return;
        }

        var directory = Path.GetFullPath(outputDirectory);
        Directory.CreateDirectory(directory);

        // A parsed month count is clamped into 1 to 3, e.g. 6 gives 3 and 0 gives 1. A missing or
        // non-numeric value gives 1.
        var months = int.TryParse(monthsText, out var monthsValue) ? Math.Clamp(monthsValue, 1, 3) : 1;
        var today = DateOnly.FromDateTime(DateTime.Now);

        // CLI では Shell が起動しないため、顧客ストアの初期化を明示的に行う。
        var initStore = provider.GetRequiredService<InitializeCustomerStoreUseCase>();
        initStore.ExecuteAsync().GetAwaiter().GetResult();

        var search = provider.GetRequiredService<SearchCustomersUseCase>();
        var customers = search.ExecuteAsync(new CustomerSearchQuery("", 500, 0)).GetAwaiter().GetResult();

        var engine = provider.GetRequiredService<IShichuCalculationEngine>();

        var events = FollowUpDetector.DetectAll(
            engine,
            customers.Select(c => (c.CustomerId, c.DisplayName, c.BirthDate, c.BirthTime, c.Gender)),
            today,
            months);

        // The dashboard JSON is written before any letter is made, so it exists even if the letter
        // export later throws. ByKind counts the events for each kind.
        File.WriteAllText(
             Path.Combine(directory, "followup-dashboard-result.json"),
             System.Text.Json.JsonSerializer.Serialize(
                 new
                 {
                     Today = today.ToString("yyyy-MM-dd"),
                     Months = months,
                     CustomerCount = customers.Count,
                     EventCount = events.Count,
                     ByKind = events.GroupBy(ev => ev.Kind).ToDictionary(g => g.Key, g => g.Count()),
                     Events = events,
                 },
                 new System.Text.Json.JsonSerializerOptions { WriteIndented = true }),
             System.Text.Encoding.UTF8);

        var mailTemplates = provider.GetRequiredService<IMailTemplateStore>().Load();
        var letterPdfExporter = provider.GetRequiredService<IFollowUpLetterPdfExporter>();

        // With events, the letter goes to the customer of the first event. With none, it goes to
        // the first customer returned. An empty customer list, or an event id matching no
        // customer, leads to the placeholder letter.
        var targetCustomer = events.Count > 0
            ? customers.FirstOrDefault(c => c.CustomerId == events[0].CustomerId)
            : customers.FirstOrDefault();

        FollowUpLetterPdfResult letterResult;
        if (targetCustomer is not null)
        {
            // The chart is recalculated with the detector's default profile and today's year as
            // the base year, so the letter uses the same settings the events were detected with.
            var targetChart = engine.Calculate(
                new BirthProfile(targetCustomer.DisplayName, targetCustomer.BirthDate, targetCustomer.BirthTime, targetCustomer.Gender),
                FollowUpDetector.DefaultProfile,
                baseYear: today.Year);
            var snapshot = LiveCockpitSnapshotBuilder.Build(engine, targetChart, today);
            var perCustomerEvents = events
                .Where(ev => ev.CustomerId == targetCustomer.CustomerId)
                .ToList();

            string Fill(string t) => t
                .Replace("{customerName}", targetCustomer.DisplayName)
                .Replace("{category}", "今月のお便り");

            // ThisMonth may be null, and each of the three month fields then shows a dash. Only
            // this customer's events are included.
            letterResult = letterPdfExporter.Export(new FollowUpLetterPdfRequest(
                targetCustomer.CustomerId,
                targetCustomer.DisplayName,
                snapshot.ThisMonth?.TermLabel ?? "—",
                snapshot.ThisMonth?.Pillar.Kanji ?? "—",
                snapshot.ThisMonth?.StemTenGod ?? "—",
                snapshot.ThisYear.IsVoidYear,
                targetChart.Profile.VoidLabel,
                perCustomerEvents,
                Fill(mailTemplates.Greeting),
                Fill(mailTemplates.Closing),
                Fill(mailTemplates.Disclaimer),
                directory));
        }
        else
        {
            // The placeholder letter has empty or dash fields, fixed notice texts, and the stored
            // disclaimer without placeholder filling.
            letterResult = letterPdfExporter.Export(new FollowUpLetterPdfRequest(
                "",
                "（対象者なし）",
                "—",
                "—",
                "—",
                false,
                "空亡",
                Array.Empty<FollowUpEvent>(),
                "現在、登録されている顧客がいません。",
                "顧客をご登録いただくと、転機の検出とお便りの作成ができます。",
                mailTemplates.Disclaimer,
                directory));
        }

        File.WriteAllText(
            Path.Combine(directory, "followup-letter-result.json"),
            System.Text.Json.JsonSerializer.Serialize(
                letterResult,
                new System.Text.Json.JsonSerializerOptions { WriteIndented = true }),
            System.Text.Encoding.UTF8);
    }

    /// <summary>
    /// Premium-only preparation sheet for one day. It initialises both stores, keeps the
    /// appointments on the target date, and matches each appointment to a customer by exact display
    /// name. For a unique match it adds the latest session and the latest cockpit note, then
    /// exports all entries as one PDF with a JSON summary.
    /// </summary>
    private static void ExportPrepSheetPdf(IServiceProvider provider, string outputDirectory, string? dateText)
    {
        if (!Presentation.Navigation.AppEdition.IsPremium)
        {
            Console.Error.WriteLine("鑑定準備シートPDFはプロプレミアム版限定の機能です。");
            return;
        }

        var directory = Path.GetFullPath(outputDirectory);
        Directory.CreateDirectory(directory);

        var targetDate = DateOnly.TryParse(dateText, System.Globalization.CultureInfo.InvariantCulture,
            System.Globalization.DateTimeStyles.None, out var d) ? d : DateOnly.FromDateTime(DateTime.Now);

        var initPractice = provider.GetRequiredService<InitializePracticeStoreUseCase>();
        initPractice.ExecuteAsync().GetAwaiter().GetResult();

        var initCustomers = provider.GetRequiredService<InitializeCustomerStoreUseCase>();
        initCustomers.ExecuteAsync().GetAwaiter().GetResult();

        // At most 2000 appointments are fetched. ScheduledAt is converted to local time before its
        // date is compared, so the target date follows the local calendar day.
        var appointments = provider.GetRequiredService<ListAppointmentsUseCase>()
            .ExecuteAsync(2000).GetAwaiter().GetResult()
            .Where(appointment => DateOnly.FromDateTime(appointment.ScheduledAt.LocalDateTime) == targetDate)
            .ToList();

        var search = provider.GetRequiredService<SearchCustomersUseCase>();
        var customers = search.ExecuteAsync(new CustomerSearchQuery("", 500, 0)).GetAwaiter().GetResult();

        var listSessions = provider.GetRequiredService<ListReadingSessionsUseCase>();
        var noteStore = provider.GetRequiredService<ICockpitNoteStore>();
        var engine = provider.GetRequiredService<IShichuCalculationEngine>();

        var inputs = appointments.Select(appointment =>
        {
            // The appointment's customer name is trimmed, but customer names are compared as
            // stored. Two customers with the same name give hasDuplicate and no lookup, and no
            // match gives neither.
            var matches = customers.Where(c => c.DisplayName == appointment.CustomerName.Trim()).ToList();
            var single = matches.Count == 1 ? matches[0] : null;
            var hasDuplicate = matches.Count > 1;

            PrepSheetContentBuilder.CustomerLookup? lookup = single is null
                ? null
                : new PrepSheetContentBuilder.CustomerLookup(
                    single.CustomerId, single.DisplayName, single.BirthDate, single.BirthTime, single.Gender);

            var latestSession = single is null
                ? null
                : listSessions.ExecuteAsync(single.CustomerId, 1).GetAwaiter().GetResult()
                    .FirstOrDefault();

            // The newest note is chosen by SavedAt, in descending order.
            var latestNote = single is null
                ? null
                : noteStore.Load(single.CustomerId)
                    .OrderByDescending(n => n.SavedAt).FirstOrDefault();

            return PrepSheetContentBuilder.Build(engine, appointment, lookup, targetDate, latestSession, latestNote,
                hasDuplicateNames: hasDuplicate);
        }).ToList();

        var pdfExporter = provider.GetRequiredService<IPrepSheetPdfExporter>();
        var result = pdfExporter.Export(new PrepSheetPdfRequest(targetDate, inputs, directory));

        File.WriteAllText(
            Path.Combine(directory, "prepsheet-result.json"),
            System.Text.Json.JsonSerializer.Serialize(
                new
                {
                    TargetDate = targetDate.ToString("yyyy-MM-dd"),
                    AppointmentCount = appointments.Count,
                    OutputPath = result.OutputPath,
                    PageCount = result.PageCount,
                    result.Message,
                },
                new System.Text.Json.JsonSerializerOptions { WriteIndented = true }),
            System.Text.Encoding.UTF8);
    }

    /// <summary>
    /// Premium-only text or RTF export of the shell's reading. The body is the editor text, then
    /// the preview text, then an empty string, whichever is first not null. The title is the
    /// shell's current reading theme, and the report lines are rebuilt from the chart and monthly
    /// fortunes.
    /// </summary>
    private static void ExportTextReport(IServiceProvider provider, string outputDirectory, string? formatText)
    {
        if (!Presentation.Navigation.AppEdition.IsPremium)
        {
            Console.Error.WriteLine("鑑定文のテキスト/RTF書き出しはプロプレミアム版限定の機能です。");
            return;
        }

        var directory = Path.GetFullPath(outputDirectory);
        Directory.CreateDirectory(directory);

        var format = (formatText ?? "").Trim().ToLowerInvariant() switch
        {
            "rtf" or "word" => TextReportFormat.Rtf,
            _ => TextReportFormat.PlainText
        };

        var shell = provider.GetRequiredService<ShellViewModel>();
        var chart = EnsureChartComputed(shell);
        var readingText = shell.ReadingEditorText ?? shell.PreviewText ?? "";
        var reportLines = ShellViewModel.BuildReportLines(chart, shell.MonthlyFortunes);
        var profile = provider.GetRequiredService<IPractitionerProfileStore>().Load();

        var result = provider.GetRequiredService<ITextReportExporter>().Export(new TextReportExportRequest(
            subjectName: chart.Input.DisplayName,
            title: shell.ReadingTheme,
            ruleSetName: shell.SelectedRuleSetName,
            sections: readingText,
            lines: reportLines,
            outputDirectory: directory,
            format: format,
            profile: profile));

        File.WriteAllText(
            Path.Combine(directory, "text-export-result.json"),
            System.Text.Json.JsonSerializer.Serialize(
                new
                {
                    Format = format.ToString(),
                    result.OutputPath,
                    result.BytesWritten,
                    result.Message,
                },
                new System.Text.Json.JsonSerializerOptions { WriteIndented = true }),
            System.Text.Encoding.UTF8);
    }

    /// <summary>
    /// Premium-only calendar export. It fetches up to 5000 appointments in one call and passes them
    /// all, with the start date and day count, to the exporter, which decides which ones fall in
    /// the window.
    /// </summary>
    private static void ExportIcsCalendar(IServiceProvider provider, string outputDirectory, string? fromText, string? daysText)
    {
        if (!Presentation.Navigation.AppEdition.IsPremium)
        {
            Console.Error.WriteLine("予約のカレンダー書き出し（.ics）はプロプレミアム版限定の機能です。");
            return;
        }

        var directory = Path.GetFullPath(outputDirectory);
        Directory.CreateDirectory(directory);

        var fromDate = DateOnly.TryParse(fromText, System.Globalization.CultureInfo.InvariantCulture,
            System.Globalization.DateTimeStyles.None, out var d) ? d : DateOnly.FromDateTime(DateTime.Now);
        // A parsed day count is raised to at least 1, e.g. 0 or -5 give 1. A missing or
        // non-numeric value gives 31.
        var days = int.TryParse(daysText, out var daysValue) ? Math.Max(daysValue, 1) : 31;

        var initPractice = provider.GetRequiredService<InitializePracticeStoreUseCase>();
        initPractice.ExecuteAsync().GetAwaiter().GetResult();

        // 書き出し向けに、上限 5000 件で一度に取得する。
        var appointments = provider.GetRequiredService<ListAppointmentsUseCase>()
            .ExecuteAsync(5000).GetAwaiter().GetResult();

        var exporter = provider.GetRequiredService<IIcsExporter>();
        var result = exporter.Export(new IcsExportRequest(appointments, fromDate, days, directory));

        File.WriteAllText(
            Path.Combine(directory, "ics-export-result.json"),
            System.Text.Json.JsonSerializer.Serialize(
                new
                {
                    FromDate = fromDate.ToString("yyyy-MM-dd"),
                    Days = days,
                    result.EventCount,
                    result.OutputPath,
                    result.Message,
                },
                new System.Text.Json.JsonSerializerOptions { WriteIndented = true }),
            System.Text.Encoding.UTF8);
    }

    /// <summary>
    /// Premium-only SNS cards. Template 2 or 3 picks the other layouts, and anything else,
    /// including a missing value, gives the first. Size and color have English and Japanese
    /// aliases. The week mode and the single mode both write sns-export-result.json, with Mode
    /// recording which one ran.
    /// </summary>
    private static void ExportSnsImages(
        IServiceProvider provider,
        string outputDirectory,
        string? dateText,
        string? templateText,
        string? sizeText,
        string? colorText,
        bool exportWeek)
    {
        if (!Presentation.Navigation.AppEdition.IsPremium)
        {
            Console.Error.WriteLine("SNS投稿素材スタジオはプロプレミアム版限定の機能です。");
            return;
        }

        var directory = Path.GetFullPath(outputDirectory);
        Directory.CreateDirectory(directory);

        var date = DateOnly.TryParse(dateText, System.Globalization.CultureInfo.InvariantCulture,
            System.Globalization.DateTimeStyles.None, out var d) ? d : DateOnly.FromDateTime(DateTime.Now);

        // Template text is trimmed but not lower-cased, since only the digits 2 and 3 are
        // compared.
        SnsCardTemplateKind templateKind = (templateText ?? "1").Trim() switch
        {
            "2" => SnsCardTemplateKind.TodayBorn,
            "3" => SnsCardTemplateKind.WeekCalendar,
            _ => SnsCardTemplateKind.TodayKanji
        };
        SnsCardSizeKind size = (sizeText ?? "square").Trim().ToLowerInvariant() switch
        {
            "portrait" or "tate" or "縦長" => SnsCardSizeKind.Portrait,
            _ => SnsCardSizeKind.Square
        };
        SnsCardColorThemeKind colorTheme = (colorText ?? "white").Trim().ToLowerInvariant() switch
        {
            "navy" or "紺" or "紺地" => SnsCardColorThemeKind.Navy,
            "kinari" or "生成り" => SnsCardColorThemeKind.Kinari,
            _ => SnsCardColorThemeKind.White
        };

        var chart = EnsureChartComputed(provider.GetRequiredService<ShellViewModel>());
        var profile = provider.GetRequiredService<IPractitionerProfileStore>().Load();
        var exporter = provider.GetRequiredService<ISnsCardImageExporter>();
        var request = new SnsCardExportRequest(templateKind, chart, date, size, colorTheme, profile, directory);

        IReadOnlyList<SnsCardExportResult> results;
        if (exportWeek)
        {
            results = exporter.ExportWeek(request);
            File.WriteAllText(
                Path.Combine(directory, "sns-export-result.json"),
                System.Text.Json.JsonSerializer.Serialize(
                    new { Mode = "week", Count = results.Count, Files = results },
                    new System.Text.Json.JsonSerializerOptions { WriteIndented = true }),
                System.Text.Encoding.UTF8);
            return;
        }

        var single = exporter.Export(request);
        File.WriteAllText(
            Path.Combine(directory, "sns-export-result.json"),
            System.Text.Json.JsonSerializer.Serialize(
                new { Mode = "single", File = single },
                new System.Text.Json.JsonSerializerOptions { WriteIndented = true }),
            System.Text.Encoding.UTF8);
    }

    /// <summary>
    /// Premium-only batch export for many customers. The planner splits the customers into targets
    /// and skipped names. Each target gets its own subfolder and a chart with the standard profile,
    /// then one PDF for each requested kind. Failures are collected instead of stopping the run,
    /// and a summary JSON with counts, outputs and errors is written at the end.
    /// </summary>
    private static void ExportPremiumBatch(IServiceProvider provider, string outputDirectory, string? kindsText, string? yearText)
    {
        if (!Presentation.Navigation.AppEdition.IsPremium)
        {
            Console.Error.WriteLine("一括量産はプロプレミアム版限定の機能です。");
            return;
        }

        var directory = Path.GetFullPath(outputDirectory);
        Directory.CreateDirectory(directory);

        var kinds = PremiumBatchKinds.Parse(kindsText);
        var year = int.TryParse(yearText, out var y) ? y : DateTime.Now.Year;
        var today = DateOnly.FromDateTime(DateTime.Now);

        var initCustomers = provider.GetRequiredService<InitializeCustomerStoreUseCase>();
        initCustomers.ExecuteAsync().GetAwaiter().GetResult();
        var search = provider.GetRequiredService<SearchCustomersUseCase>();
        // Customers are fetched with an empty search, up to 5000 at once, after the store has been
        // initialised.
        var customers = search.ExecuteAsync(new CustomerSearchQuery("", 5000, 0)).GetAwaiter().GetResult();

        var selection = PremiumBatchPlanner.SelectTargets(
            customers.Select(c => (c.CustomerId, c.DisplayName, c.BirthDate, c.BirthTime, c.Gender)));

        var engine = provider.GetRequiredService<IShichuCalculationEngine>();
        var profile = provider.GetRequiredService<IPractitionerProfileStore>().Load();
        var techoExporter = provider.GetRequiredService<IKaiunTechoPdfExporter>();
        var diffExporter = provider.GetRequiredService<IDiffReportPdfExporter>();
        var monthlyExporter = provider.GetRequiredService<IMonthlyDeepReportPdfExporter>();

        var generated = new List<object>();
        var errors = new List<object>();

        foreach (var target in selection.Targets)
        {
            // The folder name is the display name, an underscore and the customer id, with invalid
            // file-name characters replaced. Appending the id keeps two customers with the same
            // name apart.
            var subDir = Path.Combine(directory, SanitizeFileNameSegment(target.DisplayName + "_" + target.CustomerId));
            Directory.CreateDirectory(subDir);

            ShichuSuimeiPro.Core.Domain.ChartResult chart;
            try
            {
                chart = engine.Calculate(
                    new BirthProfile(target.DisplayName, target.BirthDate, target.BirthTime, target.Gender),
                    ShichuSuimeiPro.Core.Domain.CalculationProfile.Standard);
            }
            catch (Exception ex)
            {
                // If the chart cannot be computed, one error entry is recorded and every kind for
                // that customer is skipped.
                errors.Add(new { target.CustomerId, target.DisplayName, Kind = "(命式計算)", Error = ex.Message });
                continue;
            }

            foreach (var kind in kinds)
            {
                try
                {
                    switch (kind)
                    {
                        case PremiumBatchKind.Techo:
                        {
                            // The same steps as the single notebook export, written into the
                            // customer's subfolder.
                            var monthlyFortunes = engine.BuildMonthlyFortunes(chart, year);
                            var annual = engine.BuildAnnualFortuneRange(chart, year, 1)[0];
                            var calendarSvgs = new List<string>(12);
                            for (var m = 1; m <= 12; m++)
                            {
                                var days = AuspiciousDayCalculator.ForMonth(chart, year, m);
                                calendarSvgs.Add(ChartSvgBuilder.DayCalendarSvg(days, year, m, chart.Profile.VoidLabel));
                            }
                            var techoResult = techoExporter.Export(new KaiunTechoPdfRequest(
                                target.DisplayName,
                                year,
                                chart,
                                monthlyFortunes,
                                annual,
                                calendarSvgs,
                                subDir,
                                profile));
                            generated.Add(new { target.CustomerId, target.DisplayName, Kind = "techo", techoResult.OutputPath, techoResult.PageCount });
                            break;
                        }
                        case PremiumBatchKind.Diff:
                        {
                            // The batch change report has no past period: from equals today, the
                            // flag is false and the past list is empty. Only the next six months
                            // are covered.
                            var events = FortuneChangeTimelineBuilder.Build(engine, chart, today, today.AddMonths(6));
                            var diffResult = diffExporter.Export(new DiffReportPdfRequest(
                                target.DisplayName,
                                today,
                                today,
                                false,
                                Array.Empty<ChangeEvent>(),
                                events,
                                subDir,
                                profile));
                            generated.Add(new { target.CustomerId, target.DisplayName, Kind = "diff", diffResult.OutputPath, diffResult.PageCount });
                            break;
                        }
                        case PremiumBatchKind.Monthly:
                        {
                            var monthlyFortunes = engine.BuildMonthlyFortunes(chart, year);
                            var monthlyResult = monthlyExporter.Export(new MonthlyDeepReportPdfRequest(
                                target.DisplayName,
                                year,
                                chart,
                                monthlyFortunes,
                                subDir,
                                profile));
                            generated.Add(new { target.CustomerId, target.DisplayName, Kind = "monthly", monthlyResult.OutputPath, monthlyResult.PageCount });
                            break;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // An error in one kind is recorded with its kind name, and the loop moves on
                    // to the next kind and the next customer.
                    errors.Add(new { target.CustomerId, target.DisplayName, Kind = kind.ToString(), Error = ex.Message });
                }
            }
        }

        File.WriteAllText(
            Path.Combine(directory, "batch-summary.json"),
            System.Text.Json.JsonSerializer.Serialize(
                new
                {
                    Year = year,
                    Kinds = kinds.Select(k => k.ToString()).ToList(),
                    CustomerCount = customers.Count,
                    TargetCount = selection.Targets.Count,
                    SkippedCount = selection.SkippedNames.Count,
                    SkippedNames = selection.SkippedNames,
                    GeneratedCount = generated.Count,
                    ErrorCount = errors.Count,
                    Generated = generated,
                    Errors = errors,
                },
                new System.Text.Json.JsonSerializerOptions { WriteIndented = true }),
            System.Text.Encoding.UTF8);
    }

    /// <summary>
    /// Splits on every invalid file-name character and joins with underscores, so each such
    /// character becomes one underscore, e.g. "a:b/c" gives "a_b_c".
    /// </summary>
    private static string SanitizeFileNameSegment(string name)
        => string.Join("_", name.Split(Path.GetInvalidFileNameChars()));

    /// <summary>
    /// Returns the shell's existing chart when there is one, without rerunning the reading for
    /// intake values set afterwards. Otherwise it runs the reading command and polls LastChart
    /// every 100 ms for up to 100 attempts, about ten seconds. If no chart appears, it throws
    /// InvalidOperationException.
    /// </summary>
    private static ShichuSuimeiPro.Core.Domain.ChartResult EnsureChartComputed(ShellViewModel shell)
    {
        if (shell.LastChart is null)
        {
            shell.ExecuteReadingCommand.Execute(null);
            for (var attempt = 0; attempt < 100 && shell.LastChart is null; attempt++)
            {
                Thread.Sleep(100);
            }
        }

        return shell.LastChart ?? throw new InvalidOperationException("Chart calculation failed for CLI PDF export.");
    }

    /// <param name="yearsText">1〜20 の範囲（画面から選べる最大範囲と同じ上限）。未指定なら 10。</param>
    /// <param name="designThemeId">PDF のデザインテーマ（任意）。</param>
    private static bool ExportLifeMapPdf(IServiceProvider provider, string outputDirectory, string? yearsText, string? birthText, string? nameText, string? designThemeId)
    {
        if (!Presentation.Navigation.AppEdition.IsPremium)
        {
            Console.Error.WriteLine("テーマ別ライフマップPDFはプロプレミアム版限定の機能です。");
            return false;
        }

        // The year count falls back to 10. The range check below rejects both 0 and values above
        // the limit.
        var years = int.TryParse(yearsText, out var y) ? y : 10;
        if (years < 1 || years > MaxThemeLifeMapCliYears)
        {
            Console.Error.WriteLine($"--years は1〜{MaxThemeLifeMapCliYears}の範囲で指定してください（画面から選べる最大範囲と同じ上限です）。指定値: {years}");
            return false;
        }

        var directory = Path.GetFullPath(outputDirectory);
        Directory.CreateDirectory(directory);

        var shell = provider.GetRequiredService<ShellViewModel>();

        // The birth date and name overrides go into the shared shell before the chart is
        // requested.
        if (!string.IsNullOrWhiteSpace(birthText))
        {
            shell.IntakeBirthDateText = birthText.Trim();
        }

        if (!string.IsNullOrWhiteSpace(nameText))
        {
            shell.IntakeDisplayName = nameText.Trim();
        }

        var chart = EnsureChartComputed(shell);

        var exporter = provider.GetRequiredService<ILifeMapPdfExporter>();
        var profile = provider.GetRequiredService<IPractitionerProfileStore>().Load();
        // The years start at the chart's AnnualBaseYear. With base year B and --years 3 the list
        // is B, B+1, B+2.
        var fromYear = chart.AnnualBaseYear;
        var yearsList = Enumerable.Range(fromYear, years).ToList();
        var result = exporter.Export(new LifeMapPdfRequest(
            chart.Input.DisplayName,
            chart,
            yearsList,
            directory,
            profile,
            false,
            designThemeId));

        // The result JSON is written before success is checked, so a failed export still leaves
        // its message on disk.
        File.WriteAllText(
            Path.Combine(directory, "lifemap-pdf-result.json"),
            System.Text.Json.JsonSerializer.Serialize(
                result,
                new System.Text.Json.JsonSerializerOptions { WriteIndented = true }),
            System.Text.Encoding.UTF8);

        // An empty OutputPath counts as failure. The exporter's message goes to stderr, and false
        // becomes exit code 1.
        if (string.IsNullOrEmpty(result.OutputPath))
        {
            Console.Error.WriteLine(result.Message);
            return false;
        }

        return true;
    }

    /// <param name="themeText">wealth|health|relationship|career のいずれか。</param>
    /// <param name="yearsText">1〜20 の範囲（画面から選べる最大範囲と同じ上限）。未指定なら 10。</param>
    /// <param name="designThemeId">PDF のデザインテーマ（任意）。</param>
    private static bool ExportThemeDetailPdf(IServiceProvider provider, string outputDirectory, string? themeText, string? yearsText, string? birthText, string? nameText, string? designThemeId)
    {
        if (!Presentation.Navigation.AppEdition.IsPremium)
        {
            Console.Error.WriteLine("テーマ別ライフマップ（個別）PDFはプロプレミアム版限定の機能です。");
            return false;
        }

        // The theme is validated first, so a bad --theme is reported even when --years is also out
        // of range.
        var theme = ParseThemeKind(themeText);
        if (theme is null)
        {
            Console.Error.WriteLine("--theme には wealth|health|relationship|career のいずれかを指定してください。");
            return false;
        }

        var years = int.TryParse(yearsText, out var y) ? y : 10;
        if (years < 1 || years > MaxThemeLifeMapCliYears)
        {
            Console.Error.WriteLine($"--years は1〜{MaxThemeLifeMapCliYears}の範囲で指定してください（画面から選べる最大範囲と同じ上限です）。指定値: {years}");
            return false;
        }

        var directory = Path.GetFullPath(outputDirectory);
        Directory.CreateDirectory(directory);

        var shell = provider.GetRequiredService<ShellViewModel>();
        if (!string.IsNullOrWhiteSpace(birthText))
        {
            shell.IntakeBirthDateText = birthText.Trim();
        }

        if (!string.IsNullOrWhiteSpace(nameText))
        {
            shell.IntakeDisplayName = nameText.Trim();
        }

        var chart = EnsureChartComputed(shell);

        var exporter = provider.GetRequiredService<IThemeDetailPdfExporter>();
        var profile = provider.GetRequiredService<IPractitionerProfileStore>().Load();
        // The years list is built the same way as in the combined life-map export, starting at the
        // chart's annual base year.
        var fromYear = chart.AnnualBaseYear;
        var yearsList = Enumerable.Range(fromYear, years).ToList();
        var result = exporter.Export(new ThemeDetailPdfRequest(
            chart.Input.DisplayName,
            chart,
            theme.Value,
            yearsList,
            directory,
            profile,
            false,
            designThemeId));

        File.WriteAllText(
            Path.Combine(directory, "theme-detail-pdf-result.json"),
            System.Text.Json.JsonSerializer.Serialize(
                result,
                new System.Text.Json.JsonSerializerOptions { WriteIndented = true }),
            System.Text.Encoding.UTF8);

        // The same success rule as the combined export: the JSON is always written, and an empty
        // OutputPath prints the message and returns false.
        if (string.IsNullOrEmpty(result.OutputPath))
        {
            Console.Error.WriteLine(result.Message);
            return false;
        }

        return true;
    }

    /// <summary>
    /// Matches English and Japanese aliases after trimming and lower-casing, e.g. "Money" gives
    /// Wealth. A missing or unknown text gives null, which the caller turns into an error.
    /// </summary>
    private static ThemeKind? ParseThemeKind(string? text) => (text ?? "").Trim().ToLowerInvariant() switch
    {
        "wealth" or "money" or "金運" => ThemeKind.Wealth,
        "health" or "健康" => ThemeKind.Health,
        "relationship" or "love" or "恋愛" or "結婚" => ThemeKind.Relationship,
        "career" or "work" or "仕事" or "転職" => ThemeKind.Career,
        _ => null,
    };

    /// <summary>
    /// Sets the shell's selected screen from a loose name, lower-cased but not trimmed. Any unknown
    /// name lands on the chart workbench. "health" on its own maps to the person reading screen, so
    /// only "theme-health" reaches the health theme screen. With unlockForVerification set, the
    /// shell is marked activated first, and it stays activated for the rest of the process.
    /// </summary>
    private static void ApplyScreen(ShellViewModel shell, string screen, bool unlockForVerification)
    {
        var normalized = screen.ToLowerInvariant();
        // The activation screens are excluded so that they can still be captured in their
        // unactivated state.
        if (unlockForVerification && normalized is not ("activation" or "manual-activation"))
        {
            // 検証向けにロック状態を外す。
            shell.IsActivated = true;
        }

        shell.SelectedScreen = normalized switch
        {
            "diagnostics" or "first-run" => Presentation.Navigation.AppScreen.FirstRunDiagnostics,
            "activation" or "manual-activation" => Presentation.Navigation.AppScreen.ManualActivation,
            "dashboard" => Presentation.Navigation.AppScreen.Dashboard,
            "customers" or "customer" => Presentation.Navigation.AppScreen.CustomerManagement,
            "intake" => Presentation.Navigation.AppScreen.IntakeExecution,
            "workbench" or "meishiki" or "chart" => Presentation.Navigation.AppScreen.ChartWorkbench,
            "learning" or "study" or "gakushu" => Presentation.Navigation.AppScreen.Learning,
            "relations" or "shinsatsu" or "details" => Presentation.Navigation.AppScreen.ChartDetails,
            "techniques" or "advanced" => Presentation.Navigation.AppScreen.AdvancedTechniques,
            "lifemap" or "theme-lifemap" or "themes" => Presentation.Navigation.AppScreen.ThemeLifeMap,
            "wealth" or "theme-wealth" => Presentation.Navigation.AppScreen.ThemeWealth,
            "theme-health" => Presentation.Navigation.AppScreen.ThemeHealth,
            "relationship" or "theme-relationship" => Presentation.Navigation.AppScreen.ThemeRelationship,
            "career" or "theme-career" => Presentation.Navigation.AppScreen.ThemeCareer,
            "ousou" or "void" or "seasonal" or "stages" => Presentation.Navigation.AppScreen.SeasonalStages,
            "cycles" or "fortune" => Presentation.Navigation.AppScreen.FortuneCycles,
            "insights" or "kaiun" or "climate" or "fortune-insights" => Presentation.Navigation.AppScreen.FortuneInsights,
            "rokushin" or "person" or "family" or "health" => Presentation.Navigation.AppScreen.PersonReading,
            "wheel" or "relation-wheel" => Presentation.Navigation.AppScreen.RelationWheel,
            "comparison" or "ruleset" => Presentation.Navigation.AppScreen.RuleSetComparison,
            "compatibility" => Presentation.Navigation.AppScreen.Compatibility,
            "presentation-mode" or "present" or "presentation" => Presentation.Navigation.AppScreen.PresentationMode,
            "editor" or "reading-editor" => Presentation.Navigation.AppScreen.ReadingTextEditor,
            "mail-pack" or "mail-reading-pack" or "mail" => Presentation.Navigation.AppScreen.MailReadingPack,
            "pdf" => Presentation.Navigation.AppScreen.PdfReport,
            "ruleset-settings" => Presentation.Navigation.AppScreen.RuleSetSettings,
            "master-data" or "master" => Presentation.Navigation.AppScreen.MasterDataManagement,
            "practice" or "appointments" => Presentation.Navigation.AppScreen.Practice,
            "assistant" or "chat" or "ai-assistant" or "ai" => Presentation.Navigation.AppScreen.AiAssistant,
            "settings" => Presentation.Navigation.AppScreen.Settings,
            "studio" or "report-studio" => Presentation.Navigation.AppScreen.ReportStudio,
            "mannenreki" or "calendar" or "perpetual-calendar" => Presentation.Navigation.AppScreen.PerpetualCalendar,
            "cockpit" or "live" or "live-cockpit" => Presentation.Navigation.AppScreen.LiveCockpit,
            _ => Presentation.Navigation.AppScreen.ChartWorkbench
        };
    }

    /// <summary>
    /// Polishes a sample text through the registered polisher and records timing, lengths, mode,
    /// notes and the detected model path as JSON. The --ai-test-short flag picks a fixed short
    /// sample. Otherwise the shell's preview text is used, which is empty when no reading has
    /// produced one.
    /// </summary>
    private static void RunAiTest(IServiceProvider provider, string path)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path))!);
        var polisher = provider.GetRequiredService<ILocalTextPolisher>();

        string sample;
        if (Environment.GetCommandLineArgs().Any(arg => arg.Equals("--ai-test-short", StringComparison.OrdinalIgnoreCase)))
        {
            sample = "【性格・資質】\n月柱の食神が示すとおり、表現力と発想力に恵まれ、形にして伝えることに適性があります。\n日柱の十二運は長生で、素直で発展性があり、周囲に育てられて伸びるタイプです。";
        }
        else
        {
            var shell = provider.GetRequiredService<ShellViewModel>();
            sample = shell.PreviewText ?? "";
        }

        var stopwatch = System.Diagnostics.Stopwatch.StartNew();
        // Task.Run keeps the polisher's continuations off the blocked UI thread. The stopwatch
        // measures only this call.
        var polished = Task.Run(() => polisher.PolishAsync(sample, CancellationToken.None)).GetAwaiter().GetResult();
        stopwatch.Stop();

        var result = new
        {
            ModelDetected = provider.GetRequiredService<LlamaServerHost>().ModelPath,
            polished.UsedLocalModel,
            polished.Mode,
            ElapsedMs = stopwatch.ElapsedMilliseconds,
            InputLength = sample.Length,
            OutputLength = polished.Text.Length,
            Input = sample,
            Output = polished.Text,
            polished.Notes,
        };

        File.WriteAllText(
            path,
            System.Text.Json.JsonSerializer.Serialize(result, new System.Text.Json.JsonSerializerOptions { WriteIndented = true }),
            System.Text.Encoding.UTF8);
    }

    /// <summary>
    /// Sends one question through the shell's chat command and records the answer, the elapsed
    /// time, and whether a chart was loaded and the AI was available. The answer is the last
    /// message that is neither the user's nor the welcome message, or a fixed placeholder when
    /// there is none.
    /// </summary>
    private static void RunChatTest(IServiceProvider provider, string path, string question)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path))!);
        var shell = provider.GetRequiredService<ShellViewModel>();

        var stopwatch = System.Diagnostics.Stopwatch.StartNew();
        // The input is set inside the same task that awaits the command, so the command reads the
        // question just assigned.
        Task.Run(async () =>
        {
            shell.ChatInput = question;
            await shell.SendChatCommand.ExecuteAsync(null);
        }).GetAwaiter().GetResult();
        stopwatch.Stop();

        var answer = shell.ChatMessages.LastOrDefault(message => !message.IsUser && !message.IsWelcome)?.Text ?? "(回答なし)";

        var result = new
        {
            Question = question,
            Answer = answer,
            ElapsedMs = stopwatch.ElapsedMilliseconds,
            ChartLoaded = shell.LastChart is not null,
            AiAvailable = provider.GetRequiredService<LlamaServerHost>().IsAvailable(),
        };

        File.WriteAllText(
            path,
            System.Text.Json.JsonSerializer.Serialize(result, new System.Text.Json.JsonSerializerOptions { WriteIndented = true }),
            System.Text.Encoding.UTF8);
    }

    /// <summary>
    /// Marks the shell as activated, enters a fixed sample intake, runs the reading, and waits up
    /// to about ten seconds for a chart. It does not throw when none appears; ChartLoaded records
    /// that instead. It then awaits the social post command and records its status and draft, along
    /// with whether the draft contains either part of the sample name.
    /// </summary>
    private static void RunSocialPostTest(IServiceProvider provider, string path)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path))!);
        var shell = provider.GetRequiredService<ShellViewModel>();
        shell.IsActivated = true;
        shell.IntakeDisplayName = "サンプル 太郎";
        shell.IntakeBirthDateText = "1985/06/15";
        shell.IntakeBirthTimeText = "10:30";
        shell.IntakeGenderText = "男";
        shell.ExecuteReadingCommand.Execute(null);
        for (var attempt = 0; attempt < 100 && shell.LastChart is null; attempt++)
        {
            Thread.Sleep(100);
        }

        var stopwatch = System.Diagnostics.Stopwatch.StartNew();
        Task.Run(async () => await shell.GenerateSocialPostCommand.ExecuteAsync(null)).GetAwaiter().GetResult();
        stopwatch.Stop();

        var draft = shell.SocialPostDraftText ?? "";
        var result = new
        {
            ChartLoaded = shell.LastChart is not null,
            ElapsedMs = stopwatch.ElapsedMilliseconds,
            AiAvailable = provider.GetRequiredService<LlamaServerHost>().IsAvailable(),
            shell.SocialPostStatus,
            SocialPostDraftText = draft,
            DraftLength = draft.Length,
            DraftContainsSampleGivenName = draft.Contains("太郎", StringComparison.Ordinal),
            DraftContainsSampleSurname = draft.Contains("サンプル", StringComparison.Ordinal),
        };

        File.WriteAllText(
            path,
            System.Text.Json.JsonSerializer.Serialize(result, new System.Text.Json.JsonSerializerOptions { WriteIndented = true }),
            System.Text.Encoding.UTF8);
    }

    /// <summary>
    /// Checks that the intake birth place follows the selected customer. It adds two temporary
    /// customers, one with a birth place and one without, selects each in turn, then starts a new
    /// entry. It returns true only if the place read back is the first customer's, then empty, then
    /// empty. The finally block removes both customers and restores the original selection even
    /// when a step throws.
    /// </summary>
    private static bool ProbeBirthPlaceFollowsCustomer(ShellViewModel shell)
    {
        var originalCustomer = shell.SelectedCustomer;
        var withPlace = new ShichuSuimeiPro.Presentation.Models.CustomerListItem(
            "SELFTEST-A", "出生地確認A", "", new DateOnly(1980, 1, 1), new TimeOnly(10, 0), "女", "未実行", "札幌市");
        var withoutPlace = new ShichuSuimeiPro.Presentation.Models.CustomerListItem(
            "SELFTEST-B", "出生地確認B", "", new DateOnly(1981, 2, 2), new TimeOnly(11, 0), "男", "未実行", "");
        shell.Customers.Add(withPlace);
        shell.Customers.Add(withoutPlace);
        try
        {
            shell.SelectedCustomer = withPlace;
            var placeA = shell.IntakeBirthPlace;
            shell.SelectedCustomer = withoutPlace;
            var placeB = shell.IntakeBirthPlace;
            shell.StartNewCustomerEntryCommand.Execute(null);
            var placeAfterNew = shell.IntakeBirthPlace;
            return placeA == "札幌市" && placeB == "" && placeAfterNew == "";
        }
        finally
        {
            shell.Customers.Remove(withPlace);
            shell.Customers.Remove(withoutPlace);
            shell.SelectedCustomer = originalCustomer;
        }
    }

    /// <summary>
    /// Captures the shell's startup state before changing anything. It then starts work, selects
    /// the first customer (null when the list is empty), runs a reading and waits up to 50 × 100
    /// ms. It runs the trial and birth-place probes and writes one JSON report. The PASS or FAIL
    /// verdict depends only on the birth-place probe; the other fields are there for inspection.
    /// Unlike the exports, the file is written without an explicit encoding, so .NET writes UTF-8
    /// without a byte order mark.
    /// </summary>
    private static void RunSelfTest(IServiceProvider provider, string path)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path))!);
        var shell = provider.GetRequiredService<ShellViewModel>();

        var startupChart = shell.LastChart;
        // Pillars are joined with " / ", or shown as a dash when the shell had no chart at
        // startup.
        var startupPillars = startupChart is null
            ? "—"
            : string.Join(" / ", startupChart.Pillars.Select(p => p.Pillar.Kanji));
        var startupScreen = shell.CurrentScreenTitle;
        var startupIsLocked = shell.IsLocked;
        var startupNavEnabled = shell.IsNavigationEnabled;

        shell.StartWorkCommand.Execute(null);
        shell.SelectedCustomer = shell.Customers.FirstOrDefault();
        shell.ExecuteReadingCommand.Execute(null);
        for (var attempt = 0; attempt < 50 && string.IsNullOrEmpty(shell.PreviewText); attempt++)
        {
            Thread.Sleep(100);
        }

        var chart = shell.LastChart;
        // The trial probe runs before the birth-place probe. It restores the birth date,
        // activation and screen, so the later fields describe the activated state.
        var trial = ProbeTrialInputWindow(shell);
        var birthPlaceFollows = ProbeBirthPlaceFollowsCustomer(shell);
        var preview = shell.PreviewText ?? string.Empty;

        // ReadingSectionCount counts the heading brackets by splitting on them, e.g. a text with
        // two headings splits into three parts and gives 2. ReadingPreviewHead is the first 40
        // characters, or the whole preview when it is shorter. ProductNameHasOnlyPublicTitle
        // compares the product name with the fixed title for the current edition.
        var result = new
        {
            Result = birthPlaceFollows ? "PASS" : "FAIL",
            BirthPlaceFollowsCustomer = birthPlaceFollows,
            IsTrialAtStartup = shell.IsTrial,
            TrialWindow = $"{TrialInputPolicy.WindowStart:yyyy/MM/dd}〜{TrialInputPolicy.WindowEnd:yyyy/MM/dd}",
            TrialProductName = trial.ProductName,
            TrialIsLocked = trial.IsLocked,
            TrialNavCount = trial.NavCount,
            TrialNavScreens = trial.NavScreens,
            TrialRuleSetCount = trial.RuleSetCount,
            TrialRejectsOutOfRange = trial.RejectsOutOfRange,
            TrialRejectMessageShown = trial.RejectMessageShown,
            TrialAcceptsInRange = trial.AcceptsInRange,
            shell.ProductName,
            shell.CurrentScreenTitle,
            shell.RecommendedAiMode,
            shell.LicenseState,
            NavCount = shell.NavItems.Count,
            RuleSetCount = shell.RuleSets.Count,
            CustomerCount = shell.Customers.Count,
            DiagnosticsCount = shell.DiagnosticsLines.Count,
            ProductNameHasOnlyPublicTitle = shell.ProductName == (Presentation.Navigation.AppEdition.IsPremium
                ? "四柱推命プロプレミアム鑑定ソフト"
                : "四柱推命プロ鑑定ソフト"),
            NativeWpfUiEnabled = ShichuSuimeiPro.Desktop.MainWindow.UsesNativeWpfUi,
            ResponsiveWpfLayoutEnabled = ShichuSuimeiPro.Desktop.MainWindow.UsesResponsiveWpfLayout,
            StartupChartComputed = startupChart is not null,
            StartupPillars = startupPillars,
            StartupScreen = startupScreen,
            StartupIsLocked = startupIsLocked,
            StartupNavEnabled = startupNavEnabled,
            ScreenAfterReading = shell.CurrentScreenTitle,
            ReadingExecuted = chart is not null && !string.IsNullOrEmpty(shell.PreviewText),
            LuckCycleCount = chart?.LuckCycles.Count ?? 0,
            AnnualFortuneCount = chart?.AnnualFortunes.Count ?? 0,
            MonthlyFortuneCount = shell.MonthlyFortunes.Count,
            RuleSetComparisonCount = shell.RuleSetComparisonRows.Count,
            AuspiciousDayCount = shell.AuspiciousDays.Count,
            AppointmentCount = shell.Appointments.Count,
            HasAuxiliary = chart?.Auxiliary is not null,
            NayinCount = chart?.PillarNayin.Count ?? 0,
            RelationCount = chart?.Relations.Count ?? 0,
            ShinsatsuCount = chart?.Shinsatsu.Count ?? 0,
            Strength = chart?.Strength.Label,
            Structure = chart?.Structure.Name,
            Yojin = chart?.Yojin.PrimaryElement,
            ReadingLength = preview.Length,
            ReadingSectionCount = preview.Split('【').Length - 1,
            ReadingPreviewHead = preview.Length > 40 ? preview[..40] : shell.PreviewText,
        };

        File.WriteAllText(
            path,
            System.Text.Json.JsonSerializer.Serialize(result, new System.Text.Json.JsonSerializerOptions { WriteIndented = true }));
    }

    /// <summary>
    /// Temporarily deactivates the shell to record what an unactivated user sees: navigation, rule
    /// sets, product name and lock state. It then checks that a birth date one day past the trial
    /// window is rejected with the expected message, and that the window's first day is accepted.
    /// The finally block restores the birth date text, activation and screen.
    /// </summary>
    private static TrialProbeResult ProbeTrialInputWindow(ShellViewModel shell)
    {
        var wasActivated = shell.IsActivated;
        var originalBirthDate = shell.IntakeBirthDateText;
        var originalScreen = shell.SelectedScreen;
        try
        {
            shell.IsActivated = false;
            var navCount = shell.NavItems.Count;
            var navScreens = string.Join("/", shell.NavItems.Select(n => n.Screen));
            var ruleSetCount = shell.RuleSets.Count;
            var productName = shell.ProductName;
            var isLocked = shell.IsLocked;
            var chartBefore = shell.LastChart;

            shell.StatusMessage = null;
            // No command runs after these assignments, so the probe measures what the
            // IntakeBirthDateText setter does on its own.
            shell.IntakeBirthDateText = TrialInputPolicy.WindowEnd.AddDays(1).ToString("yyyy/MM/dd");
            // Rejection means LastChart is still the same object as before, which is why a
            // reference comparison is used.
            var rejectsOutOfRange = ReferenceEquals(shell.LastChart, chartBefore);
            var rejectMessageShown = shell.StatusMessage == TrialInputPolicy.OutOfRangeMessage;

            shell.StatusMessage = null;
            shell.IntakeBirthDateText = TrialInputPolicy.WindowStart.ToString("yyyy/MM/dd");
            // Acceptance requires a chart whose input birth date equals the window start.
            var acceptsInRange = shell.LastChart is not null
                && shell.LastChart.Input.BirthDate == TrialInputPolicy.WindowStart;

            return new TrialProbeResult(
                productName,
                isLocked,
                navCount,
                navScreens,
                ruleSetCount,
                rejectsOutOfRange,
                rejectMessageShown,
                acceptsInRange);
        }
        finally
        {
            shell.IntakeBirthDateText = originalBirthDate;
            shell.IsActivated = wasActivated;
            shell.SelectedScreen = originalScreen;
        }
    }

    /// <summary>
    /// Immutable snapshot of the trial probe, copied field by field into the self-test JSON.
    /// </summary>
    private sealed record TrialProbeResult(
        string ProductName,
        bool IsLocked,
        int NavCount,
        string NavScreens,
        int RuleSetCount,
        bool RejectsOutOfRange,
        bool RejectMessageShown,
        bool AcceptsInRange);
}
