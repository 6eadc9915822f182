/*
 * Parameters for one wavelet denoising pass. The defaults equal the Wavelet fields of
 * DiffractogramProcessingSettings, and ThresholdMode starts at its enum's zero value.
 */
namespace Brivirel.Models.DiffractogramProcessing;

public sealed class DenoiseRequest
{
    public WaveletDenoiseFamily    Family           { get; set; } = WaveletDenoiseFamily.Daubechies;
    public int                     Order            { get; set; } = 5;
    public int                     Levels           { get; set; } = 3;
    public WaveletThresholdMode    ThresholdMode    { get; set; }
    public bool                    PerLevelNoise    { get; set; }
}
