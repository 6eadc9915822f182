using Pelrenia.SearchMatch;

namespace Brivirel.Business.DiffractogramProcessing;

/// <summary>Pseudo-Voigt / Caglioti FWHM helpers for profile-fitted peaks.</summary>
public static class ProfilePeakMath
{
    /// <summary>Default pseudo-Voigt η.</summary>
    public const double DefaultEta = 0.5;

    /// <summary>Caglioti FWHM² (deg²) from the profile coefficients at <paramref name="twoThetaDeg"/>.</summary>
    public static double CagliotiFwhmSquared(
        double u, double v, double w, double p,
        double twoThetaDeg) =>
        Pelrenia.SearchMatch.ProfilePeakMath.CagliotiFwhmSquared(u, v, w, p, twoThetaDeg);

    /// <inheritdoc cref="Pelrenia.SearchMatch.ProfilePeakMath.IsCagliotiSeedPositiveOverRange"/>
    public static bool IsCagliotiSeedPositiveOverRange(double u, double v, double w, double p) =>
        Pelrenia.SearchMatch.ProfilePeakMath.IsCagliotiSeedPositiveOverRange(u, v, w, p);

    /// <inheritdoc cref="Pelrenia.SearchMatch.ProfilePeakMath.IsProfileFwhmSane"/>
    public static bool IsProfileFwhmSane(string? psVoigtLine)
        => Pelrenia.SearchMatch.ProfilePeakMath.IsProfileFwhmSane(psVoigtLine);

    /// <inheritdoc cref="Pelrenia.SearchMatch.ProfilePeakMath.ParsePsVoigtEtaCoef"/>
    public static double[]? ParsePsVoigtEtaCoef(string? psVoigtLine)
        => Pelrenia.SearchMatch.ProfilePeakMath.ParsePsVoigtEtaCoef(psVoigtLine);

    /// <inheritdoc cref="Pelrenia.SearchMatch.ProfilePeakMath.EtaAt"/>
    public static double EtaAt(double[]? coef, double twoTheta, double defaultEta = 0.5)
        => Pelrenia.SearchMatch.ProfilePeakMath.EtaAt(coef, twoTheta, defaultEta);
}
