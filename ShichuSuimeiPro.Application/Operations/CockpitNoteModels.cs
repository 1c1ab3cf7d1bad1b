namespace ShichuSuimeiPro.Application.Operations;

/// <summary>ライブ鑑定コックピットの鑑定メモ 1 件（保存時刻・テーマ・経過秒・本文・ID）。</summary>
public sealed record CockpitNoteEntry(DateTimeOffset SavedAt, string Theme, int ElapsedSeconds, string Text, string EntryId);

/// <summary>履歴一覧の 1 行。DisplayText は一覧に出す整形済みの文。</summary>
public sealed record CockpitNoteListItem(string EntryId, DateTimeOffset SavedAt, string Theme, int ElapsedSeconds, string Text, string DisplayText);
