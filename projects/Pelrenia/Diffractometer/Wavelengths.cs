namespace Pelrenia.Diffractometer;

/// <param name="KAlpha1A">K-alpha1 characteristic wavelength in Angstroms.</param>
/// <param name="KAlpha2A">K-alpha2 characteristic wavelength in Angstroms; optional.</param>
/// <param name="KAlpha2Ratio">K-alpha2 to K-alpha1 intensity ratio; optional, used with KAlpha2A.</param>
/// <param name="KBetaA">K-beta characteristic wavelength in Angstroms; optional.</param>
/// <param name="KBetaRatio">K-beta to K-alpha1 intensity ratio; optional, used when KBetaA is specified.</param>
public sealed record Wavelengths(double KAlpha1A, double? KAlpha2A = null, double? KAlpha2Ratio = null, double? KBetaA = null, double? KBetaRatio = null);
