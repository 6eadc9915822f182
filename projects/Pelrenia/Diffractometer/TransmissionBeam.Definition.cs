namespace Pelrenia.Diffractometer;

/// <summary>
///     The incident beam in transmission geometry: how it is defined, its kind and its size.
/// </summary>
public sealed record TransmissionBeam
{
    /// <summary>How the beam was defined.</summary>
    public TransmissionBeamDefinition DefinedBy { get; init; }

    /// <summary>The kind of beam.</summary>
    public TransmissionBeamKind Kind { get; init; }

    /// <summary>Equatorial width of the beam, in mm.</summary>
    public double EquatorialWidthMm { get; init; }

    /// <summary>Local divergence of the beam, degrees.</summary>
    public double LocalDivergenceDeg { get; init; }

    /// <summary>Axial height of the beam, in mm.</summary>
    public double AxialHeightMm { get; init; }
}
