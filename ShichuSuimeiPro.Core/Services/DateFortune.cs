using System.Collections.Generic;

namespace ShichuSuimeiPro.Core.Services;

/// <summary>予定日の干支と、命式との関係を簡易評価した結果。</summary>
/// <param name="IsVoidDay">命式の空亡に該当する日かどうか。</param>
/// <param name="CalendarNote">その日の補足コメント。</param>
/// <param name="Score">吉凶の内部スコア。</param>
public sealed record DateFortune(
    string DateLabel,
    string Kanji,
    string Mark,
    string Headline,
    IReadOnlyList<string> Reasons,
    int Score = 0,
    bool IsNeutral = false,
    bool IsVoidDay = false,
    string CalendarNote = "");
