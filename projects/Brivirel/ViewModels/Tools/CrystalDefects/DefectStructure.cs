using System.Collections.Generic;
using System.Numerics;
using Pelrenia.Objects.Crystallography.Defects;
using Viewer3D.Crystal;

namespace Brivirel.ViewModels.Tools.CrystalDefects;

/// <summary>
/// Maps a defect structure between its own local coordinates and the scene — one frame's
/// value. A box structure is shifted by <see cref="Shift"/>; a cell structure carries the
/// full basis.
/// </summary>
public readonly record struct DefectSceneTransform(
   DefectVector Shift,
   IReadOnlyList<DefectVector>? Frame,
   DefectVector Origin)
{
   /// <summary>
   /// A box uses no frame, so Origin stays zero and only Shift applies, e.g. local (1,0,0) with
   /// shift (2,3,0) maps to (3,3,0).
   /// </summary>
   public static DefectSceneTransform Box(DefectVector shift) => new(shift, null, DefectVector.Zero);

   public static DefectSceneTransform Cell(IReadOnlyList<DefectVector> frame, DefectVector origin) =>
      new(DefectVector.Zero, frame, origin);

   /// <summary>
   /// A cell frame must hold at least three vectors, since Frame[0] to Frame[2] are always indexed;
   /// with a frame set, Shift is ignored and Origin takes its place.
   /// </summary>
   public DefectVector ToWorld(DefectVector local) =>
      Frame == null
         ? local + Shift
         : Origin + local.X * Frame[0] + local.Y * Frame[1] + local.Z * Frame[2];

   public DefectVector ToLocal(DefectVector world)
   {
      if (Frame == null)
         return world - Shift;

      DefectVector d = world - Origin;
      // Projects onto each basis vector by dot product, so it inverts ToWorld only when the three
      // frame vectors are orthonormal; a skewed or scaled basis would give wrong local
      // coordinates.
      return new DefectVector(d.Dot(Frame[0]), d.Dot(Frame[1]), d.Dot(Frame[2]));
   }

   /// <summary>
   /// Directions skip both Shift and Origin, so a box structure leaves them unchanged and a cell
   /// frame only rotates and scales them.
   /// </summary>
   public DefectVector ToWorldDirection(DefectVector local) =>
      Frame == null
         ? local
         : local.X * Frame[0] + local.Y * Frame[1] + local.Z * Frame[2];

   public Vector3 ToWorldDirection(Vector3 local)
   {
      if (Frame == null)
         return local;

      // Widens to the double-based vector for the basis product, then narrows back to float for
      // the scene, which can lose precision.
      DefectVector v = ToWorldDirection(new DefectVector(local.X, local.Y, local.Z));
      return new Vector3((float)v.X, (float)v.Y, (float)v.Z);
   }
}

/// <summary>
/// A scene structure together with its own displayed frame — what every part of the scene
/// must be built against, as one value.
///
/// <para>
/// The displayed structure, its shift and the display annotations are properties of the
/// <em>same</em> frame; composed independently exaggeration and coloring can race the frame
/// and pair one frame's atoms with a neighbouring frame's tracking.
/// </para>
/// </summary>
public sealed record DefectStructure(CrystalStructure Structure, IReadOnlyList<string> AnnotationTexts)
{
   /// <summary>The structure's shift; zero for a cell structure, whose mapping is a frame.</summary>
   public DefectVector Shift => Transform.Shift;

   /// <summary>
   /// How this <see cref="Structure">structure</see>'s local coordinates map into the scene.
   /// A box structure is shifted; a cell structure carries the periodic basis instead.
   /// </summary>
   public DefectSceneTransform Transform { get; init; }

   /// <summary>The stable ids of the dislocation lines, by which they are selected.</summary>
   public IReadOnlySet<int> LineIds { get; init; } = new HashSet<int>();

   /// <summary>Whether the circuit is an open path rather than a closed loop.</summary>
   public bool HasDrawingGap { get; init; }

   /// <summary>True when the structure is mapped through a cell frame.</summary>
   public bool IsFinite => Transform.Frame != null;

   /// <summary>
   /// These forward to Transform so that atoms, directions and annotations all map through one
   /// frame's value.
   /// </summary>
   public DefectVector ToWorld(DefectVector local) => Transform.ToWorld(local);
   public DefectVector ToLocal(DefectVector world) => Transform.ToLocal(world);
   public Vector3 ToWorldDirection(Vector3 local) => Transform.ToWorldDirection(local);
}
