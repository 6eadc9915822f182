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

    public static double[,] Mul(double[,] a, double[,] b) => Pelrenia.CIF.SettingTransformation.Multiply(a, b);

    public static double[] Mul(double[,] a, double[] v) =>
        [a[0, 0] * v[0] + a[0, 1] * v[1] + a[0, 2] * v[2], a[1, 0] * v[0] + a[1, 1] * v[1] + a[1, 2] * v[2], a[2, 0] * v[0] + a[2, 1] * v[1] + a[2, 2] * v[2]];

    public static double[,] Inverse(double[,] m) => Pelrenia.CIF.SettingTransformation.Inverse(m);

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

    /// <summary>The rotation by an angle in degrees about a Cartesian axis (any length; the identity for a zero axis).</summary>
    public static double[,] RotationAboutAxis(double[] axis, double degrees)
    {
        double length = System.Math.Sqrt(axis[0] * axis[0] + axis[1] * axis[1] + axis[2] * axis[2]);
        return Rotation(length == 0 ? [0, 0, 0] : [axis[0] / length * degrees, axis[1] / length * degrees, axis[2] / length * degrees]);
    }

    /// <summary>The members' Cartesian reference offsets from the origin: M·(fractional − origin).</summary>
    public static IReadOnlyList<double[]> ReferenceVectors(double[,] m, double[] origin, IEnumerable<double[]> fractional) =>
        [.. fractional.Select(f => Mul(m, [f[0] - origin[0], f[1] - origin[1], f[2] - origin[2]]))];

    /// <summary>Fractional rotations taken to the Cartesian axes of the basis: M·R·M⁻¹.</summary>
    public static IReadOnlyList<double[,]> CartesianOperations(double[,] m, IEnumerable<double[,]> rotations) =>
        [.. rotations.Select(r => Mul(Mul(m, r), Inverse(m)))];

    /// <summary>The distances of the vectors from the origin and from each other.</summary>
    public static RigidBodyGeometry InternalGeometry(IReadOnlyList<double[]> vectors)
    {
        static double Length(double x, double y, double z) => System.Math.Sqrt(x * x + y * y + z * z);
        var distances = new double[vectors.Count, vectors.Count];
        for (int i = 0; i < vectors.Count; i++)
            for (int j = 0; j < vectors.Count; j++)
                distances[i, j] = Length(vectors[i][0] - vectors[j][0], vectors[i][1] - vectors[j][1], vectors[i][2] - vectors[j][2]);
        return new RigidBodyGeometry([.. vectors.Select(v => Length(v[0], v[1], v[2]))], distances);
    }

    /// <summary>The strain (xx, yy, zz, xy, xz, yz) that stretches by the fraction e along a Cartesian direction: e·n·nᵀ.</summary>
    public static double[] AxialStrain(double[] direction, double e)
    {
        double length = System.Math.Sqrt(direction[0] * direction[0] + direction[1] * direction[1] + direction[2] * direction[2]);
        double[] n = [direction[0] / length, direction[1] / length, direction[2] / length];
        return [e * n[0] * n[0], e * n[1] * n[1], e * n[2] * n[2], e * n[0] * n[1], e * n[0] * n[2], e * n[1] * n[2]];
    }

    /// <summary>
    /// The strain (xx, yy, zz, xy, xz, yz) of a simple shear γ of the plane with this normal along the part of the direction
    /// that lies in it: γ/2·(n·tᵀ + t·nᵀ), n and t unit vectors.
    /// </summary>
    public static double[] ShearStrain(double[] normal, double[] direction, double gamma)
    {
        static double[] Unit(double[] v)
        {
            double length = System.Math.Sqrt(v[0] * v[0] + v[1] * v[1] + v[2] * v[2]);
            return [v[0] / length, v[1] / length, v[2] / length];
        }
        double[] n = Unit(normal);
        double along = direction[0] * n[0] + direction[1] * n[1] + direction[2] * n[2];
        double[] t = Unit([direction[0] - along * n[0], direction[1] - along * n[1], direction[2] - along * n[2]]);
        double h = gamma / 2;
        return [2 * h * n[0] * t[0], 2 * h * n[1] * t[1], 2 * h * n[2] * t[2],
            h * (n[0] * t[1] + t[0] * n[1]), h * (n[0] * t[2] + t[0] * n[2]), h * (n[1] * t[2] + t[1] * n[2])];
    }
}
