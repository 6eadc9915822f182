/*
 * Computes one diffractometer point (2theta, omega) for a transmission sample that is either a
 * plate or a capillary. The constructor resolves everything that does not depend on the angles
 * once: sample, incident aperture, attenuation coefficient, nominal distance, axial terms and the
 * shared beam description. Calculate then builds, in order, the plate illumination, the point
 * geometry (which follows the area detector's hit pixel when one exists), the observed-width
 * estimate, polarization and the transmission block, each branching on plate or capillary. Shifts
 * go through BuildShifts, which uses the area-detector ray trace if available and the on-circle
 * law otherwise. Every field is readonly, so per-point calls share state without changing it.
 */
using BaseLibrary.Math;

namespace Pelrenia.Diffractometer;
using Math = System.Math;

/// <summary>
/// Point calculator for transmission samples: a capillary (Debye-Scherrer) or a transmission plate.
/// </summary>
internal sealed class TransmissionPointCalculator : IPointCalculator
{
    // Descriptions of the two sample-displacement models: a detector on a circle about the
    // goniometer axis, or a ray traced from the displaced sample to an area detector.
    private const string OnCircle = "geometry of a detector on a circle centred on the goniometer axis; to first order, the engine Capillary displ and dispv";
    private const string OnAreaDetector = "ray traced from the displaced sample to the area detector surface, at the reference azimuth; the detector is calibrated for the nominal sample position";

    private readonly BeamContext beam;
    private readonly AreaDetectorCalculator? areaCalculator;
    private readonly double sampleAxialLength;
    private readonly TransmissionPlateSample? plate;
    private readonly CapillarySample? capillary;
    private readonly IncidentAperture? slit;
    /// <summary>
    /// Primary goniometer radius; used only by the divergent-beam plate geometry, together with the
    /// slit aperture.
    /// </summary>
    private readonly double r1;
    /// <summary>
    /// Nominal detection distance, used whenever no area detector is configured or as the basis for
    /// the precomputed axial terms.
    /// </summary>
    private readonly double detectorDistance;
    private readonly ResolvedTransmissionBeam resolved;
    private readonly TransmissionBeam beamResult;
    private readonly AxialResult axial;
    private readonly AngularWidths widths;
    private readonly double? mu;

    /// <summary>Collimator diameter that limits the axial beam; none with a synchrotron source.</summary>
    private readonly double? axialHoleMm;
    /// <summary>
    /// The axial values below depend only on the setup, so they are computed once here and reused
    /// by every point.
    /// </summary>
    private readonly double axialIlluminatedMm;
    private readonly double axialBeamFraction;
    private readonly double axialSampleFraction;
    private readonly double axialReducedLength;

    public TransmissionPointCalculator(DiffractometerSetup setup, BeamContext beam)
    {
        this.beam = beam;
        // The sample must be one of the two kinds: every later branch treats a null plate as
        // meaning a capillary and dereferences capillary with the null-forgiving operator.
        plate = setup.Sample as TransmissionPlateSample;
        capillary = setup.Sample as CapillarySample;
        // Stays null for any slit other than a fixed divergence slit; the divergent-beam branches
        // below read slit!.Value.
        slit = setup.IncidentOptics.DivergenceSlit is FixedDivergenceSlit divergenceSlit
            ? EffectiveIncidentAperture.Resolve(
                divergenceSlit.ApertureDeg, divergenceSlit.DistanceToAxisMm, setup.IncidentOptics.AntiScatterSlit)
            : (IncidentAperture?)null;
        r1 = setup.Goniometer.PrimaryRadiusMm;
        detectorDistance = DetectionDistance.Of(setup);
        areaCalculator = AreaDetectorCalculator.TryCreate(setup, beam);

        resolved = TransmissionBeamRule.Resolve(setup, beam);
        // The attenuation coefficient may stay null when it cannot be resolved from the sample
        // data; every quantity derived from it (muT, muR, absorption factors, optimal thickness)
        // then comes out null.
        mu = plate is not null
            ? BeamContext.ResolveMu(plate.MuPerMm, plate.MassAttenuationCm2PerG, plate.DensityGPerCm3)
            : BeamContext.ResolveMu(capillary!.MuPerMm, capillary.MassAttenuationCm2PerG, capillary.DensityGPerCm3);
        sampleAxialLength = plate?.AxialWidthMm ?? capillary!.LengthMm;

        // A synchrotron source gets no collimator limit; otherwise the collimator diameter is
        // used, or null when no collimator is fitted.
        axialHoleMm = beam.Synchrotron is not null ? null : setup.IncidentOptics.Collimator?.DiameterMm;
        axial = beam.BuildAxial(sampleAxialLength, detectorDistance, areaReceiverLengthMm: null, axialHoleMm);

        // An infinite extent on the sample leaves the beam fraction undefined; both fractions are capped at one.
        var onSample = axial.ExtentOnSampleMm;
        axialIlluminatedMm = axial.IlluminatedSampleWidthMm;
        // Example: a 10 mm sample under a 20 mm extent gives a beam fraction of 0.5 and a sample
        // fraction of min(1, 2) = 1; an infinite extent gives NaN and 1.
        axialBeamFraction = double.IsInfinity(onSample) ? double.NaN : Math.Min(1, sampleAxialLength / onSample);
        axialSampleFraction = Math.Min(1, onSample / sampleAxialLength);
        // Small-angle ratio of illuminated length to distance, capped by the mean axial divergence
        // in radians. Example: 10 mm at 200 mm gives 0.05; divergences of 2 and 4 deg average 3
        // deg, about 0.0524 rad, so 0.05 is kept.
        axialReducedLength = Math.Min(axialIlluminatedMm / detectorDistance,
            MathMethods.Radians((axial.IncidentDivergenceDeg + axial.DiffractedDivergenceDeg) / 2));

        widths = beam.BuildWidths(detectorDistance);
        // One beam description is shared by every point result; its axial height is the axial
        // extent on the sample.
        beamResult = new TransmissionBeam
        {
            DefinedBy = resolved.DefinedBy,
            Kind = resolved.Kind,
            EquatorialWidthMm = resolved.EquatorialWidthMm,
            LocalDivergenceDeg = resolved.LocalDivergenceDeg,
            AxialHeightMm = onSample
        };
    }

    public SourceResult Source => beam.Source;
    public AxialResult Axial => axial;
    public double? MuPerMm => mu;
    public double? ThicknessMm => plate?.ThicknessMm;

    public DiffractometerPointResult Calculate(double twoThetaDeg, double omegaDeg)
    {
        // Illumination is built first because both the width estimate and the plate transmission
        // read it; it stays null for a capillary.
        var illumination = plate is null ? null : BuildPlateIllumination(omegaDeg);
        var synchrotron = beam.Synchrotron;
        // Geometry is computed once per point and shared by the width estimate, the axial result
        // and the area-detector result.
        var geometry = BuildGeometry(twoThetaDeg);

        return new DiffractometerPointResult
        {
            TwoThetaDeg = twoThetaDeg,
            OmegaDeg = plate is not null ? omegaDeg : double.NaN,
            ExitAngleDeg = plate is not null ? 90 - Math.Abs(twoThetaDeg + omegaDeg - 90) : double.NaN,
            Source = beam.Source,
            Illumination = illumination,
            Widths = widths,
            Width = plate is not null
                ? BuildPlateWidth(twoThetaDeg, omegaDeg, illumination, geometry)
                : BuildCapillaryWidth(twoThetaDeg, geometry),
            Polarization = new PolarizationResult
            {
                Factor = synchrotron is not null
                    ? PolarizationMath.Synchrotron(twoThetaDeg, synchrotron.LinearPolarizationFraction, synchrotron.DiffractionPlane)
                    : PolarizationMath.WithMonochromators(twoThetaDeg, beam.MonochromatorTwoThetaDeg),
                IsSynchrotron = synchrotron is not null
            },
            Axial = geometry.Axial,
            Transmission = plate is not null
                ? BuildPlate(twoThetaDeg, omegaDeg, illumination!)
                : BuildCapillary(twoThetaDeg),
            AreaDetector = geometry.Area
        };
    }

    /// <summary>
    /// The detection distance and axial terms at 2theta. With an area detector the distance is
    /// to the hit pixel and the axial terms follow it.
    /// </summary>
    private PointGeometry BuildGeometry(double twoThetaDeg)
    {
        // Without an area detector the precomputed nominal distance and axial terms are returned
        // unchanged.
        if (areaCalculator is null)
        {
            return new PointGeometry(detectorDistance, axialReducedLength, this.axial, null);
        }

        var area = areaCalculator.Calculate(twoThetaDeg);
        var distance = area.Pixel.DistanceMm;
        // Off the detector the nominal axial result is kept, but the distance to the computed
        // pixel is still used below.
        var axial = area.IsOnDetector
            ? beam.BuildAxial(sampleAxialLength, distance, area.EquivalentAxialLength!.Value, axialHoleMm)
            : this.axial;
        // Same reduction as in the constructor, now with the distance to the hit pixel, so the
        // axial limit follows each point.
        var axialReduced = Math.Min(axialIlluminatedMm / distance,
            MathMethods.Radians((axial.IncidentDivergenceDeg + axial.DiffractedDivergenceDeg) / 2));
        return new PointGeometry(distance, axialReduced, axial, area);
    }

    /// <summary>
    /// Ray trace to the area detector when one exists, otherwise the on-circle law at the nominal
    /// distance; BuildShifts labels its results to match this same choice.
    /// </summary>
    private double DisplacementShiftDeg(double twoThetaDeg, double alongBeamMm, double acrossBeamMm) =>
        areaCalculator is not null
            ? areaCalculator.DisplacedSampleShiftDeg(twoThetaDeg, alongBeamMm, acrossBeamMm)
            : SampleDisplacementMath.OnCircleDeg(twoThetaDeg, alongBeamMm, acrossBeamMm, detectorDistance);

    /// <summary>
    /// Illuminated lengths on either side of the plate centre. A divergent beam follows the
    /// equatorial slit geometry; any other beam its footprint at omega.
    /// </summary>
    private IlluminationResult? BuildPlateIllumination(double omegaDeg)
    {
        // With an undefined beam there is no illumination: BuildPlate then reports NaN fractions
        // and BuildPlateWidth gives no beam-size term.
        if (resolved.Kind == TransmissionBeamKind.Undefined)
        {
            return null;
        }

        var divergent = resolved.Kind == TransmissionBeamKind.Divergent;
        var halfLength = plate!.LengthMm / 2;

        double sourceSide, oppositeSide, approximate;
        if (divergent)
        {
            // Folds omega into the leg on either side of 90, e.g. omega = 120 is treated as 60.
            var legOmega = Math.Min(omegaDeg, 180 - omegaDeg);
            var apertureDeg = slit!.Value.ApertureDeg;
            sourceSide = EquatorialGeometry.IlluminatedSourceSideMm(r1, apertureDeg, legOmega);
            oppositeSide = EquatorialGeometry.IlluminatedOppositeSideMm(r1, apertureDeg, legOmega);
            approximate = EquatorialGeometry.IlluminatedApproximateMm(r1, apertureDeg, legOmega);
        }
        else
        {
            // A non-divergent beam has a symmetric footprint, so half of it lies on each side of
            // the centre.
            sourceSide = oppositeSide = TransmissionPlateMath.FootprintMm(resolved.EquatorialWidthMm, omegaDeg) / 2;
            approximate = double.NaN;
        }

        // Each side is clipped to half the plate length. Example: length 20 mm, sides 12 and 6 mm
        // give 10 + 6 = 16 mm on the sample, a total of 18 mm, and Overflows is true.
        var onSample = Math.Min(sourceSide, halfLength) + Math.Min(oppositeSide, halfLength);
        return new IlluminationResult
        {
            SourceSideMm = sourceSide,
            OppositeSideMm = oppositeSide,
            TotalMm = sourceSide + oppositeSide,
            ApproximateMm = approximate,
            OnSampleMm = onSample,
            EffectiveApertureDeg = divergent ? slit!.Value.ApertureDeg : double.NaN,
            DivergenceSlitApertureDeg = divergent ? slit!.Value.DivergenceSlitApertureDeg : double.NaN,
            LimitedByAntiScatter = divergent && slit!.Value.LimitedByAntiScatter,
            BeamWidthMm = divergent ? double.NaN : resolved.EquatorialWidthMm,
            Overflows = sourceSide > halfLength || oppositeSide > halfLength,
            IlluminatedAreaMm2 = onSample * axialIlluminatedMm
        };
    }

    private TransmissionResult BuildPlate(double twoThetaDeg, double omegaDeg,
        IlluminationResult? illumination)
    {
        // Direction cosines of the incident and exit paths; the path lengths through the plate are
        // the thickness divided by each.
        var a = TransmissionPlateMath.IncidenceCosine(omegaDeg);
        var b = TransmissionPlateMath.ExitCosine(twoThetaDeg, omegaDeg);
        var t = plate!.ThicknessMm;

        // muT stays null when the attenuation coefficient is unknown, and every field built from
        // it below is then null as well.
        double? muT = mu != null ? mu.Value * t : null;
        var optimal = TransmissionPlateMath.OptimalMuT(a, b);

        // With a divergent beam the illuminated length of the plate varies with omega.
        double fractionOnSample, sampleFraction;
        if (illumination is not null && resolved.Kind == TransmissionBeamKind.Divergent)
        {
            fractionOnSample = IlluminationFraction.ExactRaw(
                Math.Min(omegaDeg, 180 - omegaDeg), r1, plate.LengthMm, slit!.Value.ApertureDeg);
            // Example: 16 mm lit on a 20 mm plate gives a sample fraction of 0.8.
            sampleFraction = illumination.OnSampleMm / plate.LengthMm;
        }
        else if (illumination is not null)
        {
            fractionOnSample = TransmissionPlateMath.BeamFractionOnSample(resolved.EquatorialWidthMm, plate.LengthMm, omegaDeg);
            sampleFraction = TransmissionPlateMath.SampleFractionIlluminated(resolved.EquatorialWidthMm, plate.LengthMm, omegaDeg);
        }
        else
        {
            // Only reached when illumination is null, i.e. the beam kind is undefined.
            fractionOnSample = sampleFraction = double.NaN;
        }

        return new TransmissionResult
        {
            Beam = beamResult,
            Plate = new PlateTransmission
            {
                IncidenceFromNormalDeg = 90 - omegaDeg,
                ExitFromNormalDeg = twoThetaDeg + omegaDeg - 90,
                IncidentPathMm = t / a,
                DiffractedPathMm = t / b,
                MuT = muT,
                OptimalMuT = optimal,
                OptimalThicknessMm = mu is not null ? optimal / mu.Value : null,
                RelativeToOptimum = muT is not null
                    ? TransmissionPlateMath.RelativeToOptimum(muT.Value, a, b) : null,
                DirectBeamTransmission = muT is not null
                    ? TransmissionPlateMath.DirectBeamTransmission(muT.Value, a) : null
            },
            AbsorptionFactor = muT is not null
                ? new Quantity(TransmissionPlateMath.AbsorptionFactor(muT.Value, a, b), Unit: "",
                    Reference: "Beer-Lambert integral over the plate thickness")
                : null,
            BeamFractionOnSample = fractionOnSample,
            SampleFractionIlluminated = sampleFraction,
            AxialIlluminatedLengthMm = axialIlluminatedMm,
            AxialBeamFractionOnSample = axialBeamFraction,
            AxialSampleFractionIlluminated = axialSampleFraction,
            Shifts = BuildShifts(twoThetaDeg, plate.DisplacementAlongBeamMm, 0,
                capillaryAbsorption: null, capillaryAbsorptionEngine: null)
        };
    }

    private TransmissionResult BuildCapillary(double twoThetaDeg)
    {
        var diameter = capillary!.DiameterMm;
        // muR uses the radius, e.g. mu = 2 per mm and a 0.5 mm diameter give muR = 0.5.
        double? muR = mu != null ? mu.Value * diameter / 2 : (double?)null;
        var optimal = CapillaryMath.OptimalMuR(twoThetaDeg);

        Quantity? absorption = null, absorptionShift = null, absorptionEngine = null;
        double? relative = null, quadrature = null;

        if (muR is not null)
        {
            var total = CapillaryMath.AbsorptionFactor(twoThetaDeg, muR.Value);
            var disc = CapillaryMath.Disc(twoThetaDeg, muR.Value);

            absorption = new Quantity(total, Unit: "",
                Approximation: "interpolation between the forward and the backward factor",
                Reference: "Sabine et al. (1998), as the engine Capillary object");

            // Ratio of muR times its absorption factor to the same product at the optimal muR; it
            // is NaN wherever the optimum is NaN.
            relative = double.IsNaN(optimal) ? double.NaN
                : muR.Value * total / (optimal * CapillaryMath.AbsorptionFactor(twoThetaDeg, optimal));
            quadrature = disc.Weight;

            // Centroid of the Beer-Lambert weight over the section, taken to the detector like a
            // displaced sample.
            var sectionShift = areaCalculator is null
                ? CapillaryMath.CentroidShiftDeg(twoThetaDeg, disc.X, disc.Y,
                    diameter / 2, detectorDistanceMm: detectorDistance)
                : areaCalculator.DisplacedSampleShiftDeg(twoThetaDeg,
                    -disc.X * diameter / 2, -disc.Y * diameter / 2);
            absorptionShift = new Quantity(sectionShift, Unit: "deg",
                Approximation: "centroid of the Beer-Lambert weight over the capillary section, with the capillary fully in the beam",
                Reference: "quadrature over the disc, taken to the sample displacement law");
            // Reported alongside the quadrature shift; BuildShifts adds only the quadrature shift
            // to the total.
            absorptionEngine = new Quantity(CapillaryMath.EngineAbsorptionShiftDeg(twoThetaDeg, muR.Value), Unit: "deg",
                Approximation: "engine value; it does not scale with the capillary radius or the detector distance",
                Reference: "engine Capillary object, EnableShift");
        }

        return new TransmissionResult
        {
            Beam = beamResult,
            Capillary = new CapillaryTransmission
            {
                MuR = muR,
                OptimalMuR = optimal,
                RelativeToOptimum = relative,
                AbsorptionFactorByQuadrature = quadrature
            },
            AbsorptionFactor = absorption,
            BeamFractionOnSample = CapillaryMath.BeamFractionOnSample(resolved.EquatorialWidthMm, diameter),
            SampleFractionIlluminated = CapillaryMath.IlluminatedFraction(resolved.EquatorialWidthMm, diameter),
            AxialIlluminatedLengthMm = axialIlluminatedMm,
            AxialBeamFractionOnSample = axialBeamFraction,
            AxialSampleFractionIlluminated = axialSampleFraction,
            Shifts = BuildShifts(twoThetaDeg, capillary.DisplacementAlongBeamMm,
                capillary.DisplacementAcrossBeamMm, absorptionShift, absorptionEngine)
        };
    }

    private TransmissionShifts BuildShifts(double twoThetaDeg,
        double alongBeamMm, double acrossBeamMm, Quantity? capillaryAbsorption,
        Quantity? capillaryAbsorptionEngine)
    {
        // The method label follows the same branch as DisplacementShiftDeg, so each Reference
        // names the law that produced its value.
        var method = areaCalculator is null ? OnCircle : OnAreaDetector;
        var geometric = new Quantity(
            DisplacementShiftDeg(twoThetaDeg, alongBeamMm, acrossBeamMm), Unit: "deg", Reference: method);
        return new TransmissionShifts
        {
            SampleDisplacement = geometric,
            AlongBeam = new Quantity(DisplacementShiftDeg(twoThetaDeg, alongBeamMm, 0), Unit: "deg", Reference: method),
            AcrossBeam = new Quantity(DisplacementShiftDeg(twoThetaDeg, 0, acrossBeamMm), Unit: "deg", Reference: method),
            CapillaryAbsorption = capillaryAbsorption,
            CapillaryAbsorptionEngine = capillaryAbsorptionEngine,
            TotalDeg = geometric.Value + (capillaryAbsorption?.Value ?? 0)
        };
    }

    // Observed widths.

    /// <summary>
    /// Beam-size and thickness terms of a plate, each projected through the exit and the
    /// incidence angle and corrected for the beam's vergence.
    /// </summary>
    private WidthEstimate BuildPlateWidth(double twoThetaDeg, double omegaDeg,
        IlluminationResult? illumination, PointGeometry geometry)
    {
        // Exit angle measured like omega, so sin and cos below project the plate length and
        // thickness onto the detector direction.
        var exitRad = MathMethods.Radians(twoThetaDeg + omegaDeg);
        var incidentRad = MathMethods.Radians(omegaDeg);
        var vergence = resolved.VergencePerMm;
        var distance = geometry.DistanceMm;

        // Lit length times the difference between its angular size at the detector and the beam's
        // vergence term, converted from radians to degrees.
        double? beamSize = illumination is not null
            ? WidthEstimateMath.Box(MathMethods.Degrees(illumination.OnSampleMm
                * Math.Abs(Math.Sin(exitRad) / distance - vergence * Math.Sin(incidentRad))))
            : null;

        // The thickness term uses cosines where the length term uses sines, as thickness is normal
        // to the plate surface.
        var sampleExtent = WidthEstimateMath.Box(MathMethods.Degrees(plate!.ThicknessMm
            * Math.Abs(Math.Cos(exitRad) / distance
                - vergence * Math.Cos(incidentRad))));

        return BuildWidth(twoThetaDeg, beamSize, sampleExtent, geometry);
    }

    private WidthEstimate BuildCapillaryWidth(double twoThetaDeg, PointGeometry geometry)
    {
        var distance = geometry.DistanceMm;
        var diameter = capillary!.DiameterMm;

        // Gaussian widths of the illuminated section; without a defined beam width the whole
        // diameter is lit.
        var (horizontal, vertical) = CapillaryMath.IlluminatedSigmasMm(
            double.IsNaN(resolved.EquatorialWidthMm) ? diameter : resolved.EquatorialWidthMm,
            diameter);
        var twoThetaRad = MathMethods.Radians(twoThetaDeg);
        // 2.35482 is 2 sqrt(2 ln 2), turning the Gaussian sigma into a full width at half maximum.
        double? beamSize = 2.3548200450309493
            * MathMethods.Degrees(horizontal * Math.Abs(Math.Cos(twoThetaRad) / distance - resolved.VergencePerMm));
        // The vertical section is projected by sin 2theta, so this term vanishes at 2theta = 0.
        var sampleExtent = 2.3548200450309493
            * MathMethods.Degrees(vertical * Math.Sin(twoThetaRad) / distance);

        return BuildWidth(twoThetaDeg, beamSize, sampleExtent, geometry);
    }

    private WidthEstimate BuildWidth(double twoThetaDeg, double? beamSize, double sampleExtent, PointGeometry geometry)
    {
        var area = geometry.Area;

        // An area detector adds the pixel's angular size and its sensor parallax.
        var pixel = area is null ? (double?)null : WidthEstimateMath.Box(area.Pixel.PixelWidthDeg);

        // Off the detector the total is reported as undefined.
        var parallax = area?.Pixel.ParallaxWidthDeg;
        // Parallel or convergent beams contribute their local divergence; otherwise the apparent
        // focus is used if known. The pattern variable r1 here is that focus width, not the
        // primary-radius field.
        var sourceDeg = resolved.Kind is TransmissionBeamKind.Parallel or TransmissionBeamKind.Convergent
            ? WidthEstimateMath.Box(resolved.LocalDivergenceDeg)
            : widths.ApparentFocusDeg is { } r1 ? WidthEstimateMath.Box(r1) : (double?)null;
        // The first width present wins: analyzer acceptance, then channel, then receiving slit.
        var channelDeg = widths.AnalyzerAcceptanceDeg ?? widths.ChannelDeg ?? widths.ReceivingSlitDeg;
        var receiverDeg = channelDeg is { } channel ? WidthEstimateMath.Box(channel) : (double?)null;

        // Axial divergence limit from the reduced axial length.
        var axialDeg = WidthEstimateMath.Circle(
            WidthEstimateMath.AxialLimitDeg(geometry.AxialReducedLength, twoThetaDeg));

        // Spectral broadening is added only when the beam reports a relative bandwidth.
        var spectralDeg = beam.RelativeBandwidth is { } bandwidth
            ? WidthEstimateMath.Spectral(bandwidth, twoThetaDeg) : (double?)null;

        var width = new WidthEstimate
        {
            SourceDeg = sourceDeg,
            ReceiverDeg = receiverDeg,
            AxialDeg = axialDeg,
            SpectralDeg = spectralDeg,
            BeamSizeDeg = beamSize,
            SampleExtentDeg = sampleExtent,
            PixelDeg = pixel,
            SensorParallaxDeg = parallax,
            TotalDeg = area is null || area.IsOnDetector
                ? WidthEstimateMath.Quadrature(sourceDeg, receiverDeg, beamSize, sampleExtent, axialDeg, spectralDeg, pixel, parallax)
                : double.NaN
        };
        return width;
    }

    /// <summary>
    /// The detection distance, the reduced axial length, the axial result and the area-detector
    /// point for one 2theta, as <c>BuildGeometry</c> assembles them.
    /// </summary>
    private readonly record struct PointGeometry(
        double DistanceMm,
        double AxialReducedLength,
        AxialResult Axial,
        AreaDetectorPointResult? Area);
}
