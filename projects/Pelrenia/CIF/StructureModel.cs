namespace Pelrenia.CIF;

/// <summary>
/// One atom in the structure model: a labelled, possibly partially occupied site at a fractional position, with
/// isotropic and/or anisotropic thermal parameters. Occupants share the site.
/// </summary>
/// <param name="Label">The CIF site label (<c>_atom_site_label</c>).</param>
/// <param name="X">Fractional x-coordinate.</param>
/// <param name="Y">Fractional y-coordinate.</param>
/// <param name="Z">Fractional z-coordinate.</param>
/// <param name="Occupants">The species on the site with their occupancies; a single full occupancy is the ordinary
/// case.</param>
/// <param name="Uiso">The isotropic displacement parameter in Å².</param>
/// <param name="Uanis">The six anisotropic displacement components U11, U22, U33, U12, U13, U23 in Å², or
/// <c>null</c> when the site is isotropic only.</param>
public sealed record StructureSite(
	string Label,
	double X,
	double Y,
	double Z,
	System.Collections.Generic.IReadOnlyList<SiteOccupant> Occupants,
	double Uiso,
	double[] Uanis);

/// <summary>
/// One species of a partially occupied site (a solid-solution mixture), with its fraction of the site.
/// </summary>
/// <param name="Element">The element symbol of this species.</param>
/// <param name="Occupancy">The fraction of the site this species occupies.</param>
public sealed record SiteOccupant(string Element, double Occupancy);

/// <summary>
/// A crystal structure: the space-group handle (<c>_space_group_IT_number</c>); the lattice, carried as the six
/// cell parameters (a, b, c, α, β, γ); the asymmetric-unit sites; and the structure's rigid bodies.
/// </summary>
/// <param name="SpaceGroupIndex">The International Tables number (<c>_space_group_IT_number</c>).</param>
/// <param name="Lattice">The six cell parameters in the canonical order [a, b, c, α, β, γ], lengths in Å and
/// angles in degrees.</param>
/// <param name="Sites">The asymmetric-unit sites, in file order, each holding its species and occupancy, its
/// fractional coordinates, and its displacement parameters.</param>
/// <param name="RigidBodies">The structure's known rigid groups of atoms — one molecule spanning several sites; may be
/// <c>null</c> when none are given.</param>
public sealed record StructureModel(
	int SpaceGroupIndex,
	double[] Lattice,
	System.Collections.Generic.IReadOnlyList<StructureSite> Sites,
	System.Collections.Generic.IReadOnlyList<StructureRigidBody>? RigidBodies = null);
