using Pelrenia.Math;
using Pelrenia.Math.Matrix;
using Pelrenia.Math.Polyhedra;
using Pelrenia.Objects.Atoms;
using Pelrenia.Results;

namespace Pelrenia.Objects.Crystallography;

/// <summary>
/// The bond valence sums and coordination polyhedra of the sites of a cell, from its atoms and the bonds about
/// them (<see cref="ResultsCell.BondDistances"/>). Each atom gets one <see cref="ResultsSiteValence"/>; the atoms
/// that share a position (the elements of a Site) get a combined one as well, which carries the polyhedron.
/// A sum takes s = exp((R0 - d) / b) over the bonds to neighbours of the other sign, each weighted by the
/// neighbour's occupancy; the global instability index is the root mean square of the deviations of the sites.
/// </summary>
public sealed class CoordinationPolyhedraAnalyzer
{
    /// <summary>The analyzer the cell readers use.</summary>
    public static CoordinationPolyhedraAnalyzer Default { get; } = new();

    /// <summary>Neighbours up to this factor of the nearest distance form the coordination shell.</summary>
    private const double ShellFactor = 1.2;

    // The ideal polyhedra of the shape measures by vertex count: label, name, vertices.
    private static readonly Dictionary<int, (string Label, string Name, double[][] Vertices)[]> Ideal = new()
    {
        [4] = [("T-4", "tetrahedron", [[1, 1, 1], [1, -1, -1], [-1, 1, -1], [-1, -1, 1]]), ("SP-4", "square", [[1, 0, 0], [0, 1, 0], [-1, 0, 0], [0, -1, 0]])],
        [5] = [("TBPY-5", "trigonal bipyramid", [[0, 0, 1], [0, 0, -1], [1, 0, 0], [-0.5, 0.8660254, 0], [-0.5, -0.8660254, 0]]),
            ("vOC-5", "square pyramid", [[1, 0, 0], [0, 1, 0], [-1, 0, 0], [0, -1, 0], [0, 0, 1]])],
        [6] = [("OC-6", "octahedron", [[1, 0, 0], [-1, 0, 0], [0, 1, 0], [0, -1, 0], [0, 0, 1], [0, 0, -1]]),
            ("TPR-6", "trigonal prism", [[1, 0, 0.8660254], [-0.5, 0.8660254, 0.8660254], [-0.5, -0.8660254, 0.8660254], [1, 0, -0.8660254], [-0.5, 0.8660254, -0.8660254], [-0.5, -0.8660254, -0.8660254]])],
        [8] = [("CU-8", "cube", [[1, 1, 1], [1, 1, -1], [1, -1, 1], [1, -1, -1], [-1, 1, 1], [-1, 1, -1], [-1, -1, 1], [-1, -1, -1]]),
            ("SAPR-8", "square antiprism", [[1, 0, 0.5946], [0, 1, 0.5946], [-1, 0, 0.5946], [0, -1, 0.5946],
                [0.7071068, 0.7071068, -0.5946], [-0.7071068, 0.7071068, -0.5946], [-0.7071068, -0.7071068, -0.5946], [0.7071068, -0.7071068, -0.5946]])],
    };

    /// <summary>
    /// Refills <see cref="ResultsCell.SiteValences"/> and <see cref="ResultsCell.GlobalInstabilityIndex"/>. The oxidation
    /// state of an atom is the charge of its type, else <paramref name="nox"/> (one per row of <see cref="ResultsCell.Atoms"/>,
    /// NaN for none: its Nox line), else none (0). Returns each position with the site that stands for it (the combined
    /// one of a Site) and its rows.
    /// </summary>
    public List<(ResultsSiteValence Site, int[] Rows)> Analyze(ResultsCell cell, BondValenceTable table, IReadOnlyList<double> nox = null)
    {
        cell.SiteValences = [];
        cell.GlobalInstabilityIndex = double.NaN;
        List<ResultsAtom> rows = cell.Atoms ?? [];
        var shown = new List<(ResultsSiteValence Site, int[] Rows)>();
        if (rows.Count == 0) return shown;
        table ??= BondValenceTable.ForUser();
        iMatrix metric = CrystallographyMethods.BuildMetric([cell.A.Value, cell.B.Value, cell.C.Value, cell.Alpha.Value, cell.Beta.Value, cell.Gamma.Value]);
        double[] ox = [.. rows.Select((r, i) => double.IsFinite(BondValenceTable.Oxidation(r.Type)) ? BondValenceTable.Oxidation(r.Type)
            : nox is not null && i < nox.Count && double.IsFinite(nox[i]) ? nox[i] : 0)];
        string[] element = [.. rows.Select(r => r.Type.GetNeutralElement())];
        string Ion(int i) => double.IsFinite(BondValenceTable.Oxidation(rows[i].Type)) || ox[i] == 0 ? rows[i].Type
            : element[i] + (System.Math.Abs(ox[i]) == 1 ? "" : System.Math.Abs(ox[i]).ToString(System.Globalization.CultureInfo.InvariantCulture)) + (ox[i] > 0 ? "+" : "-");
        double Occupancy(int i) => rows[i].Occupation.HasValue && double.IsFinite(rows[i].Occupation.Value) ? rows[i].Occupation.Value : 1;

        // The atoms on one position: the elements of a Site, or atoms written at the same coordinates.
        var groups = new List<List<int>>();
        int[] groupOf = new int[rows.Count];
        for (int i = 0; i < rows.Count; i++)
        {
            int g = groups.FindIndex(m => rows[m[0]].SiteIndex >= 0 && rows[m[0]].SiteIndex == rows[i].SiteIndex
                || First(rows[m[0]]).Zip(First(rows[i])).All(p => System.Math.Abs(p.First - p.Second) < 1e-6));
            if (g < 0) { g = groups.Count; groups.Add([]); }
            groups[g].Add(i);
            groupOf[i] = g;
        }

        // The vertices of each position: the distinct neighbour positions (fractional, lattice shift added) of its bonds.
        var bonds = (cell.BondDistances ?? []).Where(b => (uint)b.CentralSiteIndex < (uint)rows.Count && (uint)b.NeighborSiteIndex < (uint)rows.Count).ToList();
        double[] Vertex(ResultsBondDistance b)
        {
            double[] p = b.NeighborPositionIndex >= 0 && rows[b.NeighborSiteIndex].AllPositions is { } all && b.NeighborPositionIndex < all.Length ? all[b.NeighborPositionIndex] : First(rows[b.NeighborSiteIndex]);
            int[] t = b.LatticeShift ?? [0, 0, 0];
            return [p[0] + t[0], p[1] + t[1], p[2] + t[2]];
        }
        // The first shell: neighbours up to 1.2 times the nearest distance, as the voids take theirs.
        var vertices = groups.Select(m => bonds.Where(b => m.Contains(b.CentralSiteIndex)
                && b.Distance <= ShellFactor * bonds.Where(n => m.Contains(n.CentralSiteIndex)).Min(n => n.Distance))
            .GroupBy(b => string.Join(" ", Vertex(b).Select(v => System.Math.Round(v, 4).ToString("F4", System.Globalization.CultureInfo.InvariantCulture))))
            .Select(v => (Position: Vertex(v.First()), v.First().Distance, Neighbors: v.Select(b => b.NeighborSiteIndex).Distinct().ToList())).ToList()).ToList();
        int[] cn = [.. vertices.Select(v => v.Count)];

        // The Shannon radius of an atom in its coordination; for a vertex, the mean over its atoms by occupancy.
        double Radius(int i) => ShannonRadii.IonicRadius(element[i], (int)System.Math.Round(ox[i]), cn[groupOf[i]]);
        double VertexRadius(List<int> atoms) => atoms.Sum(j => Occupancy(j) * Radius(j)) / atoms.Sum(Occupancy);

        for (int g = 0; g < groups.Count; g++)
        {
            List<int> members = groups[g];
            var shell = vertices[g];
            double[] d = [.. shell.Select(v => v.Distance)];
            double mean = d.Length > 0 ? d.Average() : double.NaN;
            var entries = new List<ResultsSiteValence>();
            foreach (int i in members)
            {
                var site = Geometry(new ResultsSiteValence { Labels = [rows[i].DisplayLabel], Ion = Ion(i), Nox = ox[i] }, d, mean);
                site.ShannonExpectedDistance = Radius(i) + shell.Select(v => VertexRadius(v.Neighbors)).DefaultIfEmpty(double.NaN).Average();
                var notes = new List<string>();
                double sum = 0;
                bool made = true;
                int counted = 0;
                foreach (ResultsBondDistance b in bonds.Where(b => b.CentralSiteIndex == i))
                {
                    int j = b.NeighborSiteIndex;
                    if (ox[j] == 0) { if (!site.NeighborsWithoutNox.Contains(rows[j].DisplayLabel)) site.NeighborsWithoutNox.Add(rows[j].DisplayLabel); continue; }
                    if (ox[i] * ox[j] >= 0) continue;
                    (double r0, double bb, bool exact) = table.Parameters(element[i], (int)System.Math.Round(ox[i]), element[j], (int)System.Math.Round(ox[j]));
                    if (double.IsNaN(r0)) { made = false; string pair = $"No bond valence parameters for {Ion(i)}-{Ion(j)}: the sum is not made."; if (!notes.Contains(pair)) notes.Add(pair); continue; }
                    string other = $"No bond valence parameters for {Ion(i)}-{Ion(j)}: those of {element[i]} and {element[j]} at other charges are taken.";
                    if (!exact && !notes.Contains(other)) notes.Add(other);
                    sum += Occupancy(j) * System.Math.Exp((r0 - b.Distance) / bb);
                    counted++;
                }
                if (ox[i] == 0) notes.Insert(0, "No oxidation state: write the charge in the type (as Mg2+) or a Nox line.");
                else if (d.Length == 0) notes.Add("No neighbour within the bond distances.");
                site.BondValenceSum = ox[i] != 0 && counted > 0 && made ? sum : double.NaN;
                site.Deviation = site.BondValenceSum - System.Math.Abs(ox[i]);
                if (ox[i] != 0 && site.NeighborsWithoutNox.Count > 0) notes.Add($"Left out of the sum, with no oxidation state: {string.Join(", ", site.NeighborsWithoutNox)}.");
                site.Note = notes.Count > 0 ? string.Join(" ", notes) : null;
                entries.Add(site);
            }
            ResultsSiteValence owner = entries[0];
            if (members.Count > 1)
            {
                double total = members.Sum(Occupancy);
                owner = Geometry(new ResultsSiteValence
                {
                    Labels = [.. members.Select(i => rows[i].DisplayLabel).Distinct()], IsMixedSite = true,
                    Ion = string.Join(", ", members.Select(Ion)), Nox = members.Sum(i => Occupancy(i) * ox[i]) / total,
                    BondValenceSum = members.Select((i, k) => Occupancy(i) / total * entries[k].BondValenceSum).Sum(),
                    NeighborsWithoutNox = [.. entries.SelectMany(e => e.NeighborsWithoutNox).Distinct()],
                    ShannonExpectedDistance = members.Select((i, k) => Occupancy(i) / total * entries[k].ShannonExpectedDistance).Sum(),
                    Note = entries.Any(e => e.Note is not null) ? string.Join(" ", entries.Select(e => e.Note).Where(n => n is not null).Distinct()) : null,
                }, d, mean);
                owner.Deviation = owner.BondValenceSum - System.Math.Abs(owner.Nox);
                entries.Add(owner);
            }
            Polyhedron(owner, shell.Select(v => (v.Position, v.Distance)).ToList(), First(rows[members[0]]), metric);
            cell.SiteValences.AddRange(entries);
            shown.Add((owner, [.. members]));
        }
        double[] deviations = [.. shown.Where(s => s.Site.Nox != 0 && double.IsFinite(s.Site.Deviation)).Select(s => s.Site.Deviation)];
        cell.GlobalInstabilityIndex = deviations.Length > 0 ? System.Math.Sqrt(deviations.Average(v => v * v)) : double.NaN;
        return shown;
    }

    private static double[] First(ResultsAtom row) => row.AllPositions is { Length: > 0 } all ? all[0] : [row.X.Value, row.Y.Value, row.Z.Value];

    // CN, ECoN (Hoppe 1979), mean and minimum distance and the distortion index of Baur (1974).
    private static ResultsSiteValence Geometry(ResultsSiteValence site, double[] d, double mean)
    {
        site.CoordinationNumber = d.Length;
        if (d.Length == 0) return site;
        double min = d.Min();
        double weighted = d.Sum(l => l * System.Math.Exp(1 - System.Math.Pow(l / min, 6))) / d.Sum(l => System.Math.Exp(1 - System.Math.Pow(l / min, 6)));
        site.EffectiveCoordinationNumber = d.Sum(l => System.Math.Exp(1 - System.Math.Pow(l / weighted, 6)));
        site.MeanDistance = mean;
        site.MinDistance = min;
        site.BaurDistortion = d.Average(l => System.Math.Abs(l - mean)) / mean;
        return site;
    }

    // The polyhedron of four neighbours or more: hull faces, volume, <λ>, σ², the shift of the centre from the centroid and the shape measures.
    private static void Polyhedron(ResultsSiteValence site, List<(double[] Position, double Distance)> shell, double[] centre, iMatrix metric)
    {
        if (shell.Count < 4)
        {
            site.PolyhedronNote = $"{shell.Count} neighbour(s): no coordination polyhedron.";
            return;
        }
        double[][] points = [.. shell.Select(v => CrystallographyMethods.PointFromLatticeToCartesian([v.Position[0] - centre[0], v.Position[1] - centre[1], v.Position[2] - centre[2]], metric, 1))];
        ConvexHull3DResult hull = ConvexHull3D.Build(points);
        if (!hull.IsPolyhedron)
        {
            site.PolyhedronNote = "The neighbours lie in a plane: no coordination polyhedron.";
            return;
        }
        double[] origin = [0, 0, 0];
        PolyhedronKind kind = PolyhedronIndices.Classify(hull);
        double volume = 0;
        foreach (int[] face in hull.Faces)
            for (int k = 1; k + 1 < face.Length; k++)
                volume += Triple(points[face[0]], points[face[k]], points[face[k + 1]]) / 6;
        double[] centroid = [points.Average(p => p[0]), points.Average(p => p[1]), points.Average(p => p[2])];
        site.Polyhedron = new ResultsCoordinationPolyhedron
        {
            Vertices = [.. shell.Select(v => new ResultsPolyhedronVertex { Fractional = v.Position, Distance = v.Distance })],
            Faces = [.. hull.Faces.Select(f => new ResultsPolyhedronFace { Vertices = f })],
            Volume = System.Math.Abs(volume),
            QuadraticElongation = PolyhedronIndices.QuadraticElongation(origin, points, hull, kind),
            BondAngleVariance = PolyhedronIndices.BondAngleVariance(origin, points, hull, kind),
            CentralShift = System.Math.Sqrt(centroid.Sum(c => c * c)),
        };
        if (Ideal.TryGetValue(points.Length, out var shapes))
            site.ShapeMeasures = [.. shapes.Select(s => new ResultsShapeMeasure { Label = s.Label, Name = s.Name, Measure = ShapeMeasure(points, s.Vertices) }).OrderBy(m => m.Measure)];
    }

    /// <summary>
    /// The continuous shape measure S = 100 min Σ|q - sRp|² / Σ|q|² over the orders of the ideal vertices p, rotations R and
    /// scales s, both sets about their centroids: 100 (1 - λ² / (Σ|q|² Σ|p|²)), λ the largest eigenvalue of Horn's quaternion matrix.
    /// </summary>
    private static double ShapeMeasure(double[][] actual, double[][] ideal)
    {
        double[][] q = Centred(actual), p = Centred(ideal);
        double qq = q.Sum(v => v[0] * v[0] + v[1] * v[1] + v[2] * v[2]), pp = p.Sum(v => v[0] * v[0] + v[1] * v[1] + v[2] * v[2]);
        int n = q.Length;
        int[] order = [.. Enumerable.Range(0, n)];
        double best = 0;
        void Permute(int k)
        {
            if (k == n)
            {
                best = System.Math.Max(best, LargestEigenvalue(order, p, q, System.Math.Sqrt(qq * pp)));
                return;
            }
            for (int m = k; m < n; m++)
            {
                (order[k], order[m]) = (order[m], order[k]);
                Permute(k + 1);
                (order[k], order[m]) = (order[m], order[k]);
            }
        }
        Permute(0);
        return System.Math.Max(0, 100 * (1 - best * best / (qq * pp)));
    }

    private static double LargestEigenvalue(int[] order, double[][] p, double[][] q, double bound)
    {
        double[,] s = new double[3, 3];
        for (int i = 0; i < q.Length; i++)
            for (int r = 0; r < 3; r++)
                for (int c = 0; c < 3; c++)
                    s[r, c] += p[order[i]][r] * q[i][c];
        double[,] m =
        {
            { s[0, 0] + s[1, 1] + s[2, 2], s[1, 2] - s[2, 1], s[2, 0] - s[0, 2], s[0, 1] - s[1, 0] },
            { s[1, 2] - s[2, 1], s[0, 0] - s[1, 1] - s[2, 2], s[0, 1] + s[1, 0], s[2, 0] + s[0, 2] },
            { s[2, 0] - s[0, 2], s[0, 1] + s[1, 0], -s[0, 0] + s[1, 1] - s[2, 2], s[1, 2] + s[2, 1] },
            { s[0, 1] - s[1, 0], s[2, 0] + s[0, 2], s[1, 2] + s[2, 1], -s[0, 0] - s[1, 1] + s[2, 2] },
        };
        // Power iteration on M + bound·1, whose eigenvalues are all positive, with the Rayleigh quotient as the value.
        double[] x = [0.94, 0.28, 0.19, 0.09];
        double lambda = 0;
        for (int it = 0; it < 200; it++)
        {
            double[] y = new double[4];
            for (int r = 0; r < 4; r++)
            {
                y[r] = bound * x[r];
                for (int c = 0; c < 4; c++) y[r] += m[r, c] * x[c];
            }
            double norm = System.Math.Sqrt(y.Sum(v => v * v));
            double next = x.Select((v, r) => v * y[r]).Sum() - bound;
            x = [.. y.Select(v => v / norm)];
            if (System.Math.Abs(next - lambda) < 1e-12 * bound) return next;
            lambda = next;
        }
        return lambda;
    }

    private static double[][] Centred(double[][] v)
    {
        double[] c = [v.Average(p => p[0]), v.Average(p => p[1]), v.Average(p => p[2])];
        return [.. v.Select(p => new[] { p[0] - c[0], p[1] - c[1], p[2] - c[2] })];
    }

    private static double Triple(double[] a, double[] b, double[] c) =>
        a[0] * (b[1] * c[2] - b[2] * c[1]) - a[1] * (b[0] * c[2] - b[2] * c[0]) + a[2] * (b[0] * c[1] - b[1] * c[0]);
}
