using System.Collections.Generic;
using System.Numerics;

namespace Pelrenia.CIF
{
    /// <summary>
    /// The immutable result of explaining a single reflection of a structure.
    /// </summary>
    public sealed record ReflectionExplanation(
        IReadOnlyList<CellDiagnostic> Diagnostics,
        int H,
        int K,
        int L,
        double D,
        double TwoTheta,
        double Lambda,
        int Multiplicity,
        double F2,
        double FAbs,
        double PhaseDegrees,
        ReflectionStatus Status,
        string Reason,
        IReadOnlyList<PlaneSet> Members,
        IReadOnlyList<PositionContribution> Contributions)
    {
        /// <summary>
        /// Success means only that no diagnostics were recorded; Status and Reason are separate
        /// fields and are not consulted here. An explanation with an empty Diagnostics list counts
        /// as successful even if Status reports a problem for the reflection. A null Diagnostics
        /// list makes this property throw, so callers constructing the record must always pass a
        /// list, possibly empty.
        /// </summary>
        public bool Success => Diagnostics.Count == 0;

        /// <summary>
        /// False when <see cref="PhaseDegrees"/> is NaN.
        /// </summary>
        public bool PhaseDefined => !double.IsNaN(PhaseDegrees);
    }

    /// <summary>
    /// One set of symmetry-related planes: its indices, its first and last plane numbers,
    /// and the fractions of its positions.
    /// </summary>
    public sealed record PlaneSet(
        int H,
        int K,
        int L,
        int FirstPlane,
        int LastPlane,
        IReadOnlyList<double> PositionFractions);

    /// <summary>
    /// One position's term of the structure factor, as real and imaginary parts,
    /// together with its plane fraction.
    /// </summary>
    public sealed record PositionContribution(
        int LineIndex,
        string Label,
        string Element,
        double X,
        double Y,
        double Z,
        double Re,
        double Im,
        double PlaneFraction);
}
