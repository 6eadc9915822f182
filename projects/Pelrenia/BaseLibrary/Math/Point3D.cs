namespace BaseLibrary.Math;

/// <summary>
/// A point or vector in three dimensions.
/// </summary>
public readonly record struct Point3D(double X, double Y, double Z)
{
    /// <summary>From the first three elements of the array.</summary>
    public Point3D(double[] xyz) : this(xyz[0], xyz[1], xyz[2]) { }

    public double Length() => System.Math.Sqrt(X * X + Y * Y + Z * Z);

    /// <summary>The unit vector along this one; a zero vector gives NaN components.</summary>
    public Point3D Normalize() => this * (1.0 / Length());

    public double[] PointToArray() => [X, Y, Z];

    public static Point3D operator +(Point3D a, Point3D b) => new(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
    public static Point3D operator -(Point3D a, Point3D b) => new(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
    public static Point3D operator -(Point3D a) => new(-a.X, -a.Y, -a.Z);
    public static Point3D operator *(Point3D a, double s) => new(a.X * s, a.Y * s, a.Z * s);
    public static Point3D operator *(double s, Point3D a) => a * s;
    public static Point3D operator /(Point3D a, double s) => new(a.X / s, a.Y / s, a.Z / s);
}
