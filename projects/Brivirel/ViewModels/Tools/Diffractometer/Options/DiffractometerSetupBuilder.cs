/*
 * Turns the editable diffractometer option state into a DiffractometerSetup model. Build hands
 * each section of the state to its own private builder and assembles the results. The Soller,
 * filter and monochromator builders serve both incident and diffracted optics. Each optional
 * component comes out null when its IsOn flag is off. Paired Has or By flags decide which of two
 * alternative values is copied, and the other is left null. The state is only read here.
 */
using Pelrenia.Diffractometer;

namespace Brivirel.ViewModels.Tools.Diffractometer.Options;

/// <summary>Translates the plain <see cref="DiffractometerOptionsState"/> values into model diffractometer-setup components; the explicit option on/off flags control whether optional components (tails, slits, filters, optics) are produced at all.</summary>
internal static class DiffractometerSetupBuilder
{

    /// <summary>
    /// Requires a non-null state. The penetration fraction is read from the sample options but
    /// stored at the top level of the setup. Start, end and step are copied into the scan range
    /// exactly as entered.
    /// </summary>
    public static DiffractometerSetup Build(DiffractometerOptionsState state)
    {
        ArgumentNullException.ThrowIfNull(state);

        return new DiffractometerSetup
        {
            Goniometer = BuildGoniometer(state.Goniometer),
            Source = BuildSource(state.Source),
            IncidentOptics = BuildIncidentOptics(state.IncidentOptics),
            Sample = BuildSample(state.Sample),
            DiffractedOptics = BuildDiffractedOptics(state.DiffractedOptics),
            Detector = BuildDetector(state.Detector),
            Scan = new ScanRange
            {
                StartDeg = state.Scan.StartDeg,
                EndDeg = state.Scan.EndDeg,
                StepDeg = state.Scan.StepDeg,
            },
            PenetrationFraction = state.Sample.PenetrationFraction,
        };
    }

    /// <summary>Whether the fixed-omega value applies to the given goniometer mode.</summary>
    public static bool UsesFixedOmega(GoniometerMode mode, bool hasFixedOmega) =>
        mode is GoniometerMode.Asymmetric or GoniometerMode.SeemannBohlin
        || mode is GoniometerMode.ParallelBeam or GoniometerMode.TransmissionFlatPlate && hasFixedOmega;

    private static Goniometer BuildGoniometer(GoniometerOptions options)
    {
        // If DiffractometerOptionLists.IsReflectionMode rejects the selected mode, the mode of a
        // newly constructed Goniometer is used instead. The fixed-omega decision below is then
        // made on this resolved mode, not on the raw option.
        var mode = DiffractometerOptionLists.IsReflectionMode(options.Mode) ? options.Mode : new Goniometer().Mode;
        // The secondary radius is kept only when HasSecondaryRadius is set. Fixed omega follows
        // UsesFixedOmega, where && binds tighter than ||. It is always kept for Asymmetric and
        // SeemannBohlin, kept for ParallelBeam and TransmissionFlatPlate only when HasFixedOmega
        // is set, and never kept for other modes. For example, ParallelBeam with the flag off
        // gives null.
        return new Goniometer
        {
            Mode = mode,
            PrimaryRadiusMm = options.PrimaryRadiusMm,
            SecondaryRadiusMm = options.HasSecondaryRadius ? options.SecondaryRadiusMm : null,
            FixedOmegaDeg = UsesFixedOmega(mode, options.HasFixedOmega) ? options.FixedOmegaDeg : null,
        };
    }

    private static SourceBase BuildSource(SourceOptions options)
    {
        // Any kind other than Synchrotron falls through to a tube source, so this method never
        // returns null.
        if (options.Kind == SourceKind.Synchrotron)
        {
            // Exactly one of energy or wavelength is set, chosen by SynchrotronByEnergy. The other
            // is null even if its option holds a value.
            return new SynchrotronSource
            {
                EnergyKeV = options.SynchrotronByEnergy ? options.EnergyKeV : null,
                WavelengthA = options.SynchrotronByEnergy ? null : options.WavelengthA,
                BeamHorizontalMm = options.BeamHorizontalMm,
                BeamVerticalMm = options.BeamVerticalMm,
                DivergenceHorizontalDeg = options.DivergenceHorizontalDeg,
                DivergenceVerticalDeg = options.DivergenceVerticalDeg,
                RelativeBandwidth = options.SynchrotronRelativeBandwidth,
                LinearPolarizationFraction = options.LinearPolarizationFraction,
                DiffractionPlane = options.DiffractionPlane,
            };
        }

        // Manual wavelengths, tube bandwidth and tails are each kept only when their Has flag is
        // on, and are null otherwise.
        return new TubeSource
        {
            Kind = options.TubeKind,
            Anode = options.Anode,
            Focus = options.Focus,
            FocusWidthMm = options.FocusWidthMm,
            FocusLengthMm = options.FocusLengthMm,
            TakeOffAngleDeg = options.TakeOffAngleDeg,
            ManualWavelengths = options.HasManualWavelengths ? BuildManualWavelengths(options) : null,
            RelativeBandwidth = options.HasTubeBandwidth ? options.TubeRelativeBandwidth : null,
            Tails = options.HasTails
                ? new TubeTailsInput(options.LeftTailMm, options.RightTailMm, options.TailRelativeHeight)
                : null,
        };
    }

    /// <summary>
    /// Kα1 is always passed. The Kα2 position and ratio travel together under HasKAlpha2, and the
    /// Kβ position and ratio under HasKBeta, so a line never gets a position without its ratio.
    /// </summary>
    private static Wavelengths BuildManualWavelengths(SourceOptions options) => new(
        options.KAlpha1A,
        options.HasKAlpha2 ? options.KAlpha2A : null,
        options.HasKAlpha2 ? options.KAlpha2Ratio : null,
        options.HasKBeta ? options.KBetaA : null,
        options.HasKBeta ? options.KBetaRatio : null);

    /// <summary>
    /// Slit, mirror and collimator distances are optional through HasDistance, while the mask
    /// distance is always copied when the mask is on. Focusing is always null.
    /// </summary>
    private static IncidentOptics BuildIncidentOptics(IncidentOpticsOptions options) => new()
    {
        DivergenceSlit = BuildDivergenceSlit(options.DivergenceSlit),
        AntiScatterSlit = options.AntiScatterSlit.IsOn
            ? new IncidentAntiScatterSlit
            {
                ApertureDeg = options.AntiScatterSlit.ApertureDeg,
                DistanceToAxisMm = options.AntiScatterSlit.HasDistance ? options.AntiScatterSlit.DistanceToAxisMm : null,
            }
            : null,
        Mask = options.Mask.IsOn ? new BeamMask { AxialWidthMm = options.Mask.AxialWidthMm, DistanceToAxisMm = options.Mask.DistanceToAxisMm } : null,
        Soller = BuildSoller(options.Soller),
        Filter = BuildFilter(options.Filter),
        Monochromator = BuildMonochromator(options.Monochromator),
        Mirror = options.Mirror.IsOn
            ? new ParallelBeamMirror
            {
                ExitWidthMm = options.Mirror.ExitWidthMm,
                ResidualDivergenceDeg = options.Mirror.ResidualDivergenceDeg,
                DistanceToAxisMm = options.Mirror.HasDistance ? options.Mirror.DistanceToAxisMm : null,
            }
            : null,
        Collimator = options.Collimator.IsOn
            ? new Collimator
            {
                DiameterMm = options.Collimator.DiameterMm,
                LengthMm = options.Collimator.LengthMm,
                DistanceToAxisMm = options.Collimator.HasDistance ? options.Collimator.DistanceToAxisMm : null,
            }
            : null,
        Focusing = null,
    };

    private static DivergenceSlitBase? BuildDivergenceSlit(DivergenceSlitOptions options)
    {
        if (!options.IsOn)
        {
            return null;
        }

        // Automatic is the only kind that yields an automatic slit, and every other kind produces
        // a fixed slit. The distance to axis is copied in both cases, with no HasDistance flag.
        return options.Kind == DivergenceSlitKind.Automatic
            ? new AutomaticDivergenceSlit
            {
                DistanceToAxisMm = options.DistanceToAxisMm,
                IlluminatedLengthMm = options.IlluminatedLengthMm,
                MaxApertureDeg = options.MaxApertureDeg,
                ReferenceFixedApertureDeg = options.ReferenceFixedApertureDeg,
            }
            : new FixedDivergenceSlit
            {
                DistanceToAxisMm = options.DistanceToAxisMm,
                ApertureDeg = options.ApertureDeg,
            };
    }



    private static KBetaFilter? BuildFilter(FilterOptions options)
    {
        if (!options.IsOn)
        {
            return null;
        }

        // Material, thickness and both attenuation coefficients are copied as entered. Only the
        // distance is optional, through HasDistance.
        return new KBetaFilter
        {
            Material = options.Material,
            ThicknessMm = options.ThicknessMm,
            MuKAlphaPerMm = options.MuKAlphaPerMm,
            MuKBetaPerMm = options.MuKBetaPerMm,
            DistanceToAxisMm = options.HasDistance ? options.DistanceToAxisMm : null,
        };
    }

    private static SollerSlit? BuildSoller(SollerOptions options)
    {
        if (!options.IsOn)
        {
            return null;
        }

        // ByBlades picks one of two exclusive descriptions. When it is true, SpacingMm and
        // LengthMm are copied and ApertureDeg is null. When it is false, only the aperture is
        // kept.
        return new SollerSlit
        {
            ApertureDeg = options.ByBlades ? null : options.ApertureDeg,
            SpacingMm = options.ByBlades ? options.SpacingMm : null,
            LengthMm = options.ByBlades ? options.LengthMm : null,
            DistanceToAxisMm = options.HasDistance ? options.DistanceToAxisMm : null,
        };
    }

    private static Monochromator? BuildMonochromator(MonochromatorOptions options)
    {
        if (!options.IsOn)
        {
            return null;
        }

        // ByTwoTheta keeps the two-theta angle and nulls the d-spacing. Otherwise the d-spacing is
        // kept and two-theta is null. The crystal is copied either way.
        return new Monochromator
        {
            Crystal = options.Crystal,
            DSpacingA = options.ByTwoTheta ? null : options.DSpacingA,
            TwoThetaDeg = options.ByTwoTheta ? options.TwoThetaDeg : null,
            DistanceToAxisMm = options.HasDistance ? options.DistanceToAxisMm : null,
        };
    }

    /// <summary>
    /// Shape, length, width and diameter are all copied whatever the shape. The attenuation kind
    /// picks the fields. Linear keeps only MuPerMm, MassAndDensity keeps only mass attenuation and
    /// density, and any other kind leaves all three null.
    /// </summary>
    private static FlatSample BuildSample(SampleOptions options) => new()
    {
        Shape = options.Shape,
        LengthMm = options.LengthMm,
        AxialWidthMm = options.AxialWidthMm,
        DiameterMm = options.DiameterMm,
        ThicknessMm = options.HasThickness ? options.ThicknessMm : null,
        MuPerMm = options.Attenuation == SampleAttenuationKind.Linear ? options.MuPerMm : null,
        MassAttenuationCm2PerG = options.Attenuation == SampleAttenuationKind.MassAndDensity ? options.MassAttenuationCm2PerG : null,
        DensityGPerCm3 = options.Attenuation == SampleAttenuationKind.MassAndDensity ? options.DensityGPerCm3 : null,
        HeightDisplacementMm = options.HeightDisplacementMm,
        TiltDeg = options.TiltDeg,
        HolderCavityDepthMm = options.HolderCavityDepthMm,
    };

    /// <summary>
    /// No distance here is guarded by a HasDistance flag. The anti-scatter slit distance is always
    /// copied when the slit is on, and the receiving slit and analyzer carry no distance. Soller,
    /// filter and monochromator reuse the incident-side builders.
    /// </summary>
    private static DiffractedOptics BuildDiffractedOptics(DiffractedOpticsOptions options) => new()
    {
        AntiScatterSlit = options.AntiScatterSlit.IsOn
            ? new AntiScatterSlit { WidthMm = options.AntiScatterSlit.WidthMm, DistanceToAxisMm = options.AntiScatterSlit.DistanceToAxisMm }
            : null,
        Soller = BuildSoller(options.Soller),
        Filter = BuildFilter(options.Filter),
        ReceivingSlit = options.ReceivingSlit.IsOn
            ? new ReceivingSlit { WidthMm = options.ReceivingSlit.WidthMm, AxialLengthMm = options.ReceivingSlit.AxialLengthMm }
            : null,
        Monochromator = BuildMonochromator(options.Monochromator),
        Analyzer = options.Analyzer.IsOn
            ? new AnalyzerCrystal { Crystal = options.Analyzer.Crystal, AcceptanceDeg = options.Analyzer.AcceptanceDeg }
            : null,
    };

    private static DetectorBase BuildDetector(DetectorOptions options)
    {
        // Linear is the only kind that carries settings. ByChannelPitch keeps either the pitch or
        // the channel count, never both. The used window is kept only when HasUsedWindow is set.
        if (options.Kind == DetectorKind.Linear)
        {
            return new LinearDetector
            {
                ActiveLengthMm = options.ActiveLengthMm,
                ChannelCount = options.ByChannelPitch ? null : options.ChannelCount,
                ChannelPitchMm = options.ByChannelPitch ? options.ChannelPitchMm : null,
                IsCurved = options.IsCurved,
                SensorThicknessMm = options.SensorThicknessMm,
                SensorMuPerMm = options.SensorMuPerMm,
                UsedWindowMm = options.HasUsedWindow ? options.UsedWindowMm : null,
                MaskedInnerAngleDeg = options.MaskedInnerAngleDeg,
                AxialHeightMm = options.AxialHeightMm,
                ScanMode = options.ScanMode,
            };
        }

        // Every other kind becomes a PointDetector, with no values copied from the options.
        return new PointDetector();
    }
}
