using System.Globalization;
using Pelrenia.Crystallography;
using Pelrenia.Math.Matrix;

namespace Pelrenia.Objects.Crystallography;

/// <summary>Whether the nearest image of a rigid-body member to its origin is one position or several at the same distance.</summary>
public enum NearestImageStatus
{
    Unique,
    Conflict
}

/// <summary>The member image nearest to the origin (fractional coordinates) and whether it is unique.</summary>
public sealed record NearestImageResult(NearestImageStatus Status, double[] Image);

/// <summary>The symmetry operations of a group by their number in the symmetry codes (<c>n_klm</c>) that CIF files write.</summary>
public sealed class ItaSymmetryOperations
{
    public static ItaSymmetryOperations Default { get; } = new();

    private static readonly IReadOnlyList<SymmetryOperation> Identity = [new SymmetryOperation(new[,] { { 1, 0, 0 }, { 0, 1, 0 }, { 0, 0, 1 } }, [0, 0, 0])];

    /// <summary>The operations of the setting at a catalogue index; the identity alone for no group (-1).</summary>
    public IReadOnlyList<SymmetryOperation> For(int index) =>
        index >= 0 && index < Symbols.SpaceGroups.Length ? SpaceGroupOperations.FromSpaceGroup(Symbols.SpaceGroups[index]).Operations : Identity;
}

/// <summary>The site symmetry of a rigid body's origin and what it leaves the body free to do.</summary>
public static class RigidBodySymmetry
{
    private const double Tolerance = 1e-6;

    /// <summary>The operations of a group in the order its symmetry codes number them.</summary>
    public static IReadOnlyList<SymmetryOperation> ItaOperations(SpaceGroupInfo group) => ItaSymmetryOperations.Default.For(group.Index);

    /// <summary>The operations (with the lattice translation that brings the image back) that leave the origin in place.</summary>
    public static IReadOnlyList<SymmetryOperation> Stabilizer(SpaceGroupOperations operations, double[] origin) =>
        operations is null ? ItaSymmetryOperations.Default.For(-1) : operations.Stabilizer(origin[0], origin[1], origin[2], 1e-4, out _);

    /// <summary>
    /// Reads a symmetry code <c>n_klm</c> (operation n, translation k-5, l-5, m-5; <c>n</c> alone has no
    /// translation). A blank code is the identity: true with a null rotation. False for a code that
    /// does not read or names no operation.
    /// </summary>
    public static bool TryOperation(IReadOnlyList<SymmetryOperation> operations, string code, ref SymmetryOperation rotation, ref int[] shift)
    {
        rotation = null;
        shift = [0, 0, 0];
        if (string.IsNullOrWhiteSpace(code)) return true;
        string[] parts = code.Trim().Split('_');
        if (parts.Length > 2 || !int.TryParse(parts[0], NumberStyles.None, CultureInfo.InvariantCulture, out int n) || n < 1 || n > operations.Count) return false;
        if (parts.Length == 2)
        {
            if (parts[1].Length != 3 || !parts[1].All(char.IsDigit)) return false;
            shift = [parts[1][0] - '5', parts[1][1] - '5', parts[1][2] - '5'];
        }
        rotation = operations[n - 1];
        return true;
    }

    /// <summary>
    /// Over the member's images under the group and the lattice translations around it, the one nearest
    /// to the origin in the metric; a conflict when another image, not related to it by the origin's
    /// stabilizer, lies as near.
    /// </summary>
    public static NearestImageResult ResolveNearestImage(SpaceGroupOperations operations, IReadOnlyList<SymmetryOperation> itaOperations,
        IReadOnlyList<SymmetryOperation> stabilizer, double[] origin, double[] member, iMatrix metric)
    {
        IReadOnlyList<SymmetryOperation> ops = operations?.Operations ?? itaOperations;
        var images = new List<(double Distance, double[] Image)>();
        foreach (SymmetryOperation op in ops)
        {
            var (x, y, z) = op.ApplyToPointRaw(member[0], member[1], member[2]);
            double[] near = [x - global::System.Math.Round(x - origin[0]), y - global::System.Math.Round(y - origin[1]), z - global::System.Math.Round(z - origin[2])];
            for (int n = 0; n < 27; n++)
            {
                double[] p = [near[0] + n % 3 - 1, near[1] + n / 3 % 3 - 1, near[2] + n / 9 - 1];
                double[] d = [p[0] - origin[0], p[1] - origin[1], p[2] - origin[2]];
                images.Add((global::System.Math.Sqrt(Pelrenia.Math.CrystallographyMethods.QuadraticForm(d, metric)), p));
            }
        }
        double best = images.Min(i => i.Distance);
        List<double[]> nearest = [.. images.Where(i => i.Distance - best < Tolerance).Select(i => i.Image)];
        double[] first = nearest[0];
        // Images that the stabilizer maps onto the first are one choice, not a conflict.
        bool conflict = nearest.Any(p => !Same(p, first) && !stabilizer.Any(s =>
        {
            var (x, y, z) = s.ApplyToPointRaw(first[0], first[1], first[2]);
            return Same([x, y, z], p);
        }));
        return new NearestImageResult(conflict ? NearestImageStatus.Conflict : NearestImageStatus.Unique, first);
    }

    /// <summary>
    /// The rotation, shift and strain a body keeps under the origin's stabilizer, in the Cartesian axes
    /// of <paramref name="basis"/> (columns a, b, c): each the mean of its transformation over the
    /// stabilizer (a rotation vector turns with det W).
    /// </summary>
    public static RigidBodyConstraints Constraints(double[,] basis, IReadOnlyList<SymmetryOperation> stabilizer)
    {
        double[,] inverse = Inverse(basis);
        var rotation = new double[3, 3];
        var shift = new double[3, 3];
        var strain = new double[6, 6];
        int[][] pairs = [[0, 0], [1, 1], [2, 2], [0, 1], [0, 2], [1, 2]];
        int count = global::System.Math.Max(1, stabilizer.Count);
        foreach (SymmetryOperation op in stabilizer)
        {
            var w = new double[3, 3];
            for (int i = 0; i < 3; i++)
                for (int j = 0; j < 3; j++)
                    for (int k = 0; k < 3; k++)
                        for (int l = 0; l < 3; l++) w[i, l] += basis[i, j] * op.R(j, k) * inverse[k, l];
            for (int i = 0; i < 3; i++)
                for (int j = 0; j < 3; j++)
                {
                    shift[i, j] += w[i, j] / count;
                    rotation[i, j] += op.Determinant * w[i, j] / count;
                }
            for (int c = 0; c < 6; c++)
                for (int k = 0; k < 6; k++)
                {
                    // The image of the unit tensor of component c, read at component k: (W E W^T)[i, j].
                    int i = pairs[k][0], j = pairs[k][1], a = pairs[c][0], b = pairs[c][1];
                    double v = w[i, a] * w[j, b] + (a != b ? w[i, b] * w[j, a] : 0);
                    strain[k, c] += v / count;
                }
        }
        return new RigidBodyConstraints(new RigidBodyConstraint(rotation), new RigidBodyConstraint(shift), new RigidBodyConstraint(strain));
    }

    /// <summary>The rotation part of an operation, as a matrix.</summary>
    public static double[,] Rotation(SymmetryOperation operation)
    {
        var r = new double[3, 3];
        for (int i = 0; i < 3; i++)
            for (int j = 0; j < 3; j++) r[i, j] = operation.R(i, j);
        return r;
    }

    /// <summary>The position an image is of: the image taken back through the inverse of the operation and translation.</summary>
    public static double[] Representative(SymmetryOperation operation, int[] shift, double[] image) =>
        WrittenPosition(new double[3, 3], image, new double[3], operation, shift);

    /// <summary>
    /// Where a member is written: its image, origin + M⁻¹·vector, taken back through the inverse of the
    /// member's operation and translation to the site it is an image of (the image itself for no operation).
    /// </summary>
    public static double[] WrittenPosition(double[,] mInverse, double[] origin, double[] vector, SymmetryOperation operation, int[] shift)
    {
        double[] image = new double[3];
        for (int i = 0; i < 3; i++) image[i] = origin[i] + mInverse[i, 0] * vector[0] + mInverse[i, 1] * vector[1] + mInverse[i, 2] * vector[2];
        if (operation is null) return image;
        var r = new double[3, 3];
        for (int i = 0; i < 3; i++)
            for (int j = 0; j < 3; j++) r[i, j] = operation.R(i, j);
        double[,] inverse = Inverse(r);
        double[] d = [image[0] - shift[0] - operation.T(0), image[1] - shift[1] - operation.T(1), image[2] - shift[2] - operation.T(2)];
        return [inverse[0, 0] * d[0] + inverse[0, 1] * d[1] + inverse[0, 2] * d[2], inverse[1, 0] * d[0] + inverse[1, 1] * d[1] + inverse[1, 2] * d[2],
            inverse[2, 0] * d[0] + inverse[2, 1] * d[1] + inverse[2, 2] * d[2]];
    }

    private static bool Same(double[] a, double[] b) =>
        global::System.Math.Abs(a[0] - b[0]) < 1e-6 && global::System.Math.Abs(a[1] - b[1]) < 1e-6 && global::System.Math.Abs(a[2] - b[2]) < 1e-6;

    private static double[,] Inverse(double[,] m) => Pelrenia.CIF.SettingTransformation.Inverse(m);
}
