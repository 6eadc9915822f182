using Pelrenia.Math;
using Pelrenia.Services;
using Brivirel.Models.Basic;

namespace Brivirel.Business.DiffractogramProcessing;

/// <summary>
/// Quiet-peak noise filter for the Search/Match peak list: report only peaks whose height
/// reaches <see cref="DefaultFactor"/> × the background noise σ (peaks below are ignored).
/// Heights are area × psVoigtPeakHeight.
/// </summary>
public static class SearchMatchNoiseThreshold
{
    /// <summary>Default multiple of the background noise σ (1.5 ×).</summary>
    public const double DefaultFactor = 1.5;

    /// <summary>
    /// Both σ and the factor must be finite and positive. Otherwise no cut is applied at all.
    /// </summary>
    public static bool IsApplicable(double sigma, double factor) =>
        factor > 0 && double.IsFinite(factor) && double.IsFinite(sigma) && sigma > 0;

    /// <summary>The provided σ when finite and positive; otherwise the σ estimated from the curve's first differences.</summary>
    public static double Sigma(double? provided, double[]? inputCurve)
    {
        // A usable caller σ wins. The estimate from the curve is used only when none is given.
        // With neither available, σ is NaN, which disables the filter.
        if (provided is { } p && double.IsFinite(p) && p > 0)
            return p;
        if (inputCurve != null)
            return NoiseSigmaEstimator.FromFirstDifferences(inputCurve);
        return double.NaN;
    }

    /// <summary>Peak height = area × <see cref="DiffractionMethods.psVoigtPeakHeight"/>; invalid FWHM → the area itself.</summary>
    public static double HeightFromArea(double area, double fwhm, double eta) =>
        !double.IsFinite(fwhm) || fwhm <= 0 ? area : area * DiffractionMethods.psVoigtPeakHeight(fwhm, eta);

    /// <summary>Indices into <paramref name="peaks"/> of the peaks that are kept, in input order.</summary>
    public static int[] KeptIndices(IReadOnlyList<(double Area, double Fwhm)> peaks, double sigma, double factor, double eta = 0.5)
    {
        var kept = new List<int>(peaks.Count);
        // When the threshold is not applicable, every peak is kept.
        bool threshold = IsApplicable(sigma, factor);
        double cut = factor * sigma;
        for (int i = 0; i < peaks.Count; i++)
        {
            var (a, fwhm) = peaks[i];
            if (!threshold || !double.IsFinite(a) || a <= 0 || HeightFromArea(a, fwhm, eta) >= cut)
                kept.Add(i);
        }
        return kept.ToArray();
    }

    /// <summary>Human-readable note for the Peaks column header; null when nothing is worth saying.</summary>
    public static string? StatusText(int total, int kept, double sigma, double factor)
    {
        // Says nothing when there are no peaks or the filter is switched off. A missing σ gets its
        // own note.
        if (total == 0 || !(factor > 0)) return null;
        if (!double.IsFinite(sigma) || !(sigma > 0))
            return "Noise σ unavailable: threshold not applied.";
        string n = factor.ToString("0.##", System.Globalization.CultureInfo.InvariantCulture);
        // Example: 1 of 1 peak kept gives null, 3 of 5 kept gives "2 peaks below 1.5σ ignored."
        if (kept == 0)
            return (total == 1 ? "The only peak is" : $"All {total} peaks are") +
                   $" below {n}σ: nothing to search. Lower the noise threshold.";
        int ignored = total - kept;
        return ignored == 0 ? null : $"{UiText.Count(ignored, "peak")} below {n}σ ignored.";
    }
}
