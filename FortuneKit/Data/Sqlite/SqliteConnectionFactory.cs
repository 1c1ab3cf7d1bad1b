using Microsoft.Data.Sqlite;

namespace FortuneKit.Data.Sqlite;

/// <summary>
/// SQLite データベースの場所と鍵。Key は本体が渡す DB 鍵で、同梱の e_sqlite3 は暗号化に対応しないため接続には使わない。
/// </summary>
public sealed record SqliteDataOptions(string DatabasePath, string Key);

/// <summary>開いた SQLite 接続を渡す。</summary>
public interface ISqliteConnectionFactory
{
    SqliteConnection OpenConnection();
}

/// <summary>
/// SqliteDataOptions のファイルへ接続する。フォルダが無ければ作り、外部キー（顧客削除で鑑定履歴も消える）を有効にする。
/// 接続はプールしないので、閉じればファイルは解放される（バックアップの復元・差し替えのため）。
/// </summary>
public sealed class SqliteConnectionFactory(SqliteDataOptions options) : ISqliteConnectionFactory
{
    public SqliteConnection OpenConnection() => SqliteFiles.Open(options.DatabasePath, SqliteOpenMode.ReadWriteCreate);
}

internal static class SqliteFiles
{
    public static SqliteConnection Open(string path, SqliteOpenMode mode)
    {
        var folder = Path.GetDirectoryName(Path.GetFullPath(path));
        if (mode != SqliteOpenMode.ReadOnly && !string.IsNullOrEmpty(folder)) Directory.CreateDirectory(folder);
        var connection = new SqliteConnection(new SqliteConnectionStringBuilder
        {
            DataSource = path,
            Mode = mode,
            ForeignKeys = true,
            Pooling = false,
        }.ToString());
        connection.Open();
        return connection;
    }

    /// <summary>値をすべてパラメータで渡すコマンドを作る。</summary>
    public static SqliteCommand Command(this SqliteConnection connection, string sql, params (string Name, object? Value)[] parameters)
    {
        var command = connection.CreateCommand();
        command.CommandText = sql;
        foreach (var (name, value) in parameters) command.Parameters.AddWithValue(name, value ?? DBNull.Value);
        return command;
    }

    public static async Task<int> ExecuteAsync(this SqliteConnection connection, string sql, params (string Name, object? Value)[] parameters)
    {
        await using var command = connection.Command(sql, parameters);
        return await command.ExecuteNonQueryAsync();
    }
}
