namespace Pelrenia.Diffractometer;

/// <summary>
/// Densities (g/cm³, solid at room temperature) of the elements a K-beta filter or an absorber foil
/// is made of. The symbols keep the language's capitalization; a look-up ignores case and spaces around.
/// </summary>
public static class ElementDensity
{
    private static readonly Dictionary<string, double> Densities = new(StringComparer.OrdinalIgnoreCase)
    {
        ["Be"] = 1.85, ["C"] = 2.267, ["Al"] = 2.70, ["Si"] = 2.329, ["Ti"] = 4.506, ["V"] = 6.11,
        ["Cr"] = 7.19, ["Mn"] = 7.21, ["Fe"] = 7.874, ["Co"] = 8.90, ["Ni"] = 8.908, ["Cu"] = 8.96,
        ["Zn"] = 7.14, ["Ga"] = 5.91, ["Ge"] = 5.323, ["Y"] = 4.472, ["Zr"] = 6.52, ["Nb"] = 8.57,
        ["Mo"] = 10.28, ["Ru"] = 12.45, ["Rh"] = 12.41, ["Pd"] = 12.023, ["Ag"] = 10.49, ["Cd"] = 8.65,
        ["In"] = 7.31, ["Sn"] = 7.287, ["Hf"] = 13.31, ["Ta"] = 16.69, ["W"] = 19.25, ["Pt"] = 21.45,
        ["Au"] = 19.30, ["Pb"] = 11.34,
    };

    public static IEnumerable<string> Symbols => Densities.Keys;

    public static bool TryGet(string symbol, out double densityGPerCm3) =>
        Densities.TryGetValue(symbol?.Trim() ?? string.Empty, out densityGPerCm3);
}
