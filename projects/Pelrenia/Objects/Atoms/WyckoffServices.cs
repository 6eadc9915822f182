using System.Collections.Concurrent;
using System.Globalization;
using System.Reflection;
using Pelrenia.Crystallography;

namespace Pelrenia.Objects.Atoms;

/// <summary>
/// The Wyckoff positions of every setting of <see cref="Symbols.SpaceGroups"/>, read from the table
/// <c>wyckoff-positions.txt</c> (International Tables letters, multiplicities, site-symmetry point
/// groups and first-point triplets of each Hall symbol, generated with cctbx's sgtbx Wyckoff tables,
/// constants written in [0, 1) as the Tables write them), and the matching of points to them.
/// </summary>
public class WyckoffServices : IWyckoffServices
{
    private const double Tolerance = 1e-3;

    private static readonly Lazy<Dictionary<string, string>> Table = new(Load);
    private static readonly ConcurrentDictionary<string, WyckoffInfo[]> ByHall = new();
    private static readonly ConcurrentDictionary<string, IReadOnlyList<SymmetryOperation>> Operations = new();

    /// <summary>The Wyckoff positions of a setting, letter a first; empty for an unknown Hall symbol.</summary>
    public static WyckoffInfo[] GetWyckoffInfos(string hall)
    {
        if (string.IsNullOrWhiteSpace(hall)) return [];
        return ByHall.GetOrAdd(hall, h => Table.Value.TryGetValue(h, out string line)
            ? [.. line.Split(';').Select(e => e.Split(' ')).Select(f =>
                new WyckoffInfo(h, f[0][0], int.Parse(f[1], CultureInfo.InvariantCulture), f[2], f[3]))]
            : []);
    }

    public WyckoffInfo GetWyckoffInfo(WyckoffInfo[] wyckoffInfos, double x, double y, double z)
    {
        if (wyckoffInfos is not { Length: > 0 } || double.IsNaN(x) || double.IsNaN(y) || double.IsNaN(z)) return null;
        // The position of the fewest points that passes through the point or one of its images.
        foreach (WyckoffInfo info in wyckoffInfos.OrderBy(w => w.Multiplicity))
            if (Nearest(info, x, y, z).Distance <= Tolerance) return info;
        return null;
    }

    public (double X, double Y, double Z) CalculePosition(WyckoffInfo wyckoffInfo, double x, double y, double z)
    {
        double[] p = Nearest(wyckoffInfo, x, y, z).Point;
        return (SymmetryOperation.Reduce(p[0]), SymmetryOperation.Reduce(p[1]), SymmetryOperation.Reduce(p[2]));
    }

    /// <summary>
    /// The coordinates of the Wyckoff position's first point as Pelrenia text: fixed coordinates as
    /// fractions, a free parameter declared with its value where it first stands (<c>(x = 0.1234)</c>)
    /// and named by its letter where it stands again.
    /// </summary>
    public (string X, string Y, string Z) GetPelreniaTextFromWyckoff(WyckoffInfo wyckoffInfo, double x, double y, double z)
    {
        double[] parameters = Nearest(wyckoffInfo, x, y, z).Parameters;
        var declared = new HashSet<char>();
        string[] parts = wyckoffInfo.Position.Split(',');
        for (int i = 0; i < 3; i++)
        {
            var text = new System.Text.StringBuilder();
            foreach (char c in parts[i])
            {
                int k = "xyz".IndexOf(c);
                // 2x is written 2*x so that the text reads as a product.
                if (k >= 0 && text.Length > 0 && char.IsDigit(text[^1])) text.Append('*');
                if (k >= 0 && declared.Add(c))
                    text.Append('(').Append(c).Append(" = ").Append(System.Math.Round(SymmetryOperation.Reduce(parameters[k]), 6).ToString("G", CultureInfo.InvariantCulture)).Append(')');
                else text.Append(c);
            }
            parts[i] = text.ToString();
        }
        return (parts[0], parts[1], parts[2]);
    }

    /// <summary>A triplet such as <c>-x+1/2,2x,1/4</c> as coordinates = M · (x, y, z) + o.</summary>
    internal static (double[,] Matrix, double[] Offset) ParseTriplet(string triplet)
    {
        var m = new double[3, 3];
        var o = new double[3];
        string[] parts = triplet.Split(',');
        for (int i = 0; i < 3; i++)
        {
            string s = parts[i];
            int pos = 0;
            while (pos < s.Length)
            {
                double sign = 1;
                if (s[pos] is '+' or '-') { sign = s[pos] == '-' ? -1 : 1; pos++; }
                int start = pos;
                while (pos < s.Length && (char.IsDigit(s[pos]) || s[pos] is '/' or '.')) pos++;
                double number = start == pos ? 1 : Fraction(s[start..pos]);
                int k = pos < s.Length ? "xyz".IndexOf(s[pos]) : -1;
                if (k >= 0) { m[i, k] += sign * number; pos++; }
                else o[i] += sign * number;
            }
        }
        return (m, o);
    }

    private static double Fraction(string s)
    {
        string[] f = s.Split('/');
        double v = double.Parse(f[0], CultureInfo.InvariantCulture);
        return f.Length > 1 ? v / double.Parse(f[1], CultureInfo.InvariantCulture) : v;
    }

    internal static double[] Apply(WyckoffInfo w, double[] p)
    {
        var c = new double[3];
        for (int i = 0; i < 3; i++)
            c[i] = w.Offset[i] + w.Matrix[i, 0] * p[0] + w.Matrix[i, 1] * p[1] + w.Matrix[i, 2] * p[2];
        return c;
    }

    /// <summary>
    /// Over the images of (x, y, z) under the group and its neighbouring lattice translations, the one
    /// nearest to the position's first-point line, plane or point: the parameters that give that
    /// point, the point, and its distance (largest coordinate difference).
    /// </summary>
    private static (double Distance, double[] Parameters, double[] Point) Nearest(WyckoffInfo w, double x, double y, double z)
    {
        IReadOnlyList<SymmetryOperation> operations = Operations.GetOrAdd(w.Hall, h => SpaceGroupOperations.FromSymbol(h)!.Operations);
        (double Distance, double[] Parameters, double[] Point) best = (double.MaxValue, [x, y, z], [x, y, z]);
        foreach (SymmetryOperation op in operations)
        {
            var (ix, iy, iz) = op.ApplyToPoint(x, y, z);
            for (int n = 0; n < 27; n++)
            {
                double[] c = [ix + n % 3 - 1, iy + n / 3 % 3 - 1, iz + n / 9 - 1];
                double[] p = LeastSquares(w, c);
                double[] q = Apply(w, p);
                double d = System.Math.Max(System.Math.Abs(q[0] - c[0]), System.Math.Max(System.Math.Abs(q[1] - c[1]), System.Math.Abs(q[2] - c[2])));
                if (d < best.Distance) best = (d, p, q);
            }
        }
        return best;
    }

    /// <summary>The parameters whose point of the position is nearest to c: the normal equations over the free columns.</summary>
    private static double[] LeastSquares(WyckoffInfo w, double[] c)
    {
        double[] r = [c[0] - w.Offset[0], c[1] - w.Offset[1], c[2] - w.Offset[2]];
        var a = new double[3, 3];
        var b = new double[3];
        for (int j = 0; j < 3; j++)
        {
            for (int k = 0; k < 3; k++)
                for (int i = 0; i < 3; i++) a[j, k] += w.Matrix[i, j] * w.Matrix[i, k];
            for (int i = 0; i < 3; i++) b[j] += w.Matrix[i, j] * r[i];
        }
        // A parameter that does not appear gets a unit row, so the system stays solvable.
        for (int j = 0; j < 3; j++)
            if (a[j, j] == 0) a[j, j] = 1;
        return Solve3(a, b);
    }

    private static double[] Solve3(double[,] a, double[] b)
    {
        double det = Det(a);
        var x = new double[3];
        for (int k = 0; k < 3; k++)
        {
            var m = (double[,])a.Clone();
            for (int i = 0; i < 3; i++) m[i, k] = b[i];
            x[k] = Det(m) / det;
        }
        return x;
    }

    private static double Det(double[,] m) =>
        m[0, 0] * (m[1, 1] * m[2, 2] - m[1, 2] * m[2, 1]) - m[0, 1] * (m[1, 0] * m[2, 2] - m[1, 2] * m[2, 0]) + m[0, 2] * (m[1, 0] * m[2, 1] - m[1, 1] * m[2, 0]);

    private static Dictionary<string, string> Load()
    {
        using Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("Pelrenia.Objects.Atoms.wyckoff-positions.txt")!;
        using var reader = new StreamReader(stream);
        var table = new Dictionary<string, string>(StringComparer.Ordinal);
        while (reader.ReadLine() is { } line)
        {
            int bar = line.IndexOf('|');
            if (bar > 0) table[line[..bar]] = line[(bar + 1)..];
        }
        return table;
    }
}
