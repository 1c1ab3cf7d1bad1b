/*
 * Keeps the shell screen's fixed help data: a table pairing keyword sets with canned answers and a
 * list of glossary terms. It also switches to a theme's detail screen for a chosen year, and
 * re-raises the ShowPdfReport notification when the navigation items change. The records
 * below carry display rows for a calendar day, one chart bar and a highlight card.
 */
using ShichuSuimeiPro.Presentation.Navigation;
using ShichuSuimeiPro.Application.Operations;

namespace ShichuSuimeiPro.Presentation.ViewModels;

/// <summary>メインシェルビューモデル。</summary>
public partial class ShellViewModel : FortuneKit.Presentation.ViewModels.FortuneShellViewModelBase
{
    /// <summary>FAQ（よくある質問）の候補: [キーワード, 回答] の対応表。</summary>
    private static readonly (string[] Keys, string Answer)[] FaqEntries =
    {
        (new[]{"鑑定","手順","やり方","始め","入力","実行","生年月日","出生","性別"},
            "鑑定の手順: 左メニュー「鑑定実行」で氏名・生年月日・出生時刻・性別・出生地・鑑定テーマを入力し、「この内容で鑑定実行」を押します。出生時刻が不明なら空欄でよく、その場合は時柱が省略されます。"),
        (new[]{"テーマ","恋愛","結婚","仕事","転職","金運","健康","総合"},
            "鑑定テーマ: 「鑑定実行」画面で総合鑑定/恋愛/結婚/仕事/転職/健康/金運から選びます。選んだテーマを深掘りした鑑定文になります。"),
        (new[]{"旧暦","太陰","和暦変換"},
            "旧暦からの入力: 旧暦の生年月日しか分からない場合は、「鑑定実行」画面の「旧暦から入力」に年・月・日（必要なら閏月）を入れて「新暦に変換」を押すと、生年月日へ反映されます。"),
        (new[]{"PDF","保存先","保存","出力","鑑定書","印刷","ダウンロード","フォルダ","場所"},
            "PDF鑑定書: 左メニュー「PDF出力」で標準版/要約版/年運/相性を作成します。保存先は「作成」を押したときにフォルダを選べます。毎回選ぶのが面倒なら「作成のたびに保存先を選ぶ」のチェックを外すと既定フォルダへ直接保存され、「保存先を変更」で既定の保存先フォルダを設定できます。"),
        (new[]{"AI","仕上げ","自然","文章"},
            "AI文章仕上げ: 「鑑定文」画面の「AI文章仕上げ」で、鑑定文をより自然な日本語へ整えられます。処理はこのPC内で完結し、外部送信はありません。"),
        (new[]{"流派","ユーザー定義","計算","設定"},
            "流派の変更: 左下「使用流派」で切り替えます。「流派・マスタ」画面で『ユーザー定義』流派の各項目（年柱・日柱の切替や蔵干方式など）を選んで保存できます。"),
        (new[]{"バックアップ","復元"},
            "バックアップ: 「設定」→「バックアップ作成」で顧客データを暗号化して書き出します。保存先はドキュメント\\ShichuSuimeiPro\\Backups です。"),
        (new[]{"顧客","登録","予約","売上"},
            "顧客・予約・売上: 「顧客管理」で顧客を登録、「予約・売上」で予約や売上を管理できます。"),
        (new[]{"ライセンス","認証","製品版","申請コード","認証キー","体験版"},
            "ライセンス認証: 「設定」→「手動認証画面へ」で「申請コードの生成」を押し、表示された申請コードを販売者へ送ります。返送された認証キーを「認証キー入力」に貼って「認証を実行」すると製品版になります。")
    };

    #region FAQ / 用語集（用語説明・視覚化改善）

    /// <summary>用語集に含める主要な術語（定義はエンジンが公開する正典から引く）。</summary>
    private static readonly string[] CoreGlossaryTerms =
    {
        "用神", "喜神", "忌神", "通変星", "十二運", "空亡", "格局",
        "身強", "身弱", "蔵干", "大運", "五行"
    };

    #endregion

    /// <summary>
    /// Opens the detail screen of the given theme with the given year already selected.
    /// </summary>
    private void NavigateToThemeDetailYear(ThemeKind theme, int year)
    {
        var viewModel = ThemeDetailViewModelFor(theme);

        // A theme with no detail view model is ignored: neither the year nor SelectedScreen
        // changes.
        if (viewModel is null)
        {
            return;
        }

        // The year is applied before the screen switch, so the detail view model holds the chosen
        // year by the time it becomes the selected screen.
        viewModel.ApplySelectedYear(year);
        SelectedScreen = ScreenFor(theme);
    }

    /// <summary>
    /// Any change to the navigation items (add, remove, reset) re-raises the notification for
    /// ShowPdfReport, so bindings re-read it; the sender and event details are ignored.
    /// </summary>
    private void OnNavItemsChanged(object? sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e) => OnPropertyChanged(nameof(ShowPdfReport));
}

/// <summary>万年暦カレンダーの1日分の行。</summary>
public sealed record PerpetualCalendarDayRow(
    string Date,
    string Weekday,
    string DayKanji,
    string MonthKanji,
    string YearKanji,
    string SetsuNote,
    bool IsVoidDay
);

/// <summary>
/// One bar of a theme's per-year chart, pairing a year and age with its level, symbol, drawn height
/// and reason text.
/// </summary>
public sealed record ThemeDetailBarPoint(
    int Year,
    int Age,
    int Level,
    string Symbol,
    double BarHeight,
    string ReasonText);

/// <summary>
/// Display-only card that pairs a title with a headline value and a supporting detail text.
/// </summary>
public sealed record ThemeHighlightCard(
    string Title,
    string ValueText,
    string DetailText);
