namespace Pelrenia.Results;

/// <summary>A sample of a function of direction: polar angle θ from z, azimuth φ (radians), and the value as a radius.</summary>
public readonly record struct PointSpherical(double Theta, double Phi, double Radius)
{
    public double X => Radius * System.Math.Sin(Theta) * System.Math.Cos(Phi);
    public double Y => Radius * System.Math.Sin(Theta) * System.Math.Sin(Phi);
    public double Z => Radius * System.Math.Cos(Theta);
}
