namespace Pelrenia.Math;

/// <summary>
/// Instrument relations: the share of a divergent beam a flat specimen catches (spill-over), the absorption of a
/// cylindrical (capillary) specimen and the shift of a displaced specimen. Angles in degrees, lengths in mm.
/// </summary>
public static partial class DiffractionMethods
{
    /// <summary>
    /// Share of a beam of full aperture <paramref name="apertureDeg"/> (uniform in angle) from a source at
    /// <paramref name="radiusMm"/> that falls on a specimen of length <paramref name="lengthMm"/> centred on the axis,
    /// in the small-angle form: min(1, L sin theta / (R alpha)).
    /// </summary>
    public static double SpillOverLinearRaw(double twoThetaDeg, double radiusMm, double lengthMm, double apertureDeg) =>
        System.Math.Min(1, lengthMm * System.Math.Sin(twoThetaDeg * System.Math.PI / 360) / (radiusMm * apertureDeg * System.Math.PI / 180));

    /// <summary><see cref="SpillOverLinearRaw"/> over its value at 2theta = 180 (1 there).</summary>
    public static double SpillOverLinear(double twoThetaDeg, double radiusMm, double lengthMm, double apertureDeg) =>
        SpillOverLinearRaw(twoThetaDeg, radiusMm, lengthMm, apertureDeg) / SpillOverLinearRaw(180, radiusMm, lengthMm, apertureDeg);

    /// <summary>As <see cref="SpillOverLinearRaw"/> with the exact reach of each ray on the specimen plane.</summary>
    public static double SpillOverExactRaw(double twoThetaDeg, double radiusMm, double lengthMm, double apertureDeg)
    {
        var (source, far) = SpecimenAngles(twoThetaDeg, radiusMm, lengthMm);
        double half = apertureDeg * System.Math.PI / 360;
        return System.Math.Max(0, System.Math.Min(half, source) - System.Math.Max(-half, far)) / (2 * half);
    }

    /// <summary><see cref="SpillOverExactRaw"/> over its value at 2theta = 180.</summary>
    public static double SpillOverExact(double twoThetaDeg, double radiusMm, double lengthMm, double apertureDeg) =>
        SpillOverExactRaw(twoThetaDeg, radiusMm, lengthMm, apertureDeg) / SpillOverExactRaw(180, radiusMm, lengthMm, apertureDeg);

    /// <summary>
    /// As <see cref="SpillOverExactRaw"/> for a beam whose angular profile is a trapezoid of full top width
    /// alpha - p and full base width alpha + p (p the penumbra of the focus), of area alpha.
    /// </summary>
    public static double SpillOverTrapezoidalRaw(double twoThetaDeg, double radiusMm, double lengthMm, double apertureDeg, double penumbraDeg)
    {
        var (source, far) = SpecimenAngles(twoThetaDeg, radiusMm, lengthMm);
        double a = (apertureDeg - penumbraDeg) * System.Math.PI / 360, b = (apertureDeg + penumbraDeg) * System.Math.PI / 360;
        // Integral of the profile from 0 to x (odd in x): flat to a, falling linearly to zero at b.
        double Half(double x)
        {
            double t = System.Math.Abs(x), h;
            if (t <= a) h = t;
            else if (t >= b) h = (a + b) / 2;
            else h = a + ((b - a) * (b - a) - (b - t) * (b - t)) / (2 * (b - a));
            return System.Math.Sign(x) * h;
        }
        return (Half(source) - Half(far)) / (a + b);
    }

    /// <summary><see cref="SpillOverTrapezoidalRaw"/> over its value at 2theta = 180.</summary>
    public static double SpillOverTrapezoidal(double twoThetaDeg, double radiusMm, double lengthMm, double apertureDeg, double penumbraDeg) =>
        SpillOverTrapezoidalRaw(twoThetaDeg, radiusMm, lengthMm, apertureDeg, penumbraDeg)
        / SpillOverTrapezoidalRaw(180, radiusMm, lengthMm, apertureDeg, penumbraDeg);

    /// <summary>As <see cref="SpillOverExactRaw"/> for a Gaussian angular profile of full width at half maximum alpha.</summary>
    public static double SpillOverGaussianRaw(double twoThetaDeg, double radiusMm, double lengthMm, double apertureDeg)
    {
        var (source, far) = SpecimenAngles(twoThetaDeg, radiusMm, lengthMm);
        double scale = apertureDeg * System.Math.PI / 180 / (2 * System.Math.Sqrt(2 * System.Math.Log(2))) * System.Math.Sqrt(2);
        return (Erf(source / scale) - Erf(far / scale)) / 2;
    }

    /// <summary><see cref="SpillOverGaussianRaw"/> over its value at 2theta = 180.</summary>
    public static double SpillOverGaussian(double twoThetaDeg, double radiusMm, double lengthMm, double apertureDeg) =>
        SpillOverGaussianRaw(twoThetaDeg, radiusMm, lengthMm, apertureDeg) / SpillOverGaussianRaw(180, radiusMm, lengthMm, apertureDeg);

    /// <summary>
    /// Angles (radians, from the central ray) of the rays that meet the specimen plane at its two ends, L/2 from the
    /// axis: on the source side tan phi = s sin theta / (R - s cos theta), on the far side (negative) with R + s cos theta.
    /// </summary>
    private static (double Source, double Far) SpecimenAngles(double twoThetaDeg, double radiusMm, double lengthMm)
    {
        double theta = twoThetaDeg * System.Math.PI / 360, s = lengthMm / 2;
        return (System.Math.Atan2(s * System.Math.Sin(theta), radiusMm - s * System.Math.Cos(theta)),
                -System.Math.Atan2(s * System.Math.Sin(theta), radiusMm + s * System.Math.Cos(theta)));
    }

    /// <summary>Error function (Abramowitz and Stegun 7.1.26, |error| below 1.5e-7).</summary>
    private static double Erf(double x)
    {
        double t = 1 / (1 + 0.3275911 * System.Math.Abs(x));
        double y = 1 - ((((1.061405429 * t - 1.453152027) * t + 1.421413741) * t - 0.284496736) * t + 0.254829592) * t * System.Math.Exp(-x * x);
        return System.Math.Sign(x) * y;
    }

    /// <summary>
    /// Transmission factor of a cylinder of reduced absorption muR in the forward (Laue, 2theta = 0) limit:
    /// the mean over the section of exp(-2 muR sqrt(1 - y²)), the chord a ray crosses at height y.
    /// </summary>
    public static double SabineAL(double muR) =>
        ChordMean(s => System.Math.Exp(-2 * muR * s) * 2 * s);

    /// <summary>
    /// Transmission factor of a cylinder in the backward (Bragg, 2theta = 180) limit: each ray goes in to depth x and
    /// back out, so the mean over the section is (1 - exp(-4 muR sqrt(1 - y²))) / (2 muR) per unit height.
    /// </summary>
    public static double SabineAB(double muR) =>
        ChordMean(s => muR == 0 ? 2 * s : (1 - System.Math.Exp(-4 * muR * s)) / (2 * muR));

    /// <summary>(1/pi) times the integral over y in [-1, 1] of f(sqrt(1 - y²)), with y = sin t.</summary>
    private static double ChordMean(System.Func<double, double> f)
    {
        const int n = 400;
        double sum = 0;
        for (int i = 0; i < n; i++)
        {
            double t = -System.Math.PI / 2 + System.Math.PI * (i + 0.5) / n, c = System.Math.Cos(t);
            sum += f(c) * c;
        }
        return sum * (System.Math.PI / n) / System.Math.PI;
    }

    /// <summary>
    /// Absorption factor of a cylindrical specimen at 2theta, interpolated between its forward and backward limits
    /// (Sabine et al. 1998): A = A_L cos² theta + A_B sin² theta. A limit given as NaN is taken from mu times radius;
    /// <paramref name="asCorrection"/> returns 1 / A, the factor that undoes it.
    /// </summary>
    public static double Absorption(double twoThetaDeg, double mu, double radius, double al, double ab, bool asCorrection)
    {
        if (double.IsNaN(al)) al = SabineAL(mu * radius);
        if (double.IsNaN(ab)) ab = SabineAB(mu * radius);
        double theta = twoThetaDeg * System.Math.PI / 360;
        double a = al * System.Math.Pow(System.Math.Cos(theta), 2) + ab * System.Math.Pow(System.Math.Sin(theta), 2);
        return asCorrection ? 1 / a : a;
    }

    /// <summary>
    /// Peak shift (degrees, per unit ratio of the capillary radius to the detector distance) from absorption in a
    /// capillary: the centroid of the Beer-Lambert weight over the section, beam along +x, taken across the diffracted beam.
    /// </summary>
    public static double ShiftCapillaryMu(double twoThetaDeg, double muR)
    {
        const int radial = 48, angular = 96;
        double phi = twoThetaDeg * System.Math.PI / 180, c = System.Math.Cos(phi), s = System.Math.Sin(phi);
        double sum = 0, x = 0, y = 0;
        for (int k = 0; k < radial; k++)
        {
            double r = (k + 0.5) / radial;
            for (int l = 0; l < angular; l++)
            {
                double eta = 2 * System.Math.PI * (l + 0.5) / angular, x0 = r * System.Math.Cos(eta), y0 = r * System.Math.Sin(eta);
                double inPath = x0 + System.Math.Sqrt(System.Math.Max(0, 1 - y0 * y0));
                double u = x0 * c + y0 * s, outPath = -u + System.Math.Sqrt(System.Math.Max(0, u * u - (r * r - 1)));
                double w = System.Math.Exp(-muR * (inPath + outPath)) * r;
                sum += w; x += w * x0; y += w * y0;
            }
        }
        return (y / sum * c - x / sum * s) * 180 / System.Math.PI;
    }

    /// <summary>
    /// Peak shift (degrees) of a specimen displaced by s from the axis of a goniometer of radius R, given as the ratio
    /// s / R: -2 (s / R) cos theta radians (Cheary, Coelho and Cline 2004).
    /// </summary>
    public static double Displacement(double twoThetaDeg, double displacementOverRadius) =>
        -2 * displacementOverRadius * System.Math.Cos(twoThetaDeg * System.Math.PI / 360) * 180 / System.Math.PI;

    /// <summary>
    /// The scattering vector Q = k_f - k_i (Å⁻¹ for lambda in Å) in the diffraction plane, x along the sample surface
    /// toward the detector and z along its normal: the beam comes in at omega to the surface and leaves at 2theta - omega.
    /// </summary>
    public static (double Qx, double Qz) ScatteringVector(double twoThetaDeg, double omegaDeg, double lambda)
    {
        double k = 2 * System.Math.PI / lambda, omega = omegaDeg * System.Math.PI / 180, exit = (twoThetaDeg - omegaDeg) * System.Math.PI / 180;
        return (k * (System.Math.Cos(exit) - System.Math.Cos(omega)), k * (System.Math.Sin(exit) + System.Math.Sin(omega)));
    }

    /// <summary>Tilt psi = omega - theta (degrees) of the scattering vector from the sample normal, positive toward the detector.</summary>
    public static double PsiDeg(double twoThetaDeg, double omegaDeg) => omegaDeg - twoThetaDeg / 2;
}
