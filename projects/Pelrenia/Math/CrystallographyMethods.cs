using Pelrenia.Math.Matrix;

namespace Pelrenia.Math;

/// <summary>Metric relations of a crystal lattice (lengths in Å, angles in degrees).</summary>
public static class CrystallographyMethods
{
    /// <summary>The metric tensor G of the lattice a, b, c, alpha, beta, gamma.</summary>
    public static double[,] MetricArray(this double[] lattice)
    {
        double a = lattice[0], b = lattice[1], c = lattice[2];
        double ca = Cos(lattice[3]), cb = Cos(lattice[4]), cg = Cos(lattice[5]);
        return new[,]
        {
            { a * a, a * b * cg, a * c * cb },
            { a * b * cg, b * b, b * c * ca },
            { a * c * cb, b * c * ca, c * c }
        };
    }

    public static iMatrix Metric(double a, double b, double c, double alpha, double beta, double gamma) =>
        BuildMetric([a, b, c, alpha, beta, gamma]);

    public static iMatrix BuildMetric(ReadOnlySpan<double> lattice)
    {
        double[,] g = MetricArray(lattice.ToArray());
        var m = new MatrixArrays(3, 3);
        for (int i = 0; i < 3; i++)
            for (int j = 0; j < 3; j++)
                m[i, j] = g[i, j];
        return m;
    }

    /// <summary>v·M·v.</summary>
    public static double QuadraticForm(double[] v, iMatrix m)
    {
        double sum = 0;
        for (int i = 0; i < v.Length; i++)
            for (int j = 0; j < v.Length; j++)
                sum += v[i] * m[i, j] * v[j];
        return sum;
    }

    /// <summary>The scalar product of two lattice vectors through the metric G.</summary>
    public static double MetricDot(double[,] g, double x1, double y1, double z1, double x2, double y2, double z2) =>
        x1 * (g[0, 0] * x2 + g[0, 1] * y2 + g[0, 2] * z2)
        + y1 * (g[1, 0] * x2 + g[1, 1] * y2 + g[1, 2] * z2)
        + z1 * (g[2, 0] * x2 + g[2, 1] * y2 + g[2, 2] * z2);

    /// <summary>The length of a lattice vector through the metric G.</summary>
    public static double MetricLength(double[,] g, double x, double y, double z) =>
        System.Math.Sqrt(MetricDot(g, x, y, z, x, y, z));

    /// <summary>The angle (degrees) of a cosine, the cosine clamped into [-1, 1] against rounding.</summary>
    public static double AngleFromCosineDegrees(double cosine) =>
        System.Math.Acos(System.Math.Clamp(cosine, -1, 1)) * 180 / System.Math.PI;

    public static double CalculeVolumeCell(double a, double b, double c, double alpha, double beta, double gamma)
    {
        double ca = Cos(alpha), cb = Cos(beta), cg = Cos(gamma);
        return a * b * c * System.Math.Sqrt(1 - ca * ca - cb * cb - cg * cg + 2 * ca * cb * cg);
    }

    /// <summary>The formal charge of a cell: the sum of oxidation state times multiplicity times occupancy.</summary>
    public static double FormalChargeSum(IEnumerable<(double nox, double multiplicity, double occupancy)> terms) =>
        terms.Sum(t => t.nox * t.multiplicity * t.occupancy);

    /// <summary>
    /// The Cartesian basis of a lattice of metric G: its columns are a, b, c in Å. The setting code fixes the
    /// orientation: 1 a along x and b in the xy plane; 2 c along z and b in the yz plane; 3 b along y and c in the
    /// yz plane; 0 (no setting) the zero basis.
    /// </summary>
    public static double[,] CartesianBasis(iMatrix metric, byte code)
    {
        var basis = new double[3, 3];
        if (code is < 1 or > 3) return basis;
        // The lattice vectors in the frame a along x, b in xy.
        double a = System.Math.Sqrt(metric[0, 0]), b = System.Math.Sqrt(metric[1, 1]), c = System.Math.Sqrt(metric[2, 2]);
        double ca = metric[1, 2] / (b * c), cb = metric[0, 2] / (a * c), cg = metric[0, 1] / (a * b);
        double sg = System.Math.Sqrt(1 - cg * cg);
        double cy = c * (ca - cb * cg) / sg;
        double[][] v = [[a, 0, 0], [b * cg, b * sg, 0], [c * cb, cy, System.Math.Sqrt(System.Math.Max(0, c * c - c * c * cb * cb - cy * cy))]];
        // The axis laid along the first target, the one kept in the plane of the first two targets, and the targets.
        (int first, int second, int toFirst, int toSecond) = code switch { 1 => (0, 1, 0, 1), 2 => (2, 1, 2, 1), _ => (1, 2, 1, 2) };
        double[] u1 = Unit(v[first]);
        double q = Dot(v[second], u1);
        double[] u2 = Unit([v[second][0] - q * u1[0], v[second][1] - q * u1[1], v[second][2] - q * u1[2]]);
        double[] u3 = [u1[1] * u2[2] - u1[2] * u2[1], u1[2] * u2[0] - u1[0] * u2[2], u1[0] * u2[1] - u1[1] * u2[0]];
        // The third target completes a right-handed frame: it is u3 when the targets come in cyclic order.
        int third = 3 - toFirst - toSecond;
        double sign = (toSecond - toFirst + 3) % 3 == 1 ? 1 : -1;
        for (int axis = 0; axis < 3; axis++)
        {
            basis[toFirst, axis] = Dot(v[axis], u1);
            basis[toSecond, axis] = Dot(v[axis], u2);
            basis[third, axis] = sign * Dot(v[axis], u3);
        }
        return basis;
    }

    /// <summary>A point in lattice fractions as Cartesian coordinates (Å) in the basis of <see cref="CartesianBasis"/>.</summary>
    public static double[] PointFromLatticeToCartesian(double[] point, iMatrix metric, byte code)
    {
        double[,] m = CartesianBasis(metric, code);
        return [.. Enumerable.Range(0, 3).Select(i => m[i, 0] * point[0] + m[i, 1] * point[1] + m[i, 2] * point[2])];
    }

    private static double Dot(double[] x, double[] y) => x[0] * y[0] + x[1] * y[1] + x[2] * y[2];

    private static double[] Unit(double[] x)
    {
        double length = System.Math.Sqrt(Dot(x, x));
        return [x[0] / length, x[1] / length, x[2] / length];
    }

    private static double Cos(double degrees) => System.Math.Cos(degrees * System.Math.PI / 180);
}
