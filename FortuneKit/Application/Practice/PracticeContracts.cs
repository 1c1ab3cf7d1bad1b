/*
 * Defines the appointment records, the revenue totals built from them, and the repository
 * contract. Each appointment stores its fee as an int, while the sums are long, which leaves room
 * for totals beyond the int range.
 */
namespace FortuneKit.Application.Practice;

/// <summary>予約の登録。Fee は鑑定料（円）、Status は「予約」など。</summary>
public sealed record CreateAppointmentRequest(
    string CustomerName,
    DateTimeOffset ScheduledAt,
    int Fee,
    string Theme,
    string Status,
    string Notes);

/// <summary>予約一件。</summary>
public sealed record AppointmentDto(
    string AppointmentId,
    string CustomerName,
    DateTimeOffset ScheduledAt,
    int Fee,
    string Theme,
    string Status,
    string Notes);

/// <summary>売上の集計（今月・通算・今後の予約）。金額は予約の鑑定料の合計。</summary>
public sealed record RevenueSummaryDto(int MonthCount, long MonthRevenue, int TotalCount, long TotalRevenue, int UpcomingCount);

/// <summary>ひと月分の売上。Month は yyyy/MM。</summary>
public sealed record MonthlyRevenueDto(string Month, int Count, long Revenue);

/// <summary>予約・売上の保存先。</summary>
public interface IPracticeRepository
{
    /// <summary>表が無ければ作る（何度呼んでもよい）。</summary>
    Task InitializeAsync();
    /// <summary>
    /// Returns the stored appointment together with its assigned id.
    /// </summary>
    Task<AppointmentDto> AddAsync(CreateAppointmentRequest request);
    /// <summary>予定日時の新しい順に limit 件まで。</summary>
    Task<IReadOnlyList<AppointmentDto>> ListAsync(int limit);
    /// <summary>from 以上 to 未満に予定された予約の件数と鑑定料の合計。</summary>
    Task<(int Count, long Revenue)> SumFeesAsync(DateTimeOffset from, DateTimeOffset to);
}
