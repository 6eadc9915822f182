using System.Globalization;
using Pelrenia.Crystallography;
using Pelrenia.Objects.Atoms;

namespace Pelrenia.CIF;

/// <summary>The Uanis parameters of a Cell line under the symmetry of the atom's site.</summary>
public static class UanisServices
{
    private static readonly string[] Components = ["11", "22", "33", "12", "13", "23"];

    /// <summary>
    /// U11 U22 U33 U12 U13 U23 as Pelrenia text: each component the site leaves free is a variable
    /// declared with its symmetrized value (<c>(U11Fe1 = 0.012)</c>), each other one the expression in
    /// the free ones that the site symmetry fixes (<c>U11Fe1</c>, <c>0.5*U22Fe1</c>, <c>0</c>).
    /// </summary>
    public static string BuildUanisParametersText(double[] uanis, AdpConstraints constraints, string identifier)
    {
        double[,] p = constraints.Projector;
        int[] free = [.. Enumerable.Range(0, 6).Where(constraints.IsFreeComponent)];
        // The symmetrized tensor, and each component as a combination of the free ones:
        // U = P[:, f] · inv(P[f, f]) · U[f].
        var symmetric = new double[6];
        for (int k = 0; k < 6; k++)
            for (int j = 0; j < 6; j++) symmetric[k] += p[k, j] * uanis[j];
        double[,] inverse = Inverse(p, free);
        var parts = new string[6];
        for (int k = 0; k < 6; k++)
        {
            if (free.Contains(k))
            {
                parts[k] = "(U" + Components[k] + identifier + " = " + System.Math.Round(symmetric[k], 6).ToString("G", CultureInfo.InvariantCulture) + ")";
                continue;
            }
            var terms = new List<string>();
            for (int j = 0; j < free.Length; j++)
            {
                double c = 0;
                for (int m = 0; m < free.Length; m++) c += p[k, free[m]] * inverse[m, j];
                if (System.Math.Abs(c) < 1e-9) continue;
                string name = "U" + Components[free[j]] + identifier;
                terms.Add(System.Math.Abs(c - 1) < 1e-9 ? name : System.Math.Abs(c + 1) < 1e-9 ? "-" + name
                    : c.DoubleCloseToStringFraction(false) + "*" + name);
            }
            parts[k] = terms.Count == 0 ? "0" : terms.Count == 1 ? terms[0] : "(" + string.Join(" + ", terms).Replace("+ -", "- ") + ")";
        }
        return string.Join(" ", parts);
    }

    /// <summary>The inverse of the rows and columns <paramref name="index"/> of a matrix (Gauss-Jordan).</summary>
    private static double[,] Inverse(double[,] p, int[] index)
    {
        int n = index.Length;
        var a = new double[n, 2 * n];
        for (int i = 0; i < n; i++)
        {
            for (int j = 0; j < n; j++) a[i, j] = p[index[i], index[j]];
            a[i, n + i] = 1;
        }
        for (int c = 0; c < n; c++)
        {
            int pivot = c;
            for (int r = c + 1; r < n; r++) if (System.Math.Abs(a[r, c]) > System.Math.Abs(a[pivot, c])) pivot = r;
            for (int j = 0; j < 2 * n; j++) (a[c, j], a[pivot, j]) = (a[pivot, j], a[c, j]);
            double d = a[c, c];
            for (int j = 0; j < 2 * n; j++) a[c, j] /= d;
            for (int r = 0; r < n; r++)
            {
                if (r == c) continue;
                double f = a[r, c];
                for (int j = 0; j < 2 * n; j++) a[r, j] -= f * a[c, j];
            }
        }
        var inverse = new double[n, n];
        for (int i = 0; i < n; i++)
            for (int j = 0; j < n; j++) inverse[i, j] = a[i, n + j];
        return inverse;
    }
}
