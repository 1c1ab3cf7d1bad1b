/*
 * Turns a client list file into calculated Four Pillars charts and a result CSV. Execute reads
 * each line, splits it into name, birth date, gender and optional birth time, and parses them. It
 * then passes a BirthProfile and the rule set's profile to the calculation engine. Each data line
 * becomes one BatchReadingRow, filled either from the chart or with an error message, so a bad
 * line does not stop the batch. After the loop, WriteCsv writes all rows in one pass and the rows
 * are counted into a BatchReadingResult.
 */
using System.Globalization;
using System.Text;
using FortuneKit.Domain;
using ShichuSuimeiPro.Core.Domain;
using ShichuSuimeiPro.Core.Services;
using ShichuSuimeiPro.Rulesets;

namespace ShichuSuimeiPro.Application.Batch;

/// <summary>
/// One output line. An empty Error marks success; failed rows keep the input name, raw date and
/// gender text, and leave every chart column empty.
/// </summary>
public sealed record BatchReadingRow(
    string DisplayName,
    string BirthDate,
    string Gender,
    string FourPillars,
    string DayStem,
    string Strength,
    string Structure,
    string Yojin,
    string Void,
    string Error);

/// <summary>
/// Total counts only rows produced, so blank lines and a skipped header are excluded. Failed is
/// Total minus Success.
/// </summary>
public sealed record BatchReadingResult(int Total, int Success, int Failed, IReadOnlyList<BatchReadingRow> Rows, string OutputCsvPath);

public sealed class BatchReadingUseCase
{
    /// <summary>
    /// Both dependencies are set once in the constructor and only read afterwards.
    /// </summary>
    private readonly IShichuCalculationEngine _engine;
    private readonly IRuleSetCatalog _catalog;
    public BatchReadingUseCase(IShichuCalculationEngine engine, IRuleSetCatalog catalog)
    {
        _engine = engine;
        _catalog = catalog;
    }

    /// <summary>
    /// A null or whitespace outputCsvPath picks a timestamped file next to the input; otherwise the
    /// given path is used and overwritten.
    /// </summary>
    public BatchReadingResult Execute(string inputCsvPath, string ruleSetId, string? outputCsvPath = null)
    {
        // Checked first, so a missing input throws before the rule set is looked up or anything is
        // written.
        if (!File.Exists(inputCsvPath))
            throw new FileNotFoundException("入力CSVが見つかりません。", inputCsvPath);

        // Resolved once before the loop; its Profile is passed to every Calculate call.
        var descriptor = _catalog.GetRequired(ruleSetId);
        var rows = new List<BatchReadingRow>();
        // The whole file is read into memory at once.
        var lines = File.ReadAllLines(inputCsvPath);
        foreach (var rawLine in lines)
        {
            // Trimming first makes whitespace-only lines count as blank, and these are skipped
            // without producing a row.
            var line = rawLine.Trim();
            if (line.Length == 0)
                continue;

            // Skip header.
            if (rows.Count == 0 && (line.Contains("氏名", StringComparison.Ordinal) || line.Contains("名前", StringComparison.Ordinal) || line.StartsWith("name", StringComparison.OrdinalIgnoreCase)))
                continue;

            // Header detection applies only while no row has been added, so a later line
            // containing those words is treated as data. Missing cells become empty strings
            // through ElementAtOrDefault, so a line holding only a name fails on its empty date.
            var cells = SplitCsv(line);
            var name = cells.ElementAtOrDefault(0)?.Trim() ?? "";
            var dateText = cells.ElementAtOrDefault(1)?.Trim() ?? "";
            var genderText = cells.ElementAtOrDefault(2)?.Trim() ?? "";
            var timeText = cells.ElementAtOrDefault(3)?.Trim() ?? "";

            // A date matching none of the accepted formats adds an error row that echoes the raw
            // text, and the engine is not called.
            if (!TryParseDate(dateText, out var date))
            {
                rows.Add(new BatchReadingRow(name, dateText, genderText, "", "", "", "", "", "", "生年月日の形式が不正（yyyy/MM/dd）"));
                continue;
            }

            // Only these exact spellings are recognised; anything else, including an empty cell,
            // becomes Gender.Unknown.
            var gender = genderText switch
            {
                "男性" or "M" or "m" or "男" => Gender.Male,
                "女性" or "F" or "f" or "女" => Gender.Female,
                _ => Gender.Unknown
            };

            // TimeOnly.TryParse uses the current culture. An empty or unparseable cell gives null
            // rather than an error, and the chart is calculated without a time.
            TimeOnly? time = TimeOnly.TryParse(timeText, out var t) ? t : null;

            try
            {
                // A blank name is replaced by a fixed label only inside the profile; the output
                // row keeps the original, possibly empty, name.
                var profile = new BirthProfile(string.IsNullOrWhiteSpace(name) ? "(無名)" : name, date, time, gender);
                // Any exception from building the profile or from the engine is caught below, and
                // its message becomes this row's Error.
                var chart = _engine.Calculate(profile, descriptor.Profile);
                // Pillars are joined by spaces in year, month, day, hour order. When the engine
                // returns no hour pillar, a fixed unknown-time marker takes the fourth place.
                var fourPillars = $"{chart.YearPillar.Pillar.Kanji} {chart.MonthPillar.Pillar.Kanji} {chart.DayPillar.Pillar.Kanji}"
                    + (chart.HourPillar == null ? " (時不明)" : $" {chart.HourPillar.Pillar.Kanji}");
                // The date is written back normalised to yyyy/MM/dd, and gender as its short label
                // rather than the input spelling. The void column joins VoidBranches and the
                // profile's VoidLabel.
                rows.Add(new BatchReadingRow(
                    name,
                    date.ToString("yyyy/MM/dd"),
                    GenderLabel(gender),
                    fourPillars,
                    chart.DayStem,
                    chart.Strength.Label,
                    chart.Structure.Name,
                    chart.Yojin.PrimaryElement ?? "",
                    chart.VoidBranches + chart.Profile.VoidLabel,
                    ""));
            }
            catch (Exception ex)
            {
                rows.Add(new BatchReadingRow(name, dateText, genderText, "", "", "", "", "", "", ex.Message));
            }
        }

        // With no path given, the file goes into the input file's directory and is named from the
        // local time to the second.
        var output = string.IsNullOrWhiteSpace(outputCsvPath)
            ? Path.Combine(Path.GetDirectoryName(Path.GetFullPath(inputCsvPath))!, $"batch-result-{DateTime.Now:yyyyMMdd_HHmmss}.csv")
            : outputCsvPath;
        // Rows are written even when every one failed.
        WriteCsv(output, rows);

        var success = rows.Count(r => r.Error.Length == 0);
        return new BatchReadingResult(rows.Count, success, rows.Count - success, rows, output);
    }

    /// <summary>
    /// Builds the whole file in memory under a fixed header that follows BatchReadingRow's column
    /// order, escapes every cell, and writes UTF-8 with a byte order mark.
    /// </summary>
    private static void WriteCsv(string path, IReadOnlyList<BatchReadingRow> rows)
    {
        var sb = new StringBuilder();
        sb.AppendLine("氏名,生年月日,性別,四柱,日干,身強身弱,格局,用神,空亡,エラー");
        foreach (var r in rows)
        {
            sb.AppendLine(string.Join(",", new[] { r.DisplayName, r.BirthDate, r.Gender, r.FourPillars, r.DayStem, r.Strength, r.Structure, r.Yojin, r.Void, r.Error }.Select(Escape)));
        }
        File.WriteAllText(path, sb.ToString(), new UTF8Encoding(true));
    }

    /// <summary>
    /// Quotes a cell only when it holds a comma, quote or newline, doubling inner quotes. For
    /// example, a"b becomes "a""b", x,y becomes "x,y", and plain text passes through unchanged.
    /// </summary>
    private static string Escape(string value)
    {
        if (value.Contains(',') || value.Contains('"') || value.Contains('\n'))
            return "\"" + value.Replace("\"", "\"\"") + "\"";
        return value;
    }

    /// <summary>
    /// Splits a line in a single pass. A quote opens or closes a quoted section, a doubled quote
    /// inside it yields one literal quote, and separators inside quotes stay as text. Outside
    /// quotes, comma, tab and full-width comma each end a cell. The last cell is added after the
    /// loop, so n separators give n+1 cells; for "a,b",c the result is a,b and c.
    /// </summary>
    private static List<string> SplitCsv(string line)
    {
        var result = new List<string>();
        var sb = new StringBuilder();
        var inQuote = false;
        for (var i = 0; i < line.Length; i++)
        {
            var c = line[i];
            if (inQuote)
            {
                if (c == '"' && i + 1 < line.Length && line[i + 1] == '"')
                { sb.Append('"'); i++; }
                else if (c == '"') inQuote = false;
                else sb.Append(c);
            }
            else if (c == '"') inQuote = true;
            else if (c == '\t' || c == ',' || c == '，')
            { result.Add(sb.ToString()); sb.Clear(); }
            else sb.Append(c);
        }
        result.Add(sb.ToString());
        return result;
    }

    /// <summary>
    /// Exact match against six patterns with slash, hyphen or dot separators, zero-padded or not.
    /// The invariant culture keeps the result independent of machine settings.
    /// </summary>
    private static bool TryParseDate(string text, out DateOnly date)
        => DateOnly.TryParseExact(text.Trim(), new[] { "yyyy/MM/dd", "yyyy/M/d", "yyyy-MM-dd", "yyyy-M-d", "yyyy.MM.dd", "yyyy.M.d" }, CultureInfo.InvariantCulture, DateTimeStyles.None, out date);

    /// <summary>
    /// Output label for the gender column, so unrecognised input appears as 不明 instead of its
    /// original text.
    /// </summary>
    private static string GenderLabel(Gender gender) => gender switch
    {
        Gender.Male => "男",
        Gender.Female => "女",
        _ => "不明"
    };
}
