/*
 * Captures the crystal view model's twenty-four display choices into an immutable record and can
 * later write them back onto a view model. Of reads the current values and ApplyTo copies them
 * back. The record's value equality compares two captures field by field, so a restore or a
 * comparison needs a snapshot taken first with Of.
 */
using System.Numerics;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using ReactiveUI;
using Pelrenia.CIF;
using Viewer3D;
using Viewer3D.Crystal;
using Brivirel.ViewModels.Base;
using Brivirel.ViewModels.Works;

namespace Brivirel.ViewModels.Results.Structure;

public partial class CrystalStructureViewModel : ViewModelPageBase, IBondDrawingTarget
{
    /// <summary>
    /// Снимок всех вариантов вида. Сопоставление по равенству: хранится
    /// копия значений, а не живая ссылка.
    /// </summary>
    internal sealed record ViewChoicesSnapshot(
        CrystalStyle Style,
        int RepeatA, int RepeatB, int RepeatC,
        bool ShowBoundaryAtoms, bool CompleteCoordination, bool IsSphere,
        double SphereRadius,
        double SphereCenterX, double SphereCenterY, double SphereCenterZ,
        bool IsAutomaticBondLength, double BondLengthLimit,
        bool ShowLabels, double BallScale, bool IsPerspective,
        int ProbabilityLevel,
        double DisplacementMagnification, double PolyhedronOpacity,
        bool ShowPolyhedronVertices, bool ShowBondsInsidePolyhedra, bool ShowVoidSpheres,
        int BackgroundIndex, int OutlineIndex)
    {
        /// <summary>
        /// Reads each choice from the given view model at call time, so later edits to the view
        /// model do not change the snapshot. For example, capturing with RepeatA 1 and capturing
        /// again after RepeatA becomes 2 gives two unequal records, because every positional value
        /// takes part in equality.
        /// </summary>
        public static ViewChoicesSnapshot Of(CrystalStructureViewModel v) => new(
            v.Style,
            v.RepeatA, v.RepeatB, v.RepeatC,
            v.ShowBoundaryAtoms, v.CompleteCoordination, v.IsSphere,
            v.SphereRadius,
            v.SphereCenterX, v.SphereCenterY, v.SphereCenterZ,
            v.IsAutomaticBondLength, v.BondLengthLimit,
            v.ShowLabels, v.BallScale, v.IsPerspective,
            v.ProbabilityLevel,
            v.DisplacementMagnification, v.PolyhedronOpacity,
            v.ShowPolyhedronVertices, v.ShowBondsInsidePolyhedra, v.ShowVoidSpheres,
            v.BackgroundIndex, v.OutlineIndex);

        /// <summary>
        /// Writes each stored value back one assignment at a time, in declaration order. Between
        /// the first and last line the target therefore holds a mix of old and new choices.
        /// </summary>
        public void ApplyTo(CrystalStructureViewModel v)
        {
            v.Style = Style;
            v.RepeatA = RepeatA;
            v.RepeatB = RepeatB;
            v.RepeatC = RepeatC;
            v.ShowBoundaryAtoms = ShowBoundaryAtoms;
            v.CompleteCoordination = CompleteCoordination;
            v.IsSphere = IsSphere;
            v.SphereRadius = SphereRadius;
            v.SphereCenterX = SphereCenterX;
            v.SphereCenterY = SphereCenterY;
            v.SphereCenterZ = SphereCenterZ;
            v.IsAutomaticBondLength = IsAutomaticBondLength;
            v.BondLengthLimit = BondLengthLimit;
            v.ShowLabels = ShowLabels;
            v.BallScale = BallScale;
            v.IsPerspective = IsPerspective;
            v.ProbabilityLevel = ProbabilityLevel;
            v.DisplacementMagnification = DisplacementMagnification;
            v.PolyhedronOpacity = PolyhedronOpacity;
            v.ShowPolyhedronVertices = ShowPolyhedronVertices;
            v.ShowBondsInsidePolyhedra = ShowBondsInsidePolyhedra;
            v.ShowVoidSpheres = ShowVoidSpheres;
            v.BackgroundIndex = BackgroundIndex;
            v.OutlineIndex = OutlineIndex;
        }
    }
}
