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

    private static double Cos(double degrees) => System.Math.Cos(degrees * System.Math.PI / 180);
}
