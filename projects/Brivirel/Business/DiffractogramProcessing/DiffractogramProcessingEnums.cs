/*
 * Enumerations that choose among processing options: background method and custom background
 * function, denoise method, peak detection method, wavelet family and threshold mode, profile
 * model, and K-strip method.
 */
namespace Brivirel.Business.DiffractogramProcessing;

public enum BackgroundMethod
{
    Arpls,
    Snip,
    Polynomial,
    Pdf,
    Custom
}

public enum CustomBackgroundFunction
{
    Chebyshev,
    Polynomial,
    CosineFourier,
    FreeForm
}

public enum DenoiseMethod
{
    Gr2rTrained,
    Wavelet,
    PenalizedLikelihood,
    SavitzkyGolay
}

public enum PeakDetectionMethod
{
    Wavelet,
    Derivative
}

public enum WaveletDenoiseFamily
{
    Haar,
    Daubechies,
    Symlet,
    Coiflet
}

public enum WaveletThresholdMode
{
    Soft,
    Hard
}

public enum ProfileFitProfileModel
{
    PseudoVoigt
}

public enum KStripMethod
{
    Rachinger,
    Pclm
}
