/*
 * Converts X-ray energy to and from wavelength, Soller slit geometry to and from angular aperture,
 * and mass to linear attenuation. The SollerSlit overload uses a given aperture, or else derives
 * one from spacing and length.
 */
using System;
using BaseLibrary.Math;

namespace Pelrenia.Diffractometer;
using Math = System.Math;

internal static class UnitConversions
{
    public const double HcKeVAngstrom = 12.39842;

    /// <summary>
    /// Energy and wavelength are reciprocal through hc; 12.39842 keV·Å at 8.04 keV gives about
    /// 1.542 Å. Zero input yields infinity.
    /// </summary>
    public static double EnergyKeVToWavelengthA(double energyKeV) => HcKeVAngstrom / energyKeV;

    public static double WavelengthAToEnergyKeV(double wavelengthA) => HcKeVAngstrom / wavelengthA;

    /// <summary>
    /// The full aperture is twice atan(spacing/length); 0.1 mm over 10 mm gives about 1.15 degrees.
    /// </summary>
    public static double SollerApertureDeg(double spacingMm, double lengthMm) =>
        2.0 * MathMethods.Degrees(Math.Atan(spacingMm / lengthMm));

    public static double SollerSpacingMm(double apertureDeg, double lengthMm) =>
        lengthMm * Math.Tan(MathMethods.Radians(apertureDeg) / 2.0);

    /// <summary>
    /// When ApertureDeg is null, SpacingMm and LengthMm must both have values, or reading Value
    /// throws.
    /// </summary>
    public static double SollerApertureDeg(SollerSlit soller) => soller.ApertureDeg
        ?? SollerApertureDeg(soller.SpacingMm!.Value, soller.LengthMm!.Value);

    /// <summary>
    /// Dividing by 10 turns per-cm into per-mm; 50 cm²/g at 2.33 g/cm³ gives 11.65 per mm.
    /// </summary>
    public static double LinearAttenuationPerMm(double massAttenuationCm2PerG, double densityGPerCm3) =>
        massAttenuationCm2PerG * densityGPerCm3 / 10.0;
}
