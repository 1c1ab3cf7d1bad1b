namespace ShichuSuimeiPro.Application.Operations;

/// <summary>総合鑑定書の「章立て」の設定（表示・非表示の項目）。報告書の組み立てだけを決める。</summary>
public sealed record ReportLayoutSettings(
    IReadOnlyList<ReportChapterSetting> StandardChapters,
    IReadOnlyList<ReportChapterSetting> LifetimeChapters,
    string CustomChapterTitle,
    string CustomChapterBody);

/// <summary>章ごとの表示・非表示（Key は章の識別子）。</summary>
public sealed record ReportChapterSetting(string Key, bool Enabled);

/// <summary>章のひと項目。</summary>
public sealed record ReportChapterInfo(string Key, string DisplayName, string Description);

/// <summary>表示候補となる章の定義（標準版 / 生涯版）。</summary>
public static class ReportLayoutCatalog
{
    /// <summary>初期状態: すべての章を表示する設定を返す。</summary>
    public static ReportLayoutSettings CreateDefault() => new(
        StandardChapters: StandardChapters.Select(c => new ReportChapterSetting(c.Key, true)).ToList(),
        LifetimeChapters: LifetimeChapters.Select(c => new ReportChapterSetting(c.Key, true)).ToList(),
        CustomChapterTitle: "",
        CustomChapterBody: "");

    /// <summary>標準版の鑑定書が持つ、選択可能な章。</summary>
    public static IReadOnlyList<ReportChapterInfo> StandardChapters { get; } =
    [
        new ReportChapterInfo("basic-info", "基本情報と計算条件", "鑑定に使用した情報と、計算の前提"),
        new ReportChapterInfo("mingshiki", "命式", "四柱・蔵干・通変星・十二運"),
        new ReportChapterInfo("ganshi-shinsatsu", "干支関係・神殺", "干合・支合・冲刑害破と吉神凶殺"),
        new ReportChapterInfo("gogyou-shinjaku", "五行と身強身弱", "五行バランスと命式の強弱"),
        new ReportChapterInfo("gogyou-ikioi", "五行の勢い・空亡・人生の四季", "旺相休囚死／空亡の応用／宮位による人生の四季（総合テーマのみ掲載）"),
        new ReportChapterInfo("domain-reading", "領域リーディング", "年柱=祖先・幼少期／月柱=父母兄弟・青年期／日柱=自分・配偶者宮／時柱=子供・晩年期"),
        new ReportChapterInfo("rokushin", "六親・性格・健康", "家族の縁／通変星バランス／五行と臓腑（総合・恋愛・結婚・健康テーマで掲載）"),
        new ReportChapterInfo("chart", "命式チャート", "五行バランスと大運の運勢曲線"),
        new ReportChapterInfo("relation-wheel", "命式相関図", "十二支の円環に命式・大運・年運の関係を示す独自の可視化図"),
        new ReportChapterInfo("narrative", "鑑定本文", "命式が物語る、性質・才能・運気のすべて"),
        new ReportChapterInfo("daiun", "大運", "10年ごとの運勢の流れ"),
        new ReportChapterInfo("daiun-sayou", "後天運の作用・開運", "大運・年運の作用／開運ナビ／調候"),
        new ReportChapterInfo("nenun", "年運", "年ごとの運勢の流れ"),
        new ReportChapterInfo("kubou-full-guide", "空亡（旬空）完全ガイド", "ご本人の空亡グループの詳解・命式内の該当と解空・大運と向こう2年の年運の空亡該当"),
        new ReportChapterInfo("day-calendar", "日運カレンダー", "各日の干支・通変星・吉凶の目安"),
    ];

    /// <summary>生涯版の鑑定書が持つ、選択可能な章（標準版の章に加え、大運総覧と各期の詳しい読み解きが入る）。</summary>
    public static IReadOnlyList<ReportChapterInfo> LifetimeChapters { get; } =
    [
        new ReportChapterInfo("basic-info", "基本情報と計算条件", "鑑定に使用した情報と、計算の前提"),
        new ReportChapterInfo("mingshiki", "命式", "四柱・蔵干・通変星・十二運"),
        new ReportChapterInfo("ganshi-shinsatsu", "干支関係・神殺", "干合・支合・冲刑害破と吉神凶殺"),
        new ReportChapterInfo("gogyou-shinjaku", "五行と身強身弱", "五行バランスと命式の強弱"),
        new ReportChapterInfo("gogyou-ikioi", "五行の勢い・空亡・人生の四季", "旺相休囚死／空亡の応用／宮位による人生の四季"),
        new ReportChapterInfo("domain-reading", "領域リーディング", "年柱=祖先・幼少期／月柱=父母兄弟・青年期／日柱=自分・配偶者宮／時柱=子供・晩年期"),
        new ReportChapterInfo("rokushin", "六親・性格・健康", "家族の縁／通変星バランス／五行と臓腑"),
        new ReportChapterInfo("chart", "命式チャート", "五行バランスと大運の運勢曲線"),
        new ReportChapterInfo("relation-wheel", "命式相関図", "十二支の円環に命式・大運・年運の関係を示す独自の可視化図"),
        new ReportChapterInfo("narrative", "鑑定本文", "命式が物語る、性質・才能・運気のすべて"),
        new ReportChapterInfo("daiun", "大運", "10年ごとの運勢の流れ"),
        new ReportChapterInfo("daiun-sayou", "後天運の作用・開運", "大運・年運の作用／開運ナビ／調候"),
        new ReportChapterInfo("nenun", "年運", "年ごとの運勢の流れ"),
        new ReportChapterInfo("kubou-full-guide", "空亡（旬空）完全ガイド", "ご本人の空亡グループの詳解・命式内の該当と解空・大運と向こう2年の年運の空亡該当"),
        new ReportChapterInfo("day-calendar", "日運カレンダー", "各日の干支・通変星・吉凶の目安"),
        new ReportChapterInfo("luck-overview", "大運総覧", "生涯10期・大運の一覧と運勢曲線"),
        new ReportChapterInfo("luck-periods", "大運各期（全10期）", "第1期〜第10期、各10年の詳しい読み解きと年運一覧"),
    ];
}
