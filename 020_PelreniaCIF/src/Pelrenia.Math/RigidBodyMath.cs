using Pelrenia.Objects.Crystallography;

namespace Pelrenia.Math;

/// <summary>
/// The 3x3 algebra of a rigid body's pose: its rotation (a rotation vector, angle in degrees as its length),
/// its distortion (none, an isotropic scale, or a strain xx, yy, zz, xy, xz, yz added to the identity) and the
/// placing of its members from their reference vectors, in the Cartesian axes of the cell basis.
/// </summary>
public static class RigidBodyMath
{
    /// <summary>The part of a vector the constraint leaves free.</summary>
    public static double[] Apply(RigidBodyConstraint constraint, double[] vector) => constraint.Apply(vector);

    public static double[,] Mul(double[,] a, double[,] b)
    {
        var r = new double[3, 3];
        for (int i = 0; i < 3; i++)
            for (int j = 0; j < 3; j++)
                for (int k = 0; k < 3; k++) r[i, j] += a[i, k] * b[k, j];
        return r;
    }

    public static double[] Mul(double[,] a, double[] v) =>
        [a[0, 0] * v[0] + a[0, 1] * v[1] + a[0, 2] * v[2], a[1, 0] * v[0] + a[1, 1] * v[1] + a[1, 2] * v[2], a[2, 0] * v[0] + a[2, 1] * v[1] + a[2, 2] * v[2]];

    public static double[,] Inverse(double[,] m)
    {
        double det = m[0, 0] * (m[1, 1] * m[2, 2] - m[1, 2] * m[2, 1]) - m[0, 1] * (m[1, 0] * m[2, 2] - m[1, 2] * m[2, 0]) + m[0, 2] * (m[1, 0] * m[2, 1] - m[1, 1] * m[2, 0]);
        var r = new double[3, 3];
        for (int i = 0; i < 3; i++)
            for (int j = 0; j < 3; j++)
            {
                int i1 = (j + 1) % 3, i2 = (j + 2) % 3, j1 = (i + 1) % 3, j2 = (i + 2) % 3;
                r[i, j] = (m[i1, j1] * m[i2, j2] - m[i1, j2] * m[i2, j1]) / det;
            }
        return r;
    }

    /// <summary>The rotation matrix of a rotation vector: about its direction, by its length in degrees (Rodrigues).</summary>
    public static double[,] Rotation(double[] rotation)
    {
        double[] v = rotation is { Length: 3 } ? rotation : [0, 0, 0];
        double length = System.Math.Sqrt(v[0] * v[0] + v[1] * v[1] + v[2] * v[2]);
        if (length == 0) return new double[,] { { 1, 0, 0 }, { 0, 1, 0 }, { 0, 0, 1 } };
        double angle = length * System.Math.PI / 180, c = System.Math.Cos(angle), s = System.Math.Sin(angle), t = 1 - c;
        double x = v[0] / length, y = v[1] / length, z = v[2] / length;
        return new double[,]
        {
            { t * x * x + c, t * x * y - s * z, t * x * z + s * y },
            { t * x * y + s * z, t * y * y + c, t * y * z - s * x },
            { t * x * z - s * y, t * y * z + s * x, t * z * z + c },
        };
    }

    /// <summary>The distortion matrix: the identity for none, s·I for one scale s, I + E for a strain E (xx, yy, zz, xy, xz, yz).</summary>
    public static double[,] Distortion(double[]? distortion) => distortion switch
    {
        { Length: 1 } s => new double[,] { { s[0], 0, 0 }, { 0, s[0], 0 }, { 0, 0, s[0] } },
        { Length: 6 } e => new double[,] { { 1 + e[0], e[3], e[4] }, { e[3], 1 + e[1], e[5] }, { e[4], e[5], 1 + e[2] } },
        _ => new double[,] { { 1, 0, 0 }, { 0, 1, 0 }, { 0, 0, 1 } },
    };

    /// <summary>
    /// The fractional positions of the members: origin + M⁻¹·(shift + rotation·distortion·vector), each vector a member's
    /// Cartesian reference offset from the origin.
    /// </summary>
    public static double[][] MemberPositions(double[,] mInverse, double[] origin, double[] shift, double[,] rotation, double[,] distortion, IReadOnlyList<double[]> vectors)
    {
        double[,] pose = Mul(rotation, distortion);
        var positions = new double[vectors.Count][];
        for (int index = 0; index < positions.Length; index++)
        {
            double[] turned = Mul(pose, vectors[index]);
            double[] fractional = Mul(mInverse, [shift[0] + turned[0], shift[1] + turned[1], shift[2] + turned[2]]);
            positions[index] = [origin[0] + fractional[0], origin[1] + fractional[1], origin[2] + fractional[2]];
        }
        return positions;
    }
}
