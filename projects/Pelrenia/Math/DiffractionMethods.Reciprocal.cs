using BaseLibrary.Math;

namespace Pelrenia.Math;

/// <summary>Bragg's law as path difference and interference, and the Ewald construction in reciprocal space.</summary>
public static partial class DiffractionMethods
{
    /// <summary>The path difference Δ = 2 d sin θ (Å) of waves scattered by neighbouring planes of spacing d at glancing angle θ (degrees).</summary>
    public static double BraggPathDifference(double d, double thetaDeg) =>
        2 * d * System.Math.Sin(thetaDeg * System.Math.PI / 180);

    /// <summary>
    /// The intensity of <paramref name="planes"/> equally spaced scatterers with phase step φ between neighbours:
    /// sin²(Nφ/2) / sin²(φ/2), N² where the waves are in phase.
    /// </summary>
    public static double PlanesInterference(int planes, double phase)
    {
        double half = System.Math.Sin(phase / 2);
        if (System.Math.Abs(half) < 1e-12) return (double)planes * planes;
        double whole = System.Math.Sin(planes * phase / 2);
        return whole * whole / (half * half);
    }

    /// <summary>
    /// The radius (Å⁻¹) of the reciprocal sphere holding about <paramref name="points"/> reciprocal lattice points of a
    /// cell of volume V (Å³), one point per 1/V of reciprocal space: (3 n / (4π V))^(1/3), at most the limiting sphere 2/λ.
    /// </summary>
    public static double ReciprocalSphereRadius(int points, double volume, double lambda) =>
        System.Math.Min(System.Math.Cbrt(3.0 * points / (4 * System.Math.PI * volume)), 2 / lambda);

    /// <summary>
    /// The Debye-Scherrer ring at 2θ (degrees): where the powder sphere d* = 2 sin θ / λ cuts the Ewald sphere. The ring
    /// lies in a plane normal to the beam at <c>Distance</c> = −2 sin² θ / λ along the beam from the origin, with
    /// <c>Radius</c> = sin 2θ / λ.
    /// </summary>
    public static (double Distance, double Radius, double DStar) DebyeScherrerRing(double lambda, double twoThetaDeg)
    {
        double theta = twoThetaDeg * System.Math.PI / 360;
        double sin = System.Math.Sin(theta);
        return (-2 * sin * sin / lambda, System.Math.Sin(2 * theta) / lambda, 2 * sin / lambda);
    }

    /// <summary>
    /// How far a reciprocal point p stands outside (positive) or inside (negative) the Ewald sphere of radius 1/λ whose
    /// centre lies at −beam/λ (beam a unit vector), so that the origin is on the sphere.
    /// </summary>
    public static double EwaldDistance(Point3D p, Point3D beam, double lambda) =>
        (p + beam * (1 / lambda)).Length() - 1 / lambda;
}
