using System.Globalization;
using BaseLibrary.Math;

namespace Pelrenia.Results;

/// <summary>What a direction-dependent quantity of a phase is.</summary>
public enum Results3DDataType
{
    Size,
    Strain,
    PreferredOrientation
}

/// <summary>The name and unit of a direction-dependent quantity.</summary>
public sealed record Results3DQuantity(string Title, string Unit);

/// <summary>One contour of a projection: its level (height along the plane normal) and its points in the plane, NaN where the contour breaks.</summary>
public sealed record Results3DProjection(double Level, (double X, double Y)[] Points);

/// <summary>
/// A quantity of a phase that depends on the direction (crystallite size, microstrain...), given
/// by the object that makes it as a function of the polar angle θ, the azimuth φ (radians, in the
/// Cartesian axes of <see cref="CartesianBasis"/>) and an optional argument. It is sampled on a
/// sphere for the 3D views and drawn as contours of height over a lattice plane.
/// </summary>
public class Results3DData : IResults
{
    public string Label { get; init; }
    public string Description { get; init; }
    public Results3DDataType TypeData { get; init; }
    public Results3DQuantity Quantity { get; init; } = new(string.Empty, string.Empty);
    /// <summary>The value of the function's argument (e.g. a wavelength), and its name; null without one.</summary>
    public object Argument { get; set; }
    public string ArgumentLabel { get; init; }
    /// <summary>The lattice plane (h k l) the projection starts from.</summary>
    public double[] PlaneProjectionHKL { get; init; } = [0, 0, 1];
    /// <summary>a, b, c as the columns of the Cartesian axes the function is written in; null when the lattice gives none.</summary>
    public double[,] CartesianBasis { get; init; }
    public Func<double, double, object, double> SphericalFunction { get; init; }

    /// <summary>The largest value on the sphere, set when the sphere is sampled.</summary>
    public double MaxDistance { get; set; }
    public PointSpherical[][] DataSpherical { get; private set; }
    public Results3DProjection[] Projections { get; private set; }
    /// <summary>The lattice directions of the plane's x and y axes, set by the projection.</summary>
    public Point3D AxisXLattice { get; private set; } = new(1, 0, 0);
    public Point3D AxisYLattice { get; private set; } = new(0, 1, 0);

    public Func<double, double, object, double> GetSphericalFunctionWithArgument() => SphericalFunction ?? ((_, _, _) => double.NaN);

    public static bool TryArgumentToDouble(object argument, out double value)
    {
        value = argument switch
        {
            double d => d,
            float f => f,
            int i => i,
            string s when double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out double parsed) => parsed,
            _ => double.NaN
        };
        return double.IsFinite(value);
    }

    /// <summary>
    /// The function on n + 1 rings of θ = πi/n: a single sample at each pole, 2n samples around
    /// every other ring; negative values as their magnitude when <paramref name="absolute"/>.
    /// </summary>
    public static PointSpherical[][] ProcessSphericalFunction(int n, Func<double, double, object, double> function, object argument, bool absolute)
    {
        ArgumentNullException.ThrowIfNull(function);
        n = System.Math.Max(2, n);
        PointSpherical[][] grid = new PointSpherical[n + 1][];
        for (int i = 0; i <= n; i++)
        {
            double theta = System.Math.PI * i / n;
            int samples = i == 0 || i == n ? 1 : 2 * n;
            grid[i] = new PointSpherical[samples];
            for (int j = 0; j < samples; j++)
            {
                double phi = System.Math.PI * j / n, value = function(theta, phi, argument);
                grid[i][j] = new PointSpherical(theta, phi, absolute ? System.Math.Abs(value) : value);
            }
        }
        return grid;
    }

    public void ProcessSphericalFunction(int n, bool absolute)
    {
        DataSpherical = ProcessSphericalFunction(n, GetSphericalFunctionWithArgument(), Argument, absolute);
        MaxDistance = DataSpherical.SelectMany(r => r).Select(p => p.Radius).Where(double.IsFinite).DefaultIfEmpty(0).Max(System.Math.Abs);
    }

    public void ClearDataSpherical()
    {
        DataSpherical = null;
        Projections = null;
    }

    /// <summary>
    /// Contours of the height of the surface over the lattice plane (h k l), seen along its normal:
    /// <paramref name="levels"/> levels from the rim (0) to the top on the positive side, the
    /// negative side, or both (null; negative levels below the plane). The plane's axes are its two
    /// shortest lattice directions.
    /// </summary>
    /// <exception cref="NotImplementedException">The lattice gives no Cartesian axes.</exception>
    /// <exception cref="ArgumentException">The plane has no normal (h = k = l = 0).</exception>
    public void ProjectionInPlane(double[] plane, int levels, bool? positiveSide)
    {
        if (CartesianBasis is not { } basis)
            throw new NotImplementedException("The lattice of this quantity gives no Cartesian axes.");
        if (plane is not { Length: 3 } || plane.All(v => v == 0) || !plane.All(double.IsFinite))
            throw new ArgumentException("The plane has no normal.", nameof(plane));
        if (DataSpherical is null) ProcessSphericalFunction(90, true);

        // The normal of (h k l) is h a* + k b* + l c*: the rows of the inverse of the basis.
        double[,] inverse = Inverse(basis);
        double[] normal = Unit(new[] { 0, 1, 2 }.Select(j => plane[0] * inverse[0, j] + plane[1] * inverse[1, j] + plane[2] * inverse[2, j]).ToArray());
        (int[] first, int[] second) = InPlaneDirections(plane, basis, normal);
        AxisXLattice = new Point3D(first[0], first[1], first[2]);
        AxisYLattice = new Point3D(second[0], second[1], second[2]);
        double[] ex = Unit(Cartesian(basis, first)), ey = Cross(normal, ex);

        Func<double, double, object, double> function = GetSphericalFunctionWithArgument();
        double Radius(double[] u) => System.Math.Abs(function(System.Math.Acos(System.Math.Clamp(u[2], -1, 1)), System.Math.Atan2(u[1], u[0]), Argument));
        int sides = positiveSide is null ? 2 : 1, count = System.Math.Max(1, levels);
        List<Results3DProjection> projections = [];
        for (int side = 0; side < sides; side++)
        {
            double sign = positiveSide == false || side == 1 ? -1 : 1;
            double top = Radius(normal.Select(v => v * sign).ToArray());
            for (int k = side == 1 ? 1 : 0; k < count; k++)
            {
                double level = top * k / count;
                (double, double)[] points = new (double, double)[361];
                for (int j = 0; j <= 360; j++)
                {
                    double psi = System.Math.PI * j / 180;
                    double[] e = [.. ex.Select((v, i) => v * System.Math.Cos(psi) + ey[i] * System.Math.Sin(psi))];
                    points[j] = Contour(e, normal, sign, level, Radius, psi);
                }
                projections.Add(new Results3DProjection(sign * level, points));
            }
        }
        Projections = [.. projections.OrderBy(p => p.Level)];
    }

    // Down from the top of the meridian at azimuth psi, the point where the height r sin ε falls to the level.
    private static (double X, double Y) Contour(double[] e, double[] normal, double sign, double level, Func<double[], double> radius, double psi)
    {
        const int steps = 180;
        double previousHeight = double.NaN, previousPlanar = double.NaN;
        for (int s = steps; s >= 0; s--)
        {
            double epsilon = System.Math.PI / 2 * s / steps;
            double[] u = [.. e.Select((v, i) => v * System.Math.Cos(epsilon) + sign * normal[i] * System.Math.Sin(epsilon))];
            double r = radius(u), height = r * System.Math.Sin(epsilon), planar = r * System.Math.Cos(epsilon);
            if (!double.IsFinite(r)) return (double.NaN, double.NaN);
            if (height <= level)
            {
                double t = double.IsNaN(previousHeight) || previousHeight == height ? 0 : (previousHeight - level) / (previousHeight - height);
                double along = double.IsNaN(previousPlanar) ? planar : previousPlanar + t * (planar - previousPlanar);
                return (along * System.Math.Cos(psi), along * System.Math.Sin(psi));
            }
            (previousHeight, previousPlanar) = (height, planar);
        }
        return (double.NaN, double.NaN);
    }

    // The shortest lattice direction [uvw] (indices up to 3) in the plane, then the shortest one not parallel to it
    // (the most perpendicular of equal length), turned so that the two and the normal are right-handed.
    private static (int[] First, int[] Second) InPlaneDirections(double[] plane, double[,] basis, double[] normal)
    {
        List<(int[] Uvw, double[] Vector, double Length)> candidates = [];
        for (int u = -3; u <= 3; u++)
            for (int v = -3; v <= 3; v++)
                for (int w = -3; w <= 3; w++)
                    if ((u, v, w) != (0, 0, 0) && System.Math.Abs(plane[0] * u + plane[1] * v + plane[2] * w) < 1e-9)
                    {
                        double[] vector = Cartesian(basis, [u, v, w]);
                        candidates.Add(([u, v, w], vector, System.Math.Sqrt(Dot(vector, vector))));
                    }
        if (candidates.Count < 2)
            throw new ArgumentException("The plane has no two low-index lattice directions.", nameof(plane));
        var first = candidates.OrderBy(c => System.Math.Round(c.Length, 9)).ThenByDescending(c => c.Uvw[0]).ThenByDescending(c => c.Uvw[1]).ThenByDescending(c => c.Uvw[2]).First();
        double Cosine((int[] Uvw, double[] Vector, double Length) c) => System.Math.Abs(Dot(c.Vector, first.Vector)) / (c.Length * first.Length);
        var second = candidates.Where(c => Cosine(c) < 0.999).OrderBy(c => System.Math.Round(c.Length, 9)).ThenBy(Cosine).First();
        int[] turned = Dot(Cross(first.Vector, second.Vector), normal) < 0 ? [.. second.Uvw.Select(i => -i)] : second.Uvw;
        return (first.Uvw, turned);
    }

    private static double[] Cartesian(double[,] basis, int[] uvw) => [.. Enumerable.Range(0, 3).Select(i => basis[i, 0] * uvw[0] + basis[i, 1] * uvw[1] + basis[i, 2] * uvw[2])];
    private static double Dot(double[] a, double[] b) => a[0] * b[0] + a[1] * b[1] + a[2] * b[2];
    private static double[] Cross(double[] a, double[] b) => [a[1] * b[2] - a[2] * b[1], a[2] * b[0] - a[0] * b[2], a[0] * b[1] - a[1] * b[0]];
    private static double[] Unit(double[] v)
    {
        double length = System.Math.Sqrt(Dot(v, v));
        return [v[0] / length, v[1] / length, v[2] / length];
    }
    private static double[,] Inverse(double[,] m)
    {
        double det = m[0, 0] * (m[1, 1] * m[2, 2] - m[1, 2] * m[2, 1]) - m[0, 1] * (m[1, 0] * m[2, 2] - m[1, 2] * m[2, 0]) + m[0, 2] * (m[1, 0] * m[2, 1] - m[1, 1] * m[2, 0]);
        double[,] r = new double[3, 3];
        for (int i = 0; i < 3; i++)
            for (int j = 0; j < 3; j++)
                r[i, j] = (m[(j + 1) % 3, (i + 1) % 3] * m[(j + 2) % 3, (i + 2) % 3] - m[(j + 1) % 3, (i + 2) % 3] * m[(j + 2) % 3, (i + 1) % 3]) / det;
        return r;
    }
}
