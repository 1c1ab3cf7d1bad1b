/*
 * Holds solar-term start times as one list sorted by start time, built from a CSV or from fixed
 * approximate dates. The lookups scan this list to find the term in force at a given moment, the
 * next term, a year's 立春, or the midpoint used as the winter solstice. Lookups outside the loaded
 * range throw instead of returning null.
 */
using System.Globalization;

namespace ShichuSuimeiPro.Core.Services;

// 節入り。月柱の境界は「立春」ではなく「節入り」の瞬間で決まる（表：寅月起点）。
// データ源は節入り時刻（JST）の CSV。ファイルがない場合は近似値にフォールバックする。
public sealed record SetsuTerm(int Year, string TermName, DateTime StartJst, int SolarMonthIndex, string MonthBranch);

public sealed class CsvSolarTermProvider : ISolarTermProvider
{
    /// <summary>
    /// The constructor sorts this list by StartJst, and FindPreviousOrEqual and FindNext depend on
    /// that order.
    /// </summary>
    private readonly List<SetsuTerm> _terms;

    private CsvSolarTermProvider(IEnumerable<SetsuTerm> terms, string masterVersion)
    {
        _terms = terms.OrderBy(t => t.StartJst).ToList();
        MasterVersion = masterVersion;
    }

    public string MasterVersion { get; }
    public IReadOnlyList<SetsuTerm> Terms => _terms;

    /// <summary>
    /// Only a missing file falls back to the approximate table; an existing file that is malformed
    /// or empty throws from Load.
    /// </summary>
    public static CsvSolarTermProvider LoadOrFallback(string csvPath) =>
        File.Exists(csvPath) ? Load(csvPath) : new CsvSolarTermProvider(BuildApproximateTerms(), "approximate_fallback");

    public static CsvSolarTermProvider Load(string csvPath)
    {
        var terms = new List<SetsuTerm>();
        // The first line is skipped as a header and blank lines are ignored. The columns read are
        // 0 year, 1 term name, 2 start time, 4 solar month index and 5 branch.
        foreach (var line in File.ReadLines(csvPath).Skip(1))
        {
            if (string.IsNullOrWhiteSpace(line))
            {
                continue;
            }
            var fields = line.Split(',');
            if (fields.Length < 6)
            {
                throw new FormatException("Invalid solar-term row: " + line);
            }
            terms.Add(new SetsuTerm(
                int.Parse(fields[0], CultureInfo.InvariantCulture),
                fields[1],
                ParseJst(fields[2]),
                int.Parse(fields[4], CultureInfo.InvariantCulture),
                fields[5]));
        }
        if (terms.Count == 0)
        {
            throw new InvalidOperationException("Solar-term master contains no rows.");
        }
        return new CsvSolarTermProvider(terms, "solar_terms_setsu_jst_1900_2100");
    }

    public SetsuTerm FindRisshun(int year) =>
        _terms.FirstOrDefault(t => t.Year == year && t.TermName == "立春")
        ?? throw new InvalidOperationException($"立春 is missing for {year}.");

    public SetsuTerm FindPreviousOrEqual(DateTime jst)
    {
        SetsuTerm? previous = null;
        foreach (var term in _terms)
        {
            // A term that starts exactly at jst counts as already entered, so a birth at the entry
            // minute falls in the new month.
            if (term.StartJst > jst)
            {
                break;
            }
            previous = term;
        }
        return previous ?? throw new ArgumentOutOfRangeException(nameof(jst), "Date is before solar-term master range.");
    }

    public SetsuTerm FindNext(DateTime jst) =>
        _terms.FirstOrDefault(t => t.StartJst > jst)
        ?? throw new ArgumentOutOfRangeException(nameof(jst), "Date is after solar-term master range.");

    // 大雪（当年）から小寒（翌年）までの中点を冬至の近似とする（簡易）
    public DateTime ApproximateWinterSolstice(int year)
    {
        var daisetsu = _terms.FirstOrDefault(t => t.Year == year && t.TermName == "大雪")
            ?? throw new InvalidOperationException($"大雪 is missing for {year}.");
        // The first 小寒 after that 大雪, whichever year the source files it under (the fallback
        // uses the solar year, the CSV the calendar year).
        var shokan = _terms.FirstOrDefault(t => t.StartJst > daisetsu.StartJst && t.TermName == "小寒")
            ?? throw new InvalidOperationException($"小寒 after 大雪 {year} is missing.");
        // Halving the tick difference means a 30-day gap puts the result 15 days after 大雪.
        return daisetsu.StartJst + TimeSpan.FromTicks((shokan.StartJst - daisetsu.StartJst).Ticks / 2);
    }

    private static DateTime ParseJst(string value)
    {
        // Both zero-padded and unpadded months, days and hours are accepted.
        string[] formats = ["yyyy/M/d H:mm", "yyyy/MM/dd HH:mm", "yyyy/M/d HH:mm", "yyyy/MM/dd H:mm"];
        return DateTime.ParseExact(value.Trim(), formats, CultureInfo.InvariantCulture, DateTimeStyles.None);
    }

    // CSV がない場合の近似フォールバック（立春 2/4、2100 年まで）
    private static IEnumerable<SetsuTerm> BuildApproximateTerms()
    {
        string[] names = ["立春", "啓蟄", "清明", "立夏", "芒種", "小暑", "立秋", "白露", "寒露", "立冬", "大雪", "小寒"];
        string[] branches = ["寅", "卯", "辰", "巳", "午", "未", "申", "酉", "戌", "亥", "子", "丑"];
        int[] months = [2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 1];
        int[] days = [4, 6, 5, 6, 6, 7, 8, 8, 8, 7, 7, 6];
        for (int year = 1900; year <= 2100; year++)
        {
            for (int i = 0; i < 12; i++)
            {
                // Year stays the solar year that begins at 立春, so January's 小寒 moves to the next
                // calendar year: year 2000 with i = 11 gives 2001-01-06 12:00, with Year 2000,
                // index 11 and branch 丑.
                int gregorianYear = months[i] == 1 ? year + 1 : year;
                if (gregorianYear > 2101)
                {
                    continue;
                }
                yield return new SetsuTerm(year, names[i], new DateTime(gregorianYear, months[i], days[i], 12, 0, 0), i, branches[i]);
            }
        }
    }
}
