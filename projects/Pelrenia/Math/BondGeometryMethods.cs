using Pelrenia.Crystallography;
using Pelrenia.Math.Matrix;
using Pelrenia.Objects.Atoms;
using Pelrenia.Results;

namespace Pelrenia.Math;

/// <summary>
/// One site of a bond search: its label and atom type, its element, every position it takes in the cell
/// (fractional coordinates) and whether it carries a label of its own.
/// </summary>
public sealed record BondSite(string Label, string Type, short AtomicNumber, double[][] Positions, bool Labeled);

/// <summary>
/// Which pairs of atom types may form a bond, in the terms of the bond valence model: a bond joins a cation
/// and an anion, so two ions that carry a charge of the same sign (Na+ and Ca2+, O2- and Cl-) are no bond.
/// Types written without a charge bond with any type. The bond valence parameters R0 and b of the cation-anion
/// pairs: s = exp((R0 - d) / b).
/// </summary>
public sealed class BondValenceTable
{
    // Published bond valence parameters, b = 0.37 Å: cation charge: R0 (Å) with O2-, F-, Cl-, S2-, N3-. The O2- column and most values
    // given to three decimals are those of Brown and Altermatt (1985), Acta Cryst. B41, 244-247, or later published ones; the others
    // those of Brese and O'Keeffe (1991), Acta Cryst. B47, 192-197.
    private const string BreseOKeeffe =
        "Li 1: 1.466 1.360 1.91 1.94 1.61; Na 1: 1.803 1.677 2.15 2.28 1.93; K 1: 2.132 1.992 2.519 2.59 2.26; Rb 1: 2.263 2.16 2.652 2.70 -; " +
        "Cs 1: 2.417 2.33 2.791 2.89 -; Ag 1: 1.842 1.80 2.09 2.119 1.85; Be 2: 1.381 1.281 1.76 1.83 1.50; Mg 2: 1.693 1.578 2.08 2.18 1.85; " +
        "Ca 2: 1.967 1.842 2.37 2.45 2.14; Sr 2: 2.118 2.019 2.51 2.59 2.23; Ba 2: 2.285 2.188 2.69 2.769 2.47; Mn 2: 1.790 1.698 2.133 2.20 -; " +
        "Fe 2: 1.734 1.650 2.06 2.16 1.86; Co 2: 1.692 1.64 2.01 2.06 -; Ni 2: 1.654 1.596 2.02 1.98 1.70; Cu 2: 1.679 1.594 2.00 - -; " +
        "Zn 2: 1.704 1.62 2.01 2.09 1.77; Cd 2: 1.904 1.811 2.23 2.304 1.96; Pb 2: 2.112 2.03 2.53 2.541 2.18; B 3: 1.371 1.31 1.74 1.82 1.47; " +
        "Al 3: 1.651 1.545 2.03 2.13 1.79; Ga 3: 1.730 1.62 2.07 2.17 1.84; In 3: 1.902 1.79 2.28 2.36 2.03; Fe 3: 1.759 1.679 2.09 2.149 -; " +
        "Cr 3: 1.724 1.657 2.08 2.18 1.85; Y 3: 2.019 1.904 2.40 2.48 2.17; La 3: 2.172 2.02 2.545 2.64 -; Bi 3: 2.094 1.99 2.48 2.57 -; " +
        "C 4: 1.390 1.32 1.76 1.80 1.442; Si 4: 1.624 1.58 2.03 2.126 1.77; Ge 4: 1.748 1.66 2.14 2.217 1.88; Ti 4: 1.815 1.76 2.19 2.24 1.93; " +
        "Zr 4: 1.937 1.854 2.33 2.41 2.11; Sn 4: 1.905 1.84 2.276 2.399 2.06; P 5: 1.617 1.54 2.02 2.12 -; V 5: 1.803 1.71 2.16 2.30 -; " +
        "Nb 5: 1.911 1.87 2.27 2.44 2.01; S 6: 1.624 1.56 2.03 - -; Mo 6: 1.907 1.81 2.28 - -; W 6: 1.917 1.83 2.27 - -";
    private static readonly (string Element, int Charge)[] Anions = [("O", -2), ("F", -1), ("Cl", -1), ("S", -2), ("N", -3)];
    private static readonly BondValenceTable user = new(Builtin());
    private readonly Dictionary<(string Cation, int CationCharge, string Anion, int AnionCharge), (double R0, double B)> parameters;

    private BondValenceTable(Dictionary<(string, int, string, int), (double, double)> parameters) => this.parameters = parameters;

    /// <summary>The table the user's bond searches read.</summary>
    public static BondValenceTable ForUser() => user;

    /// <summary>
    /// The table of a file of bond valence parameters, one pair a line: cation, its charge, anion, its charge, R0, b
    /// (the rows of a bvparm table); lines of any other form are passed over. Without a file, the built-in table.
    /// </summary>
    public static BondValenceTable FromFile(string path)
    {
        if (string.IsNullOrWhiteSpace(path) || !System.IO.File.Exists(path)) return user;
        var read = new Dictionary<(string, int, string, int), (double, double)>();
        foreach (string line in System.IO.File.ReadLines(path))
        {
            string[] f = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            if (f.Length >= 6 && int.TryParse(f[1], System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out int cc)
                && int.TryParse(f[3], System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out int ac)
                && double.TryParse(f[4], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out double r0)
                && double.TryParse(f[5], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out double b))
                read.TryAdd((f[0], cc, f[2], ac), (r0, b));
        }
        return new BondValenceTable(read);
    }

    /// <summary>
    /// R0 (Å) and b of a cation and an anion given by element and charge, in either order. Where the table has the two elements
    /// at other charges only, those of the nearest charges, and Exact false; R0 NaN when it has no such pair of elements.
    /// </summary>
    public (double R0, double B, bool Exact) Parameters(string first, int firstCharge, string second, int secondCharge)
    {
        if (firstCharge < 0) (first, firstCharge, second, secondCharge) = (second, secondCharge, first, firstCharge);
        if (!(firstCharge > 0 && secondCharge < 0)) return (double.NaN, 0.37, false);
        if (parameters.TryGetValue((first, firstCharge, second, secondCharge), out var p)) return (p.R0, p.B, true);
        var near = parameters.Where(e => e.Key.Cation == first && e.Key.Anion == second)
            .OrderBy(e => System.Math.Abs(e.Key.CationCharge - firstCharge) + System.Math.Abs(e.Key.AnionCharge - secondCharge)).ToList();
        return near.Count > 0 ? (near[0].Value.R0, near[0].Value.B, false) : (double.NaN, 0.37, false);
    }

    /// <summary>The charge written at the end of a type: "Fe3+" 3, "O2-" -2, "Na+" 1; NaN when it has none.</summary>
    public static double Oxidation(string type)
    {
        string t = (type ?? string.Empty).Trim();
        if (t.Length == 0 || t[^1] is not ('+' or '-')) return double.NaN;
        string digits = new([.. t[..^1].Reverse().TakeWhile(char.IsDigit).Reverse()]);
        return (t[^1] == '-' ? -1 : 1) * (digits.Length == 0 ? 1 : int.Parse(digits, System.Globalization.CultureInfo.InvariantCulture));
    }

    private static Dictionary<(string, int, string, int), (double, double)> Builtin()
    {
        var table = new Dictionary<(string, int, string, int), (double, double)>();
        foreach (string row in BreseOKeeffe.Split(';'))
        {
            string[] parts = row.Split(':');
            string[] cation = parts[0].Trim().Split(' ');
            string[] r0 = parts[1].Trim().Split(' ');
            for (int k = 0; k < Anions.Length; k++)
                if (r0[k] != "-")
                    table[(cation[0], int.Parse(cation[1], System.Globalization.CultureInfo.InvariantCulture), Anions[k].Element, Anions[k].Charge)] =
                        (double.Parse(r0[k], System.Globalization.CultureInfo.InvariantCulture), 0.37);
        }
        return table;
    }

    internal bool CanBond(string first, string second)
    {
        int a = Charge(first), b = Charge(second);
        return a == 0 || b == 0 || a != b;
    }

    // The sign of the charge written at the end of a type ("Fe3+" +1, "O2-" -1, "Si" 0).
    private static int Charge(string type)
    {
        string t = (type ?? string.Empty).Trim();
        return t.EndsWith('+') ? 1 : t.EndsWith('-') ? -1 : 0;
    }
}

/// <summary>
/// Bond distances and angles between sites: a neighbour is bonded to a centre when their distance is within
/// a factor times the sum of their covalent radii.
/// </summary>
public static class BondGeometryMethods
{
    /// <summary>
    /// Refills <paramref name="distances"/> and <paramref name="angles"/> with the bonds around the first position
    /// of every site and the angles between the bonds of each centre. Site indices are indices into <paramref name="sites"/>.
    /// </summary>
    public static void Compute(BondValenceTable table, List<BondSite> sites, iMatrix metric,
        List<ResultsBondDistance> distances, List<ResultsBondAngle> angles, double factor)
    {
        distances.Clear();
        angles.Clear();
        for (int i = 0; i < sites.Count; i++)
        {
            if (sites[i].Positions is { Length: > 0 })
                Shell(table, sites, metric, i, 0, distances, angles, factor);
        }
    }

    /// <summary>
    /// Refills <paramref name="distances"/> and <paramref name="angles"/> with the bonds around one position
    /// of the site <paramref name="center"/>.
    /// </summary>
    public static void CoordinationShell(BondValenceTable table, List<BondSite> sites, iMatrix metric, int center, int position,
        List<ResultsBondDistance> distances, List<ResultsBondAngle> angles, double factor)
    {
        distances.Clear();
        angles.Clear();
        if ((uint)center < (uint)sites.Count && (uint)position < (uint)sites[center].Positions.Length)
            Shell(table, sites, metric, center, position, distances, angles, factor);
    }

    /// <summary>
    /// The symmetry code n_pqr of a neighbour: operation n of <paramref name="operations"/> (1 based) on the neighbour's declared
    /// coordinates <paramref name="x"/>, then the lattice translation pqr, 5 for none, taken from the centre at its declared coordinates
    /// <paramref name="o"/>; <paramref name="from"/> and <paramref name="to"/> are the centre's first position and the neighbour's
    /// position in the cell, <paramref name="shift"/> the neighbour's lattice shift. Also the operation and the translation, the
    /// operation null (and the code "?position_pqr") when none makes the position.
    /// </summary>
    public static string SymmetryCode(IReadOnlyList<SymmetryOperation> operations, double[] o, double[] from, double[] x, double[] to,
        int position, int[] shift, out SymmetryOperation op, out int[] t)
    {
        for (int n = 0; n < operations.Count; n++)
        {
            op = operations[n];
            var (a, b, c) = op.ApplyToPointRaw(x[0], x[1], x[2]);
            double[] d = [o[0] + to[0] + shift[0] - from[0] - a, o[1] + to[1] + shift[1] - from[1] - b, o[2] + to[2] + shift[2] - from[2] - c];
            int[] u = [.. d.Select(v => (int)System.Math.Round(v))];
            if (Enumerable.Range(0, 3).Any(k => System.Math.Abs(d[k] - u[k]) > 1e-4)) continue;
            t = u;
            return $"{n + 1}_{5 + u[0]}{5 + u[1]}{5 + u[2]}";
        }
        (op, t) = (null, null);
        return $"?{position}_{5 + shift[0]}{5 + shift[1]}{5 + shift[2]}";
    }

    private static void Shell(BondValenceTable table, List<BondSite> sites, iMatrix metric, int center, int position,
        List<ResultsBondDistance> distances, List<ResultsBondAngle> angles, double factor)
    {
        double[,] g = new double[3, 3];
        for (int r = 0; r < 3; r++)
            for (int c = 0; c < 3; c++)
                g[r, c] = metric[r, c];
        double[] reciprocal = ReciprocalLengths(g);
        BondSite central = sites[center];
        double[] origin = central.Positions[position];
        double centralRadius = AtomicWeight.GetCovalentRadius(central.AtomicNumber);
        var shell = new List<(ResultsBondDistance Bond, double[] Vector)>();

        for (int j = 0; j < sites.Count; j++)
        {
            BondSite neighbor = sites[j];
            double reach = factor * (centralRadius + AtomicWeight.GetCovalentRadius(neighbor.AtomicNumber));
            if (!(reach > 0) || !table.CanBond(central.Type, neighbor.Type))
                continue;
            for (int p = 0; p < neighbor.Positions.Length; p++)
            {
                double[] delta = [neighbor.Positions[p][0] - origin[0], neighbor.Positions[p][1] - origin[1], neighbor.Positions[p][2] - origin[2]];
                // Every cell whose copy of the position may lie within reach, axis by axis.
                int[] low = new int[3], high = new int[3];
                for (int k = 0; k < 3; k++)
                {
                    double extent = reach * reciprocal[k];
                    low[k] = (int)System.Math.Ceiling(-delta[k] - extent);
                    high[k] = (int)System.Math.Floor(-delta[k] + extent);
                }
                for (int ta = low[0]; ta <= high[0]; ta++)
                    for (int tb = low[1]; tb <= high[1]; tb++)
                        for (int tc = low[2]; tc <= high[2]; tc++)
                        {
                            double[] v = [delta[0] + ta, delta[1] + tb, delta[2] + tc];
                            double d = System.Math.Sqrt(Dot(g, v, v));
                            // The centre itself is no neighbour.
                            if (d < 1e-4 || d > reach)
                                continue;
                            shell.Add((new ResultsBondDistance
                            {
                                CentralLabel = central.Label, CentralType = central.Type, CentralSiteIndex = center, CentralUnlabeled = !central.Labeled,
                                NeighborLabel = neighbor.Label, NeighborType = neighbor.Type, NeighborSiteIndex = j, NeighborPositionIndex = p,
                                NeighborUnlabeled = !neighbor.Labeled, LatticeShift = [ta, tb, tc], Distance = d,
                            }, v));
                        }
            }
        }

        shell.Sort((x, y) => x.Bond.Distance.CompareTo(y.Bond.Distance));
        distances.AddRange(shell.Select(s => s.Bond));
        for (int m = 0; m < shell.Count; m++)
            for (int n = m + 1; n < shell.Count; n++)
            {
                ResultsBondDistance first = shell[m].Bond, second = shell[n].Bond;
                double cos = Dot(g, shell[m].Vector, shell[n].Vector) / (first.Distance * second.Distance);
                angles.Add(new ResultsBondAngle
                {
                    CentralLabel = central.Label, CentralSiteIndex = center, CentralUnlabeled = !central.Labeled,
                    Neighbor1Label = first.NeighborLabel, Neighbor1SiteIndex = first.NeighborSiteIndex, Neighbor1PositionIndex = first.NeighborPositionIndex,
                    Neighbor1Shift = first.LatticeShift, Neighbor1Unlabeled = first.NeighborUnlabeled,
                    Neighbor2Label = second.NeighborLabel, Neighbor2SiteIndex = second.NeighborSiteIndex, Neighbor2PositionIndex = second.NeighborPositionIndex,
                    Neighbor2Shift = second.LatticeShift, Neighbor2Unlabeled = second.NeighborUnlabeled,
                    Angle = System.Math.Acos(System.Math.Clamp(cos, -1, 1)) * 180 / System.Math.PI,
                });
            }
    }

    private static double Dot(double[,] g, double[] u, double[] v)
    {
        double s = 0;
        for (int r = 0; r < 3; r++)
            for (int c = 0; c < 3; c++)
                s += u[r] * g[r, c] * v[c];
        return s;
    }

    // |a*|, |b*|, |c*|: the square roots of the diagonal of the inverse metric, so that a distance R spans R·|a*| along a.
    private static double[] ReciprocalLengths(double[,] g)
    {
        double det = g[0, 0] * (g[1, 1] * g[2, 2] - g[1, 2] * g[2, 1])
                   - g[0, 1] * (g[1, 0] * g[2, 2] - g[1, 2] * g[2, 0])
                   + g[0, 2] * (g[1, 0] * g[2, 1] - g[1, 1] * g[2, 0]);
        return
        [
            System.Math.Sqrt((g[1, 1] * g[2, 2] - g[1, 2] * g[2, 1]) / det),
            System.Math.Sqrt((g[0, 0] * g[2, 2] - g[0, 2] * g[2, 0]) / det),
            System.Math.Sqrt((g[0, 0] * g[1, 1] - g[0, 1] * g[1, 0]) / det),
        ];
    }
}
