using System.Collections.Generic;

namespace Brivirel.ViewModels.Tools.DiffractionSimulator;

/// <summary>
///     The serializable form of one rigid member: the site it refers to, and its symmetry operators as a string.
///     <see cref="Site" /> is null when the member does not refer to a single site.
/// </summary>
public sealed record DiffractionSimulatorRigidMemberState
{
    /// <summary>
    /// Null when the member does not refer to a single site; a non-null value is the site this
    /// member stands on.
    /// </summary>
    public int? Site { get; init; }

    /// <summary>
    /// The member's symmetry operators kept as one string, or null when none are written.
    /// </summary>
    public string? Symmetry { get; init; }
}

/// <summary>
///     The serializable form of one rigid body.
///     <see cref="Rotation" />, <see cref="Shift" />, <see cref="Distortion" /> and <see cref="ReferenceCell" /> are null
///     when the body is not refined against that parameter.
/// </summary>
public sealed record DiffractionSimulatorRigidBodyState
{
    /// <summary>
    ///     Gets the body's name.
    /// </summary>
    public required string Name { get; init; }

    /// <summary>
    ///     Gets the site this rigid body's rotation centre lies on, or <see langword="null" /> when there is none.
    /// </summary>
    public required int? OriginSite { get; init; }

    /// <summary>
    ///     Gets the members of the rigid body.
    /// </summary>
    public required List<DiffractionSimulatorRigidMemberState>? Members { get; init; }

    /// <summary>Gets the rotation parameters, null when this body is not rotationally rigid.</summary>
    public required double[]? Rotation { get; init; }

    /// <summary>Gets the displacement parameters, null when this body is not translationally rigid.</summary>
    public required double[]? Shift { get; init; }

    /// <summary>Gets the distortion parameters, null when this body is not distortionally rigid.</summary>
    public required double[]? Distortion { get; init; }

    /// <summary>Gets the reference cell parameters, or <see langword="null" /> when this body is not cell-parameter-rigid.</summary>
    public required double[]? ReferenceCell { get; init; }
}

/// <summary>
///     The serializable form of one site.
///     <see cref="Uanis" /> is null to leave the site's anisotropic parameters unwritten.
/// </summary>
public sealed record DiffractionSimulatorSiteState
{
    /// <summary>
    ///     Gets the site's label.
    /// </summary>
    public required string Label { get; init; }

    /// <summary>
    ///     Gets the site's position along the crystal's a, b, c, in order.
    /// </summary>
    public required double[] Position { get; init; }

    /// <summary>
    ///     Gets the site's occupants.
    /// </summary>
    public required List<DiffractionSimulatorOccupantState> Occupants { get; init; }

    /// <summary>Gets the Uiso value of this site, or <see langword="null" /> when the site has none to write.</summary>
    public required double? Uiso { get; init; }

    /// <summary>Gets the anisotropic components, or <see langword="null" /> when the site has none.</summary>
    public required double[]? Uanis { get; init; }
}

/// <summary>
///     One member of a site's occupant list: its element symbol and its occupancy.
/// </summary>
public sealed record DiffractionSimulatorOccupantState
{
    /// <summary>
    /// The element symbol of this occupant, as written in the saved file.
    /// </summary>
    public required string Element { get; init; }

    /// <summary>
    /// Null leaves the occupancy unwritten, so a missing value and an explicit one stay distinct on
    /// reload.
    /// </summary>
    public required double? Occupancy { get; init; }
}
