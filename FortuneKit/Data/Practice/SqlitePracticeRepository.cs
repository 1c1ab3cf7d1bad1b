using System.Globalization;
using FortuneKit.Application.Practice;
using FortuneKit.Data.Sqlite;

namespace FortuneKit.Data.Practice;

/// <summary>予約を SQLite に保存する。予定日時は入力どおりの ISO 8601 と、範囲集計用の UTC ティックで持つ。</summary>
public sealed class SqlitePracticeRepository(ISqliteConnectionFactory connections) : IPracticeRepository
{
    public async Task InitializeAsync()
    {
        await using var connection = connections.OpenConnection();
        await connection.ExecuteAsync("""
            CREATE TABLE IF NOT EXISTS appointments (
                id TEXT PRIMARY KEY,
                customer_name TEXT NOT NULL,
                scheduled_at TEXT NOT NULL,
                scheduled_utc_ticks INTEGER NOT NULL,
                fee INTEGER NOT NULL,
                theme TEXT NOT NULL,
                status TEXT NOT NULL,
                notes TEXT NOT NULL);
            CREATE INDEX IF NOT EXISTS ix_appointments_scheduled ON appointments(scheduled_utc_ticks);
            """);
    }

    public async Task<AppointmentDto> AddAsync(CreateAppointmentRequest request)
    {
        var id = "A-" + Guid.NewGuid().ToString("N");
        await using var connection = connections.OpenConnection();
        await connection.ExecuteAsync("""
            INSERT INTO appointments (id, customer_name, scheduled_at, scheduled_utc_ticks, fee, theme, status, notes)
            VALUES ($id, $name, $at, $ticks, $fee, $theme, $status, $notes)
            """,
            ("$id", id), ("$name", request.CustomerName), ("$at", request.ScheduledAt.ToString("o", CultureInfo.InvariantCulture)),
            ("$ticks", request.ScheduledAt.UtcTicks), ("$fee", request.Fee), ("$theme", request.Theme),
            ("$status", request.Status), ("$notes", request.Notes));
        return new AppointmentDto(id, request.CustomerName, request.ScheduledAt, request.Fee, request.Theme, request.Status, request.Notes);
    }

    public async Task<IReadOnlyList<AppointmentDto>> ListAsync(int limit)
    {
        await using var connection = connections.OpenConnection();
        await using var command = connection.Command("""
            SELECT id, customer_name, scheduled_at, fee, theme, status, notes FROM appointments
            ORDER BY scheduled_utc_ticks DESC, rowid DESC
            LIMIT $limit
            """, ("$limit", limit));
        var result = new List<AppointmentDto>();
        await using var reader = await command.ExecuteReaderAsync();
        while (await reader.ReadAsync())
        {
            result.Add(new AppointmentDto(reader.GetString(0), reader.GetString(1),
                DateTimeOffset.Parse(reader.GetString(2), CultureInfo.InvariantCulture),
                reader.GetInt32(3), reader.GetString(4), reader.GetString(5), reader.GetString(6)));
        }
        return result;
    }

    public async Task<(int Count, long Revenue)> SumFeesAsync(DateTimeOffset from, DateTimeOffset to)
    {
        await using var connection = connections.OpenConnection();
        await using var command = connection.Command("""
            SELECT COUNT(*), COALESCE(SUM(fee), 0) FROM appointments
            WHERE scheduled_utc_ticks >= $from AND scheduled_utc_ticks < $to
            """, ("$from", from.UtcTicks), ("$to", to.UtcTicks));
        await using var reader = await command.ExecuteReaderAsync();
        await reader.ReadAsync();
        return (reader.GetInt32(0), reader.GetInt64(1));
    }
}
