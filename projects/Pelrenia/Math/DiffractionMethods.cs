namespace Pelrenia.Math;

/// <summary>Relations of powder diffraction geometry.</summary>
public static partial class DiffractionMethods
{
    /// <summary>The interplanar spacing d = lambda / (2 sin theta) of a 2theta position (degrees).</summary>
    public static double CalculeDBragg(double twoTheta, double lambda) =>
        lambda / (2 * System.Math.Sin(twoTheta * System.Math.PI / 360));

    /// <summary>As <see cref="CalculeDBragg"/>, NaN where no spacing exists (2theta outside (0, 180], lambda not positive).</summary>
    public static double CalculeDBraggOrNaN(double twoTheta, double lambda) =>
        twoTheta > 0 && twoTheta <= 180 && lambda > 0 ? CalculeDBragg(twoTheta, lambda) : double.NaN;

    /// <summary>The 2theta (degrees) at which spacing d reflects wavelength lambda; NaN when lambda > 2d.</summary>
    public static double Calcule2ThetaBragg(this double d, double lambda) =>
        2 * System.Math.Asin(lambda / (2 * d)) * 180 / System.Math.PI;

    /// <summary>
    /// The peak height of a pseudo-Voigt of unit area with full width at half maximum
    /// <paramref name="fwhm"/> and Lorentzian fraction <paramref name="eta"/>:
    /// eta 2 / (pi H) + (1 - eta) (2 / H) sqrt(ln 2 / pi).
    /// </summary>
    public static double psVoigtPeakHeight(double fwhm, double eta) =>
        eta * 2 / (System.Math.PI * fwhm) + (1 - eta) * 2 / fwhm * System.Math.Sqrt(System.Math.Log(2) / System.Math.PI);

    /// <summary>The area of a pseudo-Voigt of that height, width and Lorentzian fraction.</summary>
    public static double psVoigtAreaFromHeight(double height, double fwhm, double eta) =>
        height / psVoigtPeakHeight(fwhm, eta);

    /// <summary>
    /// The Lorentz-polarization factor of a 2theta position (degrees) for a flat specimen:
    /// [(1 - Pk) (1 + cos² 2thetaM cos² 2theta) / (1 + cos² 2thetaM) + Pk] / (sin² theta cos theta), with
    /// 2thetaM the monochromator's angle (0 without one) and Pk the polarized fraction of the beam (0 for a tube).
    /// </summary>
    public static double LPFactor(double twoTheta, double monochromator2Theta, double polarization)
    {
        double theta = twoTheta * System.Math.PI / 360;
        double cos2M = System.Math.Pow(System.Math.Cos(monochromator2Theta * System.Math.PI / 180), 2);
        double cos2 = System.Math.Pow(System.Math.Cos(2 * theta), 2);
        double polar = (1 - polarization) * (1 + cos2M * cos2) / (1 + cos2M) + polarization;
        return polar / (System.Math.Pow(System.Math.Sin(theta), 2) * System.Math.Cos(theta));
    }

    /// <summary>The radius 1/lambda of the Ewald sphere (Å⁻¹ for lambda in Å).</summary>
    public static double EwaldRadius(double lambda) => 1 / lambda;
}
