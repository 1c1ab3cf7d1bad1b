/*
 * Holds two fixed tables of annual fortune readings, one keyed by ten-god name and one by
 * twelve-stage name, each built once when the class is first used and never changed afterwards.
 * Both builders create their entries through small factory helpers that give every entry the same
 * shared first argument and a title made from the name. The tables are then converted into
 * dictionaries keyed by each entry's Key. Callers either look up one reading by exact name,
 * getting null when it is absent, or enumerate the entries of one table or of both.
 */
using System.Collections.Generic;
using System.Linq;

namespace ShichuSuimeiPro.Text.Library;

/// <summary>
/// Static and stateless apart from the two tables, so no setup call is needed before any member is
/// used; the first access to the class runs both builders.
/// </summary>
public static class AnnualFlowLibrary
{
    /// <summary>
    /// Filled by the static field initializer; if a builder throws, for example on a duplicate key,
    /// the class fails with a TypeInitializationException on first use and every later access fails
    /// too.
    /// </summary>
    private static readonly Dictionary<string, PremiumLibraryEntry> AnnualTenGodTable = BuildTenGodTable();
    /// <summary>
    /// Initialized after the ten-god table in textual order, but neither builder reads the other
    /// table, so swapping these two lines would not change any result.
    /// </summary>
    private static readonly Dictionary<string, PremiumLibraryEntry> AnnualStageTable = BuildStageTable();

    /// <summary>
    /// Exposes the dictionary's live value view rather than a copy, so Count is available without
    /// enumerating; because nothing modifies the table after construction, the view always holds
    /// exactly the ten ten-god entries.
    /// </summary>
    public static IReadOnlyCollection<PremiumLibraryEntry> TenGodEntries => AnnualTenGodTable.Values;
    /// <summary>
    /// Same live value view as TenGodEntries, here over the twelve stage entries.
    /// </summary>
    public static IReadOnlyCollection<PremiumLibraryEntry> StageEntries => AnnualStageTable.Values;
    /// <summary>
    /// Concat is deferred and walks all ten-god values before any stage value, yielding 22 entries
    /// in total; the two tables are separate dictionaries, so a name that appeared in both would
    /// produce two entries here rather than a key clash.
    /// </summary>
    public static IEnumerable<PremiumLibraryEntry> Entries => AnnualTenGodTable.Values.Concat(AnnualStageTable.Values);

    /// <summary>
    /// Uses the dictionary's default string comparer, so matching is exact, ordinal and
    /// case-sensitive; an unknown name returns null, while a null argument makes TryGetValue throw
    /// ArgumentNullException instead of returning null.
    /// </summary>
    public static PremiumLibraryEntry? FindTenGod(string tenGod) => AnnualTenGodTable.TryGetValue(tenGod, out var entry) ? entry : null;
    /// <summary>
    /// Looks up stages only; a ten-god name passed here returns null even though it exists in the
    /// other table, so callers must choose the finder that matches the kind of name they hold.
    /// </summary>
    public static PremiumLibraryEntry? FindStage(string stage) => AnnualStageTable.TryGetValue(stage, out var entry) ? entry : null;

    /// <summary>
    /// Builds the title by appending a fixed suffix to the name, so "比肩" becomes "比肩の年", and passes
    /// the name unchanged as the second argument; the first argument is the same constant for every
    /// entry in both tables.
    /// </summary>
    private static PremiumLibraryEntry TenGodEntry(string tenGod, string body) => new("年運の深読み", tenGod, tenGod + "の年", body);

    /// <summary>
    /// Has exactly the same shape as TenGodEntry, differing only in name, so ten-god and stage
    /// entries share the same first-argument value; "長生", for example, gets the title "長生の年".
    /// </summary>
    private static PremiumLibraryEntry StageEntry(string stage, string body) => new("年運の深読み", stage, stage + "の年", body);

    /// <summary>
    /// Converts the list with ToDictionary on each entry's Key, which throws ArgumentException if
    /// two entries share a key; lookups only succeed when the string passed to FindTenGod equals
    /// one of these Key values.
    /// </summary>
    private static Dictionary<string, PremiumLibraryEntry> BuildTenGodTable() =>
        new List<PremiumLibraryEntry>
        {
            // ---------------- 十神 (通変星) ----------------
            TenGodEntry("比肩", "比肩がめぐるこの1年は、『自分で決める』場面が急に増えたと感じやすい1年です。上司や家族の意向より、自分自身の希望を優先したくなる出来事が起こりやすく、これまで曖昧にしてきた進路や役割について、はっきり意思表示をする機会が訪れるかもしれません。仕事の打ち合わせでは、いつもより率直に意見を述べたくなり、それが評価される一方、周囲と足並みがそろわないと感じる瞬間もあるでしょう。友人や同僚との関係では、対等に張り合える相手との交流が心地よく感じられ、逆に一方的に頼られる関係には窮屈さを覚えやすくなります。年の前半に自分の立場をはっきりさせておくと、後半はその立場を活かして周囲と協力しやすくなります。この1年は、誰かの後ろに隠れず、まず自分の考えを言葉にしてみることが、流れを良い方向へ動かす近道になります。"),
            TenGodEntry("劫財", "劫財がめぐるこの1年は、人との関わりの中で予定外の出来事が次々に舞い込みやすい1年です。急な誘いや頼まれごとが増え、それを引き受けたことがきっかけで、新しい仲間や共同での取り組みが動き出す展開が期待できます。飲み会や集まりの幹事役を任されたり、複数人で費用や労力を分担する場面が増えたりと、周囲を巻き込む立場に立つ機会が、例年よりずっと目立つ年でもあります。気前よく人に尽くしたくなる反面、この1年は交際費や貸し借りがかさみやすいため、財布のひもは意識して締めておくと安心です。感情が高ぶりやすい年でもありますが、翌日にはけろりと気持ちを切り替えられる軽やかさも、この年ならではの持ち味です。人との縁を楽しみながら、出費の線引きだけは忘れずに過ごすと、この1年は、多くの仲間に恵まれた年として、後々まで記憶に残るでしょう。"),
            TenGodEntry("食神", "食神がめぐるこの1年は、暮らしの中の小さな楽しみが、思いのほか心の支えになる1年です。旅行や外食、趣味のイベントなど、あらかじめ予定していなかった楽しい出来事が舞い込みやすく、それが仕事の疲れを癒やしてくれる場面が増えるでしょう。会議や打ち合わせの場で、ふと発した軽口が場を和ませ、思いがけず評価につながることもあります。忙しさに追われるより、気持ちにゆとりを持って取り組んだ物事のほうが、この1年はうまく運びやすい傾向があります。家族や親しい人と食卓を囲む時間が、この年は特に大きな意味を持つでしょう。一方で、腰を据えた話し合いや先延ばしにしていた決断は、楽しい予定に紛れて後回しになりがちです。楽しみを大切にしながらも、大事な話し合いの時間だけは、意識してこの1年のうちに確保しておくと安心です。"),
            TenGodEntry("傷官", "傷官がめぐるこの1年は、これまで飲み込んでいた違和感を、思い切って言葉にしたくなる1年です。会議や打ち合わせの場で、誰も口にしなかった核心を鋭く指摘してしまい、その場の空気が一瞬張り詰める、というような場面が起こりやすいでしょう。一方で、その指摘が後になって正しかったと評価されることも少なくなく、独自の視点が思わぬ形で認められる年でもあります。創作や表現に関わる場面では、普段以上に感性が冴え、短期間で仕上げた作品や企画が高く評価されることもあるでしょう。人間関係では、価値観の合う相手との会話がいつも以上に深まりやすい半面、理解を得られないと孤独を感じる瞬間もあります。伝える前に一呼吸おいて丁寧に言葉を選ぶ意識を持つと、この1年に磨かれた鋭い感性が、周囲を唸らせる確かな説得力へと変わっていきます。"),
            TenGodEntry("偏財", "偏財がめぐるこの1年は、外に出て動いた分だけ、思いがけない機会に恵まれやすい1年です。名刺交換や会食の場での何気ない会話が、後になって仕事や収入につながる展開が起こりやすく、フットワークの軽さがそのまま成果に結びつきやすいでしょう。副業的な取り組みや、複数の役割を同時にこなす場面が増えるのも、この1年の特徴です。景気の良い話に自然と人が集まってくるため、取りまとめ役や紹介役を頼まれる機会も増えるかもしれません。ちょっとした人との縁が、そのまま実利に結びつきやすいのが、この年ならではの巡り合わせです。反面、稼ぐ勢いのまま出費もかさみやすい年のため、大きな支出は一呼吸置いてから判断すると安心です。人との縁を大切にしながらも、収支のバランスを意識すると、偏財の1年を、より確かで長続きする実りにつなげられます。"),
            TenGodEntry("正財", "正財がめぐるこの1年は、これまでの地道な積み重ねが、目に見える評価として返ってきやすい1年です。締め切りや約束をきちんと守り続けてきた実績が、この年になって思わぬ形で評価され、信頼される役割を任される展開が期待できます。家計や資産の見直しにも向いた年で、貯蓄計画や支出の管理を整えると、この先数年の安心につながっていくでしょう。派手な出来事は少なく感じられるかもしれませんが、その分だけ、着実に基盤が固まっていく1年です。日々の几帳面な仕事ぶりが、周囲からの評価として静かに積み上がっていくのを実感しやすいでしょう。新しい役割を任されても、まずは既存のやり方を丁寧に学ぶ姿勢が、この年の信頼を支えます。小さな新しい挑戦を一つだけ取り入れる意識を持つと、正財の1年はより実り豊かなものになっていきます。"),
            TenGodEntry("偏官", "偏官がめぐるこの1年は、これまでより一段重い役割や課題が、不意に舞い込みやすい1年です。難しい交渉やトラブル対応など、普段なら誰かに任せたくなる場面で、自分が矢面に立つことになりやすく、そこで発揮した力が周囲からの評価につながっていくでしょう。緊迫した状況ほど力が湧いてくるという実感を、この年は特に持ちやすいはずです。周囲が及び腰になる場面ほど、あなたに白羽の矢が立ちやすい年でもあります。プレッシャーが強くかかりやすい年でもあるため、気を張り詰めすぎず、こまめに力を抜く時間を意識的に作ることが欠かせません。周囲からは頼りがいのある姿として映る一方、一人で抱え込みすぎると疲れがたまりやすい面もあります。信頼できる人に相談しながら進める意識を持つと、この1年の突破力を、無理のない成果につなげられます。"),
            TenGodEntry("正官", "正官がめぐるこの1年は、これまで積み重ねてきた誠実さが、社会的な評価として形になりやすい1年です。昇進や役職の変化、資格の取得など、立場がひとつ上がる出来事が起こりやすく、周囲からの見られ方が変わる年になるでしょう。書類の期日や取引先との約束など、細かな取り決めを丁寧にこなす姿勢が、この年の評価を大きく左右します。人間関係でも、礼儀や約束を大切にする丁寧な姿勢が、良好な関係を築く土台になります。周囲が見ていないところでの誠実な対応が、思わぬ形で評価につながる場面もこの年は多いでしょう。規則や体裁を重んじるあまり、柔軟な対応が求められる場面で戸惑うこともあるかもしれません。状況に応じて少し肩の力を抜く意識を持つと、正官の1年は、周囲からより頼られる実力の年として、確かな形で実を結んでいきます。"),
            TenGodEntry("偏印", "偏印がめぐるこの1年は、一人で集中して取り組んだ物事から、思いがけない発見が生まれやすい1年です。既存のやり方をなぞるより、自分なりの理論や直感を頼りに進めた企画や研究が、この年に思わぬ形で評価される展開が起こりやすいでしょう。誰も思いつかないような切り口が周囲を驚かせる一方、その発想についていけない相手との間に距離が生まれることもあります。答えのない課題にじっくり向き合う時間を確保できるかどうかが、この年の充実度を左右します。ふと湧いた思いつきをメモに残しておくと、後になって大きな成果の種になることもあるでしょう。人との接点が少なくなりがちな年でもあるため、意識して交流の機会を持つとバランスが取れます。発想を分かりやすく伝える工夫を加えると、偏印の1年の独自性を、より多くの人に届く強みに変えられます。"),
            TenGodEntry("印綬", "印綬がめぐるこの1年は、学びにしっかり時間を投じるほど、後々の安心につながっていく1年です。資格取得や勉強会への参加など、この年に始めた学びが、思いのほか早く役立つ場面が訪れるかもしれません。目上の人や先輩から目をかけられ、大切な知識や技術を受け継ぐ機会にも恵まれやすい年でもあります。周囲からの支援を受けやすい流れがあるため、一人だけで抱え込まず、素直に助けを借りることも大切です。日頃から関わりのある人に相談してみると、思いがけず力になってくれることもこの年は多いでしょう。穏やかで知的な関わりが心地よく感じられ、落ち着いた信頼関係がこの年のうちに育っていくでしょう。学んだことをすぐに実地で試す機会を、遠慮せず意識的に作っていくと、印綬の1年で得た知識を、より実感のこもった確かな力に変えられます。"),
        }.ToDictionary(e => e.Key);

    /// <summary>
    /// Built the same way as the ten-god table and with the same duplicate-key rule; each body text
    /// starts with its own stage name, so the name argument and the body must be changed together
    /// when adding or editing a stage.
    /// </summary>
    private static Dictionary<string, PremiumLibraryEntry> BuildStageTable() =>
        new List<PremiumLibraryEntry>
        {
            // ---------------- 十二運 (運勢の段階) ----------------
            StageEntry("長生", "長生がめぐるこの1年は、始めたばかりの物事に、思いがけない追い風が吹きやすい1年です。新しい部署や環境に飛び込んだ直後から、教えてくれる人や引き上げてくれる存在に恵まれ、経験の浅さを補って余りある伸びを見せる場面が出てくるでしょう。分からないことを素直に尋ねる姿勢が、この年は特に好感を持って受け止められやすい傾向があります。知ったかぶりをするより、正直に頼ったほうがずっと物事がうまく運ぶ年でもあります。焦って一人前を装うより、教わることを楽しむ気持ちで過ごすと、この1年は驚くほど多くの学びを吸収できます。年の後半には、前半で受けた助けを少しずつ自分の力として発揮できるようになっていくでしょう。基礎を丁寧に固めることを意識すると、長生の1年は、この先の成長を支える確かな出発点になります。"),
            StageEntry("沐浴", "沐浴がめぐるこの1年は、次々と現れる新しい刺激に、心が忙しく揺れ動きやすい1年です。興味の対象が短い期間で移り変わり、新しい出会いや誘いも増えるため、気持ちが定まらず落ち着かなさを感じる場面もあるでしょう。恋愛や交友関係では新鮮な出会いに恵まれやすい一方、決断を急ぐと後になって迷いが生じることもあります。予定していなかった集まりに軽い気持ちで参加したことが、思いがけない縁につながることもこの年は多いでしょう。趣味や習い事をふらりと変えてみたくなるのも、この年らしい心の動きです。この1年の大きな決断は、勢いだけで進めず、信頼できる人に相談しながら少し時間を置いて確かめると安心です。多くの経験を否定せず柔軟に受け止める姿勢を持つと、沐浴の1年は、感性を大きく広げる刺激的な年になります。"),
            StageEntry("冠帯", "冠帯がめぐるこの1年は、これまでの積み重ねに、一つの区切りがつく実感を得やすい1年です。試験の合格発表や辞令の交付など、あらかじめ結果が決まる日を迎える出来事が起こりやすく、その日に向けて気持ちが張り詰める時期を過ごすことになるかもしれません。周囲から『そろそろ一人前だね』と声をかけられる場面が増え、自分でもそれを誇らしく感じる瞬間があるでしょう。同時に、その自信が空回りして、根回しを怠り、思わぬところで足をすくわれることもあるため、周りへの気配りは忘れずにいたいところです。対人面では、自分を大きく見せたい気持ちがつい先走ることもあります。手にした結果を一時の高揚で終わらせず、次の年へつなげる視点を持つと、冠帯の1年はより確かな意味を持つ年になります。"),
            StageEntry("建禄", "建禄がめぐるこの1年は、日々のコツコツとした仕事ぶりが、静かに評価に結びついていく1年です。特別なきっかけがなくても、任された持ち場を淡々とこなし続けたことが、周囲からの信頼として着実に積み上がっていくでしょう。人に頼るより自分の腕でやり遂げたいという気持ちが強く働き、副業や資格取得など、自分の力で立つための準備に自然と手が伸びる年でもあります。安定志向が強い分、大きな冒険にはやや慎重になりがちですが、それは弱さではなく、堅実さという名の強みです。周囲からは『あの人なら任せて大丈夫』と思われる場面が、この年は特に増えていくでしょう。飾らない実直な働きぶりこそが、この年いちばんの武器になります。地道な積み重ねを信じて日々を過ごすと、建禄の1年は、実力への確かな手応えを実感できる年になります。"),
            StageEntry("帝旺", "帝旺がめぐるこの1年は、これまでのどの年よりも勢いに乗って動ける、勝負の1年です。温めてきた計画をついに実行に移す決断を下す、大きな契約や交渉を自ら先頭に立ってまとめ上げるなど、人生の節目と呼べる出来事がこの年に集中して起こることもあるでしょう。周囲を巻き込みながら物事を動かすリーダーシップが、この年は特に際立って発揮されやすくなります。力が強く出る分、勢い任せで周囲を置き去りにすると、後になって独走しすぎたと反省する場面も出てくるかもしれません。仲間の意見にも耳を傾けながら進めると、成果はさらに大きく育ちます。この年に見せた本気は、周囲の記憶にも長く残るでしょう。自分の強さを周囲のためにも使う意識を持つと、帝旺の1年は、この先の人生を通じて語れるほど実り多い年になります。"),
            StageEntry("衰", "衰がめぐるこの1年は、勢いよく前へ出るより、足元を丁寧に見直す落ち着いた1年です。新しい挑戦より、既にある役割を安定してこなす場面で力を発揮しやすく、急いで結果を求めるより、じっくり構えるほうが信頼を積み重ねられます。表立った動きが少ないため、評価が遅れて感じられることもありますが、それは力の衰えではなく、次の飛躍に向けた蓄えの時期です。この年に整理した経験や人間関係は、後になって思わぬ形で役立つことがあります。周囲が慌ただしく動く中でも、自分のペースを崩さない落ち着きが、この年は特に頼りにされるでしょう。無理に流行や周囲の速さに合わせる必要はありません。焦らず自分のペースを守る姿勢を持つと、衰の1年は、内面の強さをより確かなものにできる年になります。"),
            StageEntry("病", "病がめぐるこの1年は、周囲の気持ちの動きに、いつも以上に敏感になりやすい1年です。友人や家族、同僚の相談ごとを受け止める役回りが増え、細やかな気配りがこの年は特に評価されやすいでしょう。感受性が高まる分、自分自身も周囲の空気に影響されやすく、気づかないうちに疲れをためてしまうこともあります。誰かの力になれたという実感が、この年の何よりの励みになる場面も多いはずです。人の弱さに寄り添えるからこそ、自分の弱さにも正直になれる年でもあります。無理を重ねず、こまめに休息を取り入れることが、この1年を穏やかに過ごす鍵になります。人を支える優しさを大切にしながらも、自分をいたわる時間を意識的に確保すると、病の1年は、思いやりの深さを実感できる、心に残る年になります。"),
            StageEntry("死", "死がめぐるこの1年は、一つの物事に深く向き合うことで、確かな手応えを得やすい1年です。あれこれ手を広げるより、一つの分野を掘り下げることで力が磨かれやすく、専門職や研究、技術の習得といった取り組みで成果を感じやすいでしょう。表立って目立つことよりも、静かに実力を積み上げることに向いている年です。地味で目立たない作業をこつこつ続けたことが、この年の終わりになって思いがけない評価として返ってくることもあるでしょう。派手な成果より、確かな手応えを重んじたい年でもあります。周囲との交流がやや控えめになりやすい分、意識して人との接点を保つと、孤立感を和らげられます。一つのことを究める集中力を大切にしながら過ごすと、死の1年は、専門性を静かに底上げする充実した年になります。"),
            StageEntry("墓", "墓がめぐるこの1年は、これまで積み上げてきたものを、静かに整理し直したくなる1年です。新しく何かを始めるより、記録・管理・資産の見直しなど、蓄えたものを守り育てる取り組みに自然と気持ちが向かうでしょう。人から預かった役割やものを大切に扱い、責任感を持って引き継いでいく場面も増えていきます。古い書類や道具、思い出の品を片付けているうちに、すっかり忘れていた大切なものにふと気づく、というような出来事もこの年は起こりやすいでしょう。片付けを通じて心まで整理される感覚を味わう方も多いはずです。目立った動きは少なく感じられるかもしれませんが、その分だけ土台がしっかり固まっていく1年です。整理と継承を意識した過ごし方をすると、墓の1年は、次の段階へつながる確かな蓄えを築ける年になります。"),
            StageEntry("絶", "絶がめぐるこの1年は、それまで想像もしていなかった分野に、思いがけず足を踏み入れやすい1年です。まったく畑違いの仕事の話が舞い込んだり、縁のなかった土地や人との関わりが急に始まったりと、これまでの延長線上にない出来事が起こりやすいでしょう。既存の枠にとらわれない発想が活き、周囲が驚くような新しい試みに挑戦する場面も増えるかもしれません。ゼロから何かを立ち上げていく手ごたえを感じられる反面、拠り所となる基盤がまだ見えず、宙ぶらりんな心細さを味わう瞬間もあるでしょう。急いで白黒つけようとせず、まずは小さく試してみる気持ちで臨むと、この1年をずっと軽やかに過ごせます。目の前の可能性を選り好みせず受け止める柔らかさを持つと、絶の1年は、これから先の人生を左右するほどの、大切な芽吹きの起点になっていきます。"),
            StageEntry("胎", "胎がめぐるこの1年は、水面下でじっくりと構想や力を温める、静かな1年です。目に見える成果よりも、準備段階の取り組みにこの年の力を注ぐと、後の実りにつながりやすいでしょう。周囲からは動きが少なく見えるかもしれませんが、内側では確実に、着実に力が育っています。まだ誰にも話していない小さな計画を、心の中でひっそりと静かに育て始めるのに向いた年でもあります。人に相談する前に、まず自分の中でじっくり考えを温める時間を大切にすると、後になって芯のある確かな決断につながるでしょう。無理に急いで表に出そうとせず、育つべき時間をゆっくりと大切にする姿勢が、この1年を実りあるものにします。焦らず可能性を温める意識を持つと、胎の1年は、次の大きな成長の芽をひそかに育てる大切な年になります。"),
            StageEntry("養", "養がめぐるこの1年は、周囲からの手助けや後押しを、素直に受け取りやすい1年です。無理に一人で抱え込まなくても、協力関係の中で物事が良い方向へ進みやすい流れが整うでしょう。人当たりの柔らかさが、思わぬ引き立てや援助につながることも少なくありません。困った時に誰かがそっと手を差し伸べてくれる、というような温かい出来事に恵まれやすいのも、この年の特徴です。頼ることをこれまで苦手にしていた方も、この年は不思議と自然に人へ助けを求めやすくなるでしょう。守られる心地よさに甘えすぎず、自分からも周囲へ何かを返す姿勢を持つと、関係がより豊かに、そして長く続くものになっていきます。感謝の気持ちを大切にしながら過ごすと、養の1年は、支え合いの縁を大きく育てる温かい年になります。"),
        }.ToDictionary(e => e.Key);
}
