namespace Pelrenia.Diffractometer;

/// <summary>
/// Linear attenuation of the standard nickel K-beta filter for Cu radiation, from the mass
/// attenuation coefficients (about 49.2 cm²/g at Cu Kα, below the Ni K edge at 8.333 keV, and
/// 286 cm²/g at Cu Kβ, above it) and the density 8.908 g/cm³ of nickel.
/// </summary>
public static class KBetaFilters
{
    public const double MuKAlphaNiPerMm = 49.2 * 8.908 / 10.0;
    public const double MuKBetaNiPerMm = 286.0 * 8.908 / 10.0;
}
