namespace BaseLibrary.Math;

/// <summary>
/// Wavelet families of the discrete transform (NumericMethods.GetWaveletScalingFilter); each takes
/// an order except Haar.
/// </summary>
public enum WaveletFamily
{
    Haar,
    Daubechies,
    Symlet,
    Coiflet,
    /// <summary>Daubechies of order 4 by name.</summary>
    Db4,
}

/// <summary>
/// How the wavelet detail coefficients are thresholded.
/// </summary>
public enum ThresholdMode
{
    Soft,
    Hard,
    Auto,
    Bayes,
}
