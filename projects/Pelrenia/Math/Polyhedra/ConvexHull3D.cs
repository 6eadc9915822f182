namespace Pelrenia.Math.Polyhedra;

/// <summary>
/// The convex hull of a point set: <see cref="Vertices"/> are the indices of the input points on the hull,
/// <see cref="Faces"/> its faces as input indices, each counter-clockwise seen from outside (coplanar
/// triangles joined into one polygon).
/// </summary>
public sealed record ConvexHull3DResult(IReadOnlyList<int> Vertices, IReadOnlyList<int[]> Faces)
{
    /// <summary>True when the points enclose a volume (four faces or more); flat or degenerate sets are not.</summary>
    public bool IsPolyhedron => Faces.Count >= 4;
}

/// <summary>Convex hulls of the small point sets of coordination shells.</summary>
public static class ConvexHull3D
{
    /// <summary>The hull of the points (each x, y, z).</summary>
    public static ConvexHull3DResult Build(double[][] points)
    {
        int n = points.Length;
        var faces = new List<int[]>();
        if (n < 4)
            return new ConvexHull3DResult([], faces);
        double[] centre = [points.Average(p => p[0]), points.Average(p => p[1]), points.Average(p => p[2])];
        double scale = points.Max(p => Length(Sub(p, centre)));
        double eps = 1e-7 * System.Math.Max(scale, 1e-12);
        var planes = new List<(double[] Normal, double D)>();

        for (int i = 0; i < n; i++)
            for (int j = i + 1; j < n; j++)
                for (int k = j + 1; k < n; k++)
                {
                    double[] normal = Cross(Sub(points[j], points[i]), Sub(points[k], points[i]));
                    double length = Length(normal);
                    if (length < eps * scale)
                        continue;
                    normal = [normal[0] / length, normal[1] / length, normal[2] / length];
                    double d = Dot(normal, points[i]);
                    bool below = true, above = true;
                    foreach (double[] p in points)
                    {
                        double s = Dot(normal, p) - d;
                        below &= s <= eps;
                        above &= s >= -eps;
                    }
                    // A supporting plane: every point on one side; its normal is turned outward.
                    if (!below && !above)
                        continue;
                    if (!below)
                    {
                        normal = [-normal[0], -normal[1], -normal[2]];
                        d = -d;
                    }
                    if (planes.Any(q => System.Math.Abs(q.D - d) <= eps && Dot(q.Normal, normal) > 1 - 1e-9))
                        continue;
                    planes.Add((normal, d));
                    faces.Add(Face(points, normal, d, eps));
                }

        int[] vertices = faces.SelectMany(f => f).Distinct().Order().ToArray();
        return new ConvexHull3DResult(vertices, faces);
    }

    // The points on the plane, ordered by angle about their centre, counter-clockwise seen along -normal.
    private static int[] Face(double[][] points, double[] normal, double d, double eps)
    {
        int[] on = Enumerable.Range(0, points.Length).Where(i => System.Math.Abs(Dot(normal, points[i]) - d) <= eps).ToArray();
        double[] centre = [on.Average(i => points[i][0]), on.Average(i => points[i][1]), on.Average(i => points[i][2])];
        double[] u = Sub(points[on[0]], centre);
        double length = Length(u);
        u = [u[0] / length, u[1] / length, u[2] / length];
        double[] w = Cross(normal, u);
        return on.OrderBy(i =>
        {
            double[] r = Sub(points[i], centre);
            return System.Math.Atan2(Dot(w, r), Dot(u, r));
        }).ToArray();
    }

    private static double[] Sub(double[] a, double[] b) => [a[0] - b[0], a[1] - b[1], a[2] - b[2]];
    private static double Dot(double[] a, double[] b) => a[0] * b[0] + a[1] * b[1] + a[2] * b[2];
    private static double Length(double[] a) => System.Math.Sqrt(Dot(a, a));
    private static double[] Cross(double[] a, double[] b) => [a[1] * b[2] - a[2] * b[1], a[2] * b[0] - a[0] * b[2], a[0] * b[1] - a[1] * b[0]];
}
