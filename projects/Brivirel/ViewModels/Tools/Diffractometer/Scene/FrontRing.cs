namespace Brivirel.ViewModels.Tools.Diffractometer.Scene;

/// <summary>
/// The scattering cone a slit or mask carves in the diffracted beam, at one two-theta.
/// </summary>
/// <remarks>
/// <para>
/// Holds the arc at this two-theta as the points of the drawn path, in mm.
/// </para>
/// <para>
/// A device that does not determine its taper at this two-theta carries no
/// segments, and the front-ring column has to say so without restating the rule
/// (<see cref="IsAbsent"/>).
/// </para>
/// </remarks>
public sealed record FrontRing(
    double TwoThetaDeg,
    IReadOnlyList<IReadOnlyList<ScenePoint>> Segments,
    double ChiCoverage)
{
    /// <summary>No taper at this two-theta: nothing to draw, nothing to say, still to gray out.</summary>
    public bool IsAbsent => Segments.Count == 0;
}
