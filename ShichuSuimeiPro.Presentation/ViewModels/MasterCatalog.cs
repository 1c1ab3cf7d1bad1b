/*
 * Builds the read-only reference tables shown in the chart reference and glossary views. The
 * hidden-stem table is computed once from Sexagenary when the class initializes. The relation,
 * special-star, glossary and rule-axis tables are fixed text and are not derived from any
 * calculation. Because every property is assigned once and exposed as a read-only list, all views
 * share the same rows.
 */
namespace ShichuSuimeiPro.Presentation.ViewModels;

using ShichuSuimeiPro.Core.Domain;
using ShichuSuimeiPro.Core.Services;

/// <summary>静的マスタ（蔵干・相性・用語集）を表示用の行コレクションに整形する。</summary>
public static class MasterCatalog
{
    /// <summary>地支ごとの蔵干（余気・中気・本気の別付き）。</summary>
    public static IReadOnlyList<HiddenStemRow> HiddenStemRows { get; } =
        Sexagenary.Branches.Select(branch =>
        {
            // Rows follow the order of Sexagenary.Branches. Each branch's entries are looked up by
            // their Kind text, so a kind string must match exactly to be found.
            var entries = Sexagenary.HiddenStems(branch);
            return new HiddenStemRow("", branch, Pick("余気"), Pick("中気"), Pick("本気"));

            string Pick(string kind)
            {
                var entry = entries.FirstOrDefault(h => h.Kind == kind);
                // The first entry of that kind is used. A branch with no entry of that kind shows
                // "—", so a branch holding only a 本気 entry gets "—" in its first two columns.
                return entry is null ? "—" : $"{entry.Stem}（{entry.Days}日）";
            }
        }).ToArray();

    /// <summary>
    /// These pairings are typed text. Changing the calculation rules elsewhere does not update this
    /// table, so it must be edited by hand to stay consistent.
    /// </summary>
    public static IReadOnlyList<LabelValueRow> RelationRows { get; } =
    [
        new("干合", "甲己=土　乙庚=金　丙辛=水　丁壬=木　戊癸=火"),
        new("支合", "子丑　寅亥　卯戌　辰酉　巳申　午未"),
        new("三合", "申子辰=水　寅午戌=火　巳酉丑=金　亥卯未=木"),
        new("方合", "寅卯辰=東方木　巳午未=南方火　申酉戌=西方金　亥子丑=北方水"),
        new("冲", "子午　丑未　寅申　卯酉　辰戌　巳亥"),
        new("刑", "寅巳申（無恩）　丑戌未（恃勢）　子卯（無礼）　辰午酉亥（自刑）"),
        new("害", "子未　丑午　寅巳　卯辰　申亥　酉戌"),
        new("破", "子酉　丑辰　寅亥　卯午　巳申　戌未"),
    ];

    /// <summary>
    /// The three rows name the special-star options that also appear under the 神殺 axis in
    /// RuleAxisRows, so the wording should be kept in step across the two tables.
    /// </summary>
    public static IReadOnlyList<LabelValueRow> ShinsatsuRows { get; } =
    [
        new("標準セット", "天乙貴人・天徳貴人・月徳貴人・文昌貴人・禄神・羊刃・魁罡・駅馬・咸池（桃花）・華蓋・金輿"),
        new("拡張セット", "標準セット ＋ 飛刃・紅艶・劫殺・亡神（流派差の大きいものは参考表示）"),
        new("不使用", "現代実証系など、神殺を採用しない流派向けの設定"),
    ];

    /// <summary>
    /// Each entry pairs a term with a one-line description and is shown in the order listed here.
    /// </summary>
    public static IReadOnlyList<LabelValueRow> Glossary { get; } =
    [
        new("比肩", "日干と同じ五行・同陰陽。自立心・独立・対等な競争心。"),
        new("劫財", "日干と同じ五行・異陰陽。協力と競合の両面、財の出入りが活発。"),
        new("食神", "日干が生じる星・同陰陽。表現・衣食・おおらかさ・健康。"),
        new("傷官", "日干が生じる星・異陰陽。才能・鋭さ・批評精神・型破り。"),
        new("偏財", "日干が剋す星・同陰陽。流動的な財・社交・行動力。"),
        new("正財", "日干が剋す星・異陰陽。堅実な財・家庭・誠実さ。"),
        new("偏官（七殺）", "日干を剋す星・同陰陽。行動力・決断・困難を切り開く力。"),
        new("正官", "日干を剋す星・異陰陽。責任・規律・社会的信用。"),
        new("偏印", "日干を生じる星・同陰陽。独自の発想・専門性・探究。"),
        new("印綬（正印）", "日干を生じる星・異陰陽。学び・庇護・知性・母性。"),
        new("十二運", "日干が各支で持つ強弱（長生〜養）。エネルギーの段階を表す。"),
        new("空亡（天中殺）", "日柱の旬で欠ける2支。物事が定まりにくい・価値観の波長。"),
        new("身強身弱", "日干の力の強弱。得令・得地・得勢の総合で判定し、用神選びの基礎。"),
        new("格局", "命式の骨格。月支蔵干の透干や特例（建禄・月刃）で型を取る。"),
        new("用神", "命式を整える鍵となる五行。扶抑（強弱の調整）と調候（寒暖の調整）で選ぶ。"),
        new("透干", "地支の蔵干が天干に現れること。星の働きが表に出やすい。"),
        new("通根", "天干が地支の蔵干に根を持つこと。その干が強くなる根拠。"),
        new("納音", "60干支に配する五行の別系統。性質の補助的な読みに使う。"),
        new("命宮・身宮", "七柱論の補助柱。精神面・現実面の宮。本ソフトは子平の月数＋時数法で算出（流派により別法あり）。"),
        new("胎元・胎息", "受胎の月柱・日柱の干合支合。体質や隠れた縁の補助情報。"),
    ];

    /// <summary>
    /// Each row lists one rule axis and its alternatives separated by " / ". Where an option is
    /// marked 標準, that option comes first.
    /// </summary>
    public static IReadOnlyList<LabelValueRow> RuleAxisRows { get; } =
    [
        new("年柱切替", "立春（標準） / 冬至（研究比較・近似） / 1月1日（参考）"),
        new("日柱切替", "0時（標準） / 23時日替わり / 夜子時（日柱当日・時柱翌日干）"),
        new("時刻補正", "JSTのまま / 経度補正 / 真太陽時（経度＋均時差）"),
        new("蔵干", "月律分野（余気・中気・本気） / 本気のみ"),
        new("通変星表記", "偏官・印綬（標準） / 七殺・正印（古典）"),
        new("大運", "年干陰陽×性別・3日=1年 / 日干基準・整数年丸め"),
        new("格局", "月支蔵干の透干優先 / 本気優先"),
        new("神殺", "不使用 / 標準セット / 拡張セット"),
    ];
}
