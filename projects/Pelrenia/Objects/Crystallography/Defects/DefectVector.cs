namespace Pelrenia.Objects.Crystallography.Defects;

/// <summary>
/// A Cartesian vector of a defect block, in ångström: an atom position, a displacement or a direction.
/// </summary>
public readonly record struct DefectVector(double X, double Y, double Z)
{
    public static DefectVector Zero { get; } = new(0, 0, 0);

    public double Length => System.Math.Sqrt(X * X + Y * Y + Z * Z);

    public double Dot(DefectVector other) => X * other.X + Y * other.Y + Z * other.Z;

    public DefectVector Cross(DefectVector o) => new(Y * o.Z - Z * o.Y, Z * o.X - X * o.Z, X * o.Y - Y * o.X);

    public double DistanceTo(DefectVector other) => (this - other).Length;

    /// <summary>The unit vector along this one; the zero vector stays zero.</summary>
    public DefectVector Normalized()
    {
        double length = Length;
        return length > 0 ? this / length : Zero;
    }

    public static DefectVector operator +(DefectVector a, DefectVector b) => new(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
    public static DefectVector operator -(DefectVector a, DefectVector b) => new(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
    public static DefectVector operator -(DefectVector a) => new(-a.X, -a.Y, -a.Z);
    public static DefectVector operator *(double f, DefectVector a) => new(f * a.X, f * a.Y, f * a.Z);
    public static DefectVector operator *(DefectVector a, double f) => new(f * a.X, f * a.Y, f * a.Z);
    public static DefectVector operator /(DefectVector a, double f) => new(a.X / f, a.Y / f, a.Z / f);
}
