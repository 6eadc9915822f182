/*
 * Parses a compact text table of ionic radii once into a dictionary keyed by element symbol,
 * charge and coordination number, then answers lookups from it. The table splits on semicolons
 * into ions and on commas into coordination entries. A custom comparer matches symbols without
 * regard to case, so "fe" and "Fe" find the same entries. A lookup never throws for an absent key:
 * it returns NaN instead, and a null element is looked up as an empty symbol.
 */
using System.Globalization;

namespace Pelrenia.Objects.Atoms;

/// <summary>
/// Effective ionic radii (Å) of Shannon (1976), Acta Cryst. A32, 751-767, for the common ions and
/// coordination numbers (high-spin values for Fe, Mn, Co).
/// </summary>
public static class ShannonRadii
{
    // Element charge: coordination number radius, ...
    private const string Table =
        "O -2: 2 1.35, 3 1.36, 4 1.38, 6 1.40, 8 1.42; F -1: 2 1.285, 3 1.30, 4 1.31, 6 1.33; Cl -1: 6 1.81; Br -1: 6 1.96; I -1: 6 2.20; S -2: 6 1.84; " +
        "Li 1: 4 0.59, 6 0.76, 8 0.92; Na 1: 4 0.99, 6 1.02, 7 1.12, 8 1.18, 9 1.24, 12 1.39; K 1: 6 1.38, 8 1.51, 9 1.55, 10 1.59, 12 1.64; " +
        "Rb 1: 6 1.52, 8 1.61, 12 1.72; Cs 1: 6 1.67, 8 1.74, 12 1.88; Ag 1: 6 1.15; Be 2: 4 0.27, 6 0.45; Mg 2: 4 0.57, 5 0.66, 6 0.72, 8 0.89; " +
        "Ca 2: 6 1.00, 7 1.06, 8 1.12, 9 1.18, 10 1.23, 12 1.34; Sr 2: 6 1.18, 8 1.26, 10 1.36, 12 1.44; Ba 2: 6 1.35, 8 1.42, 10 1.52, 12 1.61; " +
        "Fe 2: 4 0.63, 6 0.78, 8 0.92; Mn 2: 4 0.66, 6 0.83; Co 2: 6 0.745; Ni 2: 4 0.55, 6 0.69; Cu 2: 4 0.57, 5 0.65, 6 0.73; Zn 2: 4 0.60, 5 0.68, 6 0.74; " +
        "Cd 2: 6 0.95; Pb 2: 6 1.19, 8 1.29; B 3: 3 0.01, 4 0.11; Al 3: 4 0.39, 5 0.48, 6 0.535; Ga 3: 4 0.47, 6 0.62; In 3: 6 0.80; Fe 3: 4 0.49, 6 0.645; " +
        "Cr 3: 6 0.615; Y 3: 6 0.90, 8 1.019; La 3: 6 1.032, 8 1.16, 9 1.216, 12 1.36; Bi 3: 6 1.03; C 4: 3 -0.08, 4 0.15; Si 4: 4 0.26, 6 0.40; " +
        "Ge 4: 4 0.39, 6 0.53; Ti 4: 4 0.42, 5 0.51, 6 0.605, 8 0.74; Zr 4: 6 0.72, 7 0.78, 8 0.84; Sn 4: 6 0.69; Ce 4: 6 0.87, 8 0.97; U 4: 8 1.00; " +
        "P 5: 4 0.17; V 5: 4 0.355, 6 0.54; Nb 5: 6 0.64; Ta 5: 6 0.64; S 6: 4 0.12; Mo 6: 4 0.41, 6 0.59; W 6: 4 0.42, 6 0.60";

    /// <summary>
    /// The static initializer runs Build, so a malformed Table fails when the class is first used,
    /// not at lookup time.
    /// </summary>
    private static readonly Dictionary<(string Element, int Charge, int Coordination), double> Radii = Build();

    /// <summary>The radius of the ion in the given coordination; NaN where the table has none.</summary>
    public static double IonicRadius(string element, int charge, int coordination) =>
        Radii.TryGetValue((element ?? string.Empty, charge, coordination), out double radius) ? radius : double.NaN;

    private static Dictionary<(string, int, int), double> Build()
    {
        // The comparer must be passed here; without it, tuple equality would compare symbols by
        // case.
        var radii = new Dictionary<(string, int, int), double>(StringTupleComparer.Instance);
        // Each ion has the form "Symbol charge: cn radius, cn radius". For example, "Fe 3: 4 0.49,
        // 6 0.645" yields (Fe, 3, 4) → 0.49 and (Fe, 3, 6) → 0.645.
        foreach (string ion in Table.Split(';'))
        {
            string[] parts = ion.Split(':');
            // Trim strips the space left after each semicolon. The charge keeps its sign, so "O
            // -2" parses to −2.
            string[] name = parts[0].Trim().Split(' ');
            int charge = int.Parse(name[1], CultureInfo.InvariantCulture);
            foreach (string entry in parts[1].Split(','))
            {
                string[] f = entry.Trim().Split(' ');
                // Indexer assignment means a repeated key keeps the later radius instead of
                // throwing. The invariant culture keeps the decimal point independent of the
                // machine.
                radii[(name[0], charge, int.Parse(f[0], CultureInfo.InvariantCulture))] = double.Parse(f[1], CultureInfo.InvariantCulture);
            }
        }
        return radii;
    }

    // Element symbols compare without case.
    private sealed class StringTupleComparer : IEqualityComparer<(string, int, int)>
    {
        /// <summary>
        /// A single stateless instance serves every dictionary.
        /// </summary>
        public static readonly StringTupleComparer Instance = new();
        public bool Equals((string, int, int) x, (string, int, int) y) =>
            string.Equals(x.Item1, y.Item1, StringComparison.OrdinalIgnoreCase) && x.Item2 == y.Item2 && x.Item3 == y.Item3;
        /// <summary>
        /// The hash uses the same case-insensitive string hash that Equals uses, so keys differing
        /// only in case share a bucket. The two methods must change together.
        /// </summary>
        public int GetHashCode((string, int, int) value) =>
            HashCode.Combine(StringComparer.OrdinalIgnoreCase.GetHashCode(value.Item1), value.Item2, value.Item3);
    }
}
