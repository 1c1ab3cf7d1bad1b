/*
 * Stores customers and their reading sessions in two SQLite tables, opening a fresh connection
 * from the injected factory for each operation. Customer reads share one SELECT whose subquery
 * pulls the theme of the latest session, and ReadCustomer maps its nine columns by position.
 * Inserts and updates bind named parameters, with CustomerValues supplying the seven they share.
 * Ids are prefixed GUIDs, and timestamps are stored as UTC round-trip strings of fixed shape, so
 * ordering them as text follows time.
 */
using System.Globalization;
using FortuneKit.Application.Customers;
using FortuneKit.Data.Sqlite;
using FortuneKit.Domain;
using Microsoft.Data.Sqlite;

namespace FortuneKit.Data.Customers;

/// <summary>顧客と鑑定履歴を SQLite に保存する。日付は yyyy-MM-dd、時刻は HH:mm:ss、記録時刻は UTC の ISO 8601 文字列。</summary>
public sealed class SqliteCustomerRepository(ISqliteConnectionFactory connections) : ICustomerRepository
{
    /// <summary>
    /// Invariant-culture formats keep stored values readable by ParseExact whatever the user's
    /// culture.
    /// </summary>
    private const string DateFormat = "yyyy-MM-dd";
    private const string TimeFormat = "HH:mm:ss";

    /// <summary>
    /// The subquery orders by created_at and then by rowid, so two sessions with equal timestamps
    /// resolve to the one inserted last. A customer with no sessions gets NULL here.
    /// </summary>
    private const string CustomerSelect = """
        SELECT c.id, c.display_name, c.kana, c.birth_date, c.birth_time, c.gender, c.birth_place, c.notes,
               (SELECT s.theme FROM reading_sessions s WHERE s.customer_id = c.id
                ORDER BY s.created_at DESC, s.rowid DESC LIMIT 1)
        FROM customers c
        """;

    public async Task InitializeAsync()
    {
        await using var connection = connections.OpenConnection();
        // Every statement uses IF NOT EXISTS, so the script can run on each start without touching
        // existing tables or data.
        await connection.ExecuteAsync("""
            CREATE TABLE IF NOT EXISTS customers (
                id TEXT PRIMARY KEY,
                display_name TEXT NOT NULL,
                kana TEXT NOT NULL,
                birth_date TEXT NOT NULL,
                birth_time TEXT NULL,
                gender INTEGER NOT NULL,
                birth_place TEXT NOT NULL,
                notes TEXT NOT NULL,
                created_at TEXT NOT NULL);
            CREATE TABLE IF NOT EXISTS reading_sessions (
                id TEXT PRIMARY KEY,
                customer_id TEXT NOT NULL REFERENCES customers(id) ON DELETE CASCADE,
                rule_set_id TEXT NOT NULL,
                theme TEXT NOT NULL,
                chart_summary TEXT NOT NULL,
                draft_text TEXT NOT NULL,
                delivery_text TEXT NOT NULL,
                export_path TEXT NOT NULL,
                notes TEXT NOT NULL,
                created_at TEXT NOT NULL);
            CREATE INDEX IF NOT EXISTS ix_reading_sessions_customer ON reading_sessions(customer_id, created_at);
            """);
    }

    public async Task<IReadOnlyList<CustomerDto>> SearchAsync(CustomerSearchQuery query)
    {
        await using var connection = connections.OpenConnection();
        // The raw string opens with an empty line, which puts a newline between FROM customers c
        // and WHERE. $text is trimmed first, so a search of only spaces becomes empty and matches
        // every row; otherwise instr tests for a plain substring in the name, kana or notes.
        await using var command = connection.Command(CustomerSelect + """

            WHERE $text = '' OR instr(c.display_name, $text) > 0 OR instr(c.kana, $text) > 0 OR instr(c.notes, $text) > 0
            ORDER BY c.created_at DESC, c.rowid DESC
            LIMIT $limit OFFSET $offset
            """, ("$text", query.Text.Trim()), ("$limit", query.Limit), ("$offset", query.Offset));
        var result = new List<CustomerDto>();
        await using var reader = await command.ExecuteReaderAsync();
        while (await reader.ReadAsync()) result.Add(ReadCustomer(reader));
        return result;
    }

    public async Task<CustomerDto> CreateAsync(CreateCustomerRequest request)
    {
        var id = "C-" + Guid.NewGuid().ToString("N");
        await using var connection = connections.OpenConnection();
        // created_at is written only here, and the update statement never sets it, so search order
        // stays by registration time.
        await connection.ExecuteAsync("""
            INSERT INTO customers (id, display_name, kana, birth_date, birth_time, gender, birth_place, notes, created_at)
            VALUES ($id, $name, $kana, $date, $time, $gender, $place, $notes, $created)
            """, [("$id", id), .. CustomerValues(request), ("$created", Now())]);
        // The DTO is built from the request rather than read back; a null BirthPlace is stored and
        // returned as an empty string.
        return new CustomerDto(id, request.DisplayName, request.Kana, request.BirthDate, request.BirthTime,
            request.Gender, request.BirthPlace ?? "", request.Notes, null);
    }

    public async Task<CustomerDto?> UpdateAsync(string customerId, CreateCustomerRequest request)
    {
        await using var connection = connections.OpenConnection();
        var changed = await connection.ExecuteAsync("""
            UPDATE customers SET display_name = $name, kana = $kana, birth_date = $date, birth_time = $time,
                gender = $gender, birth_place = $place, notes = $notes
            WHERE id = $id
            """, [("$id", customerId), .. CustomerValues(request)]);
        // A count of zero means no such id, reported as null. Otherwise the row is read back so
        // that the DTO carries the latest session theme.
        if (changed == 0) return null;
        await using var command = connection.Command(CustomerSelect + " WHERE c.id = $id", ("$id", customerId));
        await using var reader = await command.ExecuteReaderAsync();
        return await reader.ReadAsync() ? ReadCustomer(reader) : null;
    }

    public async Task DeleteAsync(string customerId)
    {
        // 鑑定履歴は外部キー（ON DELETE CASCADE）で一緒に消える。
        await using var connection = connections.OpenConnection();
        await connection.ExecuteAsync("DELETE FROM customers WHERE id = $id", ("$id", customerId));
    }

    public async Task<ReadingSessionDto> AddSessionAsync(CreateReadingSessionRequest request)
    {
        await using var connection = connections.OpenConnection();
        // The name lookup doubles as the existence check: an unknown id throws
        // KeyNotFoundException before anything is inserted.
        await using var nameCommand = connection.Command("SELECT display_name FROM customers WHERE id = $id", ("$id", request.CustomerId));
        var customerName = await nameCommand.ExecuteScalarAsync() as string
            ?? throw new KeyNotFoundException($"顧客（{request.CustomerId}）が見つかりません。");
        var id = "S-" + Guid.NewGuid().ToString("N");
        // The same createdAt value is both stored and returned, so the DTO matches the row.
        var createdAt = DateTimeOffset.UtcNow;
        await connection.ExecuteAsync("""
            INSERT INTO reading_sessions (id, customer_id, rule_set_id, theme, chart_summary, draft_text, delivery_text, export_path, notes, created_at)
            VALUES ($id, $customer, $ruleSet, $theme, $summary, $draft, $delivery, $export, $notes, $created)
            """,
            ("$id", id), ("$customer", request.CustomerId), ("$ruleSet", request.RuleSetId), ("$theme", request.Theme),
            ("$summary", request.ChartSummary), ("$draft", request.DraftText), ("$delivery", request.DeliveryText),
            ("$export", request.ExportPath), ("$notes", request.Notes), ("$created", createdAt.ToString("o", CultureInfo.InvariantCulture)));
        return new ReadingSessionDto(id, request.CustomerId, customerName, request.RuleSetId, request.Theme, request.ChartSummary,
            request.DraftText, request.DeliveryText, request.ExportPath, request.Notes, createdAt);
    }

    public async Task<IReadOnlyList<ReadingSessionDto>> ListSessionsAsync(string customerId, int limit)
    {
        await using var connection = connections.OpenConnection();
        // The inner join lists only sessions whose customer row exists. An empty customerId lists
        // the sessions of every customer, newest first, with rowid breaking ties.
        await using var command = connection.Command("""
            SELECT s.id, s.customer_id, c.display_name, s.rule_set_id, s.theme, s.chart_summary, s.draft_text,
                   s.delivery_text, s.export_path, s.notes, s.created_at
            FROM reading_sessions s JOIN customers c ON c.id = s.customer_id
            WHERE $customer = '' OR s.customer_id = $customer
            ORDER BY s.created_at DESC, s.rowid DESC
            LIMIT $limit
            """, ("$customer", customerId), ("$limit", limit));
        var result = new List<ReadingSessionDto>();
        await using var reader = await command.ExecuteReaderAsync();
        while (await reader.ReadAsync())
        {
            result.Add(new ReadingSessionDto(reader.GetString(0), reader.GetString(1), reader.GetString(2), reader.GetString(3),
                reader.GetString(4), reader.GetString(5), reader.GetString(6), reader.GetString(7), reader.GetString(8),
                reader.GetString(9), DateTimeOffset.Parse(reader.GetString(10), CultureInfo.InvariantCulture)));
        }
        return result;
    }

    /// <summary>
    /// These parameter names must match both the insert and the update statements. Gender goes in
    /// as its integer value, which ReadCustomer casts back.
    /// </summary>
    private static (string, object?)[] CustomerValues(CreateCustomerRequest request) =>
    [
        ("$name", request.DisplayName),
        ("$kana", request.Kana),
        ("$date", request.BirthDate.ToString(DateFormat, CultureInfo.InvariantCulture)),
        ("$time", request.BirthTime?.ToString(TimeFormat, CultureInfo.InvariantCulture)),
        ("$gender", (int)request.Gender),
        ("$place", request.BirthPlace ?? ""),
        ("$notes", request.Notes),
    ];

    private static string Now() => DateTimeOffset.UtcNow.ToString("o", CultureInfo.InvariantCulture);

    /// <summary>
    /// Columns are read by position in CustomerSelect order; column 8 is the latest session theme,
    /// and a NULL there becomes a null theme.
    /// </summary>
    private static CustomerDto ReadCustomer(SqliteDataReader reader) => new(
        reader.GetString(0),
        reader.GetString(1),
        reader.GetString(2),
        DateOnly.ParseExact(reader.GetString(3), DateFormat, CultureInfo.InvariantCulture),
        reader.IsDBNull(4) ? null : TimeOnly.ParseExact(reader.GetString(4), TimeFormat, CultureInfo.InvariantCulture),
        (Gender)reader.GetInt32(5),
        reader.GetString(6),
        reader.GetString(7),
        reader.IsDBNull(8) ? null : reader.GetString(8));
}
