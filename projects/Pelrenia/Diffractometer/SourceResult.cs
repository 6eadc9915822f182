/*
 * Immutable record of source quantities: wavelength, energy and the two source sizes default to 0,
 * while the line, filter, monochromator and collimator entries are nullable.
 */
namespace Pelrenia.Diffractometer;

/// <summary>
///     Calculated X-ray source data.
/// </summary>
public sealed record SourceResult
{
    public double WavelengthA { get; init; }

    public double EnergyKeV { get; init; }

    /// <summary>
    /// Null rather than 0 marks an unset line, so readers must check for a value before using it.
    /// </summary>
    public double? KAlpha2A { get; init; }

    public double? KBetaA { get; init; }

    public double EquatorialSizeMm { get; init; }

    public double AxialSizeMm { get; init; }

    public double? FilterTransmissionKAlpha { get; init; }

    public double? FilterTransmissionKBeta { get; init; }

    public double? PrimaryMonochromatorTwoThetaDeg { get; init; }

    public double? SecondaryMonochromatorTwoThetaDeg { get; init; }

    public double? CollimatorDivergenceDeg { get; init; }
}
