/*
 * Declares five immutable row records whose fields are all strings, so each value is held as
 * already formatted text, not as a number.
 */
namespace Brivirel.ViewModels.Tools.Crystallography;

/// <summary>
/// Because these are records, two rows compare equal when every field holds equal text.
/// </summary>
public sealed record ElementRow( string Element, string AtomsPerCell, string AtomicMass, string MassFraction, string MassAttenuation );

public sealed record DepthRow( string TwoTheta, string Depth50, string Depth90, string Depth99 );

public sealed record BondRow( string Central, string Neighbor, string Distance, string Symmetry );

public sealed record AngleRow( string Atoms, string Angle, string Symmetry1, string Symmetry2 );

public sealed record ValenceRow( string Site, string Ion, string Coordination, string MeanDistance, string BondValenceSum );
