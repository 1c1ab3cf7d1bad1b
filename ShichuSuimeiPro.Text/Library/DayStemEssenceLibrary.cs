/*
 * Holds a fixed table of ten personality readings keyed by day stem character and lets callers
 * either list them all or fetch one by its exact stem. The table is built once when the class is
 * first used: BuildTable assembles every reading through the Entry helper, and the result is
 * stored in the single static field Table. Entries and Find only read that dictionary afterwards,
 * so nothing changes it after start-up. An unrecognised stem yields null instead of an exception.
 */
using System;
using System.Collections.Generic;

namespace ShichuSuimeiPro.Text.Library;

/// <summary>
/// 日干ごとの深読み文を格納する静的表（10種）。
/// 日干は日柱由来のため、生年月日情報は一切読まない。
/// </summary>
public static class DayStemEssenceLibrary
{
    /// <summary>日干深読み文の一覧。</summary>
    public static IReadOnlyCollection<PremiumLibraryEntry> Entries => Table.Values;

    /// <summary>
    /// dayStem（"甲"〜"癸"）から日干深読み文を返す。見つからなければ null。
    /// </summary>
    public static PremiumLibraryEntry? Find(string dayStem)
    {
        // TryGetValue lets an unknown key return null without throwing, so a caller asking for "甲"
        // gets that reading and a caller asking for "A" or "" gets null. Because the comparer is
        // ordinal, a lookup matches only when the string is exactly one of the ten stem
        // characters. A null argument still throws ArgumentNullException from Dictionary, despite
        // the null-returning contract.
        return Table.TryGetValue(dayStem, out var entry) ? entry : null;
    }

    /// <summary>
    /// Keeps the fixed header fields identical across all ten readings, so each table row only has
    /// to supply its stem and body text. Each row passes the same stem literal both as the
    /// dictionary key and to this helper. Keeping those two equal is what makes Find return an
    /// entry whose stem matches the one requested.
    /// </summary>
    private static PremiumLibraryEntry Entry(string dayStem, string body)
    {
        // The heading text is interpolated from the stem, so Entry("丙", …) produces the heading
        // "日干 丙の深読み". The category label "日干の深読み" is the same for every entry.
        return new PremiumLibraryEntry(
            "日干の深読み",
            dayStem,
            $"日干 {dayStem}の深読み",
            body);
    }

    /// <summary>
    /// Called exactly once, from the static field initializer below. Its dictionary is therefore
    /// the only store that Entries and Find ever see.
    /// </summary>
    private static Dictionary<string, PremiumLibraryEntry> BuildTable()
    {
        // Ordinal comparison matches stems by exact character code and ignores culture settings,
        // so lookups give the same answer on every machine. The rows use indexer assignment, not
        // Add, so a repeated key would quietly replace the earlier row instead of throwing. With
        // distinct keys the table holds exactly ten entries.
        return new Dictionary<string, PremiumLibraryEntry>(StringComparer.Ordinal)
        {
            ["甲"] = Entry("甲",
                "日干が甲の方は、まっすぐ上へ伸びようとする向上心と、一度決めた方向を貫く実直さを本質に持つ人です。" +
                "目標を定めると迷わず前進できる推進力があり、新しい環境やゼロからの立ち上げでも物怖じせず動ける行動力が強みになります。" +
                "人の先頭に立って道を示す役回りが自然と回ってきやすいのも、この日干らしい持ち味です。" +
                "一方でつまずきやすいのは、計画の変更を求められる場面です。" +
                "一度決めた道筋にこだわるあまり、状況が変わっても軌道修正が遅れ、周囲との足並みが乱れることがあります。" +
                "また、自分の正しさを押し通そうとして、相手の事情を聞く前に結論を急いでしまう場面も起こりがちです。" +
                "整えるコツは、決断の前に一呼吸置き、他者の意見を一度受け止める余白を持つことです。" +
                "伸びる方向を決める前に周囲を見渡す習慣を持てば、甲の実直な推進力は、より多くの人を巻き込む大きな成長へとつながっていきます。"),

            ["乙"] = Entry("乙",
                "日干が乙の方は、環境に合わせてしなやかに形を変えながらも、根元の意志は簡単に折れない粘り強さを本質に持つ人です。" +
                "表立って争うより、人や状況に寄り添いながら着実に目的へ近づく柔軟さが強みで、逆風の中でも折れずに生き延びる適応力に長けています。" +
                "人間関係の機微を読み取り、場の空気に合わせて振る舞いを調整できる器用さも持ち味です。" +
                "周囲の変化にいち早く気づき、さりげなく立ち回れる感度の高さも、この日干らしい持ち味の一つです。" +
                "一方でつまずきやすいのは、周囲に合わせすぎて自分の本音を後回しにしてしまう場面です。" +
                "摩擦を避けたい気持ちが先に立ち、言いたいことを飲み込んだまま我慢を重ねると、気づかぬうちに疲れがたまっていきます。" +
                "整えるコツは、要所要所で自分の意志をはっきり言葉にする練習を積むことです。" +
                "すべてに合わせる必要はないと自分に許可を出せると、乙の順応力は、周囲に流されない芯のある柔らかさへと育っていきます。"),

            ["丙"] = Entry("丙",
                "日干が丙の方は、場を明るく照らす開放性と、感じたことを素直に表に出す情熱を本質に持つ人です。" +
                "人前に立つと自然と生き生きとし、周囲を元気づける存在感があり、初対面の相手ともすぐに打ち解けられる社交性が強みになります。" +
                "物事を前向きに捉える力があり、沈んだ場の空気を変える火付け役になれるのも持ち味です。" +
                "人が集まる場では自然と中心的な役回りを任されることも多く、その明るさに助けられる人も少なくありません。" +
                "一方でつまずきやすいのは、感情の高ぶりをそのまま行動に移してしまう場面です。" +
                "勢いで物事を決めた後に息切れしたり、盛り上がりが冷めると急に興味を失ったりと、熱量の波に振り回されやすい面があります。" +
                "整えるコツは、盛り上がった直後の決断を一晩寝かせ、冷静な自分の目で見直す習慣を持つことです。" +
                "熱を持続させる工夫を添えられれば、丙の明るさは、周囲を長く照らし続ける安定した輝きへと変わっていきます。"),

            ["丁"] = Entry("丁",
                "日干が丁の方は、一点をじっくりと深く照らすような集中力と、内に秘めた静かな情熱を本質に持つ人です。" +
                "表立って目立つより、専門性を磨き上げることや、少数の相手と深く関わることに力を発揮しやすく、細やかな配慮で人の心を温める繊細さが強みになります。" +
                "信頼できる場に身を置いたときほど、本領を発揮できるのも持ち味です。" +
                "一対一の対話や小さな集まりでは、他の誰よりも深く相手の心に寄り添う力を発揮できます。" +
                "一度心を許した相手には、長く変わらない誠実さで向き合い続けられるのも持ち味です。" +
                "一方でつまずきやすいのは、気持ちを内側にため込みすぎてしまう場面です。" +
                "本音を言葉にする前に自分の中で処理しようとするあまり、伝えるべきことが伝わらず、誤解や孤独感につながることがあります。" +
                "整えるコツは、感じたことを小さくてもその日のうちに言葉にする習慣を持つことです。" +
                "灯を早めに外へ向ければ、丁の繊細な情熱は、周囲を静かに支え続ける確かな信頼へと育っていきます。"),

            ["戊"] = Entry("戊",
                "日干が戊の方は、多少のことでは動じないどっしりとした安定感と、人や物事を受け止める包容力を本質に持つ人です。" +
                "周囲が慌てる場面でも落ち着いて構えていられる胆力があり、頼りにされると自然と力を発揮する信頼性の高さが強みになります。" +
                "腰を据えて長く取り組む仕事や、人の拠り所になる役回りに向いているのも持ち味です。" +
                "動揺が広がりやすい場面ほど、この日干の落ち着きが周囲の支えになることも少なくありません。" +
                "多少のことでは態度を変えないため、長く付き合うほど信頼が厚みを増していきます。" +
                "一方でつまずきやすいのは、変化を求められる場面で腰が重くなりすぎることです。" +
                "積み上げてきたやり方に固執し、新しい提案を頭ごなしに退けてしまうと、周囲からは頑固と受け取られることがあります。" +
                "整えるコツは、小さな変化から少しずつ試してみる姿勢を持つことです。" +
                "動じない安定感に軽やかさを添えられれば、戊の包容力は、変化にも強いしなやかな器へと育っていきます。"),

            ["己"] = Entry("己",
                "日干が己の方は、人や物事を地道に育てて実りへ導く、柔らかな面倒見の良さを本質に持つ人です。" +
                "細やかな気配りで周囲を支え、地に足のついた現実感覚で物事を着実に進める力が強みになります。" +
                "人を裏方で支える役回りや、時間をかけて実を結ばせる仕事に向いているのも持ち味です。" +
                "小さな変化にもよく気がつき、周囲が困る前にさりげなく手を差し伸べられるのも、この日干ならではの持ち味です。" +
                "表舞台よりも裏方の仕事にやりがいを見出せるのも、この日干らしい落ち着きの表れです。" +
                "一方でつまずきやすいのは、頼まれごとを断れずに抱え込みすぎてしまう場面です。" +
                "受け止める器が大きい分、自分の限界を超えて世話を焼き、気づけば心身ともに疲れ果てていることがあります。" +
                "整えるコツは、引き受ける前に一呼吸置き、できる範囲をあらかじめ線引きしておくことです。" +
                "自分を後回しにしない習慣を持てれば、己の育てる力は、長く続く豊かな実りを周囲にもたらし続けます。"),

            ["庚"] = Entry("庚",
                "日干が庚の方は、困難を切り開く決断力と、白黒をはっきりさせる実行力を本質に持つ人です。" +
                "迷いなく物事を前へ進める力があり、停滞した状況に切り込んで流れを変える改革の力が強みになります。" +
                "困っている場面で頼りにされ、頼れる存在として評価されやすいのも持ち味です。" +
                "周囲が二の足を踏むような場面でも、真っ先に動いて道を切り開く役回りが自然と回ってくることもあります。" +
                "決めるべきときに迷わず決められる潔さは、周囲から見ても頼もしい持ち味です。" +
                "一方でつまずきやすいのは、勢いの強さが相手への当たりの鋭さとして出てしまう場面です。" +
                "効率を優先するあまり、相手の気持ちや事情を置き去りにした物言いになり、思いがけず人を傷つけてしまうことがあります。" +
                "整えるコツは、結論を伝える前に相手の状況を一度ねぎらう言葉を添えることです。" +
                "切れ味に配慮を添えられれば、庚の決断力は、周囲からの信頼をより厚く集める力へと育っていきます。"),

            ["辛"] = Entry("辛",
                "日干が辛の方は、細部への感性と、質の高さを見極める繊細な美意識を本質に持つ人です。" +
                "表面的な華やかさより本物の価値にこだわる姿勢があり、少数精鋭の仕事や専門性を磨く分野で光る力が強みになります。" +
                "丁寧に磨き上げたものが評価されたとき、大きな自信につながりやすいのも持ち味です。" +
                "粗を見逃さない観察眼があり、細部を仕上げる仕事では他の追随を許さない精度を発揮できます。" +
                "誰も気づかないような小さな違和感を見抜く力は、周囲から一目置かれる才能でもあります。" +
                "一方でつまずきやすいのは、こだわりの強さゆえに小さな指摘を深く受け止めすぎてしまう場面です。" +
                "傷つきやすい繊細さが、必要以上の自己否定につながり、行動そのものを控えてしまうことがあります。" +
                "整えるコツは、自分を認めてくれる人や環境を意識的に選び、身を置く場所を大切にすることです。" +
                "磨かれた感性に安心できる居場所を添えられれば、辛の美意識は、静かで揺るぎない輝きへと育っていきます。"),

            ["壬"] = Entry("壬",
                "日干が壬の方は、大きなスケール感と、変化を恐れず流れを作っていく行動力を本質に持つ人です。" +
                "枠にとらわれず自由に発想し、広い世界に出るほど力を発揮できる柔軟さが強みになります。" +
                "新しい環境や未知の領域に飛び込むことをむしろ楽しめるのも持ち味です。" +
                "既存の枠組みにとらわれない発想の広さで、周囲が思いつかない道を切り開くこともあるでしょう。" +
                "慣れた場所にとどまるより、未知の環境に身を置いたときのほうが、かえって本来の力を発揮できます。" +
                "一方でつまずきやすいのは、興味の対象が次々に移り、一つのことを最後までやり切る前に気持ちが流れてしまう場面です。" +
                "可能性を広げすぎて的が絞れず、力が分散してしまうこともあります。" +
                "整えるコツは、今取り組むことを一つだけ決めて、期限を区切って集中する時間を作ることです。" +
                "流れる勢いに的を添えられれば、壬の行動力は、広い世界で確かな成果を結ぶ推進力へと育っていきます。"),

            ["癸"] = Entry("癸",
                "日干が癸の方は、静かに周囲を潤すような細やかさと、物事の本質を見抜く知性を本質に持つ人です。" +
                "表立って動くより、観察力と思いやりで人を支える力があり、人の気持ちの機微に敏感に気づける感受性が強みになります。" +
                "目立たない場所で場を整える役回りでも確かな信頼を築けるのも持ち味です。" +
                "誰も気づかないような小さな変化にいち早く気づき、そっと手を差し伸べられるのも、この日干ならではの繊細さです。" +
                "一方でつまずきやすいのは、多くを内に抱え込みすぎて、自分の気持ちを表に出せなくなる場面です。" +
                "人の心情を汲み取る力が強い分、自分自身の疲れやつらさには気づきにくく、静かに消耗してしまうことがあります。" +
                "整えるコツは、信頼できる相手に日々の小さな気持ちを言葉にして分かち合う習慣を持つことです。" +
                "潤す力に分かち合いを添えられれば、癸の知性は、周囲と自分の双方を支える確かな力へと育っていきます。"),
        };
    }

    /// <summary>
    /// Table is the class's only static field, and static initialisation runs before any member is
    /// first used. That guarantees Entries and Find always see a fully built table. Marking it
    /// readonly stops the reference from being replaced after construction.
    /// </summary>
    private static readonly Dictionary<string, PremiumLibraryEntry> Table = BuildTable();
}
