/*
 * Turns one appointment into the block of the day's preparation sheet: the time and theme of the
 * appointment, the matched customer's chart summary with the year fortune of the target date, the
 * last reading session and the latest cockpit note. An appointment whose name matched no single
 * customer gets no chart; when the name matched several customers the block carries a warning
 * instead of stopping the sheet.
 */
using FortuneKit.Application.Customers;
using FortuneKit.Application.Practice;
using FortuneKit.Domain;
using ShichuSuimeiPro.Core.Domain;
using ShichuSuimeiPro.Core.Services;

namespace ShichuSuimeiPro.Application.Operations;

/// <summary>鑑定準備シートの一件分を、予約・顧客・前回の鑑定・最新の覚え書きから組む。</summary>
public static class PrepSheetContentBuilder
{
    /// <summary>予約の氏名で見つけた顧客（ひとりに決まったときだけ渡す）。</summary>
    public sealed record CustomerLookup(string CustomerId, string DisplayName, DateOnly BirthDate, TimeOnly? BirthTime, Gender Gender);

    /// <summary>
    /// hasDuplicateNames: 同名の顧客が複数いた予約。止めずに注意書きを付けて載せる。
    /// </summary>
    public static PrepSheetEntry Build(
        IShichuCalculationEngine engine,
        AppointmentDto appointment,
        CustomerLookup? customer,
        DateOnly targetDate,
        ReadingSessionDto? latestSession,
        CockpitNoteEntry? latestNote,
        bool hasDuplicateNames = false)
    {
        var theme = string.IsNullOrWhiteSpace(appointment.Notes) ? appointment.Theme : $"{appointment.Theme}（{appointment.Notes}）";
        var warning = hasDuplicateNames
            ? "同名の顧客が複数登録されています。生年月日で本人を確かめてください。"
            : customer is null ? "顧客台帳に登録がありません。命式は鑑定時に作成してください。" : null;

        var chartLines = new List<string>();
        if (customer is not null)
        {
            var chart = engine.Calculate(
                new BirthProfile(customer.DisplayName, customer.BirthDate, customer.BirthTime, customer.Gender),
                CalculationProfile.Standard,
                targetDate.Year);
            var year = engine.BuildAnnualFortuneRange(chart, engine.SolarYearOf(targetDate), 1)[0];
            chartLines.Add($"四柱：{string.Join(" ", chart.Pillars.Select(p => p.Pillar.Kanji))}{(chart.HourPillar is null ? "（時柱不明）" : "")}");
            chartLines.Add($"日干 {chart.DayPillar.Pillar.Stem}・{chart.Strength.Label}・{chart.Structure.Name}・用神 {chart.Yojin.PrimaryElement}");
            chartLines.Add($"{chart.Profile.VoidLabel}：{chart.VoidBranches}");
            chartLines.Add($"{year.Year}年の年運：{year.Pillar.Kanji}（{year.StemTenGod}・{year.TwelveStage}）{(year.IsVoidYear ? $"・{chart.Profile.VoidLabel}の年" : "")}");
        }

        return new PrepSheetEntry(
            appointment.ScheduledAt.LocalDateTime.ToString("HH:mm"),
            customer?.DisplayName ?? appointment.CustomerName.Trim(),
            theme,
            chartLines,
            latestSession is null ? "記録なし" : $"{latestSession.CreatedAt.LocalDateTime:yyyy/MM/dd}　{latestSession.Theme}{(string.IsNullOrWhiteSpace(latestSession.Notes) ? "" : "　" + latestSession.Notes)}",
            latestNote is null ? "なし" : $"{latestNote.SavedAt.LocalDateTime:yyyy/MM/dd HH:mm}（{latestNote.Theme}）{latestNote.Text}",
            warning);
    }
}
