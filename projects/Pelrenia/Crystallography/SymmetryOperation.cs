using System.Globalization;
using System.Text;

namespace Pelrenia.Crystallography;

/// <summary>
/// One symmetry operation (W, w) of a space group in fractional coordinates: x' = W x + w,
/// with an integer rotation part and a translation part.
/// </summary>
public sealed class SymmetryOperation
{
    private readonly int[,] r;
    private readonly double[] t;

    public SymmetryOperation(int[,] rotation, double[] translation)
    {
        r = (int[,])rotation.Clone();
        t = [translation[0], translation[1], translation[2]];
    }

    /// <summary>Element (row, column) of the rotation part.</summary>
    public int R(int row, int column) => r[row, column];

    /// <summary>Component i of the translation part.</summary>
    public double T(int i) => t[i];

    public int[,] GetRotation() => (int[,])r.Clone();

    public int Trace => r[0, 0] + r[1, 1] + r[2, 2];

    public int Determinant =>
        r[0, 0] * (r[1, 1] * r[2, 2] - r[1, 2] * r[2, 1])
        - r[0, 1] * (r[1, 0] * r[2, 2] - r[1, 2] * r[2, 0])
        + r[0, 2] * (r[1, 0] * r[2, 1] - r[1, 1] * r[2, 0]);

    public bool IsRotationIdentity =>
        r[0, 0] == 1 && r[1, 1] == 1 && r[2, 2] == 1
        && r[0, 1] == 0 && r[0, 2] == 0 && r[1, 0] == 0 && r[1, 2] == 0 && r[2, 0] == 0 && r[2, 1] == 0;

    /// <summary>The image of a point, not reduced into the unit cell.</summary>
    public (double X, double Y, double Z) ApplyToPointRaw(double x, double y, double z) =>
        (r[0, 0] * x + r[0, 1] * y + r[0, 2] * z + t[0],
         r[1, 0] * x + r[1, 1] * y + r[1, 2] * z + t[1],
         r[2, 0] * x + r[2, 1] * y + r[2, 2] * z + t[2]);

    /// <summary>The image of a point, reduced into [0, 1).</summary>
    public (double X, double Y, double Z) ApplyToPoint(double x, double y, double z)
    {
        var (px, py, pz) = ApplyToPointRaw(x, y, z);
        return (Reduce(px), Reduce(py), Reduce(pz));
    }

    /// <summary>This operation after <paramref name="other"/>: x -> this(other(x)), translation reduced into [0, 1).</summary>
    public SymmetryOperation Multiply(SymmetryOperation other)
    {
        var m = new int[3, 3];
        var v = new double[3];
        for (int i = 0; i < 3; i++)
        {
            for (int j = 0; j < 3; j++)
                for (int k = 0; k < 3; k++)
                    m[i, j] += r[i, k] * other.r[k, j];
            v[i] = Reduce(r[i, 0] * other.t[0] + r[i, 1] * other.t[1] + r[i, 2] * other.t[2] + t[i]);
        }
        return new SymmetryOperation(m, v);
    }

    /// <summary>The same rotation with the translation t + (I - W) s: the operation seen from an origin moved by -s.</summary>
    public SymmetryOperation ShiftOrigin(double[] s)
    {
        var v = new double[3];
        for (int i = 0; i < 3; i++)
            v[i] = Reduce(t[i] + s[i] - (r[i, 0] * s[0] + r[i, 1] * s[1] + r[i, 2] * s[2]));
        return new SymmetryOperation(r, v);
    }

    /// <summary>A text key of the operation with its translation taken modulo 1 (to 1/48 of the cell).</summary>
    internal string Key()
    {
        var sb = new StringBuilder(RotationKey(), 32);
        for (int i = 0; i < 3; i++)
            sb.Append((int)System.Math.Round(Reduce(t[i]) * 48) % 48).Append(',');
        return sb.ToString();
    }

    /// <summary>A text key of the rotation part alone.</summary>
    internal string RotationKey() => string.Join(",", r.Cast<int>()) + ",";

    internal static double Reduce(double x)
    {
        double f = x - System.Math.Floor(x);
        return f > 1 - 1e-9 ? 0 : f;
    }

    /// <summary>The operation written as a coordinate triplet, for example <c>-x+1/2,y,-z</c>.</summary>
    public string ToXyzString()
    {
        string[] axes = ["x", "y", "z"];
        var parts = new string[3];
        for (int i = 0; i < 3; i++)
        {
            var sb = new StringBuilder();
            for (int j = 0; j < 3; j++)
            {
                if (r[i, j] == 0) continue;
                sb.Append(r[i, j] < 0 ? "-" : sb.Length > 0 ? "+" : "");
                if (System.Math.Abs(r[i, j]) != 1) sb.Append(System.Math.Abs(r[i, j]));
                sb.Append(axes[j]);
            }
            double v = t[i] - System.Math.Round(t[i]) == 0 && t[i] == 0 ? 0 : t[i];
            if (System.Math.Abs(v) > 1e-9)
                sb.Append(v < 0 ? "-" : sb.Length > 0 ? "+" : "").Append(Fraction(System.Math.Abs(v)));
            parts[i] = sb.Length == 0 ? "0" : sb.ToString();
        }
        return string.Join(",", parts);
    }

    private static string Fraction(double v)
    {
        foreach (int d in new[] { 1, 2, 3, 4, 6, 8, 12, 24 })
        {
            double n = v * d;
            if (System.Math.Abs(n - System.Math.Round(n)) < 1e-6)
                return d == 1 ? ((int)System.Math.Round(n)).ToString(CultureInfo.InvariantCulture)
                    : ((int)System.Math.Round(n)).ToString(CultureInfo.InvariantCulture) + "/" + d.ToString(CultureInfo.InvariantCulture);
        }
        return v.ToString("0.######", CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Reads a coordinate triplet as CIF writes it (<c>-x+1/2, y, 'z'</c>, <c>x-y,x,z+0.5</c>);
    /// false when the text is no such triplet.
    /// </summary>
    public static bool TryParseXyz(string text, ref SymmetryOperation op)
    {
        if (string.IsNullOrWhiteSpace(text)) return false;
        string s = text.Trim().Trim('\'', '"').Replace(" ", "").ToLowerInvariant();
        string[] parts = s.Split(',');
        if (parts.Length != 3) return false;
        var m = new int[3, 3];
        var v = new double[3];
        for (int i = 0; i < 3; i++)
        {
            string p = parts[i];
            if (p.Length == 0) return false;
            int pos = 0;
            while (pos < p.Length)
            {
                int sign = 1;
                if (p[pos] == '+' || p[pos] == '-') { sign = p[pos] == '-' ? -1 : 1; pos++; }
                if (pos >= p.Length) return false;
                int start = pos;
                while (pos < p.Length && (char.IsDigit(p[pos]) || p[pos] == '.' || p[pos] == '/')) pos++;
                string number = p[start..pos];
                if (pos < p.Length && p[pos] is 'x' or 'y' or 'z')
                {
                    int coefficient = 1;
                    if (number.Length > 0 && !int.TryParse(number, NumberStyles.Integer, CultureInfo.InvariantCulture, out coefficient)) return false;
                    m[i, p[pos] - 'x'] += sign * coefficient;
                    pos++;
                }
                else
                {
                    if (number.Length == 0 || !TryNumber(number, out double value)) return false;
                    // A coefficient written before the axis with '*' is not CIF; it is refused.
                    if (pos < p.Length && p[pos] != '+' && p[pos] != '-') return false;
                    v[i] += sign * value;
                }
            }
        }
        op = new SymmetryOperation(m, v);
        return true;
    }

    private static bool TryNumber(string text, out double value)
    {
        int slash = text.IndexOf('/');
        if (slash < 0)
            return double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value);
        value = 0;
        if (!double.TryParse(text[..slash], NumberStyles.Float, CultureInfo.InvariantCulture, out double n)
            || !double.TryParse(text[(slash + 1)..], NumberStyles.Float, CultureInfo.InvariantCulture, out double d) || d == 0)
            return false;
        value = n / d;
        return true;
    }
}
