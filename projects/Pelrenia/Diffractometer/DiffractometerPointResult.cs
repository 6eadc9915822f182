/*
 * Groups all computed quantities for one instrument position into one immutable record, keyed by
 * its three angles. Source, Widths, Width, Polarization and Axial are required, so every object
 * initializer must set them. The other sections are nullable and may stay null.
 */
namespace Pelrenia.Diffractometer;

/// <summary>
///     All results for one diffractometer point.
/// </summary>
public sealed record DiffractometerPointResult
{
    public double TwoThetaDeg { get; init; }

    public double OmegaDeg { get; init; }

    public double ExitAngleDeg { get; init; }

    public required SourceResult Source { get; init; }

    public IlluminationResult? Illumination { get; init; }

    public OverflowAngles? Overflow { get; init; }

    public IlluminatedFractions? Fractions { get; init; }

    public AutomaticSlitResult? AutomaticSlit { get; init; }

    public FocusingResult? Focusing { get; init; }

    /// <summary>
    /// Widths and Width are separate required members of different types, so setting one does not
    /// satisfy the other.
    /// </summary>
    public required AngularWidths Widths { get; init; }

    public PenetrationResult? Penetration { get; init; }

    public PeakShifts? Shifts { get; init; }

    public required WidthEstimate Width { get; init; }

    public required PolarizationResult Polarization { get; init; }

    public required AxialResult Axial { get; init; }

    public TransmissionResult? Transmission { get; init; }

    public AreaDetectorPointResult? AreaDetector { get; init; }
}
