using System.Collections.Generic;

namespace ShichuSuimeiPro.Core.Domain;

/// <summary>空亡の解放（応用）</summary>
public sealed record VoidApplication(
    IReadOnlyList<string> VoidPositions,
    bool IsReleased,
    string ReleaseNote,
    string Summary);
