using System.Numerics;

namespace Viewer3D.Crystal;

/// <summary>
/// Options controlling how a crystal scene is built.
/// </summary>
/// <param name="Style">Drawing style to emit.</param>
/// <param name="RepeatA">Repeats on +a.</param>
/// <param name="RepeatB">Repeats on +b.</param>
/// <param name="RepeatC">Repeats on +c.</param>
/// <param name="MaxCost">Maximum build cost.</param>
/// <param name="Clip">Clipping mode.</param>
/// <param name="SphereCenter">Fractional sphere centre.</param>
/// <param name="SphereRadius">Sphere radius in Angstrom.</param>
/// <param name="MaxBondLength">Optional maximum bond length.</param>
/// <param name="ShowBoundaryAtoms">Whether clipping-boundary atoms remain.</param>
/// <param name="CompleteCoordination">Whether coordination spheres are built first.</param>
/// <param name="IncludeLabels">Whether label data is emitted.</param>
/// <param name="BallScale">Ball radius fraction of the bond length.</param>
/// <param name="BondRadius">Bond-stick radius in Angstrom.</param>
/// <param name="ProbabilityLevel">Thermal-ellipsoid probability, 0 to 99.</param>
/// <param name="DisplacementMagnification">Displacement vector magnification.</param>
/// <param name="MarkerSize">Constraint/restraint sphere radius in Angstrom.</param>
/// <param name="PrincipalEllipses">Whether principal ellipses follow probability ellipsoids.</param>
/// <param name="PolyhedronOpacity">Polyhedron face opacity.</param>
/// <param name="ShowPolyhedronVertices">Whether vertex positions are emitted.</param>
/// <param name="ShowBondsInsidePolyhedra">Whether enclosed bond pairs remain drawn.</param>
/// <param name="PolyhedronBackFaces">Whether backwards face windings are emitted.</param>
/// <param name="EnabledPolyhedra">One-based indices of polyhedra that may be drawn.</param>
/// <param name="ElementColors">Case-sensitive element-colour overrides.</param>
/// <param name="CellColor">Unit-cell edge colour.</param>
/// <param name="ShowVoidSpheres">Whether a void-search grid is emitted.</param>
/// <param name="VoidMarkerRadius">Void grid marker radius in Angstrom.</param>
/// <param name="VoidColor">Void grid marker colour.</param>
/// <param name="VoidOpacity">Void grid marker opacity.</param>
/// <param name="AtomOffsets">Temporary atom offsets in Angstrom.</param>
public sealed record class CrystalSceneOptions
{
	/// <summary>
	/// Default for MaxCost, so a scene built with default options is budgeted as if every unit of
	/// cost were one atom.
	/// </summary>
	public const int MaxAtoms = 3000;
	/// <summary>
	/// Cost charged per polyhedron against MaxCost, so enabling polyhedra uses the build budget
	/// faster than atoms alone.
	/// </summary>
	public const int PolyhedronCost = 8;
	public CrystalStyle Style { get; init; } = CrystalStyle.BallAndStick;
	public int RepeatA { get; init; } = 1;
	public int RepeatB { get; init; } = 1;
	public int RepeatC { get; init; } = 1;
	/// <summary>
	/// Budget shared by atoms and polyhedra; lowering it below MaxAtoms caps the scene more tightly
	/// than the atom limit.
	/// </summary>
	public int MaxCost { get; init; } = MaxAtoms;
	public CrystalClip Clip { get; init; } = CrystalClip.Cell;
	/// <summary>
	/// Fractional coordinates, so the default is the cell centre whatever the cell lengths.
	/// </summary>
	public FractionalPoint SphereCenter { get; init; } = new(0.5, 0.5, 0.5);
	public double SphereRadius { get; init; } = 6.0;
	/// <summary>
	/// Null means no explicit bond-length cap is applied by these options.
	/// </summary>
	public double? MaxBondLength { get; init; }
	public bool ShowBoundaryAtoms { get; init; } = true;
	public bool CompleteCoordination { get; init; } = true;
	public bool IncludeLabels { get; init; } = true;
	public double BallScale { get; init; } = 0.4;
	public double BondRadius { get; init; } = 0.12;
	/// <summary>
	/// Kept as an integer percentage; the documented range is 0 to 99.
	/// </summary>
	public int ProbabilityLevel { get; init; } = 50;
	public double DisplacementMagnification { get; init; } = 1.0;
	public double MarkerSize { get; init; } = 0.3;
	public bool PrincipalEllipses { get; init; } = true;
	public double PolyhedronOpacity { get; init; } = 0.35;
	public bool ShowPolyhedronVertices { get; init; } = true;
	public bool ShowBondsInsidePolyhedra { get; init; } = true;
	public bool PolyhedronBackFaces { get; init; } = true;
	/// <summary>
	/// Null means no index filter is given; indices are one-based, so an empty set differs from
	/// null.
	/// </summary>
	public IReadOnlySet<int>? EnabledPolyhedra { get; init; }
	/// <summary>
	/// Keys are matched case-sensitively, so "Fe" and "FE" are separate entries. The default is an
	/// empty dictionary, never null.
	/// </summary>
	public IReadOnlyDictionary<string, Rgba> ElementColors { get; init; }
		= new Dictionary<string, Rgba>();
	public Rgba CellColor { get; init; } = new(128, 128, 128);
	public bool ShowVoidSpheres { get; init; }
	public double VoidMarkerRadius { get; init; } = 0.10;
	public Rgba VoidColor { get; init; } = new(150, 150, 150);
	public double VoidOpacity { get; init; } = 0.5;
	/// <summary>
	/// None (null) by default; entries are offsets in Angstrom, not fractional units.
	/// </summary>
	public IReadOnlyList<Vector3>? AtomOffsets { get; init; }
}
public sealed record ElementLegendEntry(string Element, Rgba Color);
public sealed record ColorLegendEntry(string Text, Rgba Color);
