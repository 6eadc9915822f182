/*
 * Immutable record of the illuminated region's lengths, aperture, beam width and area for one
 * point. Members are init-only, so unset ones keep their defaults.
 */
namespace Pelrenia.Diffractometer;

/// <summary>
///     Coordinates and illumination quantities for the source-side length convention.
/// </summary>
public sealed record IlluminationResult
{
    public double SourceSideMm { get; init; }

    public double OppositeSideMm { get; init; }

    public double TotalMm { get; init; }

    public double ApproximateMm { get; init; }

    public double OnSampleMm { get; init; }

    public double EffectiveApertureDeg { get; init; }

    /// <summary>
    /// Defaults to NaN rather than 0, so an unset aperture stays distinct from a real zero and
    /// makes any arithmetic on it NaN.
    /// </summary>
    public double DivergenceSlitApertureDeg { get; init; } = double.NaN;

    public bool LimitedByAntiScatter { get; init; }

    public double BeamWidthMm { get; init; }

    public bool Overflows { get; init; }

    public double IlluminatedAreaMm2 { get; init; }

    /// <summary>
    /// Nullable, so an unset chord reads as null, not 0.
    /// </summary>
    public double? ShortestIlluminatedChordMm { get; init; }
}
