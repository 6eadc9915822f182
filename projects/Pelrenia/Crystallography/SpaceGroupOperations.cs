using System.Collections.Concurrent;

namespace Pelrenia.Crystallography;

/// <summary>
/// The symmetry operations of a space-group setting, expanded from its Hall symbol: the coset
/// representatives first (identity leading), then the same set for each further centring vector.
/// </summary>
public sealed class SpaceGroupOperations
{
    private static readonly ConcurrentDictionary<int, SpaceGroupOperations> Cache = new();

    public SpaceGroupInfo SpaceGroup { get; }

    public IReadOnlyList<SymmetryOperation> Operations { get; }

    /// <summary>The centring vectors of the lattice, the zero vector first.</summary>
    public IReadOnlyList<double[]> CenteringVectors { get; }

    private SpaceGroupOperations(SpaceGroupInfo info, IReadOnlyList<SymmetryOperation> operations, IReadOnlyList<double[]> centring)
    {
        SpaceGroup = info;
        Operations = operations;
        CenteringVectors = centring;
    }

    /// <summary>The operations of a catalogue setting (built once per setting).</summary>
    public static SpaceGroupOperations FromSpaceGroup(SpaceGroupInfo info)
    {
        if (info.ITCNumber == 0 || info.Index < 0)
            throw new ArgumentException("The space group is not one of the catalogue's settings.", nameof(info));
        return Cache.GetOrAdd(info.Index, _ => Expand(info));
    }

    /// <summary>The operations of the setting a symbol names; null when the catalogue does not know it.</summary>
    public static SpaceGroupOperations? FromSymbol(string symbol)
    {
        SpaceGroupInfo info = SGMethods.GetSpaceGroup(symbol);
        return info.ITCNumber == 0 ? null : FromSpaceGroup(info);
    }

    private static SpaceGroupOperations Expand(SpaceGroupInfo info)
    {
        if (!HallSymbol.TryParse(info.Hall, out List<SymmetryOperation> generators, out char lattice))
            throw new InvalidOperationException($"Hall symbol '{info.Hall}' cannot be read.");

        double[][] centring = HallSymbol.Centring(lattice);
        var centringOps = centring.Skip(1).Select(c => new SymmetryOperation(Identity, c)).ToList();

        // The closure of the generators and the centring translations, translations modulo 1.
        var identity = new SymmetryOperation(Identity, new double[3]);
        var all = new List<SymmetryOperation> { identity };
        var seen = new HashSet<string> { identity.Key() };
        var multipliers = generators.Concat(centringOps).ToList();
        for (int i = 0; i < all.Count; i++)
            foreach (SymmetryOperation g in multipliers)
            {
                SymmetryOperation product = all[i].Multiply(g);
                if (seen.Add(product.Key())) all.Add(product);
            }

        // Coset representatives: the first operation met of each class modulo the centring vectors.
        var representatives = new List<SymmetryOperation>();
        var covered = new HashSet<string>();
        foreach (SymmetryOperation op in all)
        {
            if (covered.Contains(op.Key())) continue;
            representatives.Add(op);
            foreach (SymmetryOperation c in centringOps.Prepend(identity))
                covered.Add(c.Multiply(op).Key());
        }

        var operations = new List<SymmetryOperation>(representatives.Count * centring.Length);
        foreach (double[] c in centring)
            foreach (SymmetryOperation op in representatives)
                operations.Add(new SymmetryOperation(op.GetRotation(),
                    [SymmetryOperation.Reduce(op.T(0) + c[0]), SymmetryOperation.Reduce(op.T(1) + c[1]), SymmetryOperation.Reduce(op.T(2) + c[2])]));

        return new SpaceGroupOperations(info, operations, centring);
    }

    internal static readonly int[,] Identity = { { 1, 0, 0 }, { 0, 1, 0 }, { 0, 0, 1 } };

    /// <summary>
    /// The origin shift s that turns the operations <paramref name="operations"/> into
    /// <paramref name="declared"/>: each (W, w) of the first set is (W, w + (I - W) s) of the second,
    /// so a position x of the first frame is x + s in the declared one. The smallest shift on a
    /// 1/24 grid is taken; false when the sets differ by more than an origin shift.
    /// </summary>
    public static bool TryFindOriginShift(IReadOnlyList<SymmetryOperation> operations, IReadOnlyList<SymmetryOperation> declared, out double[] shift)
    {
        shift = null;
        if (operations == null || declared == null) return false;
        var source = Distinct(operations);
        if (source.Count != Distinct(declared).Count) return false;
        shift = Shifts(source, declared).FirstOrDefault();
        return shift != null;
    }

    /// <summary>
    /// The origin shifts v (on a 1/24 grid, the smallest first) under which every operation of
    /// <paramref name="subgroup"/>, as (W, w + (I - W) v), is an operation of <paramref name="group"/>.
    /// </summary>
    public static IEnumerable<double[]> SubgroupOriginShifts(IReadOnlyList<SymmetryOperation> subgroup, IReadOnlyList<SymmetryOperation> group)
    {
        return Shifts(Distinct(subgroup), group);
    }

    private static List<SymmetryOperation> Distinct(IReadOnlyList<SymmetryOperation> operations)
    {
        var keys = new HashSet<string>();
        return operations.Where(o => keys.Add(o.Key())).ToList();
    }

    /// <summary>The origin shifts on a 1/24 grid in 48ths of the cell, by the fewest grid steps first, so zero comes first.</summary>
    private static readonly Lazy<int[][]> ShiftGrid = new(() =>
    {
        const int Steps = 24;
        int Distance(int i) => System.Math.Min(i, Steps - i);
        return (from i in Enumerable.Range(0, Steps) from j in Enumerable.Range(0, Steps) from k in Enumerable.Range(0, Steps)
                orderby Distance(i) + Distance(j) + Distance(k), i, j, k
                select new[] { 2 * i, 2 * j, 2 * k }).ToArray();
    });

    private static IEnumerable<double[]> Shifts(List<SymmetryOperation> source, IReadOnlyList<SymmetryOperation> targetOperations)
    {
        // Operations as integers: a number per rotation part and the translation in 48ths.
        var rotationIds = new Dictionary<string, long>();
        long Encode(long rotation, int x, int y, int z) => ((rotation * 48 + x) * 48 + y) * 48 + z;
        int T48(SymmetryOperation op, int i) => (int)System.Math.Round(SymmetryOperation.Reduce(op.T(i)) * 48) % 48;
        var target = new HashSet<long>();
        foreach (SymmetryOperation op in targetOperations)
        {
            long id = rotationIds.TryGetValue(op.RotationKey(), out long known) ? known : rotationIds[op.RotationKey()] = rotationIds.Count;
            target.Add(Encode(id, T48(op, 0), T48(op, 1), T48(op, 2)));
        }

        // A shift changes no rotation part: a rotation missing from the target rules every shift out.
        var ops = new List<(long Id, int[,] R, int[] T)>();
        foreach (SymmetryOperation op in source)
        {
            if (!rotationIds.TryGetValue(op.RotationKey(), out long id)) yield break;
            ops.Add((id, op.GetRotation(), [T48(op, 0), T48(op, 1), T48(op, 2)]));
        }

        foreach (int[] v in ShiftGrid.Value)
        {
            bool all = true;
            foreach (var (id, r, t) in ops)
            {
                // (W, w + (I - W) v), in 48ths modulo 48.
                int Shifted(int i) => (((t[i] + v[i] - (r[i, 0] * v[0] + r[i, 1] * v[1] + r[i, 2] * v[2])) % 48) + 48) % 48;
                if (!target.Contains(Encode(id, Shifted(0), Shifted(1), Shifted(2)))) { all = false; break; }
            }
            if (all) yield return [v[0] / 48.0, v[1] / 48.0, v[2] / 48.0];
        }
    }

    /// <summary>
    /// Moves a position onto the special position it lies near: the mean of its images under the
    /// operations that bring it back within <paramref name="tolerance"/>. Returns the position, reduced
    /// into [0, 1), and its multiplicity.
    /// </summary>
    public (double X, double Y, double Z, int Multiplicity) SymmetrizeSite(double x, double y, double z, double tolerance)
    {
        var stabilizer = Stabilizer(x, y, z, tolerance, out List<double[]> images);
        double[] mean = new double[3];
        foreach (double[] image in images)
            for (int i = 0; i < 3; i++) mean[i] += image[i] / images.Count;
        return (SymmetryOperation.Reduce(mean[0]), SymmetryOperation.Reduce(mean[1]), SymmetryOperation.Reduce(mean[2]),
            Operations.Count / stabilizer.Count);
    }

    /// <summary>The site symmetry of a position: its stabilizer and what it leaves free.</summary>
    public SiteSymmetry GetSiteSymmetry(double x, double y, double z) =>
        new(Stabilizer(x, y, z, 1e-4, out _), Operations.Count);

    /// <summary>
    /// The operations that map the position onto itself modulo lattice translations, each written
    /// with the lattice translation that makes the image coincide; <paramref name="images"/> are those
    /// images (without reduction).
    /// </summary>
    internal List<SymmetryOperation> Stabilizer(double x, double y, double z, double tolerance, out List<double[]> images)
    {
        var stabilizer = new List<SymmetryOperation>();
        images = [];
        foreach (SymmetryOperation op in Operations)
        {
            var (px, py, pz) = op.ApplyToPointRaw(x, y, z);
            double[] d = [System.Math.Round(x - px), System.Math.Round(y - py), System.Math.Round(z - pz)];
            if (System.Math.Abs(px + d[0] - x) <= tolerance && System.Math.Abs(py + d[1] - y) <= tolerance && System.Math.Abs(pz + d[2] - z) <= tolerance)
            {
                stabilizer.Add(new SymmetryOperation(op.GetRotation(), [op.T(0) + d[0], op.T(1) + d[1], op.T(2) + d[2]]));
                images.Add([px + d[0], py + d[1], pz + d[2]]);
            }
        }
        return stabilizer;
    }
}
