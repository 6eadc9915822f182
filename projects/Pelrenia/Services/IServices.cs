/*
 * Declares the background-estimation choices and the service contract for diffraction data:
 * reading crystal records from CIF files, normalising and correcting XYE files, denoising,
 * background and Kα2 removal, and peak detection with width estimation. Every member except
 * StripExtraRadiationLines returns a GOSResult.
 */
using BaseLibrary;
using BaseLibrary.Math;
using Pelrenia.CIF;

namespace Pelrenia.Services;

/// <summary>
///     Método de estimativa de fundo disponível no <see cref="IPelreniaServices.RemoveBackground" />.
/// </summary>
public enum BackgroundMethod
{
    /// <summary>Asymmetric Reweighted Penalized Least Squares.</summary>
    Arpls,

    /// <summary>Statistics-sensitive Non-linear Iterative Peak-filtering.</summary>
    Snip,

    /// <summary>Polinômio de grau baixo com pesos reponderados iterativamente.</summary>
    Polynomial,

    /// <summary>Estimativa baseada em PDFs.</summary>
    Pdf
}

public interface IPelreniaServices
{
    List<DBCrystal> GetCrystalInfoFromCIF(string CIFFile);

    /// <summary>
    /// Besides the GOSResult, hands back a factor through the out parameter mult.
    /// </summary>
    GOSResult NormaliseXYE(string fileXYE, double min, double max, out double mult);

    GOSResult CorrectXYE(string fileXYE, double horizontal, double vertical);

    void StripExtraRadiationLines(
        double[] x,
        double[] y,
        double[][] lines,
        Func<double, double> background);

    GOSResult DenoiseWavelet(
        double[] y,
        WaveletFamily family = WaveletFamily.Db4,
        int order = 5,
        int levels = 3,
        ThresholdMode mode = ThresholdMode.Bayes,
        bool perLevelNoise = false);

    GOSResult DenoisePenalizedLikelihood(
        double[] y,
        double? lambda = null,
        int order = 2);

    GOSResult DenoiseSavitzkyGolay(
        double[] y,
        int windowLength = 9, 
        int polynomialOrder = 2);

    /// <summary>
    /// BackgroundMethod, declared above, lists the estimators whose documentation points at this
    /// member.
    /// </summary>
    GOSResult RemoveBackground(
        double[] twoTheta,
        double[] intensity,
        BackgroundOptions options);

    /// <summary>
    /// Here tau, degree, segments and penalty tune the stripping, whereas the Rachinger variant
    /// below takes only an intensity ratio, which defaults to 0.5.
    /// </summary>
    GOSResult StripKAlpha2(
        double[] x,
        double[] y,
        double lambda1,
        double lambda2,
        double tau = 0.5,
        int degree = 3,
        int? segments = null,
        double? penalty = null);

    GOSResult StripKAlpha2Rachinger(
        double[] x,
        double[] y,
        double lambda1,
        double lambda2,
        double intensityRatio = 0.5);

    /// <summary>
    /// Defaults match WaveletPeakDetectionServices.DetectPeaks, except that noiseSigma and
    /// minRidgeCumulative are nullable here; DetectPeaks instead takes NaN to mean estimate σ from
    /// the data or use three times the summed per-scale thresholds.
    /// </summary>
    GOSResult DetectPeaksWavelet(
        double[] x,
        double[] y,
        double? minScale = null,
        double? maxScale = null,
        double scaleRatio = 1.18,
        double? noiseSigma = null,
        double noiseThresholdFactor = 1.0,
        double ridgeGapFactor = 1.5,
        double? minRidgeCumulative = null,
        double zeta1 = 0d,
        int maxScaleSkip = 0);

    GOSResult DetectPeaksDerivative(
        double[] x,
        double[] y,
        int? convolutePoints = null,
        double? noiseSigma = null,
        double noiseFactor = 4.0,
        bool detectOverlaps = true,
        double overlapMergeFactor = 0.5);

    /// <summary>
    /// Defaults match WaveletPeakDetectionServices.EstimateFwhmAtPositions, which gives NaN for
    /// every position when x has fewer than three points.
    /// </summary>
    GOSResult EstimateFwhmAtPositions(
        double[] x,
        double[] y,
        IReadOnlyList<double> positions,
        double? minScale = null,
        double? maxScale = null,
        double scaleRatio = 1.18);
}
