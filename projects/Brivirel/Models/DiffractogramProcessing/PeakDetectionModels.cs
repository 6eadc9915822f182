using System.Collections.Generic;

namespace Brivirel.Models.DiffractogramProcessing;

/// <summary>Peak-detection algorithm.</summary>
public enum PeakDetectionMethod
{
    /// <summary>Ricker CWT filament search. Default.</summary>
    Wavelet,

    /// <summary>SP-NRDER derivative-with-SNIP-background search.</summary>
    Derivative
}

public sealed class PeakDetectionRequest
{
    public PeakDetectionMethod Method { get; set; } = PeakDetectionMethod.Wavelet;

    /// <summary>CWT minimum scale in x-units. Null = auto.</summary>
    public double? MinScale { get; set; }

    /// <summary>CWT maximum scale in x-units. Null = auto.</summary>
    public double? MaxScale { get; set; }

    /// <summary>
    /// Null leaves the noise sigma to be estimated; the value used is reported in
    /// PeakDetectionResult.NoiseSigma.
    /// </summary>
    public double? NoiseSigma { get; set; }

    /// <summary>CWT geometric scale ratio H (default 1.18). Must be &gt; 1.</summary>
    public double ScaleRatio { get; set; } = 1.18;

    /// <summary>Minimum CWT response in units of local noise sigma (default 1.0).</summary>
    public double NoiseThresholdFactor { get; set; } = 1.0;

    /// <summary>Ridge intersection tolerance factor (default 1.5).</summary>
    public double RidgeGapFactor { get; set; } = 1.5;

    /// <summary>Largest CWT scale (in scale-axis steps) used to estimate noise sigma at each position (default 4).</summary>
    public double NoiseFactor { get; set; } = 4.0;

    /// <summary>How many coarser-scale rows above the apex to consider for validation.</summary>
    public int MaxScaleSkip { get; set; }

    /// <summary>
    /// Overlap detection is on by default; OverlapMergeFactor sets the survival fraction used for
    /// overlapping ridges.
    /// </summary>
    public bool DetectOverlaps { get; set; } = true;

    /// <summary>Minimum allowed survival fraction for overlapping ridges (default 0.5).</summary>
    public double OverlapMergeFactor { get; set; } = 0.5;

    /// <summary>Remove ridges whose CWT cumulative amplitude is below this threshold. Null = auto.</summary>
    public double? MinRidgeCumulative { get; set; }

    /// <summary>SP-NRDER auto-select factor ζ1. 0 = use full data.</summary>
    public double Zeta1 { get; set; } = 0;

    /// <summary>SP-NRDER fine-tuning: number of convolution passes before peak-finding.</summary>
    public int? ConvolutePoints { get; set; }
}

/// <summary>
/// A detected peak.
/// </summary>
public sealed class DetectedPeak
{
    /// <summary>
    /// Constructor order differs from property order: fwhm is the last argument, while Fwhm is
    /// declared third.
    /// </summary>
    public DetectedPeak(double position, double scale, double amplitude, double cumulativeAmplitude, int ridgeLength, double fwhm)
    {
        Position = position;
        Scale = scale;
        Amplitude = amplitude;
        CumulativeAmplitude = cumulativeAmplitude;
        RidgeLength = ridgeLength;
        Fwhm = fwhm;
    }

    public double Position { get; }
    public double Scale { get; }
    public double Fwhm { get; }
    public double Amplitude { get; }
    public double CumulativeAmplitude { get; }
    public int RidgeLength { get; }
}

public sealed class PeakDetectionResult
{
    /// <summary>
    /// Peaks is kept as the supplied list, not copied, so its contents follow the caller's
    /// collection.
    /// </summary>
    public PeakDetectionResult(double[] x, IReadOnlyList<DetectedPeak> peaks, double noiseSigma, string label)
    {
        X = x;
        Peaks = peaks;
        NoiseSigma = noiseSigma;
        Label = label;
    }

    public double[] X { get; }
    public IReadOnlyList<DetectedPeak> Peaks { get; }
    public double NoiseSigma { get; }
    public string Label { get; }
}
