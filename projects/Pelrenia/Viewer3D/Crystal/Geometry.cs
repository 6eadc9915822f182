using System.Collections.Generic;
using System.Collections.Immutable;
using System.Numerics;
using Viewer3D;

namespace Viewer3D.Crystal;

/// <summary>Integer translation `A·a + B·b + C·c` between cell copies.</summary>
public readonly record struct LatticeShift(int A, int B, int C)
{
   /// <summary>
   /// The default struct is (0,0,0), the reference cell itself.
   /// </summary>
   public static LatticeShift Zero => default;

   /// <summary>
   /// Adding two shifts composes translations, so a bond shift added to a vertex shift gives the
   /// combined cell offset.
   /// </summary>
   public static LatticeShift operator +(LatticeShift x, LatticeShift y) => new(x.A + y.A, x.B + y.B, x.C + y.C);
   /// <summary>
   /// Subtracting gives the relative offset: for shifts (1,0,2) and (0,1,2) the result is (1,-1,0).
   /// </summary>
   public static LatticeShift operator -(LatticeShift x, LatticeShift y) => new(x.A - y.A, x.B - y.B, x.C - y.C);
}

/// <summary>
/// Element identity paired with its occupancy fraction. Multi-element atoms share one geometric site,
/// with one share per element.
/// </summary>
public sealed record ElementShare(string Element, double Fraction);

/// <summary>
/// One atom of the extended (infinite) structure. Besides its label, element and position it may carry
/// fractional occupancy, a multi-element split, an explicit radius, a vacancy flag, source indices,
/// anisotropic displacement tensors and a color group.
/// </summary>
public sealed record CrystalAtom(
   string                 Label,
   string                 Element,
   double                 X, double             Y, double Z)   // same convention as Atom
{
   public double                            Occupancy     { get; init; } = 1.0;   // [0, 1]
   /// <summary>
   /// When present, every element of a mixed site is listed here while Element still names a single
   /// element.
   /// </summary>
   public IReadOnlyList<ElementShare>?      Shares        { get; init; }          // multi-element split; null ⇒ single element
   public double?                           Radius        { get; init; }          // explicit radius; null ⇒ use Element's default
   public bool                              IsVoid        { get; init; }          // this slot is a structural vacancy
   public int                               SiteIndex     { get; init; } = -1;    // -1 when unknown
   public int                               SourceIndex   { get; init; } = -1;    // -1 when unknown
   /// <summary>
   /// Indexed in step with Shares: the tensor at position i belongs to the share at position i, so
   /// reordering one list without the other pairs tensors with the wrong element.
   /// </summary>
   public IReadOnlyList<AtomDisplacement>?  Displacements { get; init; }          // per-element anisotropic tensors, parallel to Shares
   /// <summary>
   /// Points into the list of CrystalAtomGroup entries, and only values of zero or more pick a
   /// group colour.
   /// </summary>
   public int                               Group         { get; init; } = -1;    // color group index (-1 ⇒ no group)
}

/// <summary>A user-named atom color group, overriding the default element coloring for atoms flagged
/// with this `Group`.</summary>
public sealed record CrystalAtomGroup(string Label, Rgba Color);

/// <summary>
/// Per-element anisotropic displacement tensor, stored as six Cartesian components of the symmetric 3×3 tensor.
/// </summary>
public sealed record AtomDisplacement(string Element, double[] Cartesian6);

/// <summary>
/// A bond between two atom-slots, `Shift` cell copies away from the reference copy of `First`.
/// </summary>
public sealed record CrystalBond(int First, int Second, LatticeShift Shift)
{
   /// <summary>
   /// Source and site indices share the -1 sentinel, so check for it before indexing with them.
   /// </summary>
   public int  SourceIndex { get; init; } = -1;     // -1 when the bond has no source entry
   public bool IsAutomatic { get; init; } = true;
}

/// <summary>One end of a coordination-polyhedron edge: atom `Atom` in the cell one
/// `Shift` away from the polyhedron's reference cell.</summary>
public readonly record struct PolyhedronVertex(int Atom, LatticeShift Shift);
