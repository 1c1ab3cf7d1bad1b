/*
 * Turns a loaded chart into learning steps and a multiple-choice quiz, and keeps a saved best
 * score. Load stores the chart, resets the variant, builds the steps and a fresh question set, and
 * then reads the saved progress. Each question wraps a QuizItem and its choices. When a choice is
 * picked, the question reveals every choice and calls back into its owner. The owner then recounts
 * score and progress from all the questions. When the last question is answered, it writes the
 * result text and merges the run into the progress file.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ShichuSuimeiPro.Core.Domain;

namespace ShichuSuimeiPro.Presentation.ViewModels;

/// <summary>
/// 1問（＋選択肢）の VM。回答したときにオーナーへ伝えます。
/// </summary>
public partial class LearningQuizQuestionVm : ObservableObject
{
    private readonly LearningViewModel _owner;

    public LearningQuizQuestionVm(LearningViewModel owner, QuizItem item)
    {
        _owner = owner;
        Source = item;
        No = item.No;
        Question = item.Question;
        AnswerText = item.AnswerText;
        Explanation = item.Explanation;
        // Choices are built once with ToList, so Answer and ResetState always work on the same
        // choice instances, and Answer can find the picked one by reference.
        Choices = item.Choices.Select(c => new LearningQuizChoiceVm(this, c)).ToList();
    }

    /// <summary>もとのクイズ項目（復習に使う）。</summary>
    public QuizItem Source { get; }
    public string No { get; }
    public string Question { get; }
    public string AnswerText { get; }
    public string Explanation { get; }
    public IReadOnlyList<LearningQuizChoiceVm> Choices { get; }

    [ObservableProperty]
    private bool _answered;

    [ObservableProperty]
    private bool _correct;

    /// <summary>選択した選択肢によって正答を判定し、選択肢を公開します。</summary>
    public void Answer(LearningQuizChoiceVm picked)
    {
        // A question can be answered only once: a later pick is ignored, so its score and revealed
        // state are fixed by the first choice.
        if (Answered)
        {
            return;
        }

        Answered = true;
        Correct = picked.IsCorrect;

        foreach (LearningQuizChoiceVm choice in Choices)
        {
            // Every choice is revealed, and only the picked instance is flagged, so the view can
            // show the user's pick beside the right answer.
            choice.Reveal(ReferenceEquals(choice, picked));
        }

        // The owner is told only after Answered and Correct are set, because OnAnswered recounts
        // its totals from these flags.
        _owner.OnAnswered();
    }

    /// <summary>
    /// Puts the question and each of its choices back in the unanswered state, so Answer accepts a
    /// pick again.
    /// </summary>
    internal void ResetState()
    {
        Answered = false;
        Correct = false;
        foreach (LearningQuizChoiceVm choice in Choices)
        {
            choice.ResetState();
        }
    }
}

/// <summary>
/// 学習タブの VM。
/// 計算の見える化 / 基本知識 / 用語辞典 / クイズ をつなぎます。
/// </summary>
public partial class LearningViewModel : ObservableObject
{
    private static readonly IReadOnlyList<LabelValueRow> AllGlossary = MasterCatalog.Glossary;

    /// <summary>進捗ファイルの保存先（null のときは保存しません）。</summary>
    public string? ProgressFilePath { get; set; } = DefaultProgressFilePath;

    /// <summary>既定の進捗ファイル保存先。</summary>
    public static string? DefaultProgressFilePath { get; set; }

    [ObservableProperty]
    private bool _hasChart;

    [ObservableProperty]
    private string _headerLine = "命式を入力すると、計算の過程と練習問題が作られます。";

    [ObservableProperty]
    private string _bestScoreText = "";

    public IReadOnlyList<LearningStep> Steps { get; private set; } = Array.Empty<LearningStep>();

    public IReadOnlyList<LearningLesson> BasicLessons { get; } = LearningContentBuilder.BuildBasicLessons();

    public ObservableCollection<LearningQuizQuestionVm> Questions { get; } = new();

    [ObservableProperty]
    private int _score;

    [ObservableProperty]
    private int _answeredCount;

    [ObservableProperty]
    private string _progressText = "0 / 0 問　正解 0";

    [ObservableProperty]
    private bool _allAnswered;

    [ObservableProperty]
    private string _resultText = "";

    [ObservableProperty]
    private bool _hasWrong;

    [ObservableProperty]
    private string _glossaryFilter = "";

    public IEnumerable<LabelValueRow> FilteredGlossary
    {
        get
        {
            // An empty or whitespace filter shows the whole glossary. Any other filter keeps rows
            // whose label or value contains it, ignoring case.
            if (string.IsNullOrWhiteSpace(GlossaryFilter))
            {
                return AllGlossary;
            }

            return AllGlossary.Where(g =>
                g.Label.Contains(GlossaryFilter, StringComparison.OrdinalIgnoreCase) ||
                g.Value.Contains(GlossaryFilter, StringComparison.OrdinalIgnoreCase));
        }
    }

    public int Total => Questions.Count;

    private ChartResult? _chart;
    /// <summary>
    /// Passed to BuildQuiz to pick which quiz set is made. Load resets it to 0, and Retry and
    /// ReviewWrong increase it.
    /// </summary>
    private int _variant;

    public void Load(ChartResult chart)
    {
        _chart = chart;
        _variant = 0;
        HasChart = true;
        HeaderLine = $"{chart.Input.DisplayName} 様（{chart.Input.BirthDate:yyyy/MM/dd}・{GenderLabel(chart.Input.Gender)}）の命式で学ぶ";
        Steps = LearningContentBuilder.BuildSteps(chart);
        // Steps has a plain property setter, so the change must be raised by hand.
        OnPropertyChanged(nameof(Steps));
        BuildQuestions();
        LoadBestScoreText();
    }

    private void LoadBestScoreText()
    {
        if (ProgressFilePath is null)
        {
            BestScoreText = "";
            return;
        }

        LearningProgress? p = LearningProgressStore.Load(ProgressFilePath);
        BestScoreText = p is null
            ? ""
            : $"ベストスコア {p.BestScore}/{p.BestTotal}・累計 {p.TotalCorrect}問正解";
    }

    private void BuildQuestions(IReadOnlyList<QuizItem>? source = null)
    {
        Questions.Clear();
        // Given items (from the wrong-answer review) are used as they are. Without them the quiz
        // is built from the chart and the current variant, and with no chart the set is empty.
        IReadOnlyList<QuizItem> items = source
            ?? (_chart is not null
                ? LearningContentBuilder.BuildQuiz(_chart, _variant)
                : Array.Empty<QuizItem>());
        foreach (QuizItem item in items)
        {
            Questions.Add(new LearningQuizQuestionVm(this, item));
        }

        Score = 0;
        AnsweredCount = 0;
        AllAnswered = false;
        HasWrong = false;
        ResultText = "";
        // Total is derived from Questions.Count, so its change is raised after the collection is
        // refilled.
        OnPropertyChanged(nameof(Total));
        UpdateProgress();
    }

    internal void OnAnswered()
    {
        // Totals are recounted from every question rather than added to. For example, with 5
        // questions, 3 answered and 2 of them right, the progress reads 3 / 5 with 2 correct.
        AnsweredCount = Questions.Count(q => q.Answered);
        Score = Questions.Count(q => q.Answered && q.Correct);
        // The Count > 0 check stops an empty set from counting as all answered.
        AllAnswered = Questions.Count > 0 && AnsweredCount == Questions.Count;
        HasWrong = Questions.Any(q => q.Answered && !q.Correct);

        if (AllAnswered)
        {
            // The percentage uses integer division. For example, 4 right out of 6 gives 400 / 6 =
            // 66, which gets the 60-or-more message, while 3 out of 6 gives 50.
            int pct = Questions.Count == 0 ? 0 : Score * 100 / Questions.Count;
            ResultText = pct == 100
                ? $"全問正解！（{Score}/{Questions.Count}）よくできました。"
                : pct >= 60
                    ? $"{Score}/{Questions.Count} 正解。あと少し、間違えた問題を復習しましょう。"
                    : $"{Score}/{Questions.Count} 正解。計算のなぜを見直して、もう一度挑戦しましょう。";
            // Saving happens only when the last question is answered, and answers cannot change,
            // so each question set is saved once.
            SaveProgress();
        }

        UpdateProgress();
    }

    private void SaveProgress()
    {
        if (ProgressFilePath is null)
        {
            return;
        }

        LearningProgress? prev = LearningProgressStore.Load(ProgressFilePath);
        int best = prev?.BestScore ?? 0;
        int bestTotal = prev?.BestTotal ?? 0;
        // The best score is replaced only by a strictly higher raw count, whatever the set size.
        // With a previous 4/5, a new 4/6 keeps 4/5.
        if (prev is null || Score > prev.BestScore)
        {
            best = Score;
            bestTotal = Questions.Count;
        }

        // Running totals add the whole set size and the set's score on each save.
        int answered = (prev?.TotalAnswered ?? 0) + Questions.Count;
        int correct = (prev?.TotalCorrect ?? 0) + Score;
        LearningProgress next = new(best, bestTotal, answered, correct, DateTimeOffset.Now);
        LearningProgressStore.Save(ProgressFilePath, next);
        BestScoreText = $"ベストスコア {next.BestScore}/{next.BestTotal}・累計 {next.TotalCorrect}問正解";
    }

    private void UpdateProgress()
    {
        ProgressText = $"{AnsweredCount} / {Questions.Count} 問　正解 {Score}";
    }

    [RelayCommand]
    private void Retry()
    {
        _variant++;
        BuildQuestions();
    }

    [RelayCommand]
    private void ReviewWrong()
    {
        List<QuizItem> wrong = Questions
            .Where(q => q.Answered && !q.Correct)
            .Select(q => q.Source)
            .ToList();
        // With nothing answered wrongly, the current set is kept.
        if (wrong.Count == 0)
        {
            return;
        }

        _variant++;
        BuildQuestions(wrong);
    }

    /// <summary>
    /// Any gender value other than male or female gets the unspecified label.
    /// </summary>
    private static string GenderLabel(FortuneKit.Domain.Gender gender) => gender switch
    {
        FortuneKit.Domain.Gender.Male => "男性",
        FortuneKit.Domain.Gender.Female => "女性",
        _ => "性別未指定",
    };

    /// <summary>
    /// FilteredGlossary is computed on each read, so a filter change must raise its change notice.
    /// </summary>
    partial void OnGlossaryFilterChanged(string value) => OnPropertyChanged(nameof(FilteredGlossary));
}
