using Pelrenia.Diffractometer;

namespace Brivirel.ViewModels.Tools.Diffractometer.Options;


/// <summary>Options for the incident <see cref="IncidentAntiScatterSlit"/>.</summary>
public sealed record IncidentAntiScatterSlitOptions
{
    /// <summary>
    /// Shared instance supplying the aperture and distance defaults; IsOn takes none from it.
    /// </summary>
    private static readonly IncidentAntiScatterSlit Library = new ();
    

    public bool IsOn { get; init; }

    /// <summary>
    /// Aperture is an angle in degrees, not a width in mm.
    /// </summary>
    public double ApertureDeg { get; init; } = Library.ApertureDeg;


    public bool HasDistance { get; init; } = Library.DistanceToAxisMm is not null;

    public double DistanceToAxisMm { get; init; } = Library.DistanceToAxisMm ?? DiffractometerOptionSeeds.IncidentAntiScatterSlitDistanceMm;
}
