/*
 * Pure table lookups and modular arithmetic over the sixty-cycle stems and branches: stems are
 * indexed 0–9, branches 0–11 and elements 0–4, and pillar number n pairs stem (n−1) % 10 with
 * branch (n−1) % 12. Most methods turn a stem or branch string into its index through IndexOf,
 * which throws ArgumentException on unknown text. They then derive a relation with Mod or % and
 * return another table string. The dictionary-backed lookups (combines and hidden stems) throw
 * KeyNotFoundException on unknown keys instead.
 */
using ShichuSuimeiPro.Core.Domain;

namespace ShichuSuimeiPro.Core.Services;

/// <summary>六十干支・五行・十二支・蔵干などの命式計算を行う純粋ロジック。</summary>
public static class Sexagenary
{
    /// <summary>
    /// Yang stems sit at even indices and each element has two consecutive stems, so index / 2 is
    /// the element's position in Elements and index % 2 is the polarity; TenGod and IsYangStem rely
    /// on this layout.
    /// </summary>
    public static readonly string[] Stems = ["甲", "乙", "丙", "丁", "戊", "己", "庚", "辛", "壬", "癸"];
    public static readonly string[] Branches = ["子", "丑", "寅", "卯", "辰", "巳", "午", "未", "申", "酉", "戌", "亥"];
    /// <summary>
    /// Each element generates the next one and controls the one two steps ahead (木 controls 土),
    /// cyclically mod 5; ElementRelation and TenGod depend on this order.
    /// </summary>
    public static readonly string[] Elements = ["木", "火", "土", "金", "水"];

    /// <summary>60干支の納音表（2干支ごとに1要素）。添字は (pillarIndex-1)/2。</summary>
    private static readonly (string Name, string Element)[] NayinTable =
    [
        ("海中金","金"), ("炉中火","火"), ("大林木","木"), ("路傍土","土"), ("剣鋒金","金"),
        ("山頭火","火"), ("澗下水","水"), ("城頭土","土"), ("白鑞金","金"), ("楊柳木","木"),
        ("泉中水","水"), ("屋上土","土"), ("霹靂火","火"), ("松柏木","木"), ("長流水","水"),
        ("沙中金","金"), ("山下火","火"), ("平地木","木"), ("壁上土","土"), ("金箔金","金"),
        ("覆灯火","火"), ("天河水","水"), ("大駅土","土"), ("釵釧金","金"), ("桑柘木","木"),
        ("大渓水","水"), ("沙中土","土"), ("天上火","火"), ("石榴木","木"), ("大海水","水")
    ];

    /// <summary>納音の名前（1-60）</summary>
    public static string NayinName(int pillarIndex) => NayinTable[(pillarIndex - 1) / 2].Name;
    /// <summary>納音の五行（1-60）</summary>
    public static string NayinElement(int pillarIndex) => NayinTable[(pillarIndex - 1) / 2].Element;
    /// <summary>例: 海中金（金）</summary>
    public static string NayinLabel(int pillarIndex)
    {
        // Each nayin covers two consecutive pillars: pillars 1 and 2 map to entry 0, and pillars
        // 59 and 60 map to entry 29.
        var (name, el) = NayinTable[(pillarIndex - 1) / 2];
        return $"{name}（{el}）";
    }

    /// <summary>天干合: 甲己・乙庚・丙辛・丁壬・戊癸 それぞれの組を相互に返す。</summary>
    private static readonly Dictionary<string, string> StemCombinePartner =
        new(StringComparer.Ordinal)
        {
            ["甲"] = "己", ["己"] = "甲", ["乙"] = "庚", ["庚"] = "乙",
            ["丙"] = "辛", ["辛"] = "丙", ["丁"] = "壬", ["壬"] = "丁",
            ["戊"] = "癸", ["癸"] = "戊"
        };

    /// <summary>地支合: 子丑・寅亥・卯戌・辰酉・巳申・午未 それぞれの組を相互に返す。</summary>
    private static readonly Dictionary<string, string> BranchCombinePartner =
        new(StringComparer.Ordinal)
        {
            ["子"] = "丑", ["丑"] = "子", ["寅"] = "亥", ["亥"] = "寅",
            ["卯"] = "戌", ["戌"] = "卯", ["辰"] = "酉", ["酉"] = "辰",
            ["巳"] = "申", ["申"] = "巳", ["午"] = "未", ["未"] = "午"
        };

    /// <summary>
    /// Both pairing tables are symmetric, so applying either method twice returns the input; an
    /// unknown key throws KeyNotFoundException.
    /// </summary>
    public static string StemCombine(string stem)   => StemCombinePartner[stem];
    public static string BranchCombine(string branch) => BranchCombinePartner[branch];

    /// <summary>地支から月番号（寅月=1〜丑月=12）を求める。</summary>
    public static int MonthNumberOfBranch(string branch) => Mod(BranchIndex(branch) - 2, 12) + 1;

    /// <summary>月番号（寅月=1）から月支を求める。</summary>
    public static string BranchFromMonthNumber(int monthNumber) => Branches[Mod(monthNumber + 1, 12)];

    /// <summary>
    /// For every branch the entries run 余気, 中気, 本気 and their days add up to 30. MainHiddenStem
    /// takes the last entry and HiddenStemByDays walks the running day total, so reordering the
    /// entries changes both results.
    /// </summary>
    private static readonly Dictionary<string, HiddenStemEntry[]> HiddenStemTable = new(StringComparer.Ordinal)
    {
        ["子"] = [new HiddenStemEntry("壬", "余気", 10), new HiddenStemEntry("癸", "本気", 20)],
        ["丑"] = [new HiddenStemEntry("癸", "余気", 9), new HiddenStemEntry("辛", "中気", 3), new HiddenStemEntry("己", "本気", 18)],
        ["寅"] = [new HiddenStemEntry("戊", "余気", 7), new HiddenStemEntry("丙", "中気", 7), new HiddenStemEntry("甲", "本気", 16)],
        ["卯"] = [new HiddenStemEntry("甲", "余気", 10), new HiddenStemEntry("乙", "本気", 20)],
        ["辰"] = [new HiddenStemEntry("乙", "余気", 9), new HiddenStemEntry("癸", "中気", 3), new HiddenStemEntry("戊", "本気", 18)],
        ["巳"] = [new HiddenStemEntry("戊", "余気", 7), new HiddenStemEntry("庚", "中気", 7), new HiddenStemEntry("丙", "本気", 16)],
        ["午"] = [new HiddenStemEntry("丙", "余気", 10), new HiddenStemEntry("己", "中気", 9), new HiddenStemEntry("丁", "本気", 11)],
        ["未"] = [new HiddenStemEntry("丁", "余気", 9), new HiddenStemEntry("乙", "中気", 3), new HiddenStemEntry("己", "本気", 18)],
        ["申"] = [new HiddenStemEntry("戊", "余気", 7), new HiddenStemEntry("壬", "中気", 7), new HiddenStemEntry("庚", "本気", 16)],
        ["酉"] = [new HiddenStemEntry("庚", "余気", 10), new HiddenStemEntry("辛", "本気", 20)],
        ["戌"] = [new HiddenStemEntry("辛", "余気", 9), new HiddenStemEntry("丁", "中気", 3), new HiddenStemEntry("戊", "本気", 18)],
        ["亥"] = [new HiddenStemEntry("戊", "余気", 7), new HiddenStemEntry("甲", "中気", 7), new HiddenStemEntry("壬", "本気", 16)],
    };

    /// <summary>
    /// Aligned index-for-index with Stems and Branches respectively.
    /// </summary>
    private static readonly string[] StemElements = ["木", "木", "火", "火", "土", "土", "金", "金", "水", "水"];
    private static readonly string[] BranchElements = ["水", "土", "木", "木", "土", "火", "火", "土", "金", "金", "土", "水"];

    /// <summary>
    /// Example: index 11 gives i = 10, stem 甲 (10 % 10 = 0) and branch 戌 (10 % 12 = 10), so the
    /// pillar is 甲戌.
    /// </summary>
    public static Pillar PillarFromIndex(int index)
    {
        if (index is < 1 or > 60) throw new ArgumentOutOfRangeException(nameof(index), "Sexagenary index must be 1..60.");
        var i = index - 1;
        return new Pillar(index, Stems[i % 10], Branches[i % 12]);
    }

    /// <summary>
    /// Searches the 60 positions for the one that matches both residues. Because 10 and 12 are both
    /// even, only stems and branches of equal index parity ever match, so a pair such as 甲丑 reaches
    /// the throw.
    /// </summary>
    public static int PillarIndex(string stem, string branch)
    {
        var stemIndex = StemIndex(stem);
        var branchIndex = BranchIndex(branch);
        for (var i = 0; i < 60; i++)
        {
            if (i % 10 == stemIndex && i % 12 == branchIndex) return i + 1;
        }
        throw new ArgumentException($"Invalid pillar combination: {stem}{branch}");
    }

    public static int StemIndex(string stem) => IndexOf(Stems, stem);
    public static int BranchIndex(string branch) => IndexOf(Branches, branch);
    public static string StemElement(string stem) => StemElements[StemIndex(stem)];
    public static string BranchElement(string branch) => BranchElements[BranchIndex(branch)];
    public static bool IsYangStem(string stem) => StemIndex(stem) % 2 == 0;

    public static string StemPolarity(string stem) => IsYangStem(stem) ? "陽" : "陰";

    /// <summary>
    /// Checked in order: same element, from generates to, to generates from, and from controls to;
    /// whatever remains is to controlling from. Example: 木→金 is indices 0 and 3, none of the checks
    /// hit, so the result is 相剋・剋される. Two identical unknown strings return 比和 before IndexOf can
    /// throw.
    /// </summary>
    public static string ElementRelation(string fromElement, string toElement)
    {
        if (fromElement == toElement) return "比和";
        var from = IndexOf(Elements, fromElement);
        var to = IndexOf(Elements, toElement);
        if ((from + 1) % 5 == to) return "相生・生じる";
        if ((to + 1) % 5 == from) return "相生・生じられる";
        if ((from + 2) % 5 == to) return "相剋・剋す";
        return "相剋・剋される";
    }

    /// <summary>年干から該当月の月干を求める（五虎遁元）。monthNumberは1〜12（寅月=1）。</summary>
    public static string MonthStem(string yearStem, int monthNumber)
    {
        if (monthNumber is < 1 or > 12) throw new ArgumentOutOfRangeException(nameof(monthNumber));
        // Stems five apart share the same starting stem, hence the % 5. Example: 甲 (0) starts at
        // 2, so month 1 (寅) is 丙; 乙 and 庚 both start at 4 (戊).
        var start = (StemIndex(yearStem) % 5) * 2 + 2;
        return Stems[(start + monthNumber - 1) % 10];
    }

    /// <summary>日干と時支から時干を求める。branchIndex は子=0、丑=1、...。</summary>
    public static string HourStem(string dayStem, int branchIndex)
    {
        // Example: day stem 乙 (1) gives start 2, so the 子 hour (0) is 丙 and the 丑 hour (1) is 丁.
        var start = (StemIndex(dayStem) % 5) * 2;
        return Stems[(start + branchIndex) % 10];
    }

    public static IReadOnlyList<HiddenStemEntry> HiddenStems(string branch) => HiddenStemTable[branch];

    public static string MainHiddenStem(string branch) => HiddenStemTable[branch][^1].Stem;

    /// <summary>
    /// Returns the first entry whose running day total exceeds daysAfterSetsu. Example for 寅: days
    /// 0–6 give 戊, 7–13 give 丙 and 14–29 give 甲. Values of 30 or more fall through to the last
    /// entry, and negative values give the first.
    /// </summary>
    public static string HiddenStemByDays(string branch, int daysAfterSetsu)
    {
        var entries = HiddenStemTable[branch];
        var total = 0;
        foreach (var entry in entries)
        {
            total += entry.Days;
            if (daysAfterSetsu < total) return entry.Stem;
        }
        return entries[^1].Stem;
    }

    /// <summary>
    /// Element is stem index / 2 and polarity is stem index % 2. Example: day 甲 (element 0) against
    /// 庚 (element 3): (3 + 2) % 5 == 0, so the target controls the day stem, and with both yang the
    /// result is 偏官.
    /// </summary>
    public static string TenGod(string dayStem, string targetStem)
    {
        var dayIndex = StemIndex(dayStem);
        var targetIndex = StemIndex(targetStem);
        var dayElement = dayIndex / 2;
        var targetElement = targetIndex / 2;
        var sameYinYang = dayIndex % 2 == targetIndex % 2;

        if (dayElement == targetElement) return sameYinYang ? "比肩" : "劫財";
        if ((dayElement + 1) % 5 == targetElement) return sameYinYang ? "食神" : "傷官";
        if ((dayElement + 2) % 5 == targetElement) return sameYinYang ? "偏財" : "正財";
        if ((targetElement + 2) % 5 == dayElement) return sameYinYang ? "偏官" : "正官";
        if ((targetElement + 1) % 5 == dayElement) return sameYinYang ? "偏印" : "印綬";

        throw new InvalidOperationException($"Ten-god calculation failed: {dayStem}->{targetStem}");
    }

    /// <summary>
    /// Accepts both the default names and the Classic renames 七殺 and 正印; unrecognized strings are
    /// returned unchanged.
    /// </summary>
    public static string TenGodGroup(string tenGod) => tenGod switch
    {
        "比肩" or "劫財" => "比劫",
        "食神" or "傷官" => "食傷",
        "偏財" or "正財" => "財",
        "偏官" or "正官" or "七殺" => "官殺",
        "偏印" or "正印" or "印綬" => "印",
        _ => tenGod
    };

    /// <summary>
    /// Only Classic renames anything, and only 偏官 and 印綬; every other mode returns the label as
    /// given.
    /// </summary>
    public static string ApplyTenGodLabel(TenGodLabelMode mode, string tenGod) => mode switch
    {
        TenGodLabelMode.Classic => tenGod switch
        {
            "偏官" => "七殺",
            "印綬" => "正印",
            _ => tenGod
        },
        _ => tenGod
    };

    public static readonly string[] TwelveStages =
        ["長生", "沐浴", "冠帯", "建禄", "帝旺", "衰", "病", "死", "墓", "絶", "胎", "養"];

    /// <summary>
    /// Branch index of 長生 for each stem, indexed by stem index.
    /// </summary>
    private static readonly int[] LongLifeBranchIndex = [11, 6, 2, 9, 2, 9, 5, 0, 8, 3];

    /// <summary>
    /// Yang stems count forward from their 長生 branch and yin stems count backward. Example: 甲 (長生
    /// at 11) with 子 (0) gives Mod(−11, 12) = 1, which is 沐浴. 乙 (長生 at 6) with 巳 (5) gives Mod(1,
    /// 12) = 1, also 沐浴.
    /// </summary>
    public static string TwelveStage(string dayStem, string targetBranch)
    {
        var dayIndex = StemIndex(dayStem);
        var startBranch = LongLifeBranchIndex[dayIndex];
        var targetIndex = BranchIndex(targetBranch);
        var stage = dayIndex % 2 == 0
            ? Mod(targetIndex - startBranch, 12)
            : Mod(startBranch - targetIndex, 12);
        return TwelveStages[stage];
    }

    public static string VoidBranches(int dayPillarIndex)
    {
        if (dayPillarIndex is < 1 or > 60) throw new ArgumentOutOfRangeException(nameof(dayPillarIndex));
        // Each run of ten pillars shares one void pair, and that pair starts two branches earlier
        // for each later run. Example: pillars 1–10 give ten 0 and start 10, which is 戌亥. Pillars
        // 11–20 give 申酉, and pillars 51–60 give start 0, which is 子丑.
        var ten = (dayPillarIndex - 1) / 10;
        var start = Mod(10 - ten * 2, 12);
        return string.Concat(Branches[start], Branches[(start + 1) % 12]);
    }

    /// <summary>
    /// Substring matching works because each branch is a single character and VoidBranches returns
    /// exactly two of them.
    /// </summary>
    public static bool IsVoidBranch(string voidBranches, string branch) =>
        voidBranches.Contains(branch, StringComparison.Ordinal);

    public static string RokuBranch(string stem) => stem switch
    {
        "甲" => "寅",
        "乙" => "卯",
        "丙" or "戊" => "巳",
        "丁" or "己" => "午",
        "庚" => "申",
        "辛" => "酉",
        "壬" => "亥",
        "癸" => "子",
        _ => throw new ArgumentException($"Unknown stem: {stem}", nameof(stem))
    };

    /// <summary>
    /// Yin stems get null instead of a branch.
    /// </summary>
    public static string? YangBladeBranch(string stem) => stem switch
    {
        "甲" => "卯",
        "丙" or "戊" => "午",
        "庚" => "酉",
        "壬" => "子",
        _ => null
    };

    /// <summary>
    /// Always returns a value in 0..divisor−1 for a positive divisor: Mod(−1, 12) is 11, where the
    /// % operator alone gives −1.
    /// </summary>
    public static int Mod(int value, int divisor) => ((value % divisor) + divisor) % divisor;

    /// <summary>
    /// Linear search by ordinal string equality; an unknown value throws ArgumentException.
    /// </summary>
    private static int IndexOf(string[] values, string value)
    {
        for (var i = 0; i < values.Length; i++)
        {
            if (values[i] == value) return i;
        }
        throw new ArgumentException($"Unknown value: {value}");
    }
}
