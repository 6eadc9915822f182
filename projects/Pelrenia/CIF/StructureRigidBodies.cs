using Pelrenia.Math;

namespace Pelrenia.CIF;

/// <summary>
/// The readout for one rigid body compared with its reference geometry: the Brown-Shannon change, the quadratic
/// elongation, the bond-angle variance and the minimum distance ratio, together with per-degree flags for free
/// rotation, shift and strain, and the site symmetry of the body's origin.
/// </summary>
public sealed record StructureRigidBodyReadout(
	string OriginLabel,
	System.Collections.Generic.IReadOnlyList<string> MemberLabels,
	RigidBodyGeometry Reference,
	RigidBodyGeometry Current,
	double BrownShannonDelta,
	double QuadraticElongation,
	double BondAngleVariance,
	double MinimumDistanceRatio,
	bool[] FreeRotation,
	bool[] FreeShift,
	bool[] FreeStrain,
	string SiteSymmetry);

/// <summary>
/// One geometry edit: the new model, the indices of the sites the edit constrained, and a one-line notice for
/// the caller.
/// </summary>
public sealed record GeometryEdit(StructureModel Model, System.Collections.Generic.IReadOnlyList<int> ConstrainedSites, string Notice);
