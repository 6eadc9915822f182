using System.Globalization;
using Pelrenia.Objects.Atoms;

namespace Pelrenia.CIF;

/// <summary>
/// A change of setting as International Tables writes it: the new basis (a', b', c') = (a, b, c)·P and
/// the new origin at p in the old coordinates. Coordinates go as x' = P⁻¹(x - p), Miller indices
/// as h' = h·P, the metric as G' = Pᵀ·G·P.
/// </summary>
public static class SettingTransformation
{
    public static double[,] Identity => new double[,] { { 1, 0, 0 }, { 0, 1, 0 }, { 0, 0, 1 } };

    public static double[,] Multiply(double[,] a, double[,] b)
    {
        var r = new double[3, 3];
        for (int i = 0; i < 3; i++)
            for (int j = 0; j < 3; j++)
                for (int k = 0; k < 3; k++) r[i, j] += a[i, k] * b[k, j];
        return r;
    }

    public static double[,] Transpose(double[,] a)
    {
        var r = new double[3, 3];
        for (int i = 0; i < 3; i++)
            for (int j = 0; j < 3; j++) r[i, j] = a[j, i];
        return r;
    }

    public static double Determinant(double[,] m) =>
        m[0, 0] * (m[1, 1] * m[2, 2] - m[1, 2] * m[2, 1]) - m[0, 1] * (m[1, 0] * m[2, 2] - m[1, 2] * m[2, 0]) + m[0, 2] * (m[1, 0] * m[2, 1] - m[1, 1] * m[2, 0]);

    public static double[,] Inverse(double[,] m)
    {
        double det = Determinant(m);
        var r = new double[3, 3];
        for (int i = 0; i < 3; i++)
            for (int j = 0; j < 3; j++)
            {
                int i1 = (j + 1) % 3, i2 = (j + 2) % 3, j1 = (i + 1) % 3, j2 = (i + 2) % 3;
                r[i, j] = (m[i1, j1] * m[i2, j2] - m[i1, j2] * m[i2, j1]) / det;
            }
        return r;
    }

    /// <summary>G' = Pᵀ·G·P.</summary>
    public static double[,] TransformMetric(double[,] g, double[,] p) => Multiply(Multiply(Transpose(p), g), p);

    /// <summary>x' = P⁻¹(x - p).</summary>
    public static double[] TransformCoordinates(double[,] p, double[] origin, double[] x)
    {
        double[,] q = Inverse(p);
        double[] d = [x[0] - origin[0], x[1] - origin[1], x[2] - origin[2]];
        return [q[0, 0] * d[0] + q[0, 1] * d[1] + q[0, 2] * d[2], q[1, 0] * d[0] + q[1, 1] * d[1] + q[1, 2] * d[2], q[2, 0] * d[0] + q[2, 1] * d[1] + q[2, 2] * d[2]];
    }

    /// <summary>h' = h·P.</summary>
    public static double[] TransformIndices(double[,] p, int h, int k, int l) =>
        [h * p[0, 0] + k * p[1, 0] + l * p[2, 0], h * p[0, 1] + k * p[1, 1] + l * p[2, 1], h * p[0, 2] + k * p[1, 2] + l * p[2, 2]];

    /// <summary>The displacement tensor β (exp(-hᵀβh)) in the new setting: P⁻¹·β·P⁻ᵀ.</summary>
    public static double[,] TransformBeta(double[,] beta, double[,] p)
    {
        double[,] q = Inverse(p);
        return Multiply(Multiply(q, beta), Transpose(q));
    }

    /// <summary>The transformation as International Tables writes it: <c>a-b,a+b,c;0,0,1/2</c>.</summary>
    public static string Text(double[,] p, double[] origin) =>
        string.Join(",", Enumerable.Range(0, 3).Select(j => Combination(p[0, j], p[1, j], p[2, j], "abc"))) + ";"
        + string.Join(",", origin.Select(o => o.DoubleCloseToStringFraction(false)));

    /// <summary>The new indices in the old ones: <c>h-k,h+k,l</c>.</summary>
    public static string IndicesText(double[,] p) =>
        string.Join(",", Enumerable.Range(0, 3).Select(j => Combination(p[0, j], p[1, j], p[2, j], "hkl")));

    private static string Combination(double x, double y, double z, string names)
    {
        var text = new System.Text.StringBuilder();
        double[] c = [x, y, z];
        for (int i = 0; i < 3; i++)
        {
            if (System.Math.Abs(c[i]) < 1e-9) continue;
            string magnitude = System.Math.Abs(System.Math.Abs(c[i]) - 1) < 1e-9 ? string.Empty : System.Math.Abs(c[i]).DoubleCloseToStringFraction(false);
            text.Append(c[i] < 0 ? "-" : text.Length > 0 ? "+" : string.Empty).Append(magnitude).Append(names[i]);
        }
        return text.Length == 0 ? "0" : text.ToString();
    }
}
