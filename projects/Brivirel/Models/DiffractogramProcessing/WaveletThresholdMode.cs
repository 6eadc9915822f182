namespace Brivirel.Models.DiffractogramProcessing;

/// <summary>
/// Coefficient shrinkage function applied above the adaptive threshold.
/// </summary>
public enum WaveletThresholdMode
{
    /// <summary>Shift large coefficients toward zero by the threshold amount. Excellent for clean extraction, though it can reduce peak amplitudes if the threshold is aggressive.</summary>
    Soft,
    /// <summary>Keep large coefficients unchanged and zero out everything below the threshold. Preserves peak heights better, but is more sensitive to high-frequency noise spikes.</summary>
    Hard
}
