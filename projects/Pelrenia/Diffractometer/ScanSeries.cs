/*
 * Gathers per-point diffractometer results into one array per quantity, so that a whole scan can
 * be returned as parallel series. The constructor sizes every array to the number of scan points.
 * Set fills a single index from one point result, which may be null. ToResult then puts the arrays
 * into a DiffractometerScanResult. Set must run for every index before ToResult, because an index
 * never set keeps the default 0.0 in every array rather than NaN.
 */
namespace Pelrenia.Diffractometer;

// Per-scan-point series backing one scan row.

// One set per scan point; quantities a point does not define are stored as NaN.
internal sealed class ScanSeries
{
    /// <summary>
    /// Each array holds one quantity, and its index is the scan point, so position i in every array
    /// describes the same point; all share the length passed to the constructor.
    /// </summary>
    private readonly double[] twoTheta;
    private readonly double[] omega;
    private readonly double[] length;
    private readonly double[] onSample;
    private readonly double[] aperture;
    private readonly double[] linear;
    private readonly double[] exact;
    private readonly double[] trapezoidal;
    private readonly double[] gaussian;
    private readonly double[] linearRaw;
    private readonly double[] exactRaw;
    private readonly double[] trapezoidalRaw;
    private readonly double[] gaussianRaw;
    private readonly double[] fixedSlitFactor;
    private readonly double[] focusDistance;
    private readonly double[] defocus;
    private readonly double[] depthOneOverE;
    private readonly double[] depthForFraction;
    private readonly double[] volume;
    private readonly double[] shiftDisplacement;
    private readonly double[] shiftTransparency;
    private readonly double[] shiftFlatSpecimen;
    private readonly double[] shiftTotal;
    private readonly double[] fwhm;
    private readonly double[] polarization;
    private readonly double[] absorption;
    private readonly double[] relativeToOptimum;
    private readonly double[] beamFraction;
    private readonly double[] sampleFraction;
    private readonly double[] shiftSample;
    private readonly double[] shiftCapillary;
    private readonly double[] chiCoverage;
    private readonly double[] gammaMin;
    private readonly double[] gammaMax;
    private readonly double[] pixelWidth;
    private readonly double[] solidAngleFactor;
    private readonly double[] sensorObliquity;
    private readonly double[] parallaxShift;

    /// <summary>
    /// A count of zero gives empty series; a negative count throws OverflowException when the first
    /// array is allocated.
    /// </summary>
    public ScanSeries(int count)
    {
        chiCoverage = new double[count];
        gammaMin = new double[count];
        gammaMax = new double[count];
        pixelWidth = new double[count];
        solidAngleFactor = new double[count];
        sensorObliquity = new double[count];
        parallaxShift = new double[count];
        absorption = new double[count];
        relativeToOptimum = new double[count];
        beamFraction = new double[count];
        sampleFraction = new double[count];
        shiftSample = new double[count];
        shiftCapillary = new double[count];
        twoTheta = new double[count];
        omega = new double[count];
        length = new double[count];
        onSample = new double[count];
        aperture = new double[count];
        linear = new double[count];
        exact = new double[count];
        trapezoidal = new double[count];
        gaussian = new double[count];
        linearRaw = new double[count];
        exactRaw = new double[count];
        trapezoidalRaw = new double[count];
        gaussianRaw = new double[count];
        fixedSlitFactor = new double[count];
        focusDistance = new double[count];
        defocus = new double[count];
        depthOneOverE = new double[count];
        depthForFraction = new double[count];
        volume = new double[count];
        shiftDisplacement = new double[count];
        shiftTransparency = new double[count];
        shiftFlatSpecimen = new double[count];
        shiftTotal = new double[count];
        fwhm = new double[count];
        polarization = new double[count];
    }

    /// <summary>
    /// Writes index i of every array, so an index outside 0..count-1 throws
    /// IndexOutOfRangeException before anything is written.
    /// </summary>
    public void Set(int i, double twoThetaDeg, double omegaDeg, DiffractometerPointResult? point)
    {
        // The two angles are stored as passed, so they are filled even when point is null and
        // every derived quantity is NaN.
        twoTheta[i] = twoThetaDeg;
        omega[i] = omegaDeg;

        // Each null-conditional chain collapses to null as soon as point or the named group is
        // null, and the ?? then stores NaN for that point.
        length[i] = point?.Illumination?.TotalMm ?? double.NaN;
        onSample[i] = point?.Illumination?.OnSampleMm ?? double.NaN;
        aperture[i] = point?.Illumination?.EffectiveApertureDeg ?? double.NaN;
        linear[i] = point?.Fractions?.Linear ?? double.NaN;
        exact[i] = point?.Fractions?.Exact ?? double.NaN;
        trapezoidal[i] = point?.Fractions?.Trapezoidal ?? double.NaN;
        gaussian[i] = point?.Fractions?.Gaussian ?? double.NaN;
        linearRaw[i] = point?.Fractions?.LinearRaw ?? double.NaN;
        exactRaw[i] = point?.Fractions?.ExactRaw ?? double.NaN;
        trapezoidalRaw[i] = point?.Fractions?.TrapezoidalRaw ?? double.NaN;
        gaussianRaw[i] = point?.Fractions?.GaussianRaw ?? double.NaN;
        fixedSlitFactor[i] = point?.AutomaticSlit?.FixedSlitFactor ?? double.NaN;
        focusDistance[i] = point?.Focusing?.DiffractedFocusDistanceMm ?? double.NaN;
        defocus[i] = point?.Focusing?.DefocusMm ?? double.NaN;
        depthOneOverE[i] = point?.Penetration?.DepthOneOverEMm ?? double.NaN;
        depthForFraction[i] = point?.Penetration?.DepthForFractionMm ?? double.NaN;
        volume[i] = point?.Penetration?.EffectiveVolumeMm3 ?? double.NaN;
        // Displacement is read without ?., so only a missing point or a missing Shifts group
        // yields NaN here.
        shiftDisplacement[i] = point?.Shifts?.Displacement.Value ?? double.NaN;
        shiftTransparency[i] = point?.Shifts?.Transparency?.Value ?? double.NaN;
        shiftFlatSpecimen[i] = point?.Shifts?.FlatSpecimen?.Value ?? double.NaN;
        var transmission = point?.Transmission;
        // Prefers the reflection-geometry total and falls back to the transmission total. For
        // example, a point with no Shifts and a Transmission total of 0.02 stores 0.02, and NaN is
        // stored only if both are absent.
        shiftTotal[i] = point?.Shifts?.TotalDeg ?? transmission?.Shifts.TotalDeg ?? double.NaN;
        // Width and Polarization are read without ?., so these two are NaN only when point itself
        // is null.
        fwhm[i] = point?.Width.TotalDeg ?? double.NaN;
        polarization[i] = point?.Polarization.Factor ?? double.NaN;
        absorption[i] = transmission?.AbsorptionFactor?.Value ?? double.NaN;
        // A plate's value takes precedence over a capillary's, and the capillary value is used
        // only when Plate is null or yields no value.
        relativeToOptimum[i] = transmission?.Plate?.RelativeToOptimum ?? transmission?.Capillary?.RelativeToOptimum ?? double.NaN;
        beamFraction[i] = transmission?.BeamFractionOnSample ?? double.NaN;
        sampleFraction[i] = transmission?.SampleFractionIlluminated ?? double.NaN;
        // The transmission Shifts group is read without ?., so NaN here comes from a missing
        // Transmission; the capillary shift below can also be NaN when CapillaryAbsorption is
        // null.
        shiftSample[i] = transmission?.Shifts.SampleDisplacement.Value ?? double.NaN;
        shiftCapillary[i] = transmission?.Shifts.CapillaryAbsorption?.Value ?? double.NaN;
        chiCoverage[i] = point?.AreaDetector?.ChiCoverage ?? double.NaN;
        gammaMin[i] = point?.AreaDetector?.GammaMinDeg ?? double.NaN;
        gammaMax[i] = point?.AreaDetector?.GammaMaxDeg ?? double.NaN;
        // Pixel is read without ?., so all four pixel values become NaN together, and only when
        // AreaDetector or point is null.
        pixelWidth[i] = point?.AreaDetector?.Pixel.PixelWidthDeg ?? double.NaN;
        solidAngleFactor[i] = point?.AreaDetector?.Pixel.SolidAngleFactor ?? double.NaN;
        sensorObliquity[i] = point?.AreaDetector?.Pixel.SensorObliquityFactor ?? double.NaN;
        parallaxShift[i] = point?.AreaDetector?.Pixel.ParallaxShiftDeg ?? double.NaN;
    }

    /// <summary>
    /// Maps each array to its matching result property; call it after every index has been passed
    /// to Set.
    /// </summary>
    public DiffractometerScanResult ToResult()
    {
        return new DiffractometerScanResult
        {
            TwoThetaDeg = twoTheta,
            OmegaDeg = omega,
            IlluminatedLengthMm = length,
            IlluminatedOnSampleMm = onSample,
            EffectiveApertureDeg = aperture,
            FractionLinear = linear,
            FractionExact = exact,
            FractionTrapezoidal = trapezoidal,
            FractionGaussian = gaussian,
            FractionLinearRaw = linearRaw,
            FractionExactRaw = exactRaw,
            FractionTrapezoidalRaw = trapezoidalRaw,
            FractionGaussianRaw = gaussianRaw,
            FixedSlitFactor = fixedSlitFactor,
            DiffractedFocusDistanceMm = focusDistance,
            DefocusMm = defocus,
            DepthOneOverEMm = depthOneOverE,
            DepthForFractionMm = depthForFraction,
            EffectiveVolumeMm3 = volume,
            ShiftDisplacementDeg = shiftDisplacement,
            ShiftTransparencyDeg = shiftTransparency,
            ShiftFlatSpecimenDeg = shiftFlatSpecimen,
            ShiftTotalDeg = shiftTotal,
            EstimatedFwhmDeg = fwhm,
            PolarizationFactor = polarization,
            AbsorptionFactor = absorption,
            RelativeToOptimum = relativeToOptimum,
            BeamFractionOnSample = beamFraction,
            SampleFractionIlluminated = sampleFraction,
            ShiftSampleDisplacementDeg = shiftSample,
            ShiftCapillaryAbsorptionDeg = shiftCapillary,
            ChiCoverage = chiCoverage,
            GammaMinDeg = gammaMin,
            GammaMaxDeg = gammaMax,
            PixelWidthDeg = pixelWidth,
            SolidAngleFactor = solidAngleFactor,
            SensorObliquityFactor = sensorObliquity,
            ParallaxShiftDeg = parallaxShift
        };
    }
}
