using Pelrenia.Diffractometer;

namespace Brivirel.ViewModels.Tools.Diffractometer.Options;


/// <summary>Parameters for a parallel-beam «mirror» ahead of the sample,
/// backed by the encapsulated <see cref="ParallelBeamMirror"/>.</summary>
public sealed record MirrorOptions
{
    /// <summary>
    /// Shared instance kept for this record; no property here reads its defaults, so every value
    /// must be supplied.
    /// </summary>
    private static readonly ParallelBeamMirror Library = new ();


    public bool IsOn { get; init; }

    public double ExitWidthMm { get; init; } = Library.ExitWidthMm;


    /// <summary>
    /// Divergence left in the beam after the mirror, in degrees.
    /// </summary>
    public double ResidualDivergenceDeg { get; init; } = Library.ResidualDivergenceDeg;

    public bool HasDistance { get; init; } = Library.DistanceToAxisMm is not null;

    public double DistanceToAxisMm { get; init; } = Library.DistanceToAxisMm ?? DiffractometerOptionSeeds.MirrorDistanceMm;
}
