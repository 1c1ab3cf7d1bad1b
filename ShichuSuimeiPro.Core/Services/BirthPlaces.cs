/*
 * Resolves free-text birthplace input to a longitude, or to the table name it matched, by an
 * ordinal substring search over a fixed table of Japanese city and prefecture names. Longer names
 * are tried first so a more specific entry wins. Both lookups share that ordering, so ResolveName
 * returns the entry whose longitude ResolveLongitude gives for the same input.
 */
namespace ShichuSuimeiPro.Core.Services;

/// <summary>
/// 出生地→経度の簡易テーブル（参考値）。市区町村名の部分一致で解決する。
/// 真太陽時は「経度1度=4分」の換算なので、市単位の精度で十分実用になる。
/// </summary>
public static class BirthPlaces
{
    /// <summary>
    /// Reference longitude for the time correction: Tokyo at 139.69 lies 4.69 degrees east of it,
    /// which at the four minutes per degree given above is about 18.8 minutes.
    /// </summary>
    public const double StandardMeridian = 135.0;

    // 長い名前を先に当てる（例: 名古屋市 …“名古屋”だけでなく都市名優先）。
    public static IReadOnlyList<BirthPlace> All { get; } =
    [
        new BirthPlace("札幌", 141.35), new BirthPlace("北海道", 141.35),
        new BirthPlace("青森", 140.74), new BirthPlace("盛岡", 141.15), new BirthPlace("岩手", 141.15),
        new BirthPlace("仙台", 140.87), new BirthPlace("宮城", 140.87), new BirthPlace("秋田", 140.10),
        new BirthPlace("山形", 140.36), new BirthPlace("福島", 140.47), new BirthPlace("水戸", 140.45),
        new BirthPlace("茨城", 140.45), new BirthPlace("宇都宮", 139.88), new BirthPlace("栃木", 139.88),
        new BirthPlace("前橋", 139.06), new BirthPlace("群馬", 139.06), new BirthPlace("さいたま", 139.65),
        new BirthPlace("埼玉", 139.65), new BirthPlace("大宮", 139.62), new BirthPlace("千葉", 140.12),
        new BirthPlace("東京", 139.69), new BirthPlace("新宿", 139.70), new BirthPlace("八王子", 139.32),
        new BirthPlace("横浜", 139.64), new BirthPlace("神奈川", 139.64), new BirthPlace("川崎", 139.70),
        new BirthPlace("新潟", 139.02), new BirthPlace("富山", 137.21), new BirthPlace("金沢", 136.63),
        new BirthPlace("石川", 136.63), new BirthPlace("福井", 136.22), new BirthPlace("甲府", 138.57),
        new BirthPlace("山梨", 138.57), new BirthPlace("長野", 138.18), new BirthPlace("松本", 137.97),
        new BirthPlace("岐阜", 136.72), new BirthPlace("静岡", 138.38), new BirthPlace("浜松", 137.73),
        new BirthPlace("名古屋", 136.91), new BirthPlace("愛知", 136.91), new BirthPlace("津", 136.51),
        new BirthPlace("三重", 136.51), new BirthPlace("大津", 135.87), new BirthPlace("滋賀", 135.87),
        new BirthPlace("京都", 135.76), new BirthPlace("大阪", 135.50), new BirthPlace("堺", 135.48),
        new BirthPlace("神戸", 135.18), new BirthPlace("兵庫", 135.18), new BirthPlace("明石", 135.00),
        new BirthPlace("姫路", 134.69), new BirthPlace("奈良", 135.83), new BirthPlace("和歌山", 135.17),
        new BirthPlace("鳥取", 134.24), new BirthPlace("松江", 133.05), new BirthPlace("島根", 133.05),
        new BirthPlace("岡山", 133.92), new BirthPlace("広島", 132.46), new BirthPlace("山口", 131.47),
        new BirthPlace("徳島", 134.56), new BirthPlace("高松", 134.04), new BirthPlace("香川", 134.04),
        new BirthPlace("松山", 132.77), new BirthPlace("愛媛", 132.77), new BirthPlace("高知", 133.53),
        new BirthPlace("福岡", 130.42), new BirthPlace("北九州", 130.88), new BirthPlace("佐賀", 130.30),
        new BirthPlace("長崎", 129.87), new BirthPlace("熊本", 130.74), new BirthPlace("大分", 131.61),
        new BirthPlace("宮崎", 131.42), new BirthPlace("鹿児島", 130.56), new BirthPlace("那覇", 127.68),
        new BirthPlace("沖縄", 127.68)
    ];

    /// <summary>
    /// Returns null for null, empty or whitespace-only input and for input containing no table
    /// name. Matching is ordinal, so names written differently from the table, for example in
    /// romaji, are not found.
    /// </summary>
    public static double? ResolveLongitude(string birthPlace)
    {
        if (string.IsNullOrWhiteSpace(birthPlace)) return null;
        var text = birthPlace.Trim();
        // Sorting on each call puts longer names first, and names of equal length keep table
        // order. So "大津市" matches "大津" (135.87) before "津", "福岡県北九州市" gets 130.88 from "北九州", and
        // "東京都新宿区" gets 139.69 because "東京" precedes "新宿".
        foreach (var place in All.OrderByDescending(x => x.Name.Length))
        {
            if (text.Contains(place.Name, StringComparison.Ordinal)) return place.Longitude;
        }

        return null;
    }

    /// <summary>入力文字列から、解決できた地名（テーブルの名称）を返す。</summary>
    public static string? ResolveName(string birthPlace)
    {
        if (string.IsNullOrWhiteSpace(birthPlace)) return null;
        var text = birthPlace.Trim();
        foreach (var place in All.OrderByDescending(x => x.Name.Length))
        {
            // Returns the table spelling rather than the input text, so "札幌市中央区" yields "札幌".
            if (text.Contains(place.Name, StringComparison.Ordinal)) return place.Name;
        }

        return null;
    }
}
