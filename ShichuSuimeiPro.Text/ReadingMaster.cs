/*
 * Supplies the fixed Japanese passages that readings and cards are built from, as read-only
 * dictionaries keyed by day stem, element, ten-god group, twelve-stage name, strength class,
 * pillar name, star name or chat theme. Indexing one with a key outside its set throws
 * KeyNotFoundException. Only TenGodAtPalaceText guards its lookup, joining group and pillar with a
 * vertical bar, as in 財|月柱, to form a TenGodAtPalace key. ResolveThemeKey maps free chat text onto
 * a ThemeFocus key. Every field is filled once by the static initializer. ElementOrgan alone is
 * computed, through FiveElementLore.Organ for each of the five elements, so an exception there
 * would fail the initializer and leave the whole class unusable.
 */
using ShichuSuimeiPro.Core.Services;

namespace ShichuSuimeiPro.Text;

/// <summary>
/// 鑑定文・SNSカードの本文を命式に合わせて選ぶマスター辞書（外部API不要）。
/// </summary>
public static class ReadingMaster
{
    /// <summary>日主が持つ性格・生き方のキーワードまで含めた解説。</summary>
    public static readonly IReadOnlyDictionary<string, string> DayStemDetail = new Dictionary<string, string>
    {
        ["甲"] = "甲は大樹にたとえられる木の陽で、まっすぐ上へ伸びようとする向上心と、筋を通す実直さを核に持ちます。一度決めた方向へ着実に育てていく粘りがあり、リーダーや先駆けの役割で力を発揮しやすい質です。一方で曲がることが苦手なため、柔軟さや方向転換を意識すると、よりしなやかに目標へ近づけます。",
        ["乙"] = "乙は草花や蔓にたとえられる木の陰で、環境に合わせてしなやかに伸びる順応力と、粘り強さを核に持ちます。表立って争うより、人や状況に寄り添いながら着実に目的へ近づくのが得意です。芯はしっかり持っているため、流されすぎず自分の意志を要所で示すと、持ち味がさらに活きます。",
        ["丙"] = "丙は太陽にたとえられる火の陽で、明るさ・開放性・情熱を核に持ちます。場を照らし人を元気づける存在感があり、注目される場面でこそ輝きます。感情がそのまま表に出やすいので、熱量を持続させる工夫と、冷静さを添えるバランスを意識すると、影響力がより安定します。",
        ["丁"] = "丁は灯火・ろうそくにたとえられる火の陰で、繊細さ・集中力・温かさを核に持ちます。一点を深く照らすように、専門性や細やかな配慮で人の心を照らします。静かな情熱家で、信頼できる場では本領を発揮するため、安心できる環境づくりが力の鍵になります。",
        ["戊"] = "戊は山にたとえられる土の陽で、どっしりとした安定感・包容力・信頼性を核に持ちます。動じない構えで人や物事を受け止め、周囲のよりどころになりやすい質です。腰が重くなりがちな面もあるため、適度な変化や新しい刺激を取り入れると、視野と可能性が広がります。",
        ["己"] = "己は田畑の土にたとえられる土の陰で、柔らかさ・面倒見の良さ・育てる力を核に持ちます。人や物事を地道に育て、実りへ導くことに適性があります。受け止める器が大きい分、抱え込みやすいので、線引きと休息を意識すると、長く力を発揮できます。",
        ["庚"] = "庚は鉱物・刃物にたとえられる金の陽で、決断力・実行力・改革する力を核に持ちます。困難を切り開く推進力があり、白黒をはっきりさせる場面で頼られます。勢いが強い分、当たりが鋭くなりやすいので、緩急と相手への配慮を添えると、信頼の輪が広がります。",
        ["辛"] = "辛は宝石・宝飾にたとえられる金の陰で、繊細な美意識・こだわり・品の良さを核に持ちます。質の高さや細部への感性で価値を生み出します。傷つきやすい繊細さもあるため、自分を磨ける環境と、認めてくれる人との縁を大切にすると輝きが増します。",
        ["壬"] = "壬は大河・海にたとえられる水の陽で、スケール感・行動力・自由さを核に持ちます。変化を恐れず流れを作り、広い世界で動くほど力が出ます。流れが速い分、的を絞ることでエネルギーが結果に結びつきやすくなります。",
        ["癸"] = "癸は雨露・霧にたとえられる水の陰で、細やかさ・知性・気配りを核に持ちます。静かに周囲を潤すように、観察力と思いやりで人を支えます。内に多くを抱えるため、信頼できる相手に言葉にして分かち合うと、心の巡りが整います。"
    };

    /// <summary>五行（木火土金水）の性格描写。</summary>
    public static readonly IReadOnlyDictionary<string, string> ElementCharacter = new Dictionary<string, string>
    {
        ["木"] = "成長・発展・向上心の気。仁（思いやり）を司り、伸びやかさと計画性を表します。",
        ["火"] = "情熱・表現・社交の気。礼（節度ある明るさ）を司り、華やかさと発信力を表します。",
        ["土"] = "安定・信頼・育成の気。信（誠実さ）を司り、現実感覚と包容力を表します。",
        ["金"] = "決断・規律・洗練の気。義（筋目）を司り、行動力と美意識を表します。",
        ["水"] = "知性・柔軟・探究の気。智（知恵）を司り、思考力と適応力を表します。"
    };

    /// <summary>五行と向き不向きの仕事目安。</summary>
    public static readonly IReadOnlyDictionary<string, string> ElementWork = new Dictionary<string, string>
    {
        ["木"] = "企画・教育・出版・植物や環境に関わる分野、組織を育てる役割で力が出ます。",
        ["火"] = "営業・広報・芸能・美容・飲食など、人前に出て発信する分野が向きます。",
        ["土"] = "不動産・建設・農業・公務・管理職など、土台を支え信頼を扱う分野に適性があります。",
        ["金"] = "金融・製造・技術・法務・医療など、精度と決断を要する分野で評価されます。",
        ["水"] = "情報・IT・流通・研究・水商売・接客など、流れと知恵を扱う分野が向きます。"
    };

    /// <summary>五行と金運の傾向。</summary>
    public static readonly IReadOnlyDictionary<string, string> ElementWealth = new Dictionary<string, string>
    {
        ["木"] = "長期で育てる投資・積み立て・学びへの自己投資が実りやすい財運の質です。",
        ["火"] = "人脈や評判が財につながりやすく、表に出る活動への投資が活きます。",
        ["土"] = "堅実な貯蓄・不動産・現物など、形のある資産と相性の良い財運です。",
        ["金"] = "専門性や技術が収入に直結しやすく、計画的な資産管理で安定します。",
        ["水"] = "流動的に動かす財運で、情報と人の流れを読むほど機会が広がります。"
    };

    /// <summary>五行と愛情表現の傾向。</summary>
    public static readonly IReadOnlyDictionary<string, string> ElementLove = new Dictionary<string, string>
    {
        ["木"] = "まっすぐで誠実な愛情表現。共に成長できる相手と長く続きやすい傾向です。",
        ["火"] = "情熱的で表現豊かな愛し方。明るく楽しい関係に幸せを感じやすいでしょう。",
        ["土"] = "安定と安心を重んじる愛情。穏やかで家庭的な関係を築きやすい質です。",
        ["金"] = "一途で品のある愛し方。価値観や美意識の合う相手と深く結ばれやすいでしょう。",
        ["水"] = "柔軟で包み込む愛情。相手に合わせる優しさがあり、心の交流を大切にします。"
    };

    /// <summary>五行と健康の目安（東洋医学の五行臓腑に基づく養生の方向性）。</summary>
    public static readonly IReadOnlyDictionary<string, string> ElementHealthAdvice = new Dictionary<string, string>
    {
        ["木"] = "肝・胆・筋・目に対応。ストレスや過労をためず、伸びやかに過ごすことが養生になります。",
        ["火"] = "心・小腸・血脈・睡眠に対応。興奮しすぎを避け、休息と睡眠の質を整えると安定します。",
        ["土"] = "脾・胃・消化に対応。暴飲暴食を避け、規則正しい食生活が土台を守ります。",
        ["金"] = "肺・大腸・皮膚・呼吸に対応。乾燥と冷えに注意し、呼吸を整える習慣が役立ちます。",
        ["水"] = "腎・膀胱・骨・生殖に対応。冷えと疲労をためず、十分な休息と水分が力を保ちます。"
    };

    /// <summary>五行と家族との関わりの傾向。</summary>
    public static readonly IReadOnlyDictionary<string, string> ElementFamily = new Dictionary<string, string>
    {
        ["木"] = "家族には頼れる支柱として接しやすく、見守りつつ伸ばす関わりが向きます。",
        ["火"] = "家庭を明るくする太陽役。感情を素直に伝えることで温かい場が生まれます。",
        ["土"] = "家族の土台を支える安定役。包み込む安心感が家庭の要になります。",
        ["金"] = "けじめと品を大切にする関わり。約束やルールを通じて信頼を育てます。",
        ["水"] = "家族の気持ちを汲む調整役。柔らかな気配りで関係を円滑にします。"
    };

    /// <summary>十神グループ別の才能の解説。</summary>
    public static readonly IReadOnlyDictionary<string, string> GroupTalent = new Dictionary<string, string>
    {
        ["比劫"] = "自立心・独立心・行動力が才能の核。自分の足で立ち、対等に渡り合う場で力を発揮します。",
        ["食傷"] = "表現力・創造力・発信力が才能の核。生み出し伝えることに長け、人を楽しませる力があります。",
        ["財"] = "現実感覚・経営感覚・人脈づくりが才能の核。価値を生み、回し、形にする力に優れます。",
        ["官殺"] = "責任感・統率力・実行力が才能の核。役割を任されるほど力を発揮し、組織を動かせます。",
        ["印"] = "学習力・探究心・支える力が才能の核。知識や経験を蓄え、人や物事を支えることに長けます。"
    };

    /// <summary>十神グループ別の向いている仕事の方向性。</summary>
    public static readonly IReadOnlyDictionary<string, string> GroupWork = new Dictionary<string, string>
    {
        ["比劫"] = "独立・自営や、裁量の大きい立場で持ち味が活きます。チームでも対等な協働が合います。",
        ["食傷"] = "企画・表現・技術・クリエイティブなど、自分のアイデアを形にする仕事で輝きます。",
        ["財"] = "営業・経営・資産運用・商売など、実利を扱い人と金銭を回す分野で成果を出します。",
        ["官殺"] = "管理職・公務・専門職など、責任ある立場で組織を率いる仕事に適性があります。",
        ["印"] = "教育・研究・専門職・士業など、知識と信頼を軸にした仕事で長く評価されます。"
    };

    /// <summary>十神グループ別の恋愛傾向。</summary>
    public static readonly IReadOnlyDictionary<string, string> GroupLove = new Dictionary<string, string>
    {
        ["比劫"] = "対等で自立した関係を好みます。互いの領分を尊重し合えると長続きします。",
        ["食傷"] = "楽しさと表現を大切にする恋愛。一緒に笑い、感情を分かち合える相手と合います。",
        ["財"] = "現実的で面倒見の良い愛し方（男性は特に縁が動きやすい配置）。相手を支える形が向きます。",
        ["官殺"] = "誠実できちんとした関係を望みます（女性は良縁の星になりやすい配置）。信頼が土台です。",
        ["印"] = "支え合い・包み込む愛情。安心できる相手と穏やかな関係を育てます。"
    };

    /// <summary>十神グループ別の対人関係傾向。</summary>
    public static readonly IReadOnlyDictionary<string, string> GroupSocial = new Dictionary<string, string>
    {
        ["比劫"] = "仲間・同志との横のつながりが力になります。協力と競争のバランスが鍵です。",
        ["食傷"] = "明るさと表現力で人を惹きつけ、場を和ませる役回りで信頼を得ます。",
        ["財"] = "社交的で人脈を広げる力があり、人と機会をつなぐ役で重宝されます。",
        ["官殺"] = "けじめと責任感で信頼を集め、まとめ役・調整役を任されやすいでしょう。",
        ["印"] = "聞き役・支え役として頼られ、誠実さで長い信頼関係を築きます。"
    };

    /// <summary>十神グループと宮の組み合わせに対応する解説（該当なしは空文字）。</summary>
    public static string TenGodAtPalaceText(string group, string palace) =>
        TenGodAtPalace.TryGetValue($"{group}|{palace}", out var t) ? t : "";

    /// <summary>十二運のキーワード。</summary>
    public static readonly IReadOnlyDictionary<string, string> TwelveStage = new Dictionary<string, string>
    {
        ["長生"] = "素直で発展性があり、周囲に育てられて伸びるタイプです。",
        ["沐浴"] = "感受性が強く変化を求めやすい、瑞々しさのある性質です。",
        ["冠帯"] = "自立心と向上心が強く、形を整えて前へ進む力があります。",
        ["建禄"] = "地に足のついた自立タイプで、まじめに積み上げて成果を得ます。",
        ["帝旺"] = "エネルギーが旺盛で、主導権を握って動くと力を発揮します。",
        ["衰"] = "落ち着きと思慮深さがあり、控えめながら芯の強い性質です。",
        ["病"] = "繊細で共感力が高く、人の機微を汲むことに長けています。",
        ["死"] = "一つの道を深く究めるタイプで、専門性が武器になります。",
        ["墓"] = "蓄える・まとめる力があり、研究・管理・継承に向きます。",
        ["絶"] = "発想が独特で、ゼロから始める場面で力を発揮します。",
        ["胎"] = "可能性を内に秘め、ゆっくり育てていくタイプです。",
        ["養"] = "穏やかで人に好かれ、支えられながら育つ性質です。"
    };

    /// <summary>身強身弱の区分に対応する指針。</summary>
    public static readonly IReadOnlyDictionary<string, string> StrengthApproach = new Dictionary<string, string>
    {
        ["極身強"] = "エネルギーが非常に強い命式です。自分で道を切り開く力に恵まれる一方、力が余りやすいため、人のために使う・発散できる場を持つことで運がよく回ります。",
        ["身強"] = "自立心と行動力に恵まれた命式です。裁量と挑戦の場があるほど伸び、出し惜しみせず動くことで成果につながります。",
        ["中和"] = "攻守のバランスが取れた命式です。状況に応じて押し引きを変えられる柔軟さがあり、環境の変化にも適応しやすいでしょう。",
        ["身弱"] = "周囲の力を活かす配置の命式です。信頼できる人・環境を選び、支え合う関係の中でこそ本来の力が発揮されます。",
        ["極身弱"] = "命式の力を周囲に委ねる配置です。無理に独力で抱えず、人の縁・場の力を借りることが、かえって大きな成果と安心を生みます。"
    };

    /// <summary>柱（宮）の意味（年=社会・家系／月=仕事・本人／日=本人・配偶／時=晩年）。</summary>
    public static readonly IReadOnlyDictionary<string, string> Palace = new Dictionary<string, string>
    {
        ["年柱"] = "幼少期・家系・社会との接点・先祖からの縁",
        ["月柱"] = "青年期・仕事・両親・本人の社会的役割（命式の中心）",
        ["日柱"] = "本人そのもの・配偶者・中年期の核",
        ["時柱"] = "晩年期・子・部下・将来の展開"
    };

    /// <summary>十神と宮（年/月/日/時）の交差した解説（通変星の質×宮の意味）。</summary>
    public static readonly IReadOnlyDictionary<string, string> TenGodAtPalace = new Dictionary<string, string>
    {
        ["比劫|年柱"] = "早くから自立心が芽生え、仲間や兄弟との関わりが人生の起点になります。",
        ["比劫|月柱"] = "自分の裁量で進める働き方に向き、独立心が社会的な強みになります。",
        ["比劫|日柱"] = "対等な関係を好み、配偶者とも協力し合う形が合います。",
        ["比劫|時柱"] = "晩年まで現役感を保ち、後進と並んで動くことで力を発揮します。",
        ["食傷|年柱"] = "幼少期から表現力や感受性が豊かで、それが個性の核になります。",
        ["食傷|月柱"] = "企画・表現・技術など、生み出す系統の仕事で持ち味が活きます。",
        ["食傷|日柱"] = "感情表現が豊かで、伝える力がパートナーシップを彩ります。",
        ["食傷|時柱"] = "晩年は創作・教育・趣味など、自分の世界を育てる時間が充実します。",
        ["財|年柱"] = "家や環境の現実感覚を早くから身につけ、堅実さの土台になります。",
        ["財|月柱"] = "営業・経営・資産管理など、実利を扱う分野で成果を出しやすい配置です。",
        ["財|日柱"] = "現実的なやりくりが得意で、家庭運営や配偶者との金銭調整に強みがあります。",
        ["財|時柱"] = "晩年に向けて財を蓄え、子や後進へ受け渡す流れが整いやすい配置です。",
        ["官殺|年柱"] = "規律や責任を早くから意識し、まじめさが評価の起点になります。",
        ["官殺|月柱"] = "組織内での昇進や、責任ある立場での采配に向く配置です。",
        ["官殺|日柱"] = "けじめを大切にし、配偶者・パートナーとの間にも筋を通します。",
        ["官殺|時柱"] = "晩年に役職・名誉・社会的役割が定まりやすい配置です。",
        ["印|年柱"] = "学びや庇護に恵まれた出発点を持ち、知識が人生の支えになります。",
        ["印|月柱"] = "教育・研究・専門職など、知識を軸にした分野で信頼を築けます。",
        ["印|日柱"] = "支え合う関係を好み、配偶者や身近な人からの援助を受けやすい配置です。",
        ["印|時柱"] = "晩年は学び直しや精神性の深まりが、穏やかな充実をもたらします。"
    };

    /// <summary>主要な神殺の意味（盤面表示の補足）。</summary>
    public static readonly IReadOnlyDictionary<string, string> ShinsatsuNote = new Dictionary<string, string>
    {
        ["天乙貴人"] = "最上の吉星。困ったときに思わぬ助けや引き立てに恵まれやすく、人の縁が運を開きます。",
        ["天徳貴人"] = "徳を表す吉星。災いが和らぎやすく、誠実さが守りとなって人生を支えます。",
        ["月徳貴人"] = "徳の吉星。周囲の信頼に守られ、無理のない歩みが幸運を呼びます。",
        ["文昌貴人"] = "学問・文筆の才を支える吉星。学びや表現の分野で力を発揮しやすいでしょう。",
        ["天乙"] = "貴人の助けに恵まれる配置です。",
        ["禄神"] = "自力で生活を築く力の星。地道な努力が確かな実りにつながります。",
        ["羊刃"] = "強い行動力とエネルギーの星。突破力がある一方、過剰になりやすいので緩急が鍵です。",
        ["魁罡"] = "極めて強い気性の星。決断力と統率力に優れ、専門分野で頭角を現しやすいでしょう。",
        ["駅馬"] = "移動・変化・行動の星。旅行・転居・外向きの活動が運を動かします。",
        ["咸池（桃花）"] = "魅力と人気の星。人を惹きつける華があり、対人面で恵まれやすいでしょう。",
        ["華蓋"] = "精神性・芸術性の星。独自の感性や専門性、信仰心の深さを表します。",
        ["金輿"] = "良縁・援助の吉星。人やパートナーに恵まれやすい配置です。",
        ["将星"] = "リーダーの星。中心に立ち、人をまとめる役割で力を発揮します。",
        ["攀鞍"] = "出世・補佐の星。地位の向上や、支える立場での活躍を表します。"
    };

    /// <summary>チャットのテーマから、重視する命式の関係を選ぶ。</summary>
    public static string ResolveThemeKey(string theme)
    {
        // This method and TenGodAtPalaceText both read fields declared further down the class.
        // That works because a static method's first field access is preceded by the type's
        // initializer. A field initializer that read a later field, by contrast, would still see
        // null. The loop returns the first key, in the dictionary's enumeration order, that occurs
        // anywhere in the theme. A theme naming two topics, such as 恋愛と結婚, therefore yields only
        // one of them, and Dictionary's documented contract does not fix which. A null theme
        // throws NullReferenceException on the first Contains call, because ThemeFocus is never
        // empty.
        foreach (var key in ThemeFocus.Keys)
        {
            // Ordinal comparison matches exact UTF-16 code units with no culture or width folding,
            // and only containment is tested, so a key is found anywhere inside longer text. For
            // example, 転職したい contains 転職 and returns it, and 恋愛運 resolves to 恋愛. A topic written
            // another way, such as the kana れんあい, matches no key and falls through to the default
            // below. Because 総合 is also a key, a theme that literally contains 総合 returns here,
            // provided no earlier-enumerated key also appears in it.
            if (theme.Contains(key, StringComparison.Ordinal)) return key;
        }
        // A theme matching no key, including a blank or whitespace-only one, falls back to 総合.
        // That value is itself a ThemeFocus key, so every path through this method returns a key
        // of ThemeFocus. Callers can then index ThemeFocus with the result directly instead of
        // using TryGetValue. Renaming or removing the 総合 entry without changing this literal would
        // break that guarantee, and indexing with the result would throw KeyNotFoundException.
        return "総合";
    }

    /// <summary>テーマ別に重視する命式の関係（チャット応答のよりどころ）。</summary>
    public static readonly IReadOnlyDictionary<string, string[]> ThemeFocus = new Dictionary<string, string[]>
    {
        ["恋愛"] = new[] { "日支（配偶者の宮）と相手との合・冲", "財星・官星の状態", "桃花（咸池）の有無", "現在の大運・年運での縁の動き" },
        ["結婚"] = new[] { "日支の安定度と配偶者像", "用神を補う相手かどうか", "大運での結婚適齢の波", "干合・支合による縁の結びつき" },
        ["仕事"] = new[] { "格局と用神に沿った職分", "官殺・食傷・財のどれが活きるか", "大運での飛躍期", "比劫の有無（独立か協働か）" },
        ["転職"] = new[] { "現在の大運・年運の通変星", "用神を活かせる環境か", "冲・刑による変化のタイミング", "財・官の動き" },
        ["健康"] = new[] { "五行の偏りと対応する臓腑の目安", "用神の五行を補う生活", "過多な五行を抑える養生", "大運での心身の波" },
        ["金運"] = new[] { "財星の強弱と守り", "身強身弱と財を扱う力", "財運が動く年運", "比劫による出費の波" },
        ["総合"] = new[] { "命式の骨格（格局・用神）", "五行バランス", "大運・年運の流れ", "対人・仕事・健康の総合的な調和" }
    };

    /// <summary>五行 → 五臓六腑の対応（東洋医学の五行の基本対応）。</summary>
    public static readonly IReadOnlyDictionary<string, string> ElementOrgan =
        new[] { "木", "火", "土", "金", "水" }.ToDictionary(e => e, FiveElementLore.Organ);

    /// <summary>十神グループに当たる大運の読み（大運アドバイスのよりどころ）。</summary>
    public static readonly IReadOnlyDictionary<string, string> LuckByGroup = new Dictionary<string, string>
    {
        ["比劫"] = "自分の軸を固め直し、足元を強くするのに向く時期です。仲間との協力や独立の準備にも適します。",
        ["食傷"] = "発信・創作・新しい挑戦に追い風が吹く時期です。表現や趣味、子に関する事柄も動きやすいでしょう。",
        ["財"] = "実利と人脈が動く時期で、行動量が成果に直結しやすいでしょう。恋愛・結婚の縁も動きやすい配置です。",
        ["官殺"] = "役割と責任が増える時期で、社会的な評価や立場の向上につながりやすいでしょう。無理のない範囲で受けて立つと吉です。",
        ["印"] = "学び直しと充電に向く時期です。資格・知識・人からの援助が、次の展開への準備として実を結びます。"
    };
}
