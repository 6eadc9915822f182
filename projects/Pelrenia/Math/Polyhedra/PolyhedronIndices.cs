namespace Pelrenia.Math.Polyhedra;

/// <summary>The regular polyhedra the distortion indices compare a coordination shell with.</summary>
public enum PolyhedronKind
{
    Other,
    Tetrahedron,
    Octahedron,
}

/// <summary>
/// Distortion indices of a coordination polyhedron about its centre: the bond-length distortion Δ of Brown and Shannon
/// (1973), and the quadratic elongation ⟨λ⟩ and bond angle variance σ² of Robinson, Gibbs and Ribbe (1971).
/// </summary>
public static class PolyhedronIndices
{
    /// <summary>A tetrahedron is a hull of four vertices and four faces, an octahedron of six and eight; anything else is neither.</summary>
    public static PolyhedronKind Classify(ConvexHull3DResult hull) => (hull.Vertices.Count, hull.Faces.Count) switch
    {
        (4, 4) => PolyhedronKind.Tetrahedron,
        (6, 8) => PolyhedronKind.Octahedron,
        _ => PolyhedronKind.Other,
    };

    /// <summary>Δ = (1/n) Σ ((dᵢ − d̄)/d̄)² over the centre-to-vertex distances; NaN for no vertex.</summary>
    public static double BrownShannonDelta(double[] centre, IReadOnlyList<double[]> vertices)
    {
        double[] d = [.. vertices.Select(v => Distance(centre, v))];
        if (d.Length == 0) return double.NaN;
        double mean = d.Average();
        return d.Sum(x => (x - mean) / mean * ((x - mean) / mean)) / d.Length;
    }

    /// <summary>⟨λ⟩ = (1/n) Σ (lᵢ/l₀)², l₀ the centre-to-vertex distance of the regular polyhedron of the same volume; NaN for other kinds.</summary>
    public static double QuadraticElongation(double[] centre, IReadOnlyList<double[]> vertices, ConvexHull3DResult hull, PolyhedronKind kind)
    {
        // Volume of the regular polyhedron of circumradius r: 8√3/27 r³ (tetrahedron), 4/3 r³ (octahedron).
        double perCube = kind switch { PolyhedronKind.Tetrahedron => 8 * System.Math.Sqrt(3) / 27, PolyhedronKind.Octahedron => 4.0 / 3, _ => double.NaN };
        if (double.IsNaN(perCube)) return double.NaN;
        double volume = 0;
        foreach (int[] face in hull.Faces)
            for (int k = 1; k + 1 < face.Length; k++)
                volume += System.Math.Abs(Triple(Sub(vertices[face[0]], centre), Sub(vertices[face[k]], centre), Sub(vertices[face[k + 1]], centre))) / 6;
        double l0 = System.Math.Cbrt(volume / perCube);
        return hull.Vertices.Average(v => Distance(centre, vertices[v]) / l0 * (Distance(centre, vertices[v]) / l0));
    }

    /// <summary>σ² = Σ (θᵢ − θ₀)² / (m − 1) over the angles at the centre between vertices joined by a hull edge, θ₀ = 109.47° or 90°; NaN for other kinds.</summary>
    public static double BondAngleVariance(double[] centre, IReadOnlyList<double[]> vertices, ConvexHull3DResult hull, PolyhedronKind kind)
    {
        double ideal = kind switch { PolyhedronKind.Tetrahedron => System.Math.Acos(-1.0 / 3) * 180 / System.Math.PI, PolyhedronKind.Octahedron => 90, _ => double.NaN };
        if (double.IsNaN(ideal)) return double.NaN;
        var edges = new HashSet<(int, int)>();
        foreach (int[] face in hull.Faces)
            for (int k = 0; k < face.Length; k++)
                edges.Add((System.Math.Min(face[k], face[(k + 1) % face.Length]), System.Math.Max(face[k], face[(k + 1) % face.Length])));
        double sum = 0;
        foreach (var (i, j) in edges)
        {
            double[] a = Sub(vertices[i], centre), b = Sub(vertices[j], centre);
            double cos = (a[0] * b[0] + a[1] * b[1] + a[2] * b[2]) / (Distance(centre, vertices[i]) * Distance(centre, vertices[j]));
            double angle = System.Math.Acos(System.Math.Clamp(cos, -1, 1)) * 180 / System.Math.PI;
            sum += (angle - ideal) * (angle - ideal);
        }
        return sum / (edges.Count - 1);
    }

    private static double[] Sub(double[] a, double[] b) => [a[0] - b[0], a[1] - b[1], a[2] - b[2]];

    private static double Distance(double[] a, double[] b)
    {
        double[] d = Sub(a, b);
        return System.Math.Sqrt(d[0] * d[0] + d[1] * d[1] + d[2] * d[2]);
    }

    private static double Triple(double[] a, double[] b, double[] c) =>
        a[0] * (b[1] * c[2] - b[2] * c[1]) - a[1] * (b[0] * c[2] - b[2] * c[0]) + a[2] * (b[0] * c[1] - b[1] * c[0]);
}
