namespace Pelrenia.Math;

/// <summary>Relations of powder diffraction geometry.</summary>
public static class DiffractionMethods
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
}
