using Pelrenia.Objects.Crystallography.Defects;

namespace Brivirel.ViewModels.Tools.CrystalDefects;

internal static partial class DefectSceneComposer
{
    /// <summary>
    /// The default reach of "near the defect", in nearest-neighbour distances.
    /// </summary>
    public const double DefaultNearDistance = 2.5;
    /// <summary>Half the thickness of a drawn plane.</summary>
    public const double PlaneHalfThickness = 0.25;
    /// <summary>How opaque the host goes when something else is highlighted, so that the defect reads against it.</summary>
    public const double HostOpacity = 0.25;
    /// <summary>The length of the longest arrow, as a fraction of the nearest-neighbour distance: long enough to read, short enough not to hide the atom it hangs next to.</summary>
    public const double ArrowLengthFactor = 0.5;

    /// <summary>
    /// The atoms drawn with an arrow are the ones whose displacement is at least this fraction of
    /// the largest one.
    /// </summary>
    public const double ArrowThreshold = 0.05;

    /// <summary>
    /// This constant and DrawingGapDash are not read anywhere in the code shown; the gap edges use
    /// a literal dash of 6.
    /// </summary>
    private const double FallbackNearest = 2.5;
    /// <summary>
    /// The smallest plastic offset across a bond, as a fraction of the slip step, that counts
    /// toward a drawing gap.
    /// </summary>
    public const double DrawingGapStepFraction = 0.25;
    private const float DrawingGapDash = 6f;
    /// <summary>Which annotation is a member's number.</summary>
    public const string NumberRole = "defect-number";
    /// <summary>
    /// The length of the longest bond arrow, as a fraction of half the bond.
    /// </summary>
    public const double BondArrowLengthFactor = 0.8;
    // The gap between the two arrows at the midpoint of a bond, as a fraction of the bond.
    public const double BondArrowGap = 0.1;
    private const float BondArrowMinShaft = 0.14f;
    private const float BondArrowMinHead = 0.22f;
    /// <summary>
    /// Values below this are numerical noise and count as zero, so that the bands are not
    /// coloured by a rounding error.
    /// </summary>
    public const double MeasuredNoiseFloor = 1e-9;
    /// <summary>The percentile of the magnitudes that sets the shear stress scale.</summary>
    public const double ShearStressPercentile = 0.95;
    /// <summary>What an atom whose value could not be computed is said to be coloured by.</summary>
    public const string ShearStressMissingText = "Too few neighbours for the fit";

    /// <summary>
    /// Any part other than elastic or plastic reads the total displacement.
    /// </summary>
    public static DefectVector Part(DefectAtom atom, DefectDisplacementPart part) => part switch
    {
        DefectDisplacementPart.Elastic => atom.ElasticDisplacement,
        DefectDisplacementPart.Plastic => atom.PlasticDisplacement,
        _ => atom.Displacement,
    };
    private static string PartSuffix(DefectDisplacementPart part) => part switch
    {
        DefectDisplacementPart.Elastic => " (elastic)",
        DefectDisplacementPart.Plastic => " (plastic)",
        _ => string.Empty,
    };
    /// <summary>The steps of a Burgers circuit: where a slider ends, and 0 where there is no circuit.</summary>
    public static int CircuitStepCount(DefectBlock block)
        => block.Circuit is { Steps: { Count: > 1 } steps } ? steps.Count - 1 : 0;
}
