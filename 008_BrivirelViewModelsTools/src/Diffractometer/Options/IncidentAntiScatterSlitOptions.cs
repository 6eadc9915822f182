using Pelrenia.Diffractometer;

namespace Brivirel.ViewModels.Tools.Diffractometer.Options;


/// <summary>Options for the incident <see cref="IncidentAntiScatterSlit"/>.</summary>
public sealed record IncidentAntiScatterSlitOptions
{
    /// <summary>
    /// Shared instance; no default is taken from it, so every property must be set.
    /// </summary>
    private static readonly IncidentAntiScatterSlit Library = new ();
    

    public required bool IsOn { get; init; }

    /// <summary>
    /// Aperture is an angle in degrees, not a width in mm.
    /// </summary>
    public required double ApertureDeg { get; init; }


    public required bool HasDistance { get; init; }

    public required double DistanceToAxisMm { get; init; }
}
