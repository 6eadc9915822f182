/*
 * Holds the crystallography viewer's settings as an immutable record with nullable, init-only
 * properties. Any setting left out of an object initializer stays null. Two instances are equal
 * when all their values match.
 */
using Brivirel.Models.Results;

namespace Brivirel.ViewModels.Tools.Crystallography;

/// <summary>
/// User choices for the crystallography viewer.
/// </summary>
public sealed record CrystallographyViewChoices
{
    public string? Style { get; init; }

    public int? RepeatA { get; init; }

    public int? RepeatB { get; init; }

    public int? RepeatC { get; init; }

    public bool? ShowBoundaryAtoms { get; init; }

    public bool? CompleteCoordination { get; init; }

    public bool? ShowLabels { get; init; }

    public double? BallScale { get; init; }

    public bool? IsPerspective { get; init; }

    public bool? IsSphere { get; init; }

    public double? SphereRadius { get; init; }

    /// <summary>
    /// The three center coordinates are separate nullable values, so a center can be only partly
    /// given.
    /// </summary>
    public double? SphereCenterX { get; init; }

    public double? SphereCenterY { get; init; }

    public double? SphereCenterZ { get; init; }

    public bool? IsAutomaticBondLength { get; init; }

    /// <summary>
    /// Nothing in the record ties this limit to IsAutomaticBondLength, so both can be set at once.
    /// </summary>
    public double? BondLengthLimit { get; init; }

    public bool? ShowOptions { get; init; }

    public int? OptionsTabIndex { get; init; }

    public string? UVersion { get; init; }

    public int? ProbabilityLevel { get; init; }

    public double? DisplacementMagnification { get; init; }

    /// <summary>Coordination polyhedra opacity.</summary>
    public double? PolyhedronOpacity { get; init; }

    public bool? ShowPolyhedronVertices { get; init; }

    public bool? ShowBondsInsidePolyhedra { get; init; }

    public bool? ShowVoidSpheres { get; init; }

    public bool? AnimateThermalMotion { get; init; }

    /// <summary>Magnification of the thermal displacements during the animation.</summary>
    public double? ThermalAmplitude { get; init; }

    public double? PlaybackRate { get; init; }

    public int? RepeatIndex { get; init; }

    /// <summary>
    /// Record equality compares this entry through its own Equals, so whether two choice sets match
    /// depends on how StructureAppearanceEntry defines equality.
    /// </summary>
    public StructureAppearanceEntry? Appearance { get; init; }
}
