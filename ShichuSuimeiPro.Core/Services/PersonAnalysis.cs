/*
 * Turns an already computed chart into Japanese reading text: one family reading per pillar, a
 * summary of how the five star groups are spread, and health advice drawn from element scores.
 * Each public method is independent and takes its data as arguments. The methods share only the
 * fixed group order and the private switch tables that map a group or element to its wording.
 * Unknown keys fall through to a generic phrase rather than throwing.
 */
using FortuneKit.Domain;
using ShichuSuimeiPro.Core.Domain;

namespace ShichuSuimeiPro.Core.Services;

/// <summary>干支情報リッチ化の解釈生成。既存計算は変更しない。</summary>
public static class PersonAnalysis
{
    /// <summary>
    /// Fixes which five groups appear in the balance and in what order. Keys in groupCounts that
    /// are not listed here are ignored.
    /// </summary>
    private static readonly string[] GroupOrder = ["比劫", "印", "食傷", "財", "官殺"];

    /// <summary>六親：顕在星（天干）と蔵干本気を四柱の「六親の宮」に分配。</summary>
    public static RokushinResult BuildRokushin(string dayStem, Gender gender,
        PillarDetail? year, PillarDetail? month, PillarDetail? day, PillarDetail? hour)
    {
        var entries = new List<RokushinEntry>();
        // Null pillars are dropped here so that SpouseStarPresent only scans the pillars that
        // exist.
        var detailsList = new[] { year, month, day, hour }.Where(p => p is not null).Cast<PillarDetail>().ToArray();
        // Only the day pillar reads its selected hidden stem; the others read the visible stem.
        // The displayed star uses StemTenGod when present and falls back to HiddenStemTenGod. The
        // group passed to the reading is recomputed from the day stem and the chosen stem.
        void Add(PillarDetail? pillar, string relative, bool useHidden)
        {
            if (pillar is null) return;
            var stem = useHidden ? pillar.SelectedHiddenStem : pillar.Pillar.Stem;
            var group = Sexagenary.TenGodGroup(Sexagenary.TenGod(dayStem, stem));
            var star = useHidden ? pillar.HiddenStemTenGod : (pillar.StemTenGod ?? pillar.HiddenStemTenGod);
            entries.Add(new RokushinEntry(relative, pillar.Position + (useHidden ? "（蔵干）" : ""), star, RelationReading(relative, group)));
        }

        // Entries follow year, month, day, hour order. A missing pillar simply leaves its row out.
        Add(year, "祖先・親・幼少期", false);
        Add(month, "父母・兄弟・社会", false);
        Add(day, "配偶者", true);
        Add(hour, "子供・部下・晩年", false);

        // Only Gender.Female selects 正官; every other value selects 正財.
        var spouseStar = gender == Gender.Female ? "正官（夫星）" : "正財（妻星）";
        var target = gender == Gender.Female ? "正官" : "正財";
        var spouseStarPresent = SpouseStarPresent(dayStem, detailsList, target);
        var spouseNote = $"日支は配偶者の宮で、ここに巡る星から伴侶との縁の質を読みます。{(gender == Gender.Female ? "女性" : "男性")}にとっての配偶者星は{spouseStar}です。" +
            (spouseStarPresent ? $"命式に{spouseStar}が現れており、結婚・パートナーへの関心や縁が表に出やすいタイプです。" : $"命式の表に{spouseStar}は目立たず、日支（配偶者宮）の星を中心に伴侶との関係を読みます。") +
            "六親は『相手の良し悪し』ではなく、その縁にどんな顔で向き合うかを示します。";

        return new RokushinResult(entries, spouseStar, spouseStarPresent, spouseNote);
    }

    /// <summary>天干（日柱を除く）と蔵干本気に目的の星があるか。</summary>
    private static bool SpouseStarPresent(string dayStem, IReadOnlyList<PillarDetail> details, string target)
    {
        foreach (var d in details)
        {
            // The day pillar's own stem is the day stem, so it is skipped. Its branch is still
            // checked on the next line.
            if (d.Position != "日柱" && Sexagenary.TenGod(dayStem, d.Pillar.Stem) == target) return true;
            // Every pillar's branch counts through its main hidden stem only, so any one match
            // returns true at once.
            if (Sexagenary.TenGod(dayStem, Sexagenary.MainHiddenStem(d.Pillar.Branch)) == target) return true;
        }
        return false;
    }

    private static string RelationReading(string relative, string group)
    {
        var role = group switch
        {
            "比劫" => "対等・協力と競争（張り合いつつ支え合う）",
            "印" => "庇護・援助・受け継ぎ（支えられ、学ぶ）",
            "食傷" => "世話・表現・与える（手をかけ、楽しませる）",
            "財" => "現実・管理・所有（支え、コントロールしやすい）",
            "官殺" => "規律・責任・立てる（律し、立場を重んじる）",
            _ => "関わり"
        };
        return $"{relative}との縁は「{role}」の傾向。{RelativeAdvice(relative, group)}";
    }

    /// <summary>
    /// Only the spouse reading changes with the group: 官殺 and 財 give the stable, practical advice,
    /// and every other group gives the equal-partner advice.
    /// </summary>
    private static string RelativeAdvice(string relative, string group) => relative switch
    {
        "祖先・親・幼少期" => "家系や目上から受け取るものを土台に、自分の代で形にしていくと運が伸びます。",
        "父母・兄弟・社会" => "身近な人間関係の距離感がそのまま社会での立ち回りに表れます。",
        "配偶者" => (group == "官殺" || group == "財") ? "互いの立場を尊重し、現実的な約束を共有できる相手と安定します。" : "対等に楽しめる相手・支え合える相手と長続きします。",
        "子供・部下・晩年" => "後進や目下への接し方が、晩年の充実度につながります。",
        _ => "相手の立場に応じた距離感を意識すると、縁が活きます。"
    };

    /// <summary>通変星の系統バランス。</summary>
    public static TenGodBalance BuildTenGodBalance(IReadOnlyDictionary<string, int> groupCounts)
    {
        // A group absent from groupCounts gets 0 through GetValueOrDefault, so there are always
        // exactly five rows.
        var rows = GroupOrder.Select(g => new TenGodBalanceRow(g, groupCounts.GetValueOrDefault(g), GroupTrait(g))).ToList();
        var max = rows.Max(r => r.Count);
        // All groups tied at the highest count are strengths. With 比劫2, 印2 and the rest 0,
        // strengths are 比劫・印 and missing are 食傷・財・官殺. If every count is 0, strengths is empty and
        // all five are missing.
        var strengths = max > 0 ? rows.Where(r => r.Count == max).Select(r => r.Group).ToList() : [];
        var missing = rows.Where(r => r.Count == 0).Select(r => r.Group).ToList();

        // The strongest-group sentence appears only when strengths is non-empty. The balanced-type
        // sentence replaces the missing-group sentence only when no group has 0.
        var summary =
            $"通変星の現れ方は {string.Join("・", rows.Select(r => $"{r.Group}{r.Count}"))}。" +
            (strengths.Count > 0 ? $"最も強いのは{string.Join("・", strengths)}で、これが行動の主軸になります（{string.Join("／", strengths.Select(GroupShortTrait))}）。" : "") +
            (missing.Count > 0 ? $"{string.Join("・", missing)}は命式に現れず、その分野は意識して補うか、得意な人に任せると楽になります。" : "五つの性質がまんべんなく揃い、場面に応じて顔を使い分けられるバランス型です。");

        return new TenGodBalance(rows, strengths, missing, summary);
    }

    private static string GroupTrait(string group) => group switch
    {
        "比劫" => "自我・独立・仲間意識。負けん気と行動力",
        "印" => "学び・受容・守り。知性と保守的な安定感",
        "食傷" => "表現・才能・発信。多才で楽しませる力",
        "財" => "現実・金銭・実行。地に足のついた経済感覚",
        "官殺" => "規律・責任・地位。真面目さと組織への適応力",
        _ => group
    };

    private static string GroupShortTrait(string group) => group switch
    {
        "比劫" => "独立心",
        "印" => "知性",
        "食傷" => "表現力",
        "財" => "現実力",
        "官殺" => "責任感",
        _ => group
    };

    /// <summary>体質・養生：五行が最も弱い性質は疲れやすく、最も強い性質は過剰になりやすい部位を目安として示す。</summary>
    public static HealthBalance BuildHealth(IReadOnlyDictionary<string, double> elementScores)
    {
        // Sorted by ascending score, so the first entry is the weakest and the last is the
        // strongest. Ties keep the dictionary's order, because OrderBy is stable. An empty
        // dictionary makes First throw, and a single entry makes weak and strong the same element.
        var ordered = elementScores.OrderBy(kv => kv.Value).ToList();
        var weak = ordered.First().Key;
        var strong = ordered.Last().Key;
        var summary =
            $"五行で最も不足するのは{weak}の気（{FiveElementLore.Organ(weak)}）で、疲れが出やすい部位です。" +
            $"逆に最も強いのは{strong}の気（{FiveElementLore.Organ(strong)}）で、過剰になると負担がかかりやすい部位です。" +
            $"{Care(weak)}——これを養生の軸にすると心身のバランスが取りやすくなります。" +
            "（体質の目安であり医療診断ではありません。不調は早めに医療機関へご相談ください。）";
        // The care advice is based only on the weakest element. The strongest element contributes
        // just its organ name.
        return new HealthBalance(weak, FiveElementLore.Organ(weak), strong, FiveElementLore.Organ(strong), Care(weak), summary);
    }

    private static string Care(string weakElement) => weakElement switch
    {
        "木" => "目と筋を休め、深呼吸とストレッチでこわばりをほぐす。怒りをため込まない",
        "火" => "睡眠リズムを一定にし、のぼせ・興奮を冷ます。心臓・血圧の数値を定期確認",
        "土" => "冷たい物・食べ過ぎを控え、よく噛む。考えすぎを手放す習慣を持つ",
        "金" => "乾燥・冷気を避け、潤いと十分な呼吸を。皮膚と喉のケアを意識",
        "水" => "体を冷やさず、塩分・水分を適度に。腰と足元を温め、十分に休む",
        _ => "睡眠と季節の養生を整える"
    };
}
