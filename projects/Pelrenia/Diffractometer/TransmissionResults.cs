namespace Pelrenia.Diffractometer;

/// <summary>
///     Result for a specimen in transmission: the beam, the plate or capillary account, the
///     illuminated fractions and the peak shifts.
/// </summary>
public sealed record TransmissionResult
{
    /// <summary>The beam geometry this result was derived from.</summary>
    public required TransmissionBeam Beam { get; init; }

    /// <summary><c>null</c> for cylindrical capillary geometry.</summary>
    public PlateTransmission? Plate { get; init; }

    /// <summary><c>null</c> for plate geometry.</summary>
    public CapillaryTransmission? Capillary { get; init; }

    /// <summary>Absorption factor. <c>null</c> when the absorption is unknown.</summary>
    public Quantity? AbsorptionFactor { get; init; }

    /// <summary>Equatorial fraction of the beam intercepted by the sample.</summary>
    public double BeamFractionOnSample { get; init; }

    /// <summary>Equatorial fraction of the sample inside the beam.</summary>
    public double SampleFractionIlluminated { get; init; }

    /// <summary>Axial length of the sample that is illuminated, in mm.</summary>
    public double AxialIlluminatedLengthMm { get; init; }

    /// <summary>Axial fraction of the beam intercepted by the sample.</summary>
    public double AxialBeamFractionOnSample { get; init; }

    /// <summary>Axial fraction of the sample illuminated.</summary>
    public double AxialSampleFractionIlluminated { get; init; }

    /// <summary>
    /// Peak-position shifts for this specimen. Being required, it must be set whenever a result is
    /// built, for plate and capillary geometry alike, whereas Plate, Capillary and AbsorptionFactor
    /// may be left null. When the absorption is unknown, only the nullable capillary entries inside
    /// the shifts are null; the shifts record itself is still present.
    /// </summary>
    public required TransmissionShifts Shifts { get; init; }
}

/// <summary>Peak-position shifts caused by a specimen in transmission.</summary>
public sealed record TransmissionShifts
{
    /// <summary>Shift from the sample's displacement from the goniometer axis.</summary>
    public Quantity SampleDisplacement { get; init; }

    /// <summary>Shift from displacement along the beam.</summary>
    public Quantity AlongBeam { get; init; }

    /// <summary>Shift from displacement across the beam.</summary>
    public Quantity AcrossBeam { get; init; }

    /// <summary>Shift from capillary absorption. <c>null</c> when <c>μR</c> is unknown.</summary>
    public Quantity? CapillaryAbsorption { get; init; }

    /// <summary>Capillary absorption shift as computed by the engine. <c>null</c> when not available.</summary>
    public Quantity? CapillaryAbsorptionEngine { get; init; }

    /// <summary>Total shift, degrees.</summary>
    public double TotalDeg { get; init; }
}
