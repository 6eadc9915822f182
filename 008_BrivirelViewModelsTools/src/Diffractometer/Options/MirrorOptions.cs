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


    public required bool IsOn { get; init; }

    public required double ExitWidthMm { get; init; }


    /// <summary>
    /// Divergence left in the beam after the mirror, in degrees.
    /// </summary>
    public required double ResidualDivergenceDeg { get; init; }

    public required bool HasDistance { get; init; }

    public required double DistanceToAxisMm { get; init; }
}
