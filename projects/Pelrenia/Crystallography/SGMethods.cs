namespace Pelrenia.Crystallography;

/// <summary>Look-ups in the space-group catalogue.</summary>
public static class SGMethods
{
    private static readonly Lazy<(Dictionary<string, int> Exact, Dictionary<string, int> Folded)> Names = new(BuildNames);

    /// <summary>
    /// The setting a symbol names: a Hall symbol, a full or short Hermann-Mauguin symbol (spaces and
    /// underscores optional, <c>:1</c>, <c>:2</c>, <c>:H</c>, <c>:R</c> for the setting) or the space-group
    /// number. A symbol that names none gives <c>new SpaceGroupInfo()</c> (ITC number 0).
    /// </summary>
    public static SpaceGroupInfo GetSpaceGroup(string symbol)
    {
        if (string.IsNullOrWhiteSpace(symbol)) return new SpaceGroupInfo();
        string key = Normalize(symbol);
        var (exact, folded) = Names.Value;
        if (exact.TryGetValue(key, out int index) || folded.TryGetValue(key.ToUpperInvariant(), out index))
            return Symbols.SpaceGroups[index];
        return new SpaceGroupInfo();
    }

    /// <summary>The display text of the setting at <paramref name="index"/>; empty when there is none.</summary>
    public static string GetSpaceGroupString(int index) =>
        index >= 0 && index < Symbols.SpaceGroups.Length ? Symbols.SpaceGroups[index].ToString() : string.Empty;

    /// <summary>Monoclinic unique axis of a setting: 0 for b, 1 for c, 2 for a; 0 for the other systems.</summary>
    public static byte AxisChoice(SpaceGroupInfo info)
    {
        if (info.Lattice != Symbols.Lattice.Monoclinic || string.IsNullOrEmpty(info.Qualifier)) return 0;
        return info.Qualifier.TrimStart('-')[0] switch { 'c' => 1, 'a' => 2, _ => 0 };
    }

    /// <summary>The Laue class of a space-group number; null outside 1 to 230.</summary>
    public static Symbols.Laue? GetLaue(ref byte itcNumber) => itcNumber switch
    {
        0 => null,
        <= 2 => Symbols.Laue.L_1,
        <= 15 => Symbols.Laue.L2m,
        <= 74 => Symbols.Laue.Lmmm,
        <= 88 => Symbols.Laue.L4m,
        <= 142 => Symbols.Laue.L4mmm,
        <= 148 => Symbols.Laue.L_3,
        149 or 151 or 153 or 157 or 159 or 162 or 163 => Symbols.Laue.L_31m,
        <= 167 => Symbols.Laue.L_3m1,
        <= 176 => Symbols.Laue.L6m,
        <= 194 => Symbols.Laue.L6mmm,
        <= 206 => Symbols.Laue.Lm_3,
        <= 230 => Symbols.Laue.Lm_3m,
        _ => null
    };

    /// <summary>The Hermann-Mauguin symbol of a space-group number's Laue class (m-3m, 4/mmm, -1, ...); null outside 1 to 230.</summary>
    public static string? GetLaueSymbol(byte itcNumber) =>
        GetLaue(ref itcNumber) is { } laue ? new[] { "-1", "2/m", "mmm", "4/m", "4/mmm", "-3", "-3m1", "-31m", "6/m", "6/mmm", "m-3", "m-3m" }[(int)laue] : null;

    private static string Normalize(string symbol) =>
        symbol.Trim().Replace(" ", string.Empty).Replace("_", string.Empty);

    private static (Dictionary<string, int>, Dictionary<string, int>) BuildNames()
    {
        var exact = new Dictionary<string, int>(StringComparer.Ordinal);
        var folded = new Dictionary<string, int>(StringComparer.Ordinal);
        void Add(string name, int index)
        {
            if (string.IsNullOrEmpty(name)) return;
            string key = Normalize(name);
            exact.TryAdd(key, index);
            folded.TryAdd(key.ToUpperInvariant(), index);
        }

        SpaceGroupInfo[] groups = Symbols.SpaceGroups;
        // The most specific names first: a name that several settings share (a short symbol, a
        // symbol without its origin choice, a number) belongs to the first setting in catalogue order.
        foreach (SpaceGroupInfo g in groups) { Add(g.HermannMauguin, g.Index); Add(g.Hall, g.Index); }
        foreach (SpaceGroupInfo g in groups) Add(g.ShortHM, g.Index);
        foreach (SpaceGroupInfo g in groups)
        {
            int colon = g.HermannMauguin.IndexOf(':');
            if (colon > 0) { Add(g.HermannMauguin[..colon], g.Index); Add(g.ShortHM[..g.ShortHM.IndexOf(':')], g.Index); }
        }
        foreach (SpaceGroupInfo g in groups) Add(g.ITCNumber.ToString(System.Globalization.CultureInfo.InvariantCulture), g.Index);
        return (exact, folded);
    }
}
