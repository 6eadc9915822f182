using Pelrenia.Math;
using Pelrenia.Objects.Atoms;
using Pelrenia.Results;

namespace Pelrenia.Objects.Crystallography;

/// <summary>
/// A void of a cell among its host atoms: the kind of site (<c>tetrahedral</c>, <c>octahedral</c>,
/// <c>cubic</c>, ...), the coordination number and distances, the free radius r_v (the nearest
/// distance less the nearest host's covalent radius r_h), r_v/r_h, how many such voids the cell
/// holds, and the coordination polyhedron (four or more neighbours).
/// </summary>
public sealed record VoidAnalysis(string Kind, string ShapeName, double ShapeMeasure, int CoordinationNumber, IReadOnlyList<double> Distances,
    double RadiusVoid, double RadiusHost, double Ratio, int PerCell, double PerHostAtom, ResultsCoordinationPolyhedron Polyhedron);

/// <summary>The analysis of each void of a cell.</summary>
public interface IVoidAnalysisService
{
    /// <summary>One analysis per row of <see cref="ResultsCell.Voids"/>, in order; null for a void with no host atom around it.</summary>
    IReadOnlyList<VoidAnalysis> Analyze(ResultsCell cell);
}

public sealed class VoidAnalysisService : IVoidAnalysisService
{
    /// <summary>Neighbours up to this factor of the nearest distance form the first coordination shell.</summary>
    private const double ShellFactor = 1.2;

    public IReadOnlyList<VoidAnalysis> Analyze(ResultsCell cell)
    {
        if (cell?.Voids is not { Count: > 0 } voids) return [];
        double[,] g = CrystallographyMethods.MetricArray([cell.A.Value, cell.B.Value, cell.C.Value, cell.Alpha.Value, cell.Beta.Value, cell.Gamma.Value]);
        var hosts = new List<(double[] Position, ResultsAtom Atom)>();
        double hostAtoms = 0;
        foreach (ResultsAtom atom in cell.Atoms ?? [])
        {
            double[][] positions = Positions(atom);
            hostAtoms += positions.Length * (double.IsFinite(atom.Occupation.Value) ? atom.Occupation.Value : 1);
            hosts.AddRange(positions.Select(p => (p, atom)));
        }
        return [.. voids.Select(v => Analyze(v, hosts, hostAtoms, g))];
    }

    private static VoidAnalysis Analyze(ResultsAtom row, List<(double[] Position, ResultsAtom Atom)> hosts, double hostAtoms, double[,] g)
    {
        double[][] positions = Positions(row);
        if (positions.Length == 0 || hosts.Count == 0) return null;
        double[] centre = positions[0];
        // Every host image in the cells around the void, nearest first.
        var near = new List<(double Distance, double[] Position, ResultsAtom Atom)>();
        foreach (var (position, atom) in hosts)
            for (int n = 0; n < 27; n++)
            {
                double[] p = [position[0] + n % 3 - 1, position[1] + n / 3 % 3 - 1, position[2] + n / 9 - 1];
                near.Add((CrystallographyMethods.MetricLength(g, p[0] - centre[0], p[1] - centre[1], p[2] - centre[2]), p, atom));
            }
        near.Sort((a, b) => a.Distance.CompareTo(b.Distance));
        double nearest = near[0].Distance;
        var shell = near.TakeWhile(n => n.Distance <= nearest * ShellFactor).ToList();
        int cn = shell.Count;
        int z = Array.FindIndex(AtomicWeight.AtomicInfos, e => e.Symbol == AtomMethods.GetNeutralElement(near[0].Atom.Type)) + 1;
        double radiusHost = z > 0 ? AtomicWeight.GetCovalentRadius(z) : double.NaN;
        double radiusVoid = nearest - radiusHost;
        (string kind, string shape) = cn switch
        {
            3 => ("triangular", "triangle"),
            4 => ("tetrahedral", "tetrahedron"),
            5 => ("five-fold", "trigonal bipyramid"),
            6 => ("octahedral", "octahedron"),
            8 => ("cubic", "cube"),
            12 => ("cuboctahedral", "cuboctahedron"),
            _ => ($"{cn}-fold", null)
        };
        ResultsCoordinationPolyhedron polyhedron = cn >= 4
            ? new ResultsCoordinationPolyhedron
            {
                Vertices = [.. shell.Select(s => new ResultsPolyhedronVertex { Fractional = s.Position, Distance = s.Distance })],
                Faces = [.. HullFaces([.. shell.Select(s => Cartesian(g, s.Position, centre))]).Select(f => new ResultsPolyhedronFace { Vertices = f })]
            }
            : null;
        return new VoidAnalysis(kind, shape, double.NaN, cn, [.. shell.Select(s => s.Distance)], radiusVoid, radiusHost,
            radiusVoid / radiusHost, positions.Length, hostAtoms > 0 ? positions.Length / hostAtoms : double.NaN, polyhedron);
    }

    private static double[][] Positions(ResultsAtom atom) =>
        atom.AllPositions is { Length: > 0 } all ? all : [[atom.X.Value, atom.Y.Value, atom.Z.Value]];

    /// <summary>Cartesian coordinates (Å) of a fractional offset, in the Cholesky frame of the metric.</summary>
    private static double[] Cartesian(double[,] g, double[] p, double[] centre)
    {
        double[] d = [p[0] - centre[0], p[1] - centre[1], p[2] - centre[2]];
        // Upper-triangular L with Lᵀ·L = G maps fractional offsets onto Cartesian ones.
        double l00 = System.Math.Sqrt(g[0, 0]), l01 = g[0, 1] / l00, l02 = g[0, 2] / l00;
        double l11 = System.Math.Sqrt(g[1, 1] - l01 * l01), l12 = (g[1, 2] - l01 * l02) / l11;
        double l22 = System.Math.Sqrt(g[2, 2] - l02 * l02 - l12 * l12);
        return [l00 * d[0] + l01 * d[1] + l02 * d[2], l11 * d[1] + l12 * d[2], l22 * d[2]];
    }

    /// <summary>The triangles of the convex hull of a few points, outward by the right-hand rule: each plane through three points with no point beyond it.</summary>
    private static List<int[]> HullFaces(double[][] v)
    {
        var faces = new List<int[]>();
        int n = v.Length;
        for (int i = 0; i < n; i++)
            for (int j = i + 1; j < n; j++)
                for (int k = j + 1; k < n; k++)
                {
                    double[] a = Sub(v[j], v[i]), b = Sub(v[k], v[i]);
                    double[] normal = [a[1] * b[2] - a[2] * b[1], a[2] * b[0] - a[0] * b[2], a[0] * b[1] - a[1] * b[0]];
                    double size = System.Math.Sqrt(normal.Sum(x => x * x));
                    if (size < 1e-9) continue;
                    int above = 0, below = 0;
                    for (int m = 0; m < n; m++)
                    {
                        if (m == i || m == j || m == k) continue;
                        double s = Dot(normal, Sub(v[m], v[i])) / size;
                        if (s > 1e-6) above++;
                        else if (s < -1e-6) below++;
                    }
                    if (above > 0 && below > 0) continue;
                    faces.Add(above > 0 ? [i, k, j] : [i, j, k]);
                }
        return faces;

        static double[] Sub(double[] p, double[] q) => [p[0] - q[0], p[1] - q[1], p[2] - q[2]];
        static double Dot(double[] p, double[] q) => p[0] * q[0] + p[1] * q[1] + p[2] * q[2];
    }
}
