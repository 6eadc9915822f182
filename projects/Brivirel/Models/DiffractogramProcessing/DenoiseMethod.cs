namespace Brivirel.Models.DiffractogramProcessing;

/// <summary>
/// Selected denoising algorithm.
/// </summary>
public enum DenoiseMethod
{
    /// <summary>GR2R network trained on the current diffractogram at the denoising pipeline stage (default).</summary>
    Gr2rTrained,

    /// <summary>
    /// Wavelet uses WaveletDenoiseFamily, WaveletDenoiseOrders and WaveletThresholdMode settings.
    /// </summary>
    Wavelet,
    PenalizedLikelihood,
    SavitzkyGolay,

    /// <summary>
    /// GR2R unsupervised self-trained denoising.
    /// </summary>
    Gr2rSelfTrained
}
