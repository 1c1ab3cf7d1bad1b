/*
 * Plans a premium batch run: which outputs to make (--kinds) and which customers to make them for.
 * Customers without a name, and repeats of a customer already taken (same name and birth data),
 * are skipped by name so one person never gets two folders of the same reports.
 */
using FortuneKit.Domain;

namespace ShichuSuimeiPro.Application.Operations;

/// <summary>
/// 一括量産の出力種別の指定（--kinds）を読む。
/// </summary>
public static class PremiumBatchKinds
{
    /// <summary>
    /// "techo,diff,monthly" のようなカンマ区切りの指定を読む（大文字小文字は区別しない）。
    /// 未指定なら 3 種すべて。知らない語は無視する。
    /// </summary>
    public static IReadOnlyList<PremiumBatchKind> Parse(string? text)
    {
        if (string.IsNullOrWhiteSpace(text))
        {
            return [PremiumBatchKind.Techo, PremiumBatchKind.Diff, PremiumBatchKind.Monthly];
        }

        var kinds = new List<PremiumBatchKind>();
        foreach (var token in text.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
        {
            if (Enum.TryParse<PremiumBatchKind>(token, ignoreCase: true, out var kind)
                && Enum.IsDefined(kind) && !kinds.Contains(kind))
            {
                kinds.Add(kind);
            }
        }

        return kinds;
    }
}

/// <summary>一括量産の対象者 1 人。</summary>
public sealed record PremiumBatchTarget(string CustomerId, string DisplayName, DateOnly BirthDate, TimeOnly? BirthTime, Gender Gender);

/// <summary>対象者と、対象外にした顧客の氏名。</summary>
public sealed record PremiumBatchSelection(IReadOnlyList<PremiumBatchTarget> Targets, IReadOnlyList<string> SkippedNames);

/// <summary>
/// 一括量産の対象者を選ぶ。
/// </summary>
public static class PremiumBatchPlanner
{
    /// <summary>
    /// 顧客を並び順のまま対象にする。氏名が空の顧客と、先に採った顧客と氏名・生年月日・出生時刻・性別が
    /// 同じ顧客（重複登録）は対象外とし、その氏名を SkippedNames に残す。
    /// </summary>
    public static PremiumBatchSelection SelectTargets(
        IEnumerable<(string CustomerId, string DisplayName, DateOnly BirthDate, TimeOnly? BirthTime, Gender Gender)> customers)
    {
        var targets = new List<PremiumBatchTarget>();
        var skipped = new List<string>();
        var seen = new HashSet<(string, DateOnly, TimeOnly?, Gender)>();
        foreach (var c in customers)
        {
            var name = c.DisplayName?.Trim() ?? "";
            if (name.Length == 0)
            {
                skipped.Add($"（氏名なし：{c.CustomerId}）");
                continue;
            }

            if (!seen.Add((name, c.BirthDate, c.BirthTime, c.Gender)))
            {
                skipped.Add(name);
                continue;
            }

            targets.Add(new PremiumBatchTarget(c.CustomerId, name, c.BirthDate, c.BirthTime, c.Gender));
        }

        return new PremiumBatchSelection(targets, skipped);
    }
}
