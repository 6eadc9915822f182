using BaseLibrary;

namespace Pelrenia.Diffractometer;

/// <summary>
/// The omega (and, where possible, two-theta) values at which the sample-side and
/// counter-side divergence slits switch between "all X-ray beam hits the sample" and
/// "only part of the X-ray beam hits the sample".
/// </summary>
public sealed record OverflowAngles
{
   /// <summary>
   /// The slit configuration these angles apply to; the other members are only meaningful for this
   /// condition.
   /// </summary>
   public OverflowCondition ConditionOn { get; init; }
   public double OppositeSideOmegaDeg { get; init; }
   public double BothSidesOmegaDeg { get; init; }
   public double LinearOmegaDeg { get; init; }
   /// <summary>
   /// Null when no two-theta corresponds to the omega value, unlike the omega members which are
   /// always set.
   /// </summary>
   public double? OppositeSideTwoThetaDeg { get; init; }
   public double? BothSidesTwoThetaDeg { get; init; }
   public double? LinearTwoThetaDeg { get; init; }
   /// <summary>
   /// When true, part of the beam misses the sample at every angle, so the threshold angles carry
   /// no switch point.
   /// </summary>
   public bool AlwaysOverflows { get; init; }
}



/// <summary>
/// Fraction of the beam that reaches the sample for each of the four methods of
/// computing it (linear, rigorous, trapezoidal and Gaussian), plus their unbounded
/// "raw" counterparts.
/// </summary>
public sealed record IlluminatedFractions
{
   public double Linear { get; init; }
   public double Exact { get; init; }
   public double Trapezoidal { get; init; }
   public double Gaussian { get; init; }
   /// <summary>
   /// The raw values are not clamped, so they can exceed one where the bounded fractions cannot.
   /// </summary>
   public double LinearRaw { get; init; }
   public double ExactRaw { get; init; }
   public double TrapezoidalRaw { get; init; }
   public double GaussianRaw { get; init; }
   public double PenumbraDeg { get; init; }
}



/// <summary>
/// Result of the automatic slit aperture calculation.
/// </summary>
public sealed record AutomaticSlitResult
{
   public double ExactApertureDeg { get; init; }
   public double ApproximateApertureDeg { get; init; }
   public double EffectiveApertureDeg { get; init; }
   /// <summary>
   /// When true, the aperture is limited and EffectiveApertureDeg is used in place of the computed
   /// apertures.
   /// </summary>
   public bool IsSaturated { get; init; }
   public double SaturationOmegaDeg { get; init; }
   public double SaturationOmegaApproximateDeg { get; init; }
   /// <summary>
   /// Null when the saturation omega has no matching two-theta.
   /// </summary>
   public double? SaturationTwoThetaDeg { get; init; }
   public double FixedSlitFactor { get; init; }
}



/// <summary>
/// Focusing circle radius and the corresponding focus and detector distances.
/// </summary>
public sealed record FocusingResult
{
   public double FocusingCircleRadiusMm { get; init; }
   public double DiffractedFocusDistanceMm { get; init; }
   public double DetectorDistanceMm { get; init; }
   public double DefocusMm { get; init; }
   public double SampleToDetectorArcMm { get; init; }
   public double SourceToDetectorArcMm { get; init; }
}
