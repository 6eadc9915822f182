using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Pelrenia.Objects.Crystallography.Defects;

/// <summary>
/// The perfect crystal of a unit cell in Cartesian coordinates (a along x, b in the xy plane), with
/// what the defects are built from: its nearest-neighbour distance and translations, its densest
/// planes and its voids.
/// </summary>
internal sealed class DefectLattice
{
    public DefectCrystalCell Cell { get; }
    public DefectVector[] Basis { get; }
    public (string Element, DefectVector Offset)[] Sites { get; }
    public (string Kind, DefectVector Offset, double Radius)[] Voids { get; }
    public double Nearest { get; }
    private readonly double[,] toFractional;

    public DefectLattice(DefectCrystalCell cell)
    {
        ArgumentNullException.ThrowIfNull(cell);
        Cell = cell;
        double ca = Cos(cell.Alpha), cb = Cos(cell.Beta), cg = Cos(cell.Gamma), sg = System.Math.Sin(cell.Gamma * System.Math.PI / 180);
        double cy = (ca - cb * cg) / sg;
        double cz = System.Math.Sqrt(System.Math.Max(0, 1 - cb * cb - cy * cy));
        Basis = [new(cell.A, 0, 0), new(cell.B * cg, cell.B * sg, 0), new(cell.C * cb, cell.C * cy, cell.C * cz)];
        if (!(cell.A > 0 && cell.B > 0 && cell.C > 0 && cz > 0) || cell.Sites.Count == 0)
            throw new ArgumentException("The cell needs positive lattice parameters and at least one atom.", nameof(cell));
        var m = new double[3, 3];
        for (int r = 0; r < 3; r++)
        {
            m[r, 0] = Comp(Basis[0], r);
            m[r, 1] = Comp(Basis[1], r);
            m[r, 2] = Comp(Basis[2], r);
        }
        toFractional = AtomicStrain.Inverse(m)!;
        Sites = Unique(cell.Sites).Select(s => (s.Element, ToCartesian(Wrap(s.Fractional)))).ToArray();
        Nearest = Sites.SelectMany(s => Sites.SelectMany(t => Around(t.Offset - s.Offset)))
            .Select(v => v.Length).Where(d => d > 1e-3).DefaultIfEmpty(cell.A).Min();
        Voids = Unique(cell.Voids).Select(v => VoidOf(ToCartesian(Wrap(v.Fractional)), v.Radius)).ToArray();
    }

    private static double Cos(double degrees) => System.Math.Cos(degrees * System.Math.PI / 180);
    private static double Comp(DefectVector v, int r) => r == 0 ? v.X : r == 1 ? v.Y : v.Z;
    private static DefectVector Wrap(DefectVector f) => new(f.X - System.Math.Floor(f.X), f.Y - System.Math.Floor(f.Y), f.Z - System.Math.Floor(f.Z));

    /// <summary>The cell's sites with repeats (the same position given twice) left out.</summary>
    private static IEnumerable<DefectCellSite> Unique(IReadOnlyList<DefectCellSite> sites)
    {
        var kept = new List<DefectCellSite>();
        foreach (DefectCellSite s in sites)
        {
            DefectVector w = Wrap(s.Fractional);
            if (!kept.Any(k => Periodic(Wrap(k.Fractional) - w)))
                kept.Add(s with { Fractional = w });
        }
        return kept;
    }

    private static bool Periodic(DefectVector d) =>
        System.Math.Abs(d.X - System.Math.Round(d.X)) < 1e-4 && System.Math.Abs(d.Y - System.Math.Round(d.Y)) < 1e-4 && System.Math.Abs(d.Z - System.Math.Round(d.Z)) < 1e-4;

    public DefectVector ToCartesian(DefectVector f) => f.X * Basis[0] + f.Y * Basis[1] + f.Z * Basis[2];

    public DefectVector ToFractional(DefectVector p) => new(
        toFractional[0, 0] * p.X + toFractional[0, 1] * p.Y + toFractional[0, 2] * p.Z,
        toFractional[1, 0] * p.X + toFractional[1, 1] * p.Y + toFractional[1, 2] * p.Z,
        toFractional[2, 0] * p.X + toFractional[2, 1] * p.Y + toFractional[2, 2] * p.Z);

    /// <summary>A vector and its images up to <paramref name="reach"/> cells away along every axis.</summary>
    private IEnumerable<DefectVector> Around(DefectVector v, int reach = 1)
    {
        for (int i = -reach; i <= reach; i++)
        for (int j = -reach; j <= reach; j++)
        for (int k = -reach; k <= reach; k++)
            yield return v + i * Basis[0] + j * Basis[1] + k * Basis[2];
    }

    /// <summary>Whether a Cartesian vector is a translation of the crystal: it takes every atom onto an atom of its element.</summary>
    public bool IsTranslation(DefectVector v) => Sites.All(s => ElementAt(s.Offset + v) == s.Element);

    /// <summary>The element at a Cartesian position of the perfect crystal, or null where there is no atom.</summary>
    public string? ElementAt(DefectVector p) =>
        Sites.FirstOrDefault(s => Periodic(ToFractional(p - s.Offset))).Element;

    /// <summary>The vectors from an atom of <paramref name="site"/> to its nearest neighbours.</summary>
    public IReadOnlyList<DefectVector> NeighbourVectors(int site) =>
        Sites.SelectMany(t => Around(t.Offset - Sites[site].Offset))
            .Where(v => System.Math.Abs(v.Length - Nearest) < 0.02 * Nearest).ToList();

    /// <summary>The shortest translations of the crystal that join nearest neighbours.</summary>
    public IReadOnlyList<DefectVector> ShortTranslations()
    {
        var nn = NeighbourVectors(0).Where(IsTranslation).ToList();
        return nn.Count > 0 ? nn : [Basis[0], -Basis[0]];
    }

    /// <summary>The shortest translation lying in the plane of normal <paramref name="n"/>.</summary>
    public DefectVector InPlaneTranslation(DefectVector n)
    {
        var inPlane = Sites.SelectMany(t => Around(t.Offset - Sites[0].Offset)).Concat(Around(DefectVector.Zero))
            .Where(v => v.Length > 1e-3 && System.Math.Abs(v.Dot(n)) < 1e-6 && IsTranslation(v)).ToList();
        double shortest = inPlane.Min(v => v.Length);
        return Preferred(inPlane.Where(v => v.Length < shortest + 1e-4));
    }

    /// <summary>The vectors from an atom to its nearest neighbours of another element, with the pairs of elements that are neighbours.</summary>
    public (List<DefectVector> Unlike, HashSet<(string, string)> Pairs) NeighbourSpecies()
    {
        var unlike = new List<DefectVector>();
        var pairs = new HashSet<(string, string)>();
        for (int s = 0; s < Sites.Length; s++)
            foreach (DefectVector v in NeighbourVectors(s))
            {
                string other = ElementAt(Sites[s].Offset + v) ?? Sites[s].Element;
                pairs.Add((Sites[s].Element, other));
                pairs.Add((other, Sites[s].Element));
                if (other != Sites[s].Element)
                    unlike.Add(v);
            }
        return (unlike, pairs);
    }

    /// <summary>The spacing between neighbouring atom planes of normal <paramref name="n"/>.</summary>
    public double PlaneSpacing(DefectVector n)
    {
        var heights = Sites.SelectMany(s => Sites.SelectMany(t => Around(t.Offset - s.Offset)))
            .Select(v => System.Math.Abs(v.Dot(n))).Where(h => h > 1e-4).DefaultIfEmpty(0);
        return heights.Min();
    }

    /// <summary>
    /// The densest planes, those of the widest spacing, among the low-index planes (hkl with
    /// indices -1, 0, 1) that hold <paramref name="within"/>; ties go to the normal nearest the
    /// second cell axis.
    /// </summary>
    public DefectVector DensestPlaneNormal(DefectVector? within = null)
    {
        DefectVector[] reciprocal =
        [
            Basis[1].Cross(Basis[2]), Basis[2].Cross(Basis[0]), Basis[0].Cross(Basis[1]),
        ];
        var preference = new DefectVector(0.1, 1, 0.01);
        DefectVector best = DefectVector.Zero;
        double bestSpacing = -1, bestPreference = double.NegativeInfinity;
        for (int h = -1; h <= 1; h++)
        for (int k = -1; k <= 1; k++)
        for (int l = -1; l <= 1; l++)
        {
            DefectVector n = (h * reciprocal[0] + k * reciprocal[1] + l * reciprocal[2]).Normalized();
            if (n == DefectVector.Zero || (within is { } w && System.Math.Abs(n.Dot(w.Normalized())) > 1e-6))
                continue;
            double spacing = PlaneSpacing(n), pref = n.Dot(preference);
            if (spacing > bestSpacing + 1e-6 || (System.Math.Abs(spacing - bestSpacing) <= 1e-6 && pref > bestPreference))
                (best, bestSpacing, bestPreference) = (n, spacing, pref);
        }
        return best;
    }

    /// <summary>The translation among <paramref name="candidates"/> a defect takes by default: the one nearest [1 -½ 0.1].</summary>
    public static DefectVector Preferred(IEnumerable<DefectVector> candidates)
    {
        var preference = new DefectVector(1, -0.5, 0.1);
        return candidates.MaxBy(v => v.Normalized().Dot(preference));
    }

    /// <summary>A void classed by the atoms around it: 8 equal neighbours cubic, 4 tetrahedral, 6 (or 2 + 4) octahedral.</summary>
    private (string Kind, DefectVector Offset, double Radius) VoidOf(DefectVector p, double radius)
    {
        var distances = Sites.SelectMany(s => Around(s.Offset - p, 2)).Select(v => v.Length).ToList();
        double shortest = distances.Min();
        int close = distances.Count(d => d < 1.05 * shortest), wider = distances.Count(d => d < 1.5 * shortest);
        string kind = close switch
        {
            8 => "cubic",
            4 => "tetrahedral",
            _ when wider == 6 => "octahedral",
            _ => close.ToString(CultureInfo.InvariantCulture) + "-fold",
        };
        return (kind, p, double.IsFinite(radius) && radius > 0 ? radius : shortest - Nearest / 2);
    }

    /// <summary>
    /// Every atom (or void) of the perfect crystal inside the box of half-widths <paramref name="half"/>
    /// (closed below, open above) around <paramref name="origin"/>, in the frame <paramref name="frame"/>.
    /// </summary>
    public List<(int Site, DefectVector Local)> Fill(DefectVector[] frame, DefectVector origin, DefectVector half,
        bool voids = false)
    {
        var offsets = voids ? Voids.Select(v => v.Offset).ToArray() : Sites.Select(s => s.Offset).ToArray();
        double lo0 = double.MaxValue, lo1 = double.MaxValue, lo2 = double.MaxValue;
        double hi0 = double.MinValue, hi1 = double.MinValue, hi2 = double.MinValue;
        for (int c = 0; c < 8; c++)
        {
            DefectVector corner = origin + ((c & 1) == 0 ? -half.X : half.X) * frame[0]
                + ((c & 2) == 0 ? -half.Y : half.Y) * frame[1] + ((c & 4) == 0 ? -half.Z : half.Z) * frame[2];
            DefectVector f = ToFractional(corner);
            (lo0, hi0) = (System.Math.Min(lo0, f.X), System.Math.Max(hi0, f.X));
            (lo1, hi1) = (System.Math.Min(lo1, f.Y), System.Math.Max(hi1, f.Y));
            (lo2, hi2) = (System.Math.Min(lo2, f.Z), System.Math.Max(hi2, f.Z));
        }
        var found = new List<(int, DefectVector)>();
        const double eps = 1e-6;
        for (int i = (int)System.Math.Floor(lo0) - 1; i <= (int)System.Math.Ceiling(hi0); i++)
        for (int j = (int)System.Math.Floor(lo1) - 1; j <= (int)System.Math.Ceiling(hi1); j++)
        for (int k = (int)System.Math.Floor(lo2) - 1; k <= (int)System.Math.Ceiling(hi2); k++)
        {
            DefectVector cellOrigin = i * Basis[0] + j * Basis[1] + k * Basis[2] - origin;
            for (int s = 0; s < offsets.Length; s++)
            {
                DefectVector d = cellOrigin + offsets[s];
                var local = new DefectVector(d.Dot(frame[0]), d.Dot(frame[1]), d.Dot(frame[2]));
                if (local.X >= -half.X - eps && local.X < half.X - eps && local.Y >= -half.Y - eps && local.Y < half.Y - eps
                    && local.Z >= -half.Z - eps && local.Z < half.Z - eps)
                    found.Add((s, local));
            }
        }
        return found;
    }

    /// <summary>Half the extent of <paramref name="cells"/> unit cells along each axis of a frame.</summary>
    public DefectVector HalfExtent(DefectVector[] frame, DefectCellCounts cells)
    {
        int[] n = [cells.A, cells.B, cells.C];
        double H(DefectVector e) => Enumerable.Range(0, 3).Sum(i => n[i] / 2.0 * System.Math.Abs(Basis[i].Dot(e)));
        return new DefectVector(H(frame[0]), H(frame[1]), H(frame[2]));
    }

    /// <summary>A lattice vector in the shortest lattice terms, such as a/2[1-10], or its components in Å.</summary>
    public string LatticeText(DefectVector cartesian)
    {
        DefectVector f = ToFractional(cartesian);
        foreach (int q in new[] { 1, 2, 3, 4, 6 })
        {
            double[] c = [f.X * q, f.Y * q, f.Z * q];
            if (c.All(x => System.Math.Abs(x - System.Math.Round(x)) < 1e-4))
            {
                string indices = string.Concat(c.Select(x => ((long)System.Math.Round(x)).ToString(CultureInfo.InvariantCulture)));
                return (q == 1 ? "a" : $"a/{q}") + "[" + indices + "]";
            }
        }
        return FormattableString.Invariant($"({cartesian.X:0.###}, {cartesian.Y:0.###}, {cartesian.Z:0.###}) Å");
    }
}

/// <summary>Neighbour search on a uniform grid of points.</summary>
internal static class DefectGrid
{
    private static long Key(long x, long y, long z) => ((x + (1 << 20)) << 42) | ((y + (1 << 20)) << 21) | (z + (1 << 20));

    /// <summary>Every pair of points closer than <paramref name="cutoff"/>, each once, the lower index first.</summary>
    public static List<(int, int)> Pairs(IReadOnlyList<DefectVector> points, double cutoff)
    {
        var cells = new Dictionary<long, List<int>>();
        var keys = new (long X, long Y, long Z)[points.Count];
        for (int i = 0; i < points.Count; i++)
        {
            DefectVector p = points[i];
            keys[i] = ((long)System.Math.Floor(p.X / cutoff), (long)System.Math.Floor(p.Y / cutoff), (long)System.Math.Floor(p.Z / cutoff));
            long key = Key(keys[i].X, keys[i].Y, keys[i].Z);
            if (!cells.TryGetValue(key, out var list))
                cells[key] = list = [];
            list.Add(i);
        }
        var pairs = new List<(int, int)>();
        double limit = cutoff * cutoff;
        for (int i = 0; i < points.Count; i++)
        {
            DefectVector p = points[i];
            for (long x = keys[i].X - 1; x <= keys[i].X + 1; x++)
            for (long y = keys[i].Y - 1; y <= keys[i].Y + 1; y++)
            for (long z = keys[i].Z - 1; z <= keys[i].Z + 1; z++)
            {
                if (!cells.TryGetValue(Key(x, y, z), out var list))
                    continue;
                foreach (int j in list)
                {
                    if (j <= i)
                        continue;
                    double dx = points[j].X - p.X, dy = points[j].Y - p.Y, dz = points[j].Z - p.Z;
                    if (dx * dx + dy * dy + dz * dz < limit)
                        pairs.Add((i, j));
                }
            }
        }
        return pairs;
    }
}
