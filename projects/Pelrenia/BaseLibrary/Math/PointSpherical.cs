namespace BaseLibrary.Math;

/// <summary>
/// A point in spherical coordinates: polar angle Theta from +Z and azimuth Phi from +X (radians),
/// and the radius along that direction (a negative radius points the opposite way).
/// </summary>
public readonly record struct PointSpherical(double Theta, double Phi, double Radius)
{
    public double X => Radius * System.Math.Sin(Theta) * System.Math.Cos(Phi);
    public double Y => Radius * System.Math.Sin(Theta) * System.Math.Sin(Phi);
    public double Z => Radius * System.Math.Cos(Theta);
}
