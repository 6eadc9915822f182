/*
 * Holds the output of a scan as named double arrays, one array per computed quantity, set once
 * through an object initializer and then read by consumers. The 25 required arrays must all be
 * supplied, because the compiler rejects an initializer that leaves out any required member. The
 * 13 later arrays are optional and fall back to a shared empty array. Nothing here checks that the
 * arrays have equal lengths.
 */
namespace Pelrenia.Diffractometer
{
    /// <summary>
    /// Record equality compares each array property by reference, so two results whose arrays hold
    /// equal elements but are distinct instances are not equal.
    /// </summary>
    public sealed record DiffractometerScanResult
    {
        /// <summary>
        /// The init accessors allow these to be set only during initialization, which includes a
        /// with-expression that copies the remaining properties from an existing result.
        /// </summary>
        public required double[] TwoThetaDeg { get; init; }
        public required double[] OmegaDeg { get; init; }
        public required double[] IlluminatedLengthMm { get; init; }
        public required double[] IlluminatedOnSampleMm { get; init; }
        public required double[] EffectiveApertureDeg { get; init; }
        public required double[] FractionLinear { get; init; }
        public required double[] FractionExact { get; init; }
        public required double[] FractionTrapezoidal { get; init; }
        public required double[] FractionGaussian { get; init; }
        public required double[] FractionLinearRaw { get; init; }
        public required double[] FractionExactRaw { get; init; }
        public required double[] FractionTrapezoidalRaw { get; init; }
        public required double[] FractionGaussianRaw { get; init; }
        public required double[] FixedSlitFactor { get; init; }
        public required double[] DiffractedFocusDistanceMm { get; init; }
        public required double[] DefocusMm { get; init; }
        public required double[] DepthOneOverEMm { get; init; }
        public required double[] DepthForFractionMm { get; init; }
        public required double[] EffectiveVolumeMm3 { get; init; }
        public required double[] ShiftDisplacementDeg { get; init; }
        public required double[] ShiftTransparencyDeg { get; init; }
        public required double[] ShiftFlatSpecimenDeg { get; init; }
        public required double[] ShiftTotalDeg { get; init; }
        public required double[] EstimatedFwhmDeg { get; init; }
        public required double[] PolarizationFactor { get; init; }
        /// <summary>
        /// When the producer leaves these optional arrays unset, they default to
        /// System.Array.Empty, so a reader gets a zero-length array rather than null and should
        /// check Length before indexing.
        /// </summary>
        public double[] AbsorptionFactor { get; init; } = System.Array.Empty<double>();
        public double[] RelativeToOptimum { get; init; } = System.Array.Empty<double>();
        public double[] BeamFractionOnSample { get; init; } = System.Array.Empty<double>();
        public double[] SampleFractionIlluminated { get; init; } = System.Array.Empty<double>();
        public double[] ShiftSampleDisplacementDeg { get; init; } = System.Array.Empty<double>();
        public double[] ShiftCapillaryAbsorptionDeg { get; init; } = System.Array.Empty<double>();
        public double[] ChiCoverage { get; init; } = System.Array.Empty<double>();
        public double[] GammaMinDeg { get; init; } = System.Array.Empty<double>();
        public double[] GammaMaxDeg { get; init; } = System.Array.Empty<double>();
        public double[] PixelWidthDeg { get; init; } = System.Array.Empty<double>();
        public double[] SolidAngleFactor { get; init; } = System.Array.Empty<double>();
        public double[] SensorObliquityFactor { get; init; } = System.Array.Empty<double>();
        public double[] ParallaxShiftDeg { get; init; } = System.Array.Empty<double>();
    }
}
