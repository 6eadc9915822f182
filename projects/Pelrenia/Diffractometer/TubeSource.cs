namespace Pelrenia.Diffractometer;

/// <summary>
/// Null ManualWavelengths, RelativeBandwidth or Tails mean "not set"; defaults describe a Cu tube
/// with a 0.4 × 12 mm focus at a 6° take-off.
/// </summary>
public sealed record TubeSource : SourceBase
{
    /// <summary>Kind of tube source.</summary>
    public TubeKind Kind { get; init; }

    /// <summary>Anode target material.</summary>
    public AnodeMaterial Anode { get; init; } = AnodeMaterial.Cu;

    /// <summary>Focus shape of the tube.</summary>
    public FocusShape Focus { get; init; }

    /// <summary>Focal spot width in mm.</summary>
    public double FocusWidthMm { get; init; } = 0.4;

    /// <summary>Focal spot length in mm.</summary>
    public double FocusLengthMm { get; init; } = 12.0;

    /// <summary>Take-off angle of the tube in degrees.</summary>
    public double TakeOffAngleDeg { get; init; } = 6.0;

    /// <summary>Caller-supplied override of the anode's characteristic wavelengths; optional.</summary>
    public Wavelengths ManualWavelengths { get; init; }

    /// <summary>Relative bandwidth of the source; optional.</summary>
    public double? RelativeBandwidth { get; init; }

    /// <summary>Tail emission settings; optional.</summary>
    public TubeTailsInput Tails { get; init; }
}
