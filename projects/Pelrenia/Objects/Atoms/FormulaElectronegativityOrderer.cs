using System.Globalization;
using System.Text.RegularExpressions;

namespace Pelrenia.Objects.Atoms;

/// <summary>
/// Orders the elements of a sum formula for display by Pauling electronegativity, the most electropositive
/// first ("C Ca O3" shows as "Ca C O3"). Counts stay with their element; equal values keep the written order.
/// </summary>
public static class FormulaElectronegativityOrderer
{
    /// <summary>Pauling electronegativities by atomic number (H to Lr); "-" where the element has none.</summary>
    private const string Table =
        "H 2.20 He - Li 0.98 Be 1.57 B 2.04 C 2.55 N 3.04 O 3.44 F 3.98 Ne - " +
        "Na 0.93 Mg 1.31 Al 1.61 Si 1.90 P 2.19 S 2.58 Cl 3.16 Ar - K 0.82 Ca 1.00 " +
        "Sc 1.36 Ti 1.54 V 1.63 Cr 1.66 Mn 1.55 Fe 1.83 Co 1.88 Ni 1.91 Cu 1.90 Zn 1.65 " +
        "Ga 1.81 Ge 2.01 As 2.18 Se 2.55 Br 2.96 Kr 3.00 Rb 0.82 Sr 0.95 Y 1.22 Zr 1.33 " +
        "Nb 1.6 Mo 2.16 Tc 1.9 Ru 2.2 Rh 2.28 Pd 2.20 Ag 1.93 Cd 1.69 In 1.78 Sn 1.96 " +
        "Sb 2.05 Te 2.1 I 2.66 Xe 2.60 Cs 0.79 Ba 0.89 La 1.10 Ce 1.12 Pr 1.13 Nd 1.14 " +
        "Pm 1.13 Sm 1.17 Eu 1.2 Gd 1.2 Tb 1.1 Dy 1.22 Ho 1.23 Er 1.24 Tm 1.25 Yb 1.1 " +
        "Lu 1.27 Hf 1.3 Ta 1.5 W 2.36 Re 1.9 Os 2.2 Ir 2.20 Pt 2.28 Au 2.54 Hg 2.00 " +
        "Tl 1.62 Pb 2.33 Bi 2.02 Po 2.0 At 2.2 Rn 2.2 Fr 0.7 Ra 0.9 Ac 1.1 Th 1.3 " +
        "Pa 1.5 U 1.38 Np 1.36 Pu 1.28 Am 1.3 Cm 1.3 Bk 1.3 Cf 1.3 Es 1.3 Fm 1.3 " +
        "Md 1.3 No 1.3 Lr 1.3";

    internal static readonly Dictionary<string, double> Electronegativity = Build();

    private static readonly Regex Part = new(@"^(?:[A-Z][a-z]?(?:\d+(?:\.\d+)?)?)+$", RegexOptions.Compiled);
    private static readonly Regex Token = new(@"(?<sym>[A-Z][a-z]?)(?<cnt>\d+(?:\.\d+)?)?", RegexOptions.Compiled);

    /// <summary>
    /// The formula with its elements reordered, separated as written (by spaces or not); the dashes around a COD
    /// formula ("- Al2 O3 -") are dropped. A formula with groups, charges or symbols that are no element is
    /// returned as written; elements with no electronegativity (He, Ne, Ar) go last.
    /// </summary>
    public static string Order(string formula)
    {
        if (string.IsNullOrWhiteSpace(formula))
            return formula;
        string core = formula.Trim().Trim('-').Trim();
        string[] parts = core.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
        if (parts.Length == 0 || !parts.All(p => Part.IsMatch(p)))
            return formula;
        var tokens = parts.SelectMany(p => Token.Matches(p)).ToList();
        if (!tokens.All(t => Electronegativity.ContainsKey(t.Groups["sym"].Value)))
            return formula;
        IEnumerable<string> ordered = tokens
            .OrderBy(t => Electronegativity[t.Groups["sym"].Value] is var x && double.IsNaN(x) ? double.MaxValue : x)
            .Select(t => t.Value);
        return string.Join(parts.Length > 1 ? " " : "", ordered);
    }

    private static Dictionary<string, double> Build()
    {
        string[] f = Table.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        var values = new Dictionary<string, double>(f.Length / 2, StringComparer.Ordinal);
        for (int i = 0; i < f.Length; i += 2)
            values[f[i]] = f[i + 1] == "-" ? double.NaN : double.Parse(f[i + 1], CultureInfo.InvariantCulture);
        return values;
    }
}
