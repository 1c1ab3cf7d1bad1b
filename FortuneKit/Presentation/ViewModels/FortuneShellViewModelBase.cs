/*
 * The shared part of a fortune program's main window: licence state and manual activation, the
 * first-run diagnostics and the startup screen, the status line, the practitioner's profile, the
 * PDF design theme and save folder, the AI assistant chat, the SNS post draft and the encrypted
 * backup. The program's shell derives from it and says what only it knows (its name, its
 * screens, its prompts) through the abstract and virtual members.
 *
 * The licence is decided by GetLicenseStatusUseCase (the stored token checked against the key
 * built into the program) and changes only through ActivateLicenseUseCase. Without a valid token
 * the program is a trial (AllowTrialUsage) or locked.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using FortuneKit.Application.Operations;
using FortuneKit.Application.Startup;
using FortuneKit.Licensing;
using FortuneKit.Pdf;
using FortuneKit.Presentation.Services;

namespace FortuneKit.Presentation.ViewModels;

/// <summary>AIアシスタントの1発言。IsWelcome は最初の案内文。</summary>
public sealed record ChatMessageItem(bool IsUser, bool IsWelcome, string Text);

/// <summary>占いソフトのメイン画面VMの共通部分（認証・初回診断・AI・SNS・PDF設定・バックアップ）。</summary>
public abstract partial class FortuneShellViewModelBase : ObservableObject
{
    /// <summary>
    /// These use cases are kept for the commands. First-run diagnostics is used only in the
    /// constructor, so it is not stored.
    /// </summary>
    private readonly GetLicenseStatusUseCase _getLicenseStatus;
    private readonly ActivateLicenseUseCase _activateLicense;
    private readonly CreateManualActivationRequestUseCase _createActivationRequest;
    private readonly GetStartupRouteUseCase _getStartupRoute;
    private readonly AskAiAssistantUseCase _askAi;
    private readonly GenerateSocialPostUseCase _generateSocialPost;
    private readonly CreateBackupUseCase _createBackup;
    private readonly RestoreBackupUseCase _restoreBackup;
    private readonly IPractitionerProfileStore _profileStore;

    protected FortuneShellViewModelBase(
        GetLicenseStatusUseCase getLicenseStatus,
        ActivateLicenseUseCase activateLicense,
        CreateManualActivationRequestUseCase createActivationRequest,
        RunFirstDiagnosticsUseCase runFirstDiagnostics,
        GetStartupRouteUseCase getStartupRoute,
        IAppStateStore appState,
        AskAiAssistantUseCase askAi,
        GenerateSocialPostUseCase generateSocialPost,
        CreateBackupUseCase createBackup,
        RestoreBackupUseCase restoreBackup,
        IPractitionerProfileStore profileStore,
        ISaveLocationPicker saveLocationPicker)
    {
        _getLicenseStatus = getLicenseStatus;
        _activateLicense = activateLicense;
        _createActivationRequest = createActivationRequest;
        _getStartupRoute = getStartupRoute;
        _askAi = askAi;
        _generateSocialPost = generateSocialPost;
        _createBackup = createBackup;
        _restoreBackup = restoreBackup;
        _profileStore = profileStore;
        AppState = appState;
        SaveLocationPicker = saveLocationPicker;
        // The view gets only the ID and display name, one entry per theme in
        // ReportDesignThemes.All.
        DesignThemeOptions = ReportDesignThemes.All.Select(t => new ReportDesignThemeInfo(t.Id, t.DisplayName)).ToList();

        // The backing field is set directly: the derived shell is not built yet, so its
        // OnActivationStateChanged must not run here. The shell applies the state itself.
        var status = _getLicenseStatus.Execute();
        _isActivated = status.IsActivated;
        _licenseState = status.Detail;

        // Diagnostics run once per construction. The recommended AI mode is stored through its
        // backing field, so no change notification is raised here.
        var report = runFirstDiagnostics.Execute();
        DiagnosticsLines = new ObservableCollection<string>(report.Lines);
        _recommendedAiMode = report.RecommendedAiMode;

        // The stored profile is copied into editable properties. The store changes only when
        // SavePractitionerProfile runs.
        var profile = _profileStore.Load();
        _brandName = profile.StudioName;
        _practitionerName = profile.PractitionerName;
        _practitionerContact = profile.PractitionerContact;
        // A folder chosen earlier through ChangePdfSaveFolder wins; otherwise the default is
        // Documents\DocumentsFolderName\PDF. The abstract DocumentsFolderName is read during base
        // construction, so it must not rely on the derived constructor body having run.
        _pdfSaveFolder = AppState.LastPdfFolder
            ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), DocumentsFolderName, "PDF");

        // The virtual AssistantIntroText is also read during base construction. Its message is
        // marked IsWelcome.
        ChatMessages = [new ChatMessageItem(false, true, AssistantIntroText)];
    }

    // ── 製品・画面（派生側が決める）──

    /// <summary>製品名（ウィンドウタイトル等）。</summary>
    public abstract string ProductName { get; }

    /// <summary>ドキュメント直下に作る、このソフトのフォルダ名。</summary>
    protected abstract string DocumentsFolderName { get; }

    /// <summary>鑑定者プロフィールの既定値（屋号が空のときに使う）。</summary>
    protected abstract PractitionerProfile DefaultProfile { get; }

    protected abstract void NavigateToActivation();
    protected abstract void NavigateToDashboard();
    protected abstract void NavigateToDiagnostics();

    /// <summary>体験版として使えるか。false なら未認証のあいだ認証画面から動けない。</summary>
    protected virtual bool AllowTrialUsage => false;

    /// <summary>認証状態が変わるたびに呼ばれる。</summary>
    protected virtual void OnActivationStateChanged()
    {
    }

    /// <summary>デザインテーマが変わるたびに呼ばれる。</summary>
    protected virtual void OnDesignThemeChanged()
    {
    }

    /// <summary>起動時の画面へ移る（初回診断 → 認証 → ダッシュボードの順に判定）。派生側の構築が済んでから呼ぶ。</summary>
    protected void ApplyStartupRoute()
    {
        // IsLocked reflects the licence read in the constructor. Any route other than diagnostics
        // or activation opens the dashboard.
        switch (_getStartupRoute.Execute(IsLocked))
        {
            case StartupRoute.FirstRunDiagnostics: NavigateToDiagnostics(); break;
            case StartupRoute.Activation: NavigateToActivation(); break;
            default: NavigateToDashboard(); break;
        }
    }

    /// <summary>
    /// The status line shown for general actions, such as saving the profile.
    /// </summary>
    [ObservableProperty]
    private string? _statusMessage;

    // ── ライセンス ──

    /// <summary>製品版として認証済みか。</summary>
    [ObservableProperty]
    private bool _isActivated;

    /// <summary>認証状態の説明（製品版／体験版とその理由）。</summary>
    [ObservableProperty]
    private string _licenseState;

    /// <summary>申請コードに入れるライセンスキー。空なら既定のキー名。</summary>
    [ObservableProperty]
    private string _licenseKeyInput = "";

    /// <summary>販売者へ送る申請コード。</summary>
    [ObservableProperty]
    private string _activationRequestCode = "";

    /// <summary>販売者から届いた認証キー（またはそれを書いたファイルのパス）。</summary>
    [ObservableProperty]
    private string _activationKeyInput = "";

    [ObservableProperty]
    private string _activationStatus = "";

    /// <summary>
    /// IsTrial and IsLocked never hold at the same time, and both are false once activated. Without
    /// activation, AllowTrialUsage true gives a trial and false gives a locked program.
    /// </summary>
    public bool IsTrial => !IsActivated && AllowTrialUsage;

    public bool IsLocked => !IsActivated && !AllowTrialUsage;

    public bool IsNavigationEnabled => !IsLocked;

    /// <summary>
    /// These properties are computed from IsActivated and raise no notice of their own, so each is
    /// raised here. The derived hook runs last, after the bindings are told.
    /// </summary>
    partial void OnIsActivatedChanged(bool value)
    {
        OnPropertyChanged(nameof(IsTrial));
        OnPropertyChanged(nameof(IsLocked));
        OnPropertyChanged(nameof(IsNavigationEnabled));
        OnPropertyChanged(nameof(ProductName));
        OnActivationStateChanged();
    }

    /// <summary>このPC用の申請コードを作る。</summary>
    [RelayCommand]
    private void CreateActivationRequest()
    {
        // A blank key falls back to the fixed key name PRO-LICENSE.
        var key = string.IsNullOrWhiteSpace(LicenseKeyInput) ? "PRO-LICENSE" : LicenseKeyInput.Trim();
        // The machine name and user name, joined with |, identify this PC and user in the request.
        ActivationRequestCode = _createActivationRequest.Execute(key, Environment.MachineName + "|" + Environment.UserName).RequestCode;
        ActivationStatus = "申請コードを作成しました。コピーして販売者へお送りください。";
    }

    /// <summary>認証キーで認証する。検証に通ったときだけ保存され、製品版になる。</summary>
    [RelayCommand]
    private void Activate()
    {
        if (string.IsNullOrWhiteSpace(ActivationKeyInput))
        {
            ActivationStatus = "認証キーを入力してください。";
            return;
        }
        // The trimmed key or file path goes to the use case. Its detail is shown whether
        // activation succeeds or not.
        var status = _activateLicense.Execute(ActivationKeyInput.Trim());
        LicenseState = status.Detail;
        ActivationStatus = status.IsActivated ? "認証しました。製品版の機能をご利用いただけます。" : "認証できませんでした: " + status.Detail;
        // Only success sets IsActivated, which raises the dependent properties and
        // OnActivationStateChanged before the dashboard opens. A failure leaves IsActivated as it
        // was.
        if (status.IsActivated)
        {
            IsActivated = true;
            NavigateToDashboard();
        }
    }

    // ── 初回診断 ──

    public ObservableCollection<string> DiagnosticsLines { get; }

    [ObservableProperty]
    private string _recommendedAiMode;

    /// <summary>初回診断を終えて作業を始める（次回からは診断を出さない）。</summary>
    [RelayCommand]
    private void StartWork()
    {
        AppState.MarkFirstRunCompleted();
        // A locked program can only go to activation; otherwise work starts on the dashboard.
        if (IsLocked) NavigateToActivation();
        else NavigateToDashboard();
    }

    // ── 鑑定者プロフィール ──

    [ObservableProperty]
    private string _brandName;

    [ObservableProperty]
    private string _practitionerName;

    [ObservableProperty]
    private string _practitionerContact;

    /// <summary>保存済みのプロフィールに画面の屋号・氏名・連絡先を重ねたもの（屋号が空なら既定の屋号）。</summary>
    public PractitionerProfile CurrentProfile() => _profileStore.Load() with
    {
        StudioName = string.IsNullOrWhiteSpace(BrandName) ? DefaultProfile.StudioName : BrandName.Trim(),
        PractitionerName = PractitionerName.Trim(),
        PractitionerContact = PractitionerContact.Trim(),
    };

    [RelayCommand]
    private void SavePractitionerProfile()
    {
        // CurrentProfile reloads the stored profile and overlays only the three edited fields, so
        // other stored fields survive the save. A blank brand saves the default studio name.
        _profileStore.Save(CurrentProfile());
        StatusMessage = "鑑定者プロフィールを保存しました。";
    }

    // ── PDF（デザイン・保存先）──

    /// <summary>どの版でも選べるPDFデザインテーマ。</summary>
    public IReadOnlyList<ReportDesignThemeInfo> DesignThemeOptions { get; }

    /// <summary>PDFのデザインテーマ。null は既定。</summary>
    [ObservableProperty]
    private string? _selectedDesignThemeId;

    /// <summary>
    /// Every change is passed to the derived hook, including a return to null, which means the
    /// default theme.
    /// </summary>
    partial void OnSelectedDesignThemeIdChanged(string? value) => OnDesignThemeChanged();

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(PdfSaveFolderDisplay))]
    private string _pdfSaveFolder;

    /// <summary>
    /// This mirrors PdfSaveFolder. NotifyPropertyChangedFor on the field raises this property
    /// whenever the folder changes.
    /// </summary>
    public string PdfSaveFolderDisplay => PdfSaveFolder;

    /// <summary>作成のたびに保存先を選ぶ。</summary>
    [ObservableProperty]
    private bool _askPdfLocationEachTime = true;

    [ObservableProperty]
    private string? _pdfStatusMessage;

    protected ISaveLocationPicker SaveLocationPicker { get; }

    /// <summary>
    /// This holds the last PDF folder and the first-run flag. Derived shells share it.
    /// </summary>
    protected IAppStateStore AppState { get; }

    /// <summary>既定の保存先フォルダを変える。</summary>
    [RelayCommand]
    private void ChangePdfSaveFolder()
    {
        var chosen = SaveLocationPicker.PickFolder("PDFの既定の保存先を選択", PdfSaveFolder);
        // A cancelled dialog returns null and leaves both the folder and the stored state
        // unchanged.
        if (chosen is null) return;
        PdfSaveFolder = chosen;
        // The choice is stored, so the next constructor starts from this folder.
        AppState.SetLastPdfFolder(chosen);
        PdfStatusMessage = "既定の保存先を変更しました: " + chosen;
    }

    // ── AIアシスタント ──

    public virtual string AssistantIntroText => "使い方や用語についてお答えします。";

    public virtual string AssistantInputPlaceholder => "質問を入力";

    /// <summary>AIアシスタントを使えるか。</summary>
    protected virtual bool IsAiEnabledForUser => IsActivated;

    /// <summary>質問に添える指示と根拠。</summary>
    protected virtual string BuildAssistantSystemPrompt(string question) =>
        $"あなたは{ProductName}の案内役です。簡潔な敬体の日本語で答えてください。";

    public ObservableCollection<ChatMessageItem> ChatMessages { get; }

    [ObservableProperty]
    private string _chatInput = "";

    [RelayCommand]
    private async Task SendChatAsync()
    {
        // Empty or whitespace-only input is ignored and the box is not cleared.
        var question = ChatInput.Trim();
        if (question.Length == 0) return;
        // The question is shown and the box cleared before the permission check, so a user without
        // access sees the question followed by the refusal.
        ChatMessages.Add(new ChatMessageItem(true, false, question));
        ChatInput = "";
        if (!IsAiEnabledForUser)
        {
            ChatMessages.Add(new ChatMessageItem(false, false, "AIアシスタントは製品版の機能です（設定→ライセンスで認証できます）。"));
            return;
        }
        try
        {
            // The system prompt is built for each question, so a derived shell can add grounding
            // that depends on the question. Any exception becomes a chat message and does not
            // escape the command.
            var answer = await _askAi.ExecuteAsync(question, BuildAssistantSystemPrompt(question));
            ChatMessages.Add(new ChatMessageItem(false, false, answer));
        }
        catch (Exception ex)
        {
            ChatMessages.Add(new ChatMessageItem(false, false, "回答を作れませんでした: " + ex.Message));
        }
    }

    // ── SNS投稿下書き ──

    /// <summary>投稿の題材（人名を含めない）。null なら題材なし。</summary>
    protected virtual string? BuildSocialPostTopicSummary() => null;

    protected virtual IReadOnlyList<string>? SocialPostHashtagSeeds => null;

    /// <summary>下書きに出してはいけない語（お客様の名前など）。</summary>
    protected virtual IReadOnlyList<string>? SocialPostForbiddenTerms => null;

    [ObservableProperty]
    private string? _socialPostDraftText;

    [ObservableProperty]
    private string _socialPostStatus = "";

    [RelayCommand]
    private async Task GenerateSocialPostAsync()
    {
        // Only null means no reading yet. An empty string still goes on to the use case.
        var topic = BuildSocialPostTopicSummary();
        if (topic is null)
        {
            SocialPostStatus = "先に鑑定を実行してください。";
            return;
        }
        try
        {
            var draft = await _generateSocialPost.ExecuteAsync(topic, SocialPostHashtagSeeds, SocialPostForbiddenTerms);
            SocialPostDraftText = draft.Text;
            // The draft's Mode text becomes the status line next to the draft.
            SocialPostStatus = draft.Mode;
        }
        catch (Exception ex)
        {
            SocialPostStatus = "下書きを作れませんでした: " + ex.Message;
        }
    }

    // ── バックアップ ──

    /// <summary>復元するバックアップファイルのパス。</summary>
    [ObservableProperty]
    private string _restoreBackupPath = "";

    [ObservableProperty]
    private string _backupStatus = "";

    /// <summary>ドキュメント\&lt;フォルダ&gt;\Backups へ暗号化バックアップを書き出す。</summary>
    [RelayCommand]
    private async Task CreateBackupAsync()
    {
        try
        {
            // Backups go under Documents\DocumentsFolderName\Backups. The use case's result is
            // added to the status line.
            var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), DocumentsFolderName, "Backups");
            BackupStatus = "バックアップを作成しました: " + await _createBackup.ExecuteAsync(folder);
        }
        catch (Exception ex)
        {
            BackupStatus = "バックアップに失敗しました: " + ex.Message;
        }
    }

    [RelayCommand]
    private async Task RestoreBackupAsync()
    {
        // Surrounding spaces and then double quotes are removed, so a path copied with quotes
        // still works.
        var path = RestoreBackupPath.Trim().Trim('"');
        // A missing file is reported without calling the use case. An empty path also fails
        // File.Exists.
        if (!File.Exists(path))
        {
            BackupStatus = "バックアップファイルが見つかりません。";
            return;
        }
        try
        {
            // Any failure during the restore is shown in the status line instead of being thrown.
            await _restoreBackup.ExecuteAsync(path);
            BackupStatus = "バックアップから復元しました。";
        }
        catch (Exception ex)
        {
            BackupStatus = "復元できませんでした: " + ex.Message;
        }
    }
}
