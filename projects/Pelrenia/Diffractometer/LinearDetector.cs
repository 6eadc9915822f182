namespace Pelrenia.Diffractometer;

/// <summary>
/// Every property is init-only, so a changed setting means a new instance via a with-expression;
/// the derived window and pitch are recomputed on each read and never cached.
/// </summary>
public sealed record LinearDetector : DetectorBase
{
    /// <summary>Active length of the strip in mm.</summary>
    public double ActiveLengthMm { get; init; } = 14.4;

    /// <summary>Number of active channels; optional.</summary>
    public int? ChannelCount { get; init; } = 192;

    /// <summary>Channel pitch in mm; optional — derivable from active length and channel count when omitted.</summary>
    public double? ChannelPitchMm { get; init; }

    /// <summary>Whether the strip is curved (true) or flat (false).</summary>
    public bool IsCurved { get; init; }

    /// <summary>Thickness of the sensor in mm.</summary>
    public double SensorThicknessMm { get; init; } = 0.3;

    /// <summary>Linear attenuation coefficient of the sensor, in 1/mm.</summary>
    public double SensorMuPerMm { get; init; }

    /// <summary>Declared usable window in mm; optional, overrides ActiveLengthMm in EffectiveWindowMm.</summary>
    public double? UsedWindowMm { get; init; }

    /// <summary>Angular width masked at the inner edge, in degrees.</summary>
    public double MaskedInnerAngleDeg { get; init; }

    /// <summary>Axial height of the strip in mm; defaults to 16 mm.</summary>
    public double AxialHeightMm { get; init; } = 16.0;

    /// <summary>Scan mode of the detector.</summary>
    public LinearDetectorScanMode ScanMode { get; init; }

    /// <summary>Usable length in mm — the UsedWindowMm override if declared, else ActiveLengthMm.</summary>
    public double EffectiveWindowMm
    {
        get
        {
            double? num = UsedWindowMm;
            // A declared UsedWindowMm wins even when it exceeds ActiveLengthMm; no clamping is
            // applied.
            if (num == null)
            {
                return ActiveLengthMm;
            }

            return num.GetValueOrDefault();
        }
    }

    /// <summary>Effective channel pitch: the ChannelPitchMm input if declared, else ActiveLengthMm / ChannelCount. NaN if ChannelCount is missing or not positive.</summary>
    public double EffectiveChannelPitchMm
    {
        get
        {
            double? num = ChannelPitchMm;
            if (num == null)
            {
                int? num2 = ChannelCount;
                // Guards against division by zero or a negative pitch. NaN lets callers detect an
                // underivable pitch instead of getting infinity.
                if (!num2.HasValue || num2.GetValueOrDefault() <= 0)
                {
                    return double.NaN;
                }

                num2 = ChannelCount;
                // Uses ActiveLengthMm, not EffectiveWindowMm, so a narrowed window does not change
                // the pitch; the defaults give 14.4 / 192 = 0.075 mm.
                return ActiveLengthMm / (double)num2;
            }

            // An explicit pitch is returned as is, even if it disagrees with ActiveLengthMm /
            // ChannelCount.
            return num.GetValueOrDefault();
        }
    }
}
