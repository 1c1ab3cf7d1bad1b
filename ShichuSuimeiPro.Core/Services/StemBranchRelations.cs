/*
 * Detects the traditional relations between heavenly stems and earthly branches of pillars, using
 * fixed lookup tables of pairs and groups. Detect checks a whole chart: stem pairs, then branch
 * pairs, then three-branch groups. DetectBetween compares two day pillars, and DetectAgainst
 * compares one target pillar with each natal pillar. All of them share AddPairRelation for branch
 * checks and append RelationHit items to one list in call order. Pair tables are matched in either
 * order, so each pair is stored only once.
 */
using ShichuSuimeiPro.Core.Domain;

namespace ShichuSuimeiPro.Core.Services;

/// <summary>干合・支合・冲・刑・害・破・三合・方合の検出。</summary>
public static class StemBranchRelations
{
    /// <summary>
    /// Element is the transformed element that is written into the hit's note.
    /// </summary>
    private static readonly (string A, string B, string Element)[] StemCombinations =
    [
        ("甲", "己", "土"), ("乙", "庚", "金"), ("丙", "辛", "水"), ("丁", "壬", "木"), ("戊", "癸", "火"),
    ];

    private static readonly (string A, string B, string Element)[] BranchCombinations =
    [
        ("子", "丑", "土"), ("寅", "亥", "木"), ("卯", "戌", "火"), ("辰", "酉", "金"), ("巳", "申", "水"), ("午", "未", "火"),
    ];

    // 三合局
    private static readonly (string[] Branches, string Center, string Element)[] Trines =
    [
        (["申", "子", "辰"], "子", "水"), (["寅", "午", "戌"], "午", "火"), (["巳", "酉", "丑"], "酉", "金"), (["亥", "卯", "未"], "卯", "木"),
    ];

    // 方合局
    private static readonly (string[] Branches, string Element, string Direction)[] Directionals =
    [
        (["寅", "卯", "辰"], "木", "東方"), (["巳", "午", "未"], "火", "南方"), (["申", "酉", "戌"], "金", "西方"), (["亥", "子", "丑"], "水", "北方"),
    ];

    private static readonly (string A, string B)[] Clashes = [("子", "午"), ("丑", "未"), ("寅", "申"), ("卯", "酉"), ("辰", "戌"), ("巳", "亥")];
    /// <summary>
    /// Each named group is stored as every pair it contains, so any two of 寅, 巳 and 申 yield 無恩の刑.
    /// </summary>
    private static readonly (string A, string B, string Name)[] Punishments =
    [
        ("寅", "巳", "無恩の刑"), ("巳", "申", "無恩の刑"), ("寅", "申", "無恩の刑"),
        ("丑", "戌", "恃勢の刑"), ("戌", "未", "恃勢の刑"), ("丑", "未", "恃勢の刑"),
        ("子", "卯", "無礼の刑"),
    ];
    /// <summary>
    /// Used only when both branches are identical and no pair punishment matched.
    /// </summary>
    private static readonly string[] SelfPunishments = ["辰", "午", "酉", "亥"];
    private static readonly (string A, string B)[] Harms = [("子", "未"), ("丑", "午"), ("寅", "巳"), ("卯", "辰"), ("申", "亥"), ("酉", "戌")];
    private static readonly (string A, string B)[] Destructions = [("子", "酉"), ("丑", "辰"), ("寅", "亥"), ("卯", "午"), ("巳", "申"), ("戌", "未")];

    /// <summary>命式柱（年月日時）同士の関係を列挙。三合は半会も含める。</summary>
    public static IReadOnlyList<RelationHit> Detect(IReadOnlyList<(string Label, string Stem, string Branch)> pillars)
    {
        // Hits come out in this order: stem combinations, then pairwise branch relations, then
        // complete groups.
        var hits = new List<RelationHit>();
        DetectStemPairs(pillars, hits);
        DetectBranchPairs(pillars, hits);
        DetectGroups(pillars, hits);
        return hits;
    }

    /// <summary>日柱（day1）と日柱（day2）の2柱だけの関係。伏吟はここでは付与しない。</summary>
    public static IReadOnlyList<RelationHit> DetectBetween((string Stem, string Branch) day1, (string Stem, string Branch) day2)
    {
        var hits = new List<RelationHit>();
        // FirstOrDefault returns a default tuple whose A is null when nothing matches, so the null
        // check below means "no combination".
        var stemC = StemCombinations.FirstOrDefault(x => (x.A == day1.Stem && x.B == day2.Stem) || (x.B == day1.Stem && x.A == day2.Stem));
        if (stemC.A is not null)
        {
            hits.Add(new RelationHit("干合", "日干干合", $"{day1.Stem}+{day2.Stem}",
                $"化気: {stemC.Element}。強い結び付きの相。"));
        }
        else
        {
            // 合っていない場合でも、日干同士の五行関係は情報として意味がある
            var element1 = Sexagenary.StemElement(day1.Stem);
            var element2 = Sexagenary.StemElement(day2.Stem);
            // Exactly one stem hit is always produced: either 干合 or this element note.
            hits.Add(new RelationHit("五行", "日干関係", $"{day1.Stem}×{day2.Stem}",
                ElementRelationNote(element1, element2)));
        }
        // The fixed label "日支" takes the place of a pillar pair label for the branch hits.
        AddPairRelation(hits, "日支", day1.Branch, day2.Branch);
        return hits;
    }

    /// <summary>対象干支1組が命式の各柱と起こす関係。伏吟（同じ干支）は他の関係より優先する。</summary>
    /// <param name="label">比較対象（例: 流年）のラベル</param>
    public static IReadOnlyList<RelationHit> DetectAgainst(
        IReadOnlyList<(string Label, string Stem, string Branch)> natal,
        string label,
        string targetStem,
        string targetBranch)
    {
        var hits = new List<RelationHit>();
        foreach (var (natalLabel, stem, branch) in natal)
        {
            // A target labelled 流年 and a natal label X give "流年×X".
            var members = $"{label}×{natalLabel}";
            if (stem == targetStem && branch == targetBranch)
            {
                hits.Add(new RelationHit("伏吟", $"{stem}{branch}伏吟", members, "命式と同じ干支が重なる。停滞・繰り返し・内向きのテーマ"));
                // An identical pillar yields only 伏吟; continue skips the stem, 天剋地冲 and branch
                // checks for that pillar.
                continue;
            }
            var stemC = StemCombinations.FirstOrDefault(x => (x.A == stem && x.B == targetStem) || (x.B == stem && x.A == targetStem));
            if (stemC.A is not null)
            {
                hits.Add(new RelationHit("干合", $"{stemC.A}{stemC.B}干合", members, $"化気: {stemC.Element}。結び付き・縁の強まり"));
            }
            // 干が剋し合い、かつ支が冲するときは天剋地冲
            if (IsStemSevenKill(stem, targetStem) && IsClash(branch, targetBranch))
            {
                hits.Add(new RelationHit("天剋地冲", $"{stem}{branch}×{targetStem}{targetBranch}",
                    members, "干が相剋・支が冲する反吟。最も強い変動・刷新の節目"));
            }
            // Branch relations are still added after a 干合 or 天剋地冲 hit, so one pillar can produce
            // several entries.
            AddPairRelation(hits, members, branch, targetBranch);
        }
        return hits;
    }

    /// <summary>陰陽が同じで五行が剋し合う干同士か（七殺）。</summary>
    public static bool IsStemSevenKill(string a, string b)
    {
        var ap = Sexagenary.IsYangStem(a);
        var bp = Sexagenary.IsYangStem(b);
        // Stems of opposite polarity are never a seven-kill, whatever their elements.
        if (ap != bp)
        {
            return false;
        }
        var ae = Sexagenary.StemElement(a);
        var be = Sexagenary.StemElement(b);
        // This is true when one element lies two steps ahead of the other in the element cycle, in
        // either direction.
        return ae != be && (Overcomes(ae, be) || Overcomes(be, ae));
    }

    private static bool IsClash(string a, string b)
        => Clashes.Any(x => (x.A == a && x.B == b) || (x.B == a && x.A == b));

    /// <summary>日干同士の五行関係を表す短い説明。</summary>
    public static string ElementRelationNote(string e1, string e2)
    {
        if (e1 == e2)
        {
            return "比和（同質で共感しやすい）";
        }
        if (Generates(e1, e2))
        {
            return $"{e1}生{e2}（与える側になりやすい）";
        }
        if (Generates(e2, e1))
        {
            return $"{e2}生{e1}（支えられる側になりやすい）";
        }
        if (Overcomes(e1, e2))
        {
            return $"{e1}剋{e2}（主導しやすいが摩擦に注意）";
        }
        // In a five-step cycle, e2 is 1 to 4 steps ahead of e1. A step of 1 means e1 generates e2,
        // 4 means e2 generates e1, 2 means e1 overcomes e2, and 3 means e2 overcomes e1. This
        // fallthrough is therefore the step-3 case.
        return $"{e2}剋{e1}（影響を受けやすい配置）";
    }

    /// <summary>相生。<paramref name="from"/>が<paramref name="to"/>を生む。</summary>
    public static bool Generates(string from, string to)
    {
        var i = Array.IndexOf(Sexagenary.Elements, from);
        // The element one index ahead is the generated one, wrapping at the end: i = 4 gives (4 +
        // 1) % 5 = 0.
        return Sexagenary.Elements[(i + 1) % 5] == to;
    }

    /// <summary>剋。<paramref name="from"/>が<paramref name="to"/>を剋す。</summary>
    public static bool Overcomes(string from, string to)
    {
        var i = Array.IndexOf(Sexagenary.Elements, from);
        // Overcoming skips one element: i = 3 gives (3 + 2) % 5 = 0.
        return Sexagenary.Elements[(i + 2) % 5] == to;
    }

    private static void DetectStemPairs(IReadOnlyList<(string Label, string Stem, string Branch)> pillars, List<RelationHit> hits)
    {
        // Starting j at i + 1 visits each unordered pair once, so four pillars give six pairs.
        for (var i = 0; i < pillars.Count; i++)
        for (var j = i + 1; j < pillars.Count; j++)
        {
            var c = StemCombinations.FirstOrDefault(x => (x.A == pillars[i].Stem && x.B == pillars[j].Stem) || (x.B == pillars[i].Stem && x.A == pillars[j].Stem));
            if (c.A is null)
            {
                continue;
            }
            // Unlike the other paths, this note carries only the transformed element.
            hits.Add(new RelationHit("干合", $"{c.A}{c.B}干合", $"{pillars[i].Label}×{pillars[j].Label}", $"化気: {c.Element}"));
        }
    }

    private static void DetectBranchPairs(IReadOnlyList<(string Label, string Stem, string Branch)> pillars, List<RelationHit> hits)
    {
        for (var i = 0; i < pillars.Count; i++)
        for (var j = i + 1; j < pillars.Count; j++)
        {
            var members = $"{pillars[i].Label}×{pillars[j].Label}";
            AddPairRelation(hits, members, pillars[i].Branch, pillars[j].Branch);
        }
    }

    /// <summary>
    /// Each category is tested on its own, so one pair can add several hits. For example, 丑 and 未
    /// give both 冲 and 刑, and 巳 and 申 give 支合, 刑 and 破.
    /// </summary>
    private static void AddPairRelation(List<RelationHit> hits, string members, string b1, string b2)
    {
        var combination = BranchCombinations.FirstOrDefault(x => (x.A == b1 && x.B == b2) || (x.B == b1 && x.A == b2));
        if (combination.A is not null)
        {
            hits.Add(new RelationHit("支合", $"{combination.A}{combination.B}支合", members, $"化気: {combination.Element}"));
        }
        if (Clashes.Any(x => (x.A == b1 && x.B == b2) || (x.B == b1 && x.A == b2)))
        {
            // The name uses b1 and b2 in call order, whereas 支合 names follow table order.
            hits.Add(new RelationHit("冲", $"{b1}{b2}冲", members, "対立・変動の作用"));
        }
        var punishment = Punishments.FirstOrDefault(x => (x.A == b1 && x.B == b2) || (x.B == b1 && x.A == b2));
        if (punishment.A is not null)
        {
            hits.Add(new RelationHit("刑", $"{b1}{b2}刑", members, punishment.Name));
        }
        else if (b1 == b2 && SelfPunishments.Contains(b1))
        {
            hits.Add(new RelationHit("刑", $"{b1}{b1}自刑", members, "自刑"));
        }
        if (Harms.Any(x => (x.A == b1 && x.B == b2) || (x.B == b1 && x.A == b2)))
        {
            hits.Add(new RelationHit("害", $"{b1}{b2}害", members, "支合を妨げる作用"));
        }
        if (Destructions.Any(x => (x.A == b1 && x.B == b2) || (x.B == b1 && x.A == b2)))
        {
            hits.Add(new RelationHit("破", $"{b1}{b2}破", members, "形を崩す作用"));
        }
        foreach (var t in Trines)
        {
            // A half harmony needs two distinct members of one trine, one of them the center. 申
            // with 子 counts, but 申 with 辰 does not. Each branch belongs to one trine only, so at
            // most one hit is added.
            if (b1 != b2 && t.Branches.Contains(b1) && t.Branches.Contains(b2) && (b1 == t.Center || b2 == t.Center))
            {
                hits.Add(new RelationHit("三合", $"{b1}{b2}半会", members, $"{t.Element}の半会"));
            }
        }
    }

    /// <summary>三合局・方合局が、命式全体（年月日時）で成立しているかを検出する。</summary>
    public static void DetectGroups(
        IReadOnlyList<(string Label, string Stem, string Branch)> pillars, List<RelationHit> hits)
    {
        // The set ignores duplicate branches and pillar order, so a group counts whenever all its
        // members appear anywhere in the chart.
        var branches = pillars.Select(p => p.Branch).ToHashSet(StringComparer.Ordinal);
        foreach (var t in Trines)
        {
            if (t.Branches.All(branches.Contains))
            {
                // A full trine is reported in addition to any 半会 pair hits for the same branches.
                hits.Add(new RelationHit("三合", string.Concat(t.Branches) + "三合会局", "命式全体", $"{t.Element}局が成立"));
            }
        }
        foreach (var d in Directionals)
        {
            if (d.Branches.All(branches.Contains))
            {
                hits.Add(new RelationHit("方合", string.Concat(d.Branches) + "方合", "命式全体", $"{d.Direction}{d.Element}気が強まる"));
            }
        }
    }
}
