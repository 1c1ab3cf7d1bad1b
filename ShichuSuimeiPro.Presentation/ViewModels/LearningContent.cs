/*
 * Content of the learning screen and the lecturer kit, built from one chart: the calculation shown
 * step by step (each step with the rule it follows and the value it gives for this chart), a
 * four-choice quiz on the same chart, fixed basic lessons, and the saved best score. The quiz is
 * deterministic: the same chart and variant always give the same questions in the same order, so a
 * retry (variant + 1) gives a new order and new wrong choices.
 */
using System.Text.Json;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ShichuSuimeiPro.Core.Domain;
using ShichuSuimeiPro.Core.Services;

namespace ShichuSuimeiPro.Presentation.ViewModels;

/// <summary>計算の見える化の1手順（番号・見出し・式・説明）。</summary>
public sealed record LearningStep(string No, string Title, string Formula, string Explanation);

/// <summary>基本知識の1課。</summary>
public sealed record LearningLesson(string Title, string Body);

/// <summary>4択問題の選択肢。</summary>
public sealed record QuizChoice(string Label, string Text, bool IsCorrect);

/// <summary>4択問題（番号・問題文・選択肢・正解・解説）。</summary>
public sealed record QuizItem(string No, string Question, IReadOnlyList<QuizChoice> Choices, string AnswerText, string Explanation);

/// <summary>学習の記録（ベストスコアと累計）。</summary>
public sealed record LearningProgress(int BestScore, int BestTotal, int TotalAnswered, int TotalCorrect, DateTimeOffset UpdatedAt);

/// <summary>1つの選択肢の VM。選ぶと問題へ伝え、回答後は正誤を表示する。</summary>
public partial class LearningQuizChoiceVm : ObservableObject
{
    /// <summary>
    /// The question VM that decides what a pick means; this choice only forwards the pick to it.
    /// </summary>
    private readonly LearningQuizQuestionVm _owner;

    /// <summary>
    /// Copies the record's values, so the label, text and correctness stay fixed for this VM's
    /// lifetime.
    /// </summary>
    public LearningQuizChoiceVm(LearningQuizQuestionVm owner, QuizChoice choice)
    {
        _owner = owner;
        Label = choice.Label;
        Text = choice.Text;
        IsCorrect = choice.IsCorrect;
    }

    public string Label { get; }
    public string Text { get; }
    public bool IsCorrect { get; }

    /// <summary>回答後に正誤を表示するとき true。</summary>
    [ObservableProperty]
    private bool _isRevealed;

    /// <summary>この選択肢を選んだとき true。</summary>
    [ObservableProperty]
    private bool _isPicked;

    /// <summary>
    /// Sends this choice to the owning question's Answer; the choice does not change its own state
    /// here.
    /// </summary>
    [RelayCommand]
    private void Pick() => _owner.Answer(this);

    /// <summary>
    /// Sets both flags at once, so the view shows correctness and which choice was picked together.
    /// </summary>
    public void Reveal(bool isPicked)
    {
        IsRevealed = true;
        IsPicked = isPicked;
    }

    /// <summary>
    /// Clears both flags so the same choice VMs can be shown again unrevealed.
    /// </summary>
    internal void ResetState()
    {
        IsRevealed = false;
        IsPicked = false;
    }
}

/// <summary>学習の記録を JSON ファイルに読み書きする。無いか読めないファイルは記録なし（null）。</summary>
public static class LearningProgressStore
{
    /// <summary>
    /// Web defaults give camelCase property names and case-insensitive reading; output is indented.
    /// </summary>
    private static readonly JsonSerializerOptions Options = new(JsonSerializerDefaults.Web) { WriteIndented = true };

    /// <summary>
    /// Returns null for a missing file and for IO, JSON or access errors. A file containing only
    /// the JSON literal null also yields null. Any other exception type propagates.
    /// </summary>
    public static LearningProgress? Load(string path)
    {
        try
        {
            return File.Exists(path) ? JsonSerializer.Deserialize<LearningProgress>(File.ReadAllText(path), Options) : null;
        }
        catch (Exception ex) when (ex is IOException or JsonException or UnauthorizedAccessException)
        {
            return null;
        }
    }

    public static void Save(string path, LearningProgress progress)
    {
        // The parent directory is taken from the full path, so a bare relative file name also
        // works. The write replaces any existing file.
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path))!);
        File.WriteAllText(path, JsonSerializer.Serialize(progress, Options));
    }
}

/// <summary>命式から、計算の手順・練習問題を作る。基本知識は固定。</summary>
public static class LearningContentBuilder
{
    /// <summary>
    /// The choices index into these four labels, so a question can hold at most three distractors
    /// plus the answer.
    /// </summary>
    private static readonly string[] ChoiceLabels = ["ア", "イ", "ウ", "エ"];

    /// <summary>
    /// Step 4 switches to a fixed explanation when there is no hour pillar, so the list always has
    /// ten steps.
    /// </summary>
    public static IReadOnlyList<LearningStep> BuildSteps(ChartResult chart)
    {
        var y = chart.YearPillar;
        var m = chart.MonthPillar;
        var d = chart.DayPillar;
        var h = chart.HourPillar;
        return new List<LearningStep>
        {
            new("1", "年柱を出す",
                $"年の干支番号 = (西暦 − 3) を60で割った余り → {y.Pillar.Index}番 = {y.Pillar.Kanji}",
                "年の区切りは1月1日ではなく節入り（立春）です。立春より前に生まれた人は前の年の干支になります。"),
            new("2", "月柱を出す",
                $"月支 {m.Pillar.Branch}（{Sexagenary.MonthNumberOfBranch(m.Pillar.Branch)}番目の月）× 年干 {y.Pillar.Stem} → 月干 {Sexagenary.MonthStem(y.Pillar.Stem, Sexagenary.MonthNumberOfBranch(m.Pillar.Branch))} = {m.Pillar.Kanji}",
                "月支は節入り（立春・啓蟄…）で決まり、寅月から数えます。月干は年干から決まります（五虎遁）。"),
            new("3", "日柱を出す",
                $"基準日からの日数を60で割った余り → {d.Pillar.Index}番 = {d.Pillar.Kanji}",
                $"日柱の天干「{chart.DayStem}」が日主（自分自身）で、命式の読みはすべてここから始まります。"),
            h is null
                ? new("4", "時柱を出す", "出生時刻が不明のため時柱はありません。", "時柱が無くても年・月・日の三柱で読めます。")
                : new("4", "時柱を出す",
                    $"時支 {h.Pillar.Branch}（2時間ごと）× 日干 {chart.DayStem} → 時干 {Sexagenary.HourStem(chart.DayStem, Sexagenary.BranchIndex(h.Pillar.Branch))} = {h.Pillar.Kanji}",
                    "時支は生まれた時刻の2時間ごとの区切りで決まり、時干は日干から決まります（五鼠遁）。"),
            new("5", "蔵干を選ぶ",
                string.Join("／", chart.Pillars.Select(p => $"{p.Position}支 {p.Pillar.Branch} → {p.SelectedHiddenStem}")),
                "地支の中には天干が蔵されています（余気・中気・本気）。節入りからの日数でどれを使うかが決まります。"),
            new("6", "通変星を出す",
                string.Join("／", chart.Pillars.Where(p => p.StemTenGod is not null).Select(p => $"{p.Position}干 {p.Pillar.Stem} → {p.StemTenGod}")),
                $"日干 {chart.DayStem}（{Sexagenary.StemElement(chart.DayStem)}・{Sexagenary.StemPolarity(chart.DayStem)}）と、他の干との五行・陰陽の関係で十種の星が決まります。"),
            new("7", "十二運を出す",
                string.Join("／", chart.Pillars.Select(p => $"{p.Position}支 {p.Pillar.Branch} → {p.TwelveStage}")),
                $"日干 {chart.DayStem} がそれぞれの支でどれだけ勢いを持つかを、長生から養までの12段階で表します。"),
            new("8", $"{chart.Profile.VoidLabel}を出す",
                $"日柱 {d.Pillar.Kanji} の旬（10日ひと組）で余る2支 → {chart.VoidBranches}",
                "十干と十二支を組み合わせると、10日ごとに2つの支が余ります。それがこの人の空亡です。"),
            new("9", "身強・身弱を判定する",
                $"得令 {chart.Strength.SeasonScore}＋得地 {chart.Strength.GroundScore}＋得勢 {chart.Strength.SupportScore} → {chart.Strength.Label}",
                chart.Strength.Detail),
            new("10", "格局と用神を決める",
                $"格局 {chart.Structure.Name}／用神 {chart.Yojin.PrimaryElement}（喜神 {chart.Yojin.FavorableElement}・忌神 {chart.Yojin.UnfavorableElement}）",
                chart.Yojin.Detail),
        };
    }

    public static IReadOnlyList<QuizItem> BuildQuiz(ChartResult chart, int variant = 0)
    {
        // The seed combines the variant with the day and month pillar indices. The same chart and
        // variant give the same sequence of draws, and a different variant gives another sequence.
        var random = new Random(variant * 7919 + chart.DayPillar.Pillar.Index * 61 + chart.MonthPillar.Pillar.Index);
        var dayElement = Sexagenary.StemElement(chart.DayStem);
        // Each entry pairs the correct text with a pool of candidate texts from which the wrong
        // choices are drawn.
        var questions = new List<(string Question, string Answer, IEnumerable<string> Pool, string Explanation)>
        {
            ("この命式の日主（日干）はどれ？", chart.DayStem, Sexagenary.Stems,
                "日柱の天干が日主です。"),
            ($"日主 {chart.DayStem} の五行はどれ？", dayElement, Sexagenary.Elements,
                $"{chart.DayStem}は{dayElement}の{Sexagenary.StemPolarity(chart.DayStem)}の干です。"),
            ("月柱の干支はどれ？", chart.MonthPillar.Pillar.Kanji,
                Enumerable.Range(1, 60).Select(i => Sexagenary.PillarFromIndex(i).Kanji),
                "月支は節入りで、月干は年干から決まります（五虎遁）。"),
            ($"年干 {chart.YearPillar.Pillar.Stem} の通変星はどれ？", chart.YearPillar.StemTenGod ?? "—",
                ["比肩", "劫財", "食神", "傷官", "偏財", "正財", "偏官", "正官", "偏印", "印綬"],
                $"日干 {chart.DayStem} と年干 {chart.YearPillar.Pillar.Stem} の五行・陰陽の関係で決まります。"),
            ($"日支 {chart.DayPillar.Pillar.Branch} の十二運はどれ？", chart.DayPillar.TwelveStage, Sexagenary.TwelveStages,
                $"日干 {chart.DayStem} が日支 {chart.DayPillar.Pillar.Branch} でどの段階にあるかを見ます。"),
            ($"この命式の{chart.Profile.VoidLabel}はどれ？", chart.VoidBranches,
                Enumerable.Range(0, 6).Select(t => Sexagenary.VoidBranches(t * 10 + 1)),
                $"日柱 {chart.DayPillar.Pillar.Kanji} の旬で余る2支です。"),
            ("用神の五行はどれ？", chart.Yojin.PrimaryElement, Sexagenary.Elements,
                chart.Yojin.Detail),
        };

        // Shuffles the question order with the seeded generator; the draws below continue from the
        // same sequence.
        var order = questions.OrderBy(_ => random.Next()).ToList();
        var items = new List<QuizItem>(order.Count);
        for (var i = 0; i < order.Count; i++)
        {
            var (question, answer, pool, explanation) = order[i];
            // Wrong choices come from the pool minus the answer, de-duplicated, shuffled and cut
            // to three; the answer is appended and the four are shuffled again. For example, the
            // five-element pool leaves exactly four others, so three are drawn. A "—" answer is
            // not in its pool, but it is still appended.
            var texts = pool.Where(t => t != answer).Distinct().OrderBy(_ => random.Next()).Take(3).Append(answer)
                .OrderBy(_ => random.Next()).ToList();
            // Correctness is decided by text equality with the answer, and labels follow the final
            // shuffled order.
            var choices = texts.Select((t, k) => new QuizChoice(ChoiceLabels[k], t, t == answer)).ToList();
            // First cannot fail here, because the answer was always appended to the choice texts.
            var correct = choices.First(c => c.IsCorrect);
            // Numbers follow the shuffled order from 1. The answer text pairs the label with the
            // choice text, for example "ウ．" followed by the text.
            items.Add(new QuizItem((i + 1).ToString(), question, choices, $"{correct.Label}．{correct.Text}", explanation));
        }
        return items;
    }

    /// <summary>
    /// The lessons are fixed and do not depend on any chart.
    /// </summary>
    public static IReadOnlyList<LearningLesson> BuildBasicLessons() =>
    [
        new("陰陽五行", "万物を木・火・土・金・水の五つの気と、陰・陽の二つの性質で捉えます。五行は木→火→土→金→水→木と生じ合い（相生）、木→土→水→火→金→木と剋し合います（相剋）。"),
        new("十干", "甲・乙（木）、丙・丁（火）、戊・己（土）、庚・辛（金）、壬・癸（水）の十種。それぞれ前が陽、後が陰です。"),
        new("十二支", "子・丑・寅・卯・辰・巳・午・未・申・酉・戌・亥の十二種。季節と時刻を表し、月は寅月（立春から）に始まります。"),
        new("六十干支と四柱", "十干と十二支を順に組み合わせた60通りで、年・月・日・時をそれぞれ一つの干支で表します。この四つの柱が命式です。"),
        new("日主と通変星", "日柱の天干（日主）が自分自身です。日主と他の干との五行・陰陽の関係を、比肩・劫財・食神・傷官・偏財・正財・偏官・正官・偏印・印綬の十の星で表します。"),
        new("蔵干", "地支の中に蔵された天干です。余気・中気・本気があり、節入りからの日数で用いる干を選びます。"),
        new("十二運", "日主が各地支でどれだけの勢いを持つかを、長生・沐浴・冠帯・建禄・帝旺・衰・病・死・墓・絶・胎・養の12段階で表します。"),
        new("空亡", "干支を10日ひと組（旬）で数えると2つの支が余ります。日柱の旬で余る2支がその人の空亡（天中殺）です。"),
        new("身強・身弱と用神", "日主の力が強いか弱いかを、季節（得令）・地支の根（得地）・味方の干（得勢）から判断し、命式の偏りを整える五行（用神）を決めます。"),
        new("大運と年運", "大運は10年ごとに巡る運気、年運はその年の干支が命式に与える作用です。命式（宿命）と運（後天運）を重ねて読みます。"),
    ];
}
