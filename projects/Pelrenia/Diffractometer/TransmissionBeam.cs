namespace Pelrenia.Diffractometer;
using Math = System.Math;

// Which part of the chain defines the modelled region.
internal readonly record struct ResolvedTransmissionBeam(
    TransmissionBeamDefinition DefinedBy,
    TransmissionBeamKind Kind,
    double EquatorialWidthMm,
    double LocalDivergenceDeg,
    double VergencePerMm);

// Returns the single definition, or none.
internal static class TransmissionBeamRule
{
    // Any of these is a beam-defining part of the chain: focusing optic, synchrotron source, mirror, collimator or fixed slit.
    public static bool HasBeamDefiningOptics(DiffractometerSetup setup)
    {
        // Any one of these is enough. Resolve returns a definition other than None exactly in
        // these cases, apart from the synchrotron test, which there reads the beam context.
        return setup.IncidentOptics.Focusing != null
            || setup.Source is SynchrotronSource
            || setup.IncidentOptics.Mirror != null
            || setup.IncidentOptics.Collimator != null
            || setup.IncidentOptics.DivergenceSlit is FixedDivergenceSlit;
    }

    // The fixed slit's full folded width at the primary arm radius, before any mirror or collimator limits the beam.
    public static double FixedSlitWidthMm(FixedDivergenceSlit slit, double primaryRadiusMm)
    {
        // The slit sits DistanceToAxisMm in front of the axis, so the opening spreads only over
        // the remaining arm length. For example, a 1° slit 100 mm from the axis on a 240 mm arm
        // gives 2 × 140 × tan(0.5°) ≈ 2.44 mm.
        double aperture = BaseLibrary.Math.MathMethods.Radians(slit.ApertureDeg);
        return 2.0 * (primaryRadiusMm - slit.DistanceToAxisMm) * System.Math.Tan(aperture / 2.0);
    }

    // The distance the diffracted beam focuses at behind the sample, defaulting to the detection distance.
    public static double FocusDistanceMm(FocusingOptic focusing, DiffractometerSetup setup)
    {
        // An explicit focus distance overrides the detection distance. It also sets the vergence
        // in Resolve, so it must be nonzero there.
        return focusing.FocusDistanceMm ?? DetectionDistance.Of(setup);
    }

    // Descending precedence: focusing, synchrotron, mirror, collimator, fixed slit. Vergence is positive when the beam
    // converges and negative when it diverges.
    public static ResolvedTransmissionBeam Resolve(DiffractometerSetup setup, BeamContext beam)
    {
        // The branches below return at the first match, so their order fixes the precedence.
        // Reordering them changes which optic defines the beam.
        IncidentOptics optics = setup.IncidentOptics;
        double radius = setup.Goniometer.PrimaryRadiusMm;

        FixedDivergenceSlit? fixedSlit = optics.DivergenceSlit as FixedDivergenceSlit;
        // Infinity lets Math.Min ignore the slit when it is not fixed, so the mirror and
        // collimator widths are not clipped by it.
        double slitWidth = fixedSlit == null ? double.PositiveInfinity : FixedSlitWidthMm(fixedSlit, radius);

        if (optics.Focusing is { } focusing)
        {
            double distance = FocusDistanceMm(focusing, setup);
            // For a convergent beam, the divergence is the angle the focal spot subtends at the
            // focus distance, and the vergence is its reciprocal. A 200 mm focus gives +0.005 per
            // mm.
            return new ResolvedTransmissionBeam(
                TransmissionBeamDefinition.Focusing,
                TransmissionBeamKind.Convergent,
                focusing.BeamWidthAtSampleMm,
                DetectorGeometry.AngularWidthDeg(focusing.FocalSpotSizeMm, distance),
                1.0 / distance);
        }

        // A synchrotron beam is taken as parallel, so its vergence is zero. Its width and
        // divergence come from the beam context, not from any optic.
        if (beam.Synchrotron != null)
        {
            return new ResolvedTransmissionBeam(
                TransmissionBeamDefinition.Synchrotron,
                TransmissionBeamKind.Parallel,
                beam.EquatorialSizeMm,
                beam.EquatorialSourceDivergenceDeg,
                0.0);
        }

        ParallelBeamMirror? mirror = optics.Mirror;
        if (mirror != null)
        {
            // The mirror exit width is clipped by a collimator and by a fixed slit, whichever is
            // narrowest. A missing collimator counts as infinite.
            double width = System.Math.Min(mirror.ExitWidthMm, System.Math.Min(optics.Collimator?.DiameterMm ?? double.PositiveInfinity, slitWidth));
            return new ResolvedTransmissionBeam(
                TransmissionBeamDefinition.Mirror,
                TransmissionBeamKind.Parallel,
                width,
                mirror.ResidualDivergenceDeg,
                0.0);
        }

        Collimator? collimator = optics.Collimator;
        if (collimator != null)
        {
            // The collimator diameter is clipped only by the fixed slit, because no mirror is
            // present on this path.
            return new ResolvedTransmissionBeam(
                TransmissionBeamDefinition.Collimator,
                TransmissionBeamKind.Parallel,
                System.Math.Min(collimator.DiameterMm, slitWidth),
                beam.CollimatorDivergenceDeg.Value,
                0.0);
        }

        if (fixedSlit != null)
        {
            // The anti-scatter slit can narrow the nominal aperture, so the width uses the
            // effective aperture rather than slit.ApertureDeg.
            double effective = EffectiveIncidentAperture.Resolve(fixedSlit.ApertureDeg, fixedSlit.DistanceToAxisMm, optics.AntiScatterSlit).ApertureDeg;
            // Unlike FixedSlitWidthMm, this spreads the effective aperture over the full arm
            // radius, with no slit-distance subtraction.
            double width = 2.0 * radius * System.Math.Tan(BaseLibrary.Math.MathMethods.Radians(effective) / 2.0);

            // Local divergence here is the source size seen from the radius. The beam diverges
            // from the source, so the vergence is −1/radius: −0.00417 per mm at 240 mm.
            return new ResolvedTransmissionBeam(
                TransmissionBeamDefinition.DivergenceSlit,
                TransmissionBeamKind.Divergent,
                width,
                DetectorGeometry.AngularWidthDeg(beam.EquatorialSizeMm, radius),
                -1.0 / radius);
        }

        // With no defining optic, the width and divergence are NaN so that downstream values
        // propagate as undefined. The vergence stays 0.
        return new ResolvedTransmissionBeam(TransmissionBeamDefinition.None, TransmissionBeamKind.Undefined, double.NaN, double.NaN, 0.0);
    }
}
