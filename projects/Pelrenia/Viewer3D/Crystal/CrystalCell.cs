using System.Numerics;

namespace Viewer3D.Crystal;

/// <summary>Crystal cell as (a, b, c; α, β, γ), Ångström and degree with named properties.</summary>
public sealed record CrystalCell
{
	/// <summary>
	/// Only the values as given are stored; the basis is derived from them and rebuilt on every
	/// change.
	/// </summary>
	private readonly double a;
	private readonly double b;
	private readonly double c;
	private readonly double alpha;
	private readonly double beta;
	private readonly double gamma;
	private readonly CellBasis basis;

	/// <summary>
	/// The public constructor builds the basis with no lattice constraint.
	/// </summary>
	public CrystalCell (double A, double B, double C, double Alpha, double Beta, double Gamma) :
		this(A, B, C, Alpha, Beta, Gamma, CellBasis.FromParameters(A, B, C, Alpha, Beta, Gamma, CrystalLattice.Triclinic)) {}

	/// <summary>
	/// Keeps the six values as given beside a basis that may come from elsewhere, such as basis
	/// vectors.
	/// </summary>
	private CrystalCell(double a, double b, double c, double alpha, double beta, double gamma, CellBasis basis)
	{
		this.a = a; this.b = b; this.c = c;
		this.alpha = alpha; this.beta = beta; this.gamma = gamma;
		this.basis = basis;
	}

	/// <summary>Unit-cell lengths a, b, c, Ångström.</summary>
	public double A { get => a; init { a = value; basis = Rebuilt(); } }
	public double B { get => b; init { b = value; basis = Rebuilt(); } }
	public double C { get => c; init { c = value; basis = Rebuilt(); } }

	/// <summary>Angles α, β, γ, degree.</summary>
	public double Alpha { get => alpha; init { alpha = value; basis = Rebuilt(); } }
	public double Beta { get => beta; init { beta = value; basis = Rebuilt(); } }
	public double Gamma { get => gamma; init { gamma = value; basis = Rebuilt(); } }

	private CellBasis Rebuilt() => CellBasis.FromParameters(a, b, c, alpha, beta, gamma, CrystalLattice.Triclinic);

	/// <summary>Whether the cell's basis is valid.</summary>
	public bool IsValid => basis.Valid;

	/// <summary>Cartesian position of fractional coordinates x, y, z in a-, b-, c-length units.</summary>
	public Vector3 ToCartesian(double x, double y, double z) => basis.ToCartesian(x, y, z);

	/// <summary>Fractional coordinates x, y, z in a-, b-, c-length units of a Cartesian position.</summary>
	public (double X, double Y, double Z) ToFractional(double x, double y, double z) => basis.ToFractional(x, y, z);

	/// <summary>
	/// The direct basis vectors are the Cartesian images of the unit fractional steps.
	/// </summary>
	public Vector3 AVector => ToCartesian(1, 0, 0);
	public Vector3 BVector => ToCartesian(0, 1, 0);
	public Vector3 CVector => ToCartesian(0, 0, 1);

	/// <summary>Unit cell's reciprocal directions a*, b*, c*.</summary>
	public Vector3 AStar => basis.ReciprocalDirection(0);
	public Vector3 BStar => basis.ReciprocalDirection(1);
	public Vector3 CStar => basis.ReciprocalDirection(2);

	/// <summary>Writes the basis vectors a, b, c row-major: components of a, then of b, then of c.</summary>
	public void CopyBasisTo(Span<double> destination) => basis.CopyBasisTo(destination);

	/// <summary>Writes the reciprocal basis vectors a*, b*, c* in the same shape.</summary>
	public void CopyReciprocalBasisTo(Span<double> destination) => basis.CopyReciprocalBasisTo(destination);

	internal CellBasis Basis() => basis;

	/// <summary>Makes a cell from the basis vectors a, b, c, given as nine numbers.</summary>
	public static CrystalCell FromBasis(ReadOnlySpan<double> basis)
	{
		if (basis.Length != 9)
			throw new ArgumentException("The basis has nine numbers: the components of a, then of b, then of c.", nameof(basis));
		(double a, double b, double c, double alpha, double beta, double gamma) = CellBasis.Parameters(basis);
		return new CrystalCell(a, b, c, alpha, beta, gamma, CellBasis.FromVectors(basis));
	}

	/// <summary>Makes a cell from a, b, c, α, β, γ, under the lattice type's constraints.</summary>
	public static CrystalCell FromParameters(double a, double b, double c, double alpha, double beta, double gamma, CrystalLattice lattice) =>
		new(a, b, c, alpha, beta, gamma, CellBasis.FromParameters(a, b, c, alpha, beta, gamma, lattice));

	/// <summary>Makes a cell from the basis vectors a, b, c; a left-handed basis is made right-handed.</summary>
	public static CrystalCell FromVectors(Vector3 a, Vector3 b, Vector3 c)
	{
		// Vectors are flattened row-major into the nine-number shape FromBasis expects.
		Span<double> basis = stackalloc double[9] { a.X, a.Y, a.Z, b.X, b.Y, b.Z, c.X, c.Y, c.Z };
		// The reversal flag is dropped; only the cell is returned.
		return LatticeFrame.Create(basis).Cell;
	}

	/// <summary>Valid cells are equal when their basis vectors are; degenerate cells when all six values are.</summary>
	public bool Equals(CrystalCell? other)
	{
		if (other is null)
			return false;
		if (ReferenceEquals(this, other))
			return true;
		if (basis.Valid != other.basis.Valid)
			return false;
		// Valid cells are compared through their basis, so two cells with different stored values
		// and the same vectors are equal.
		return basis.Valid
			? basis.SameVectors(other.basis)
			: a.Equals(other.a) && b.Equals(other.b) && c.Equals(other.c)
			&& alpha.Equals(other.alpha) && beta.Equals(other.beta) && gamma.Equals(other.gamma);
	}

	/// <summary>Hash of the shown values; a valid and a degenerate cell can't be equal, so their hashes differing is fine.</summary>
	public override int GetHashCode() => basis.Valid
		? basis.VectorsHashCode()
		: HashCode.Combine(a, b, c, alpha, beta, gamma);
}

/// <summary>A cell built from basis vectors, with whether they were left-handed.</summary>
internal readonly struct LatticeFrame
{
	private LatticeFrame(CrystalCell cell, bool reversed)
	{
		Cell = cell;
		Reversed = reversed;
	}

	public bool Valid => Cell.IsValid;
	public CrystalCell Cell { get; }

	/// <summary>Whether the basis had a negative determinant and its c vector was negated.</summary>
	public bool Reversed { get; }

	/// <summary>Turns basis vectors into their cell; a left-handed basis has its c vector negated first.</summary>
	public static LatticeFrame Create(ReadOnlySpan<double> v)
	{
		Span<double> basis = stackalloc double[9];
		// Reading v[..9] throws if fewer than nine numbers are given; any beyond nine are ignored.
		v[..9].CopyTo(basis);
		// A negative determinant means a left-handed set; negating c flips its sign and keeps a
		// and b.
		bool reversed = CellBasis.Determinant(basis) < 0;
		if (reversed)
		{
			basis[6] = -basis[6];
			basis[7] = -basis[7];
			basis[8] = -basis[8];
		}
		return new LatticeFrame(CrystalCell.FromBasis(basis), reversed);
	}

	public (double X, double Y, double Z) ToFractional(double x, double y, double z) => Cell.ToFractional(x, y, z);
}
