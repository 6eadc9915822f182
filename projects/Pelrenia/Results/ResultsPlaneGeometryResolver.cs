using BaseLibrary.Math;
using Pelrenia.Math;
using Pelrenia.Math.Matrix;

namespace Pelrenia.Results;

/// <summary>The Cartesian normal of a lattice plane (hkl).</summary>
public readonly record struct ResultsPlaneGeometry(Point3D Normal);

/// <summary>The geometry of lattice planes in the Cartesian frame of a cell (metric G, setting code).</summary>
public interface IResultsPlaneGeometryResolver
{
    /// <summary>The plane (hkl)'s unit normal; ArgumentException for hkl 000 or not finite.</summary>
    ResultsPlaneGeometry Resolve(double[] hkl, iMatrix g, byte code);

    /// <summary>The smallest integer direction [uvw] normal to (hkl), each index at most <paramref name="bound"/>; null when none is.</summary>
    int[] NormalDirection(double[] hkl, iMatrix g, int bound);

    /// <summary>Two Cartesian unit axes: x along the first lattice direction, y the second's part normal to x; null when they are parallel or null.</summary>
    (Point3D, Point3D)? BasisFromLattice(iMatrix g, byte code, Point3D axisXLattice, Point3D axisYLattice);
}

public sealed class ResultsPlaneGeometryResolver : IResultsPlaneGeometryResolver
{
    public ResultsPlaneGeometry Resolve(double[] hkl, iMatrix g, byte code)
    {
        if (hkl is not { Length: 3 } || !Array.TrueForAll(hkl, double.IsFinite) || Array.TrueForAll(hkl, h => h == 0))
            throw new ArgumentException("The plane needs three finite indices, not all zero.", nameof(hkl));
        // The normal is the reciprocal vector, the direction G⁻¹·hkl in lattice fractions.
        Point3D normal = new(CrystallographyMethods.PointFromLatticeToCartesian(Solve(g, hkl), g, code));
        return new ResultsPlaneGeometry(normal.Normalize());
    }

    public int[] NormalDirection(double[] hkl, iMatrix g, int bound)
    {
        double[] uvw = Solve(g, hkl);
        double largest = uvw.Max(System.Math.Abs);
        if (!(largest > 0)) return null;
        for (int n = 1; n <= bound; n++)
        {
            double[] scaled = [.. uvw.Select(x => x / largest * n)];
            if (scaled.All(x => System.Math.Abs(x - System.Math.Round(x)) < 1e-3 * n))
                return [.. scaled.Select(x => (int)System.Math.Round(x))];
        }
        return null;
    }

    public (Point3D, Point3D)? BasisFromLattice(iMatrix g, byte code, Point3D axisXLattice, Point3D axisYLattice)
    {
        Point3D x = new(CrystallographyMethods.PointFromLatticeToCartesian(axisXLattice.PointToArray(), g, code));
        Point3D y = new(CrystallographyMethods.PointFromLatticeToCartesian(axisYLattice.PointToArray(), g, code));
        if (!(x.Length() > 1e-12)) return null;
        x = x.Normalize();
        y -= x * (x.X * y.X + x.Y * y.Y + x.Z * y.Z);
        return y.Length() > 1e-9 ? (x, y.Normalize()) : null;
    }

    /// <summary>G⁻¹·v by Cramer's rule.</summary>
    private static double[] Solve(iMatrix g, double[] v)
    {
        double Det(Func<int, int, double> m) =>
            m(0, 0) * (m(1, 1) * m(2, 2) - m(1, 2) * m(2, 1)) - m(0, 1) * (m(1, 0) * m(2, 2) - m(1, 2) * m(2, 0)) + m(0, 2) * (m(1, 0) * m(2, 1) - m(1, 1) * m(2, 0));
        double det = Det((i, j) => g[i, j]);
        return [.. Enumerable.Range(0, 3).Select(k => Det((i, j) => j == k ? v[i] : g[i, j]) / det)];
    }
}
