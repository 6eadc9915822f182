/*
 * Computes the diffractometer geometry and width budget at one 2θ/ω point for a fixed instrument
 * setup. The constructor resolves everything that does not depend on the angles: radii, mode
 * flags, parallel-beam width and divergence, attenuation, thickness, the axial result, the
 * overflow length, cached normal-incidence circular fractions and the overflow angles. Calculate
 * then derives the incident aperture and passes it through illumination, fractions, penetration,
 * peak shifts and the width estimate. When an area detector is configured, the pixel distance and
 * a rebuilt axial result replace the setup values for that point. Builders return null when the
 * geometry they need is absent.
 */
using BaseLibrary.Math;

using System;

using static BaseLibrary.Math.MathMethods;

namespace Pelrenia.Diffractometer;
using Math = System.Math;

/// <summary>The pointwise diffractometer geometry at one 2θ/ω position: the automatic divergence slit, illuminated-length
/// saturation, illuminated fraction, apparent focus, receiving slit, analyzer acceptance, sample transparency, flat-specimen
/// displacement, axial divergence, spectral width, beam size, detector pixel widths, defocusing and specimen-overflow
/// diagnostics.</summary>
internal sealed class PointCalculator : IPointCalculator
{
    /// <summary>
    /// Attached as the reference label to every peak-shift quantity that BuildShifts creates, with
    /// equation numbers appended per quantity.
    /// </summary>
    private const string Source2004 = "Cheary, Coelho & Cline (2004), J. Res. Natl. Inst. Stand. Technol. 109, 1-25";
    /// <summary>
    /// Method label for the centroid-based shift quantities; the thin-sample shift appends a
    /// qualifier to it.
    /// </summary>
    private const string Centroid = "centroid of the aberration function";

    private readonly Goniometer goniometer;
    private readonly IncidentOptics incident;
    private readonly FlatSample sample;
    /// <summary>
    /// Fraction of the signal for which BuildPenetration reports a depth; it is copied into each
    /// result unchanged.
    /// </summary>
    private readonly double penetrationFraction;
    private readonly double r1;
    /// <summary>
    /// Setup detection distance; for each point Calculate shadows it with the area-detector pixel
    /// distance when there is one.
    /// </summary>
    private readonly double r2;
    private readonly bool isParallel;
    private readonly bool isSymmetric;
    /// <summary>
    /// True in symmetric mode, or in parallel-beam mode without a fixed ω. Overflow and saturation
    /// angles are then also reported as 2θ = 2ω, so an overflow at ω = 12° is also given as 2θ =
    /// 24°.
    /// </summary>
    private readonly bool omegaFollowsTheta;
    private readonly SynchrotronSource? synchrotron;
    private readonly BeamContext beam;
    private readonly AreaDetectorCalculator? areaCalculator;
    private readonly SourceResult source;
    private readonly AxialResult axial;
    private readonly OverflowAngles? overflow;
    private readonly double? mu;
    private readonly double? thickness;
    /// <summary>
    /// Assigned only in parallel-beam mode and stays 0 otherwise; it is read only on parallel-beam
    /// branches.
    /// </summary>
    private readonly double beamWidthMm;
    private readonly double parallelDivergenceDeg;
    private readonly double? relativeBandwidth;
    private readonly double[] monochromatorTwoThetaDeg;
    /// <summary>
    /// Smaller of the axial reduced sample length and the mean axial divergence in radians.
    /// Example: divergences of 2.5° and 2.5° give 0.0436 rad, so a reduced length of 0.05 is capped
    /// to 0.0436.
    /// </summary>
    private readonly double axialReducedLength;
    private readonly bool isCircular;
    /// <summary>
    /// For a circular specimen, the shortest illuminated chord across the disk at the beam's axial
    /// extent; for other shapes, the sample length. Overflow angles and the illumination overflow
    /// test both use it.
    /// </summary>
    private readonly double overflowLengthMm;
    /// <summary>
    /// Normal-incidence raw fractions of a circular specimen, cached only when the aperture does
    /// not vary with ω (parallel beam or fixed slit). It stays null for an automatic slit, and
    /// BuildCircularFractions then recomputes the normalization for each point.
    /// </summary>
    private readonly RawFractions? circularNormalFractions;

    public PointCalculator(DiffractometerSetup setup, BeamContext beam)
    {
        goniometer = setup.Goniometer;
        incident = setup.IncidentOptics;
        // The cast requires a flat specimen; any other sample type throws InvalidCastException
        // here.
        sample = (FlatSample)setup.Sample;
        penetrationFraction = setup.PenetrationFraction;
        r1 = goniometer.PrimaryRadiusMm;
        r2 = DetectionDistance.Of(setup);
        // A null result means there is no area detector, and the per-point area terms are skipped.
        areaCalculator = AreaDetectorCalculator.TryCreate(setup, beam);
        isParallel = goniometer.Mode == GoniometerMode.ParallelBeam;
        isSymmetric = goniometer.Mode == GoniometerMode.BraggBrentanoSymmetric;
        omegaFollowsTheta = isSymmetric || (isParallel && goniometer.FixedOmegaDeg == null);
        this.synchrotron = beam.Synchrotron;
        this.relativeBandwidth = beam.RelativeBandwidth;
        this.monochromatorTwoThetaDeg = beam.MonochromatorTwoThetaDeg;
        this.source = beam.Source;
        this.beam = beam;
        // A synchrotron beam takes its size and divergence from the beam context. Otherwise a
        // mirror supplies them, and without a mirror the collimator diameter and divergence are
        // used; the collimator divergence must then have a value, or reading .Value throws.
        if (isParallel)
        {
            beamWidthMm = synchrotron == null
                ? (incident.Mirror?.ExitWidthMm ?? incident.Collimator.DiameterMm)
                : beam.EquatorialSizeMm;
            parallelDivergenceDeg = synchrotron == null
                ? (incident.Mirror?.ResidualDivergenceDeg ?? beam.CollimatorDivergenceDeg!.Value)
                : beam.EquatorialSourceDivergenceDeg;
        }

        // A null attenuation coefficient disables penetration, the transparency shift and the
        // transparency width term.
        this.mu = BeamContext.ResolveMu(sample.MuPerMm, sample.MassAttenuationCm2PerG, sample.DensityGPerCm3);
        // An explicit thickness takes precedence; otherwise a positive holder cavity depth is
        // used. A null thickness removes the thin-sample terms.
        this.thickness = sample.ThicknessMm ?? (sample.HolderCavityDepthMm > 0 ? sample.HolderCavityDepthMm : (double?)null);
        // Built once with no area-detector length, and used for every point unless an on-detector
        // area pixel rebuilds it.
        this.axial = beam.BuildAxial(sample.AxialExtentMm, r2, null, null);
        this.axialReducedLength = Math.Min(axial.ReducedSampleLength, Radians((axial.IncidentDivergenceDeg + axial.DiffractedDivergenceDeg) / 2.0));
        this.isCircular = sample.Shape == FlatSampleShape.Circular;
        this.overflowLengthMm = isCircular
            ? CircularSampleMath.ShortestIlluminatedChordMm(sample.DiameterMm, axial.ExtentOnSampleMm)
            : sample.LengthMm;
        // Must run after axial, beamWidthMm and source are set, because CircularFractions reads
        // all three.
        if (isCircular && isParallel)
        {
            circularNormalFractions = CircularFractions(90.0, null);
        }
        else if (isCircular && incident.DivergenceSlit is FixedDivergenceSlit normalFixed)
        {
            // The fixed aperture is first limited by the anti-scatter slit, so the normalization
            // matches the aperture used at each point.
            circularNormalFractions = CircularFractions(90.0, Effective(normalFixed.ApertureDeg));
        }

        // Last, because it needs overflowLengthMm, beamWidthMm and omegaFollowsTheta.
        this.overflow = BuildOverflow();
    }

    public SourceResult Source => source;

    public AxialResult Axial => axial;

    public double? MuPerMm => mu;

    public double? ThicknessMm => thickness;

    /// <summary>
    /// Gives the ω at which the beam exceeds overflowLengthMm under three illumination models. It
    /// returns null when the beam is not parallel and the slit is not fixed.
    /// </summary>
    private OverflowAngles? BuildOverflow()
    {
        double opposite, both, linear;
        if (isParallel)
        {
            // A parallel beam has one footprint, so all three models give the same angle.
            double omega = EquatorialGeometry.OverflowParallelOmegaDeg(beamWidthMm, overflowLengthMm);
            opposite = both = linear = omega;
        }
        else if (incident.DivergenceSlit is FixedDivergenceSlit fixedSlit)
        {
            // Uses the anti-scatter-limited aperture, as the per-point illumination does.
            double theta = Effective(fixedSlit.ApertureDeg).ApertureDeg;
            opposite = EquatorialGeometry.OverflowOppositeSideOmegaDeg(r1, theta, overflowLengthMm);
            both = EquatorialGeometry.OverflowBothSidesOmegaDeg(r1, theta, overflowLengthMm);
            linear = EquatorialGeometry.OverflowLinearOmegaDeg(r1, theta, overflowLengthMm);
        }
        else
        {
            return null;
        }

        // AlwaysOverflows is set when the opposite-side angle is NaN or at least 90°, meaning that
        // no ω in range keeps the beam on the specimen.
        var result = new OverflowAngles
        {
            ConditionOn = omegaFollowsTheta ? OverflowCondition.TwoTheta : OverflowCondition.Omega,
            OppositeSideOmegaDeg = opposite,
            BothSidesOmegaDeg = both,
            LinearOmegaDeg = linear,
            OppositeSideTwoThetaDeg = omegaFollowsTheta ? 2.0 * opposite : null,
            BothSidesTwoThetaDeg = omegaFollowsTheta ? 2.0 * both : null,
            LinearTwoThetaDeg = omegaFollowsTheta ? 2.0 * linear : null,
            AlwaysOverflows = double.IsNaN(opposite) || opposite >= 90.0,
        };
        return result;
    }

    /// <summary>
    /// Order matters here. The automatic slit sets the aperture, illumination must exist before the
    /// area footprint broadening, the area pixel fixes r2 and the axial result, and focusing fixes
    /// the distance used for the angular widths.
    /// </summary>
    public DiffractometerPointResult Calculate(double twoThetaDeg, double omegaDeg)
    {
        // An automatic slit is evaluated only for a divergent beam; a parallel beam has no
        // divergence aperture.
        AutomaticSlitResult? automatic = incident.DivergenceSlit is AutomaticDivergenceSlit slit && !isParallel
            ? BuildAutomaticSlit(slit, omegaDeg)
            : null;

        // Takes the automatic effective aperture if there is one, otherwise the fixed slit
        // aperture; it is null for a parallel beam or any other slit type.
        double? divergenceAperture = isParallel
            ? null
            : (automatic?.EffectiveApertureDeg ?? (incident.DivergenceSlit as FixedDivergenceSlit)?.ApertureDeg);
        IncidentAperture? slitAperture = divergenceAperture == null
            ? (IncidentAperture?)null
            : Effective(divergenceAperture.Value);
        double? effectiveDivergenceDeg = slitAperture?.ApertureDeg;

        IlluminationResult? illumination = BuildIllumination(omegaDeg, slitAperture);
        AreaDetectorPointResult? area = areaCalculator?.Calculate(twoThetaDeg);
        // A local that shadows the field, so every later builder in this call uses the pixel
        // distance.
        double r2 = area?.Pixel.DistanceMm ?? this.r2;
        if (area != null)
        {
            // The record copy adds the reflection-dependent defocus factor and footprint
            // broadening; the footprint is null without illumination.
            area = area with
            {
                DefocusFactor = AreaReflectionMath.DefocusFactor(twoThetaDeg, omegaDeg),
                FootprintBroadeningDeg = illumination == null
                    ? null
                    : AreaReflectionMath.FootprintBroadeningDeg(illumination.OnSampleMm, twoThetaDeg, omegaDeg, r2),
            };
        }

        // Rebuilt only when the point falls on the detector, using its equivalent axial length; an
        // off-detector point keeps the setup axial result.
        AxialResult axial = area != null && area.IsOnDetector
            ? beam.BuildAxial(sample.AxialExtentMm, r2, area.EquivalentAxialLength!.Value, null)
            : this.axial;
        // With an area detector, the reduced length is the setup illuminated width divided by the
        // pixel distance, capped by the mean divergence of this point's axial result.
        double axialReducedLength = area == null
            ? this.axialReducedLength
            : Math.Min(this.axial.IlluminatedSampleWidthMm / r2, Radians((axial.IncidentDivergenceDeg + axial.DiffractedDivergenceDeg) / 2.0));

        FocusingResult? focusing = isParallel ? null : BuildFocusing(twoThetaDeg, omegaDeg, r2);
        double focusDetectorDistance = focusing?.DetectorDistanceMm ?? r2;
        // In Seemann-Bohlin mode focusing moves the detector to the focus, so the widths use that
        // distance rather than r2.
        AngularWidths widths = beam.BuildWidths(focusDetectorDistance);

        return new DiffractometerPointResult
        {
            TwoThetaDeg = twoThetaDeg,
            OmegaDeg = omegaDeg,
            ExitAngleDeg = twoThetaDeg - omegaDeg,
            Source = source,
            Illumination = illumination,
            Overflow = overflow,
            Fractions = BuildFractions(omegaDeg, slitAperture),
            AutomaticSlit = automatic,
            Focusing = focusing,
            Widths = widths,
            Penetration = BuildPenetration(twoThetaDeg, omegaDeg, illumination),
            Shifts = isSymmetric ? BuildShifts(twoThetaDeg, effectiveDivergenceDeg, r2) : null,
            Width = BuildWidthEstimate(twoThetaDeg, effectiveDivergenceDeg, focusing, widths, r2, axialReducedLength, area),
            Polarization = new PolarizationResult
            {
                Factor = synchrotron != null
                    ? PolarizationMath.Synchrotron(twoThetaDeg, synchrotron.LinearPolarizationFraction, synchrotron.DiffractionPlane)
                    : PolarizationMath.WithMonochromators(twoThetaDeg, monochromatorTwoThetaDeg),
                IsSynchrotron = synchrotron != null
            },
            Axial = axial,
            AreaDetector = area,
        };
    }

    /// <summary>
    /// Finds the aperture that keeps the configured illuminated length at this ω, capped at the
    /// slit maximum.
    /// </summary>
    private AutomaticSlitResult BuildAutomaticSlit(AutomaticDivergenceSlit slit, double omegaDeg)
    {
        double exactAperture = AutomaticSlitMath.ExactApertureDeg(slit.IlluminatedLengthMm, r1, omegaDeg);
        double effectiveAperture = Math.Min(exactAperture, slit.MaxApertureDeg);
        // The ω below which the maximum aperture can no longer hold the configured length.
        double saturationOmega = AutomaticSlitMath.SaturationOmegaDeg(slit.IlluminatedLengthMm, r1, slit.MaxApertureDeg);

        // FixedSlitFactor is reference aperture divided by effective aperture; a 1° reference with
        // a 0.5° effective aperture gives 2. IsSaturated is set when the exact aperture reaches
        // the maximum.
        var result = new AutomaticSlitResult
        {
            ExactApertureDeg = exactAperture,
            ApproximateApertureDeg = AutomaticSlitMath.ApproximateApertureDeg(slit.IlluminatedLengthMm, r1, omegaDeg),
            EffectiveApertureDeg = effectiveAperture,
            IsSaturated = exactAperture >= slit.MaxApertureDeg,
            SaturationOmegaDeg = saturationOmega,
            SaturationOmegaApproximateDeg = AutomaticSlitMath.SaturationOmegaApproximateDeg(slit.IlluminatedLengthMm, r1, slit.MaxApertureDeg),
            SaturationTwoThetaDeg = omegaFollowsTheta ? 2.0 * saturationOmega : null,
            FixedSlitFactor = slit.ReferenceFixedApertureDeg / effectiveAperture,
        };
        return result;
    }

    /// <summary>
    /// Combines the slit aperture with its distance to the axis and the anti-scatter slit into the
    /// aperture that actually reaches the specimen.
    /// </summary>
    private IncidentAperture Effective(double divergenceApertureDeg) =>
        EffectiveIncidentAperture.Resolve(divergenceApertureDeg, incident.DivergenceSlit.DistanceToAxisMm, incident.AntiScatterSlit);

    /// <summary>
    /// Reports the beam length on each side of the rotation axis, both uncapped and capped to the
    /// specimen; it returns null for a divergent beam without an aperture.
    /// </summary>
    private IlluminationResult? BuildIllumination(double omegaDeg, IncidentAperture? slitAperture)
    {
        double? apertureDeg = slitAperture?.ApertureDeg;
        double halfExtent = sample.EquatorialExtentMm / 2.0;

        double sourceSide, oppositeSide, approximate;
        if (isParallel)
        {
            // A parallel beam is split evenly about the axis, and it has no approximate formula,
            // so that value is NaN.
            sourceSide = oppositeSide = EquatorialGeometry.IlluminatedParallelMm(beamWidthMm, omegaDeg) / 2.0;
            approximate = double.NaN;
        }
        else if (apertureDeg is { } aperture)
        {
            sourceSide = EquatorialGeometry.IlluminatedSourceSideMm(r1, aperture, omegaDeg);
            oppositeSide = EquatorialGeometry.IlluminatedOppositeSideMm(r1, aperture, omegaDeg);
            approximate = EquatorialGeometry.IlluminatedApproximateMm(r1, aperture, omegaDeg);
        }
        else
        {
            return null;
        }

        // Each side is capped at half the equatorial extent. Example: a 20 mm extent with 14 mm
        // and 8 mm sides gives 10 + 8 = 18 mm on the sample, while TotalMm is 22.
        double cappedSource = Math.Min(sourceSide, halfExtent);
        double cappedOpposite = Math.Min(oppositeSide, halfExtent);
        double onSample = cappedSource + cappedOpposite;
        // The overflow test compares the uncapped sides with half the overflow length, so either
        // side spilling past the edge counts.
        double overflowLimit = overflowLengthMm / 2.0;

        var result = new IlluminationResult
        {
            SourceSideMm = sourceSide,
            OppositeSideMm = oppositeSide,
            TotalMm = sourceSide + oppositeSide,
            ApproximateMm = approximate,
            OnSampleMm = onSample,
            EffectiveApertureDeg = apertureDeg ?? double.NaN,
            DivergenceSlitApertureDeg = slitAperture?.DivergenceSlitApertureDeg ?? double.NaN,
            LimitedByAntiScatter = slitAperture?.LimitedByAntiScatter ?? false,
            BeamWidthMm = isParallel ? beamWidthMm : double.NaN,
            Overflows = sourceSide > overflowLimit || oppositeSide > overflowLimit,
            IlluminatedAreaMm2 = isCircular
                ? CircularSampleMath.IlluminatedAreaMm2(sample.DiameterMm, sourceSide, oppositeSide, axial.ExtentOnSampleMm)
                : onSample * axial.IlluminatedSampleWidthMm,
            ShortestIlluminatedChordMm = isCircular ? overflowLengthMm : null,
        };
        return result;
    }

    /// <summary>The four illuminated fractions of a circular specimen, each normalized to its own value at normal incidence
    /// (ω = 90°).</summary>
    private IlluminatedFractions? BuildCircularFractions(double omegaDeg, IncidentAperture? aperture)
    {
        // A null raw result means there is no aperture, so there is nothing to normalize.
        if (CircularFractions(omegaDeg, aperture) is not { } raw)
        {
            return null;
        }

        // Without a cache the normalization is recomputed at 90° with this point's aperture. A
        // non-null raw value here implies a non-null aperture, so that call returns a value.
        // Example: a raw exact fraction of 0.4 over a normal value of 0.8 gives 0.5.
        RawFractions normal = circularNormalFractions ?? CircularFractions(90.0, aperture)!.Value;
        return new IlluminatedFractions
        {
            Linear = raw.Linear / normal.Linear,
            Exact = raw.Exact / normal.Exact,
            Trapezoidal = raw.Trapezoidal / normal.Trapezoidal,
            Gaussian = raw.Gaussian / normal.Gaussian,
            LinearRaw = raw.Linear,
            ExactRaw = raw.Exact,
            TrapezoidalRaw = raw.Trapezoidal,
            GaussianRaw = raw.Gaussian,
            PenumbraDeg = raw.PenumbraDeg,
        };
    }

    /// <summary>
    /// Computes unnormalized circular-specimen fractions. A parallel beam fills only the linear and
    /// exact slots, and the rest are NaN.
    /// </summary>
    private RawFractions? CircularFractions(double omegaDeg, IncidentAperture? aperture)
    {
        double diameterMm = sample.DiameterMm;
        double heightMm = axial.ExtentOnSampleMm;

        if (isParallel)
        {
            double value = CircularIlluminationFraction.ParallelRaw(omegaDeg, beamWidthMm, diameterMm, heightMm);
            return new RawFractions(value, value, double.NaN, double.NaN, double.NaN);
        }

        if (aperture is not { } incident)
        {
            return null;
        }

        double theta = incident.ApertureDeg;
        // The penumbra comes from the source's equatorial size, so the trapezoidal model accounts
        // for a finite focus.
        double penumbraDeg = IlluminationFraction.PenumbraDeg(source.EquatorialSizeMm, r1, incident.DistanceToAxisMm, theta);
        return new RawFractions(
            CircularIlluminationFraction.LinearRaw(omegaDeg, r1, diameterMm, heightMm, theta),
            CircularIlluminationFraction.ExactRaw(omegaDeg, r1, diameterMm, heightMm, theta),
            CircularIlluminationFraction.TrapezoidalRaw(omegaDeg, r1, diameterMm, heightMm, theta, penumbraDeg),
            CircularIlluminationFraction.GaussianRaw(omegaDeg, r1, diameterMm, heightMm, theta),
            penumbraDeg);
    }

    /// <summary>
    /// Rectangular specimens use the sample length directly; circular specimens are handled by the
    /// chord-based builder.
    /// </summary>
    private IlluminatedFractions? BuildFractions(double omegaDeg, IncidentAperture? aperture)
    {
        if (isCircular)
        {
            return BuildCircularFractions(omegaDeg, aperture);
        }

        double length = sample.LengthMm;

        // For a parallel beam the linear and exact models coincide, and the trapezoidal and
        // Gaussian models are NaN.
        if (isParallel)
        {
            double fraction = IlluminationFraction.Parallel(omegaDeg, beamWidthMm, length);
            double raw = IlluminationFraction.ParallelRaw(omegaDeg, beamWidthMm, length);
            return new IlluminatedFractions
            {
                Linear = fraction,
                Exact = fraction,
                Trapezoidal = double.NaN,
                Gaussian = double.NaN,
                LinearRaw = raw,
                ExactRaw = raw,
                TrapezoidalRaw = double.NaN,
                GaussianRaw = double.NaN,
                PenumbraDeg = double.NaN,
            };
        }

        if (aperture is not { } incident)
        {
            return null;
        }

        double theta = incident.ApertureDeg;
        double penumbraDeg = IlluminationFraction.PenumbraDeg(source.EquatorialSizeMm, r1, incident.DistanceToAxisMm, theta);
        return new IlluminatedFractions
        {
            Linear = IlluminationFraction.Linear(omegaDeg, r1, length, theta),
            Exact = IlluminationFraction.Exact(omegaDeg, r1, length, theta),
            Trapezoidal = IlluminationFraction.Trapezoidal(omegaDeg, r1, length, theta, penumbraDeg),
            Gaussian = IlluminationFraction.Gaussian(omegaDeg, r1, length, theta),
            LinearRaw = IlluminationFraction.LinearRaw(omegaDeg, r1, length, theta),
            ExactRaw = IlluminationFraction.ExactRaw(omegaDeg, r1, length, theta),
            TrapezoidalRaw = IlluminationFraction.TrapezoidalRaw(omegaDeg, r1, length, theta, penumbraDeg),
            GaussianRaw = IlluminationFraction.GaussianRaw(omegaDeg, r1, length, theta),
            PenumbraDeg = penumbraDeg,
        };
    }

    /// <summary>
    /// In Seemann-Bohlin mode the detector sits on the focus, so the defocus is 0. Other modes
    /// measure defocus from the actual detection distance.
    /// </summary>
    private FocusingResult? BuildFocusing(double twoThetaDeg, double omegaDeg, double detectionDistanceMm)
    {
        double focusDistance = FocusingMath.DiffractedFocusDistanceMm(r1, omegaDeg, twoThetaDeg);
        bool isSeemannBohlin = goniometer.Mode == GoniometerMode.SeemannBohlin;

        return new FocusingResult
        {
            FocusingCircleRadiusMm = FocusingMath.FocusingCircleRadiusMm(r1, omegaDeg),
            DiffractedFocusDistanceMm = focusDistance,
            DetectorDistanceMm = isSeemannBohlin ? focusDistance : detectionDistanceMm,
            DefocusMm = isSeemannBohlin ? 0.0 : FocusingMath.DefocusMm(detectionDistanceMm, focusDistance),
            SampleToDetectorArcMm = FocusingMath.SampleToDetectorArcMm(r1, omegaDeg, twoThetaDeg),
            SourceToDetectorArcMm = FocusingMath.SourceToDetectorArcMm(r1, omegaDeg, twoThetaDeg),
        };
    }

    /// <summary>
    /// Returns null without an attenuation coefficient. The thin-sample fraction needs a thickness,
    /// and the effective volume needs illumination, otherwise it is NaN.
    /// </summary>
    private PenetrationResult? BuildPenetration(double twoThetaDeg, double omegaDeg, IlluminationResult? illumination)
    {
        if (mu is not { } muValue)
        {
            return null;
        }

        // The path factor is computed from ω and 2θ and feeds every depth, fraction and volume
        // below.
        double pathFactor = PenetrationMath.PathFactor(omegaDeg, twoThetaDeg);
        var result = new PenetrationResult
        {
            MuPerMm = muValue,
            PathFactor = pathFactor,
            DepthOneOverEMm = PenetrationMath.DepthOneOverEMm(muValue, pathFactor),
            Fraction = penetrationFraction,
            DepthForFractionMm = PenetrationMath.DepthForFractionMm(penetrationFraction, muValue, pathFactor),
            ThicknessMm = thickness,
            ThinSampleFraction = thickness is { } t ? PenetrationMath.SignalFraction(t, muValue, pathFactor) : null,
            EffectiveVolumeMm3 = illumination == null
                ? double.NaN
                : PenetrationMath.EffectiveVolumeMm3(illumination.IlluminatedAreaMm2, muValue, pathFactor, thickness),
        };
        return result;
    }

    /// <summary>
    /// Called only in symmetric mode. It uses the per-point r2, so an area-detector pixel distance
    /// changes the shifts.
    /// </summary>
    private PeakShifts BuildShifts(double twoThetaDeg, double? effectiveDivergenceDeg, double r2)
    {
        var displacement = new Quantity(
            PeakShiftMath.DisplacementDeg(twoThetaDeg, this.sample.HeightDisplacementMm, r2),
            "deg",
            null,
            $"{Source2004}, geometry of eq. (12a)");

        // The equation label depends on whether a finite thickness is part of the transparency
        // model.
        Quantity? transparency = mu is { } muValue
            ? new Quantity(
                PeakShiftMath.TransparencyDeg(twoThetaDeg, muValue, r2, thickness),
                "deg",
                Centroid,
                $"{Source2004}{(thickness != null ? ", eqs. (12a) and (12b)" : ", eq. (12)")}")
            : (Quantity?)null;

        Quantity? thinSample = thickness is { } thicknessValue
            ? new Quantity(
                PeakShiftMath.ThinSampleDeg(twoThetaDeg, thicknessValue, r2),
                "deg",
                $"{Centroid}, weak absorption limit",
                $"{Source2004}, eq. (12a)")
            : (Quantity?)null;

        Quantity? flat = effectiveDivergenceDeg is { } divergenceDeg
            ? new Quantity(
                PeakShiftMath.FlatSpecimenDeg(twoThetaDeg, divergenceDeg, r1, sample.EquatorialExtentMm),
                "deg",
                Centroid,
                $"{Source2004}, eqs. (7), (9) and (10)")
            : (Quantity?)null;

        // The total adds displacement, transparency and flat-specimen shifts; the thin-sample
        // shift is reported but left out of the sum.
        return new PeakShifts
        {
            Displacement = displacement,
            Transparency = transparency,
            ThinSample = thinSample,
            FlatSpecimen = flat,
            TotalDeg = displacement.Value + (transparency?.Value ?? 0.0) + (flat?.Value ?? 0.0),
        };
    }

    /// <summary>
    /// Builds each angular width contribution separately, then combines them; an absent
    /// contribution is null.
    /// </summary>
    private WidthEstimate BuildWidthEstimate(
        double twoThetaDeg,
        double? effectiveDivergenceDeg,
        FocusingResult? focusing,
        AngularWidths widths,
        double r2,
        double axialReducedLength,
        AreaDetectorPointResult? area)
    {
        double? sourceDeg = isParallel
            ? WidthEstimateMath.Box(parallelDivergenceDeg)
            : (widths.ApparentFocusDeg is { } focus ? WidthEstimateMath.Box(focus) : null);
        // The receiver term uses the first width that is present, in order: analyzer acceptance,
        // channel, then receiving slit.
        double? receiverDeg = (widths.AnalyzerAcceptanceDeg ?? widths.ChannelDeg ?? widths.ReceivingSlitDeg) is { } b ? WidthEstimateMath.Box(b) : null;
        double? flatSpecimenDeg = isSymmetric && effectiveDivergenceDeg is { } aperture
            ? WidthEstimateMath.Circle(PeakShiftMath.FlatSpecimenLimitDeg(twoThetaDeg, aperture, r1, sample.EquatorialExtentMm))
            : null;
        double? transparencyDeg = null;
        if (isSymmetric && this.mu is { } muValue)
        {
            // Saturation thickness is 2μt/sin θ. Example: μ = 5 /mm, t = 0.1 mm and 2θ = 60° give
            // 2·5·0.1/0.5 = 2.
            double? saturationThickness = thickness == null
                ? null
                : 2.0 * muValue * thickness.Value / Math.Sin(Radians(twoThetaDeg / 2.0));
            transparencyDeg = WidthEstimateMath.Transparency(
                Degrees(PeakShiftMath.TransparencyDeltaRad(twoThetaDeg, muValue, r2)),
                saturationThickness);
        }

        // Defocusing spreads the aperture by |defocus| over the detector distance. Example: 1° × 2
        // mm / 200 mm = 0.01°.
        double? defocusingDeg = focusing == null || effectiveDivergenceDeg is not { } apertureDeg
            ? null
            : WidthEstimateMath.Box(apertureDeg * Math.Abs(focusing.DefocusMm) / focusing.DetectorDistanceMm);
        double axialDeg = WidthEstimateMath.Circle(WidthEstimateMath.AxialLimitDeg(axialReducedLength, twoThetaDeg));
        double? spectralDeg = relativeBandwidth is { } bandwidth
            ? WidthEstimateMath.Spectral(bandwidth, twoThetaDeg)
            : null;
        double? pixelDeg = area == null ? null : WidthEstimateMath.Box(area.Pixel.PixelWidthDeg);
        double? parallaxDeg = area?.Pixel.ParallaxWidthDeg;
        // The footprint term applies only to a parallel beam with an area detector that reported
        // footprint broadening.
        double? beamSizeDeg = isParallel && area?.FootprintBroadeningDeg is { } footprint
            ? WidthEstimateMath.Box(footprint)
            : null;

        // TotalDeg is NaN when an area detector is present but the point misses it.
        var result = new WidthEstimate
        {
            SourceDeg = sourceDeg,
            ReceiverDeg = receiverDeg,
            FlatSpecimenDeg = flatSpecimenDeg,
            TransparencyDeg = transparencyDeg,
            DefocusingDeg = defocusingDeg,
            AxialDeg = axialDeg,
            SpectralDeg = spectralDeg,
            BeamSizeDeg = beamSizeDeg,
            PixelDeg = pixelDeg,
            SensorParallaxDeg = parallaxDeg,
            TotalDeg = area == null || area.IsOnDetector
                ? WidthEstimateMath.Quadrature([sourceDeg, receiverDeg, flatSpecimenDeg, transparencyDeg, defocusingDeg, axialDeg, spectralDeg, beamSizeDeg, pixelDeg, parallaxDeg])
                : double.NaN,
        };
        return result;
    }

    /// <summary>
    /// Unnormalized circular fractions with their penumbra, kept so that a point can be divided by
    /// its normal-incidence values.
    /// </summary>
    private readonly record struct RawFractions(double Linear, double Exact, double Trapezoidal, double Gaussian, double PenumbraDeg);
}
