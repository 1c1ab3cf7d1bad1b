/*
 * Drives the mail reading pack screen: it keeps the current chart subject, builds a draft body for
 * the chosen theme and length, and exports that draft with the greeting, closing and disclaimer
 * templates as a PDF. The calls must come in order. SetChart supplies the birth profile and rule
 * set, GenerateDraft turns a themed reading into draft text, and ExportPdf writes whatever draft
 * is held. When SetChart sees a different subject it clears the draft and counts, so a draft built
 * for one person cannot be exported under another person's name. The templates are loaded once
 * from the store and stay in memory until SaveTemplates writes them back.
 */
namespace ShichuSuimeiPro.Presentation.ViewModels;

using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ShichuSuimeiPro.Application.Operations;
using ShichuSuimeiPro.Application.Readings;
using ShichuSuimeiPro.Core.Domain;
using ShichuSuimeiPro.Presentation.Navigation;
using PractitionerProfile = FortuneKit.Application.Operations.PractitionerProfile;
using IPractitionerProfileStore = FortuneKit.Application.Operations.IPractitionerProfileStore;

/// <summary>メール鑑定パック：テーマと文字数を決めて定型フォーマットのドラフトを生成し、PDFに出力する。</summary>
public sealed partial class MailReadingPackViewModel : ObservableObject
{
    private readonly ExecuteReadingUseCase _executeReading;
    private readonly IMailTemplateStore _templateStore;
    private readonly IMailReadingPdfExporter _pdfExporter;
    private readonly IPractitionerProfileStore _profileStore;
    private BirthProfile? _profile;
    /// <summary>
    /// Used when SetChart receives a blank rule set id, so a blank id keeps the previous rule set
    /// instead of erasing it.
    /// </summary>
    private string _ruleSetId = "STANDARD_JP";
    private string _customerId = "";
    // 対象者の識別キー（生年月日・時刻・性別+氏名）。保存済み顧客は customerId でも識別する
    private string? _subjectKey;

    /// <summary>文字数の候補。</summary>
    public IReadOnlyList<int> TargetCharOptions { get; } = [800, 1200, 1600, 2000, 2500, 3000];

    /// <summary>true の間はPDF出力を止める（古い命式で誤出力しないための安全装置）。</summary>
    public bool IsChartStale { get; set; }

    /// <summary>
    /// Indexing element 0 assumes MailDraftBuilder.Categories has at least one entry when the view
    /// model is created.
    /// </summary>
    [ObservableProperty] private string _selectedCategoryId = MailDraftBuilder.Categories[0].Id;
    /// <summary>
    /// The default length is one of the TargetCharOptions values, so the picker starts with a valid
    /// selection.
    /// </summary>
    [ObservableProperty] private int _targetChars = 1600;
    [ObservableProperty] private string _addressee = "";
    [ObservableProperty] private string _draftText = "";
    [ObservableProperty] private int _charCount;
    [ObservableProperty] private string _status = "対象者を選び、鑑定を実行してから「ドラフトを生成」を押してください。";
    [ObservableProperty] private string _greetingTemplate;
    [ObservableProperty] private string _closingTemplate;
    [ObservableProperty] private string _disclaimerTemplate;
    [ObservableProperty] private string? _templateStatus;
    // 宛名を直近に自動入力した値。別人に切り替えたときの追従判定に使う
    private string? _autoFilledAddressee;

    public MailReadingPackViewModel(
        ExecuteReadingUseCase executeReading,
        IMailTemplateStore templateStore,
        IMailReadingPdfExporter pdfExporter,
        IPractitionerProfileStore profileStore)
    {
        _executeReading = executeReading;
        _templateStore = templateStore;
        _pdfExporter = pdfExporter;
        _profileStore = profileStore;
        // The templates are read only here. Later edits to the three template properties live in
        // memory until SaveTemplates persists them.
        var set = _templateStore.Load();
        _greetingTemplate = set.Greeting;
        _closingTemplate = set.Closing;
        _disclaimerTemplate = set.Disclaimer;
    }

    public IReadOnlyList<MailDraftBuilder.CategoryOption> Categories => MailDraftBuilder.Categories;
    public bool HasChart => _profile is not null;

    public void SetChart(ChartResult? chart, string ruleSetId, string? customerId)
    {
        _profile = chart?.Input;
        if (!string.IsNullOrWhiteSpace(ruleSetId))
        {
            _ruleSetId = ruleSetId;
        }

        var subjectKey = MakeSubjectKey(chart, customerId);
        // On the first call _subjectKey is still null, so that call never counts as a switch.
        // After that, any change in the key counts. For example, going from "C01|" (no chart) to a
        // chart for the same customer id is a switch and clears the draft.
        var subjectChanged = _subjectKey is not null && !string.Equals(_subjectKey, subjectKey, StringComparison.Ordinal);
        if (subjectChanged)
        {
            // 別人に切り替わったら、前の対象者のドラフトが残ると別人のPDFに出るため作り直しを促す
            DraftText = "";
            CharCount = 0;
            Status = "対象者が切り替わりました。「ドラフトを生成」を押してから出力してください。";
        }

        _subjectKey = subjectKey;
        _customerId = customerId!;
        OnPropertyChanged(nameof(HasChart));
        if (chart is null)
        {
            return;
        }

        // 宛名は直近に自動入力した人のままか、未入力なら追従する。手入力した宛名は保持し、
        // 別人に切り替えたときの古い宛名は自動で新しい対象者に更新する
        if (subjectChanged || string.IsNullOrWhiteSpace(Addressee) || Addressee == _autoFilledAddressee)
        {
            // This runs when the subject changed, the addressee is blank, or the addressee still
            // equals the name auto-filled last time. It records the name it writes, so a later
            // typed edit no longer matches and is kept on the next call.
            Addressee = chart.Input.DisplayName;
            _autoFilledAddressee = chart.Input.DisplayName;
        }
    }

    /// <summary>
    /// Joins the customer id with the chart fields, separated by "|". For example, customer "C01"
    /// born 1990-04-05 at 13:20 gives "C01|&lt;name&gt;|19900405|13:20|&lt;gender&gt;". With no
    /// chart the key is just "C01|".
    /// </summary>
    private static string MakeSubjectKey(ChartResult? chart, string? customerId)
        => chart is null
            ? customerId + "|"
            : $"{customerId}|{chart.Input.DisplayName}|{chart.Input.BirthDate:yyyyMMdd}|{chart.Input.BirthTime:HH:mm}|{chart.Input.Gender}";

    [RelayCommand]
    private void GenerateDraft()
    {
        // アプリ側のガード（表示だけでなく操作も止める）
        if (!AppEdition.IsPremium)
        {
            Status = "メール鑑定パックはプロプレミアム版限定の機能です。";
            return;
        }

        if (_profile is null)
        {
            Status = "鑑定実行後にドラフトを生成できます。";
            return;
        }

        var category = MailDraftBuilder.ResolveCategory(SelectedCategoryId);
        try
        {
            // テーマに合った鑑定本文を取得してドラフトにする
            var reading = _executeReading.Execute(_profile, _ruleSetId, category.ReadingTheme);
            // The reading text from the theme chosen by the category is shaped to the target
            // length by MailDraftBuilder. That builder also returns the bounds and headings
            // reported below.
            var draft = MailDraftBuilder.Build(reading.Text.DeliveryText, category.Id, TargetChars);
            DraftText = draft.Text;
            CharCount = draft.CharCount;
            // The range is judged by the bounds returned from the builder, not by TargetChars
            // itself. A draft can therefore be reported as outside the range even though it was
            // built for this target.
            var inRange = draft.CharCount >= draft.LowerBound && draft.CharCount <= draft.UpperBound;
            Status = $"「{category.Label}」のドラフトを生成しました（本文 {draft.CharCount}字・目標 {TargetChars}字の{(inRange ? "範囲内" : "範囲外")}・節 {draft.UsedHeadings.Count}件）。";
        }
        catch (Exception ex)
        {
            // Any failure from the reading or the builder is shown in Status. DraftText keeps its
            // previous value.
            Status = "ドラフトの生成に失敗しました: " + ex.Message;
        }
    }

    [RelayCommand]
    private void SaveTemplates()
    {
        _templateStore.Save(new MailTemplateSet(GreetingTemplate, ClosingTemplate, DisclaimerTemplate));
        TemplateStatus = "定型文テンプレートを保存しました。次回以降のドラフト生成から使えます。";
    }

    [RelayCommand]
    private void ExportPdf()
    {
        // 命式が入力内容と食い違っている間は出力しない
        if (IsChartStale)
        {
            Status = "入力内容を確認してから出力してください（表示中の命式は直前の内容です）。";
            return;
        }

        if (string.IsNullOrWhiteSpace(DraftText))
        {
            Status = "先に「ドラフトを生成」してください。";
            return;
        }

        var category = MailDraftBuilder.ResolveCategory(SelectedCategoryId);
        // The name resolves in this order: the trimmed addressee, then the profile display name,
        // then the fixed honorific "お客様".
        var name = !string.IsNullOrWhiteSpace(Addressee) ? Addressee.Trim() : (_profile?.DisplayName ?? "お客様");

        // テンプレ内の {customerName}{category} を解決（無関係な波括弧はそのまま）
        string Fill(string t) => (t ?? "").Replace("{customerName}", name).Replace("{category}", category.Label);

        try
        {
            // The output folder is fixed under the user's Documents folder:
            // ShichuSuimeiPro/Exports/メール鑑定パック.
            var outputDir = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments),
                "ShichuSuimeiPro", "Exports", "メール鑑定パック");
            // The practitioner profile is reloaded on every export, so profile edits made
            // elsewhere apply to the next PDF without recreating this view model.
            var profile = _profileStore.Load();
            var request = new MailReadingPdfRequest(
                CustomerName: name,
                ConsultationCategory: category.Label,
                TargetCharCount: TargetChars,
                BodyText: DraftText,
                Greeting: Fill(GreetingTemplate),
                Closing: Fill(ClosingTemplate),
                Disclaimer: Fill(DisclaimerTemplate),
                OutputDirectory: outputDir,
                Profile: profile,
                SaveAlsoJson: false);
            var result = _pdfExporter.Export(request);
            // The exporter's message and output path are shown on two separate lines.
            Status = result.Message + "\n" + result.OutputPath;
        }
        catch (Exception ex)
        {
            Status = "PDF作成でエラーが発生しました: " + ex.Message;
        }
    }
}
