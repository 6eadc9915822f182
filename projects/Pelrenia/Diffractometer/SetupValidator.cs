/*
 * Checks a diffractometer setup section by section and collects every problem as a ValidationIssue
 * (field path, message, severity) in one list that all the checks append to, so the caller sees
 * all problems at once. Validate is the main entry: it reads the primary radius and the detection
 * distance once, runs the goniometer, scan, source, incident optics, sample, diffracted optics and
 * detector checks in turn, then adds cross-checks for area detectors, transmission modes and
 * whole-setup rules. Small numeric helpers (Positive, NotNegative, Between, Finite and their
 * Optional forms) hold the range rules, and NaN and infinities always fail them.
 * ValidateAreaDetector and the two ValidatePoint overloads are separate entry points that need no
 * full setup.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Pelrenia.Diffractometer;

/// <summary>
/// Checks a setup before running it.
/// Every problem is a <see cref="ValidationIssue"/> with the field that caused
/// it, so the user can fix it before the scan.
/// </summary>
internal static partial class SetupValidator
{
    /// <summary>Checks an area detector by itself, with no goniometer.</summary>
    public static List<ValidationIssue> ValidateAreaDetector(FlatAreaDetector detector)
    {
        // A null detector is the only input that throws; every bad value inside it is reported as
        // an issue instead.
        ArgumentNullException.ThrowIfNull(detector);
        var issues = new List<ValidationIssue>();
        // Runs the same flat-detector checks that Validate uses, on a fresh list, so the
        // plane-crossing warning in FlatArea depends only on this detector's own errors.
        FlatArea(issues, detector);
        return issues;
    }

    /// <summary>
    /// The issue count taken first lets the final plane-crossing test run only when none of the
    /// checks below found an error. When Validate has already added issues from other sections,
    /// those earlier issues do not count against it.
    /// </summary>
    private static void FlatArea(List<ValidationIssue> issues, FlatAreaDetector flat)
    {
        var before = issues.Count;

        Positive(issues, "Detector.DistanceMm", "Detector distance", flat.DistanceMm);
        Positive(issues, "Detector.ActiveWidthMm", "Detector active width", flat.ActiveWidthMm);
        Positive(issues, "Detector.ActiveHeightMm", "Detector active height", flat.ActiveHeightMm);
        Positive(issues, "Detector.PixelWidthMm", "Pixel width", flat.PixelWidthMm);
        Positive(issues, "Detector.PixelHeightMm", "Pixel height", flat.PixelHeightMm);

        // The active-width guard skips the comparison when the width itself is zero, negative or
        // NaN, which Positive has already reported. A NaN pixel width also skips it, because every
        // NaN comparison is false.
        if (flat.ActiveWidthMm > 0 && flat.PixelWidthMm > flat.ActiveWidthMm)
        {
            issues.Add(Error("Detector.PixelWidthMm",
                "Pixel size must not exceed the active area."));
        }

        if (flat.ActiveHeightMm > 0 && flat.PixelHeightMm > flat.ActiveHeightMm)
        {
            issues.Add(Error("Detector.PixelHeightMm",
                "Pixel size must not exceed the active area."));
        }

        // PONI coordinates are optional and may take any sign; when given, they only have to be
        // finite.
        if (flat.Poni1Mm is { } poni1)
        {
            Finite(issues, "Detector.Poni1Mm", "PONI coordinate along axis 1", poni1);
        }

        if (flat.Poni2Mm is { } poni2)
        {
            Finite(issues, "Detector.Poni2Mm", "PONI coordinate along axis 2", poni2);
        }

        // rot1 and rot2 use an open interval, so exactly -90 or 90 is rejected; rot3 just below
        // allows both -180 and 180.
        Between(issues, "Detector.Rot1Deg", "Detector rot1", flat.Rot1Deg,
            -90, 90, "deg", minInclusive: false, maxInclusive: false);
        Between(issues, "Detector.Rot2Deg", "Detector rot2", flat.Rot2Deg,
            -90, 90, "deg", minInclusive: false, maxInclusive: false);
        Between(issues, "Detector.Rot3Deg", "Detector rot3", flat.Rot3Deg,
            -180, 180, "deg", minInclusive: true, maxInclusive: true);

        // The arm angle is open at both ends: 180 fails, 179.9 passes.
        Between(issues, "Detector.ArmTwoThetaDeg", "Detector arm angle", flat.ArmTwoThetaDeg,
            -180, 180, "deg", minInclusive: false, maxInclusive: false);

        NotNegative(issues, "Detector.SensorThicknessMm", "Sensor thickness",
            flat.SensorThicknessMm);
        NotNegative(issues, "Detector.SensorMuPerMm", "Sensor attenuation coefficient",
            flat.SensorMuPerMm);

        // Each axis pairs its module size with its gap count, so a gap on the columns needs a
        // column module size and a gap on the rows needs a row module size.
        Modules(issues, "Detector.ModuleColumns", "Module columns", flat.ModuleColumns,
            "Detector.GapColumns", "Gap columns", flat.GapColumns);
        Modules(issues, "Detector.ModuleRows", "Module rows", flat.ModuleRows,
            "Detector.GapRows", "Gap rows", flat.GapRows);

        // This runs last and only when no check above added an issue, so FlatDetectorFrame is
        // built only from values that passed every range rule. A detector that misses the
        // diffraction plane is still a valid setup, which is why this is a Warning and not an
        // Error.
        if (issues.Count == before
            && !new FlatDetectorFrame(flat).TryEquatorialRange(
                flat.ArmPlane, out _, out _))
        {
            issues.Add(new ValidationIssue("Detector",
                "The detector does not cross the diffraction plane: the quantities by 2theta are not calculated.",
                ValidationSeverity.Warning));
        }
    }

    /// <summary>
    /// The curved detector has no plane-crossing test, unlike the flat one; its arc is checked
    /// through the angular range instead.
    /// </summary>
    private static void CurvedArea(List<ValidationIssue> issues, CurvedAreaDetector curved)
    {
        Positive(issues, "Detector.RadiusMm", "Detector radius", curved.RadiusMm);
        Positive(issues, "Detector.HeightMm", "Detector height", curved.HeightMm);
        Positive(issues, "Detector.PixelArcMm", "Pixel arc length", curved.PixelArcMm);
        Positive(issues, "Detector.PixelHeightMm", "Pixel height", curved.PixelHeightMm);

        Between(issues, "Detector.AngularStartDeg", "Detector angular start",
            curved.AngularStartDeg, -180, 180, "deg",
            minInclusive: true, maxInclusive: true);
        Between(issues, "Detector.AngularEndDeg", "Detector angular end",
            curved.AngularEndDeg, -180, 180, "deg",
            minInclusive: true, maxInclusive: true);

        // A NaN start or end makes arcOrdered false. The NaN guard below stops a second,
        // misleading ordering error on top of the range error Between has already added. Example:
        // start 30, end 10 gives an error; start 20, end 20 also gives one, because the end must
        // be strictly greater.
        var arcOrdered = curved.AngularEndDeg > curved.AngularStartDeg;
        if (!arcOrdered
            && !double.IsNaN(curved.AngularStartDeg)
            && !double.IsNaN(curved.AngularEndDeg))
        {
            issues.Add(Error("Detector.AngularEndDeg",
                "Detector angular end must be greater than the angular start."));
        }

        // The arc-length comparison runs only when the arc is ordered and the radius is positive,
        // so ArcLengthMm is compared only for geometry that passed those checks.
        if (arcOrdered && curved.RadiusMm > 0 && curved.PixelArcMm > curved.ArcLengthMm)
        {
            issues.Add(Error("Detector.PixelArcMm",
                "Pixel size must not exceed the active area."));
        }

        if (curved.HeightMm > 0 && curved.PixelHeightMm > curved.HeightMm)
        {
            issues.Add(Error("Detector.PixelHeightMm",
                "Pixel size must not exceed the active area."));
        }

        NotNegative(issues, "Detector.SensorThicknessMm", "Sensor thickness",
            curved.SensorThicknessMm);
        NotNegative(issues, "Detector.SensorMuPerMm", "Sensor attenuation coefficient",
            curved.SensorMuPerMm);
    }

    /// <summary>
    /// module is nullable, while gap is always present. A negative gap returns at once, so the
    /// missing-module message is never added on top of it. Example: gap 2 with module null or 0
    /// gives the missing-module error; module -1 with gap 2 gives only the negative-module error,
    /// since -1 is neither null nor 0.
    /// </summary>
    private static void Modules(
        List<ValidationIssue> issues,
        string moduleField, string moduleLabel, int? module,
        string gapField, string gapLabel, int gap)
    {
        if (module is { } moduleValue && moduleValue < 0)
        {
            issues.Add(Error(moduleField, moduleLabel + " must not be negative."));
        }

        if (gap < 0)
        {
            issues.Add(Error(gapField, gapLabel + " must not be negative."));
            return;
        }

        if (gap > 0 && (module is null || module.GetValueOrDefault() == 0))
        {
            issues.Add(Error(moduleField, "Give the module size when a gap is given."));
        }
    }

    /// <summary>
    /// Validate calls this only when DetectionDistance.IsArea holds for the detector, so the
    /// detector here is a flat or a curved area detector; curved stays null for a flat one.
    /// </summary>
    private static void AreaDetectorCombination(
        List<ValidationIssue> issues, DiffractometerSetup setup)
    {
        var curved = setup.Detector as CurvedAreaDetector;

        // An area detector in Seemann-Bohlin mode is an Error, not a Warning.
        if (setup.Goniometer.Mode == GoniometerMode.SeemannBohlin)
        {
            issues.Add(Error("Detector",
                "Seemann-Bohlin mode needs a point or 1D detector."));
        }

        // An analyzer with an area detector is only a Warning; the setup stays runnable.
        if (setup.DiffractedOptics.Analyzer is not null)
        {
            issues.Add(new ValidationIssue("DiffractedOptics.Analyzer",
                "The analyzer crystal is ignored with an area detector.",
                ValidationSeverity.Warning));
        }

        // The secondary radius is compared exactly with the detection distance that
        // DetectionDistance.Of gives, so an equal value raises nothing. The wording names the flat
        // detector's distance or the curved detector's radius, depending on which one replaces it.
        if (setup.Goniometer.SecondaryRadiusMm is { } secondary
            && secondary != DetectionDistance.Of(setup))
        {
            issues.Add(new ValidationIssue("Goniometer.SecondaryRadiusMm",
                curved is null
                    ? "The secondary radius is ignored with an area detector: the detector distance is used."
                    : "The secondary radius is ignored with an area detector: the detector radius is used.",
                ValidationSeverity.Warning));
        }

        // The plane-matching rules below apply to synchrotron sources only; a tube setup stops
        // here.
        if (setup.Source is not SynchrotronSource synchrotron)
        {
            return;
        }

        // Each area detector type is checked against its own plane property (ArmPlane or
        // ArcPlane), and each must equal the synchrotron's diffraction plane.
        if (setup.Detector is FlatAreaDetector flat
            && flat.ArmPlane != synchrotron.DiffractionPlane)
        {
            issues.Add(Error("Detector.ArmPlane",
                "The detector arm plane must be the diffraction plane of the synchrotron source."));
        }

        if (curved is not null && curved.ArcPlane != synchrotron.DiffractionPlane)
        {
            issues.Add(Error("Detector.ArcPlane",
                "The detector arc plane must be the diffraction plane of the synchrotron source."));
        }
    }

    /// <summary>
    /// table is used only by the source checks and by SourceWavelengthA. The order below matters:
    /// each section appends its issues to the same list, and the cross-checks after the detector
    /// check run whatever the earlier sections found.
    /// </summary>
    public static List<ValidationIssue> Validate(DiffractometerSetup setup, IWavelengthTable table)
    {
        ArgumentNullException.ThrowIfNull(setup);

        var issues = new List<ValidationIssue>();
        // Both radii are read once and handed down: the primary radius bounds the incident-optics
        // distances, and the detection distance bounds the diffracted-optics distances and the
        // linear detector's masked angle.
        var primaryRadiusMm = setup.Goniometer.PrimaryRadiusMm;
        var secondaryRadiusMm = DetectionDistance.Of(setup);

        Goniometer(issues, setup.Goniometer);
        Scan(issues, setup.Scan, setup.Goniometer);
        Source(issues, setup.Source, setup.Goniometer.Mode, table);
        // The source wavelength is worked out separately from the source checks. When it is null
        // (no usable value, or energy and wavelength both given), the monochromator d-spacing
        // bound is simply skipped.
        var wavelengthA = SourceWavelengthA(setup.Source, table);
        Incident(issues, setup.IncidentOptics, setup, primaryRadiusMm, wavelengthA);
        Sample(issues, setup.Sample, setup.Goniometer.Mode);
        Diffracted(issues, setup.DiffractedOptics, secondaryRadiusMm, wavelengthA);
        Detector(issues, setup.Detector, secondaryRadiusMm);

        // Area-detector combinations are checked after the detector itself, so their warnings add
        // to any detector errors and do not replace them.
        if (DetectionDistance.IsArea(setup.Detector))
        {
            AreaDetectorCombination(issues, setup);
        }

        if (IsTransmissionMode(setup.Goniometer.Mode))
        {
            Transmission(issues, setup);
        }

        // The fraction is open at both ends, so 0 and 1 are both rejected, and the empty unit
        // string keeps any unit out of the message.
        Between(issues, "PenetrationFraction", "Penetration fraction",
            setup.PenetrationFraction, 0, 1, "",
            minInclusive: false, maxInclusive: false);

        // A point detector with neither a receiving slit nor an analyzer is allowed; the
        // Information says which derived quantities will be missing.
        if (setup.Detector is PointDetector
            && setup.DiffractedOptics.ReceivingSlit is null
            && setup.DiffractedOptics.Analyzer is null)
        {
            issues.Add(new ValidationIssue("DiffractedOptics.ReceivingSlit",
                "No receiving slit: the receiver width and the reduced receiver length are not calculated.",
                ValidationSeverity.Information));
        }

        // Area detectors get their own radius warning in AreaDetectorCombination, so they are left
        // out here. Both radii must be positive so that an invalid radius does not also raise this
        // warning. Example: 240 and 200 mm give the warning; 240 and 240 do not.
        if (!DetectionDistance.IsArea(setup.Detector)
            && primaryRadiusMm > 0 && secondaryRadiusMm > 0 && primaryRadiusMm != secondaryRadiusMm)
        {
            issues.Add(new ValidationIssue("Goniometer.SecondaryRadiusMm",
                "Primary and secondary radii differ: the reduced axial lengths use the secondary radius.",
                ValidationSeverity.Warning));
        }

        return issues;
    }

    /// <summary>
    /// Checks one explicit point in reflection: omega must be smaller than 2theta.
    /// </summary>
    public static List<ValidationIssue> ValidatePoint(double twoThetaDeg, double omegaDeg)
    {
        // 2theta is open on (0, 180) and omega is half-open on (0, 90], so omega may be exactly 90
        // but not 0.
        var issues = new List<ValidationIssue>();
        Between(issues, "TwoThetaDeg", "2theta", twoThetaDeg,
            0, 180, "deg",
            minInclusive: false, maxInclusive: false);
        Between(issues, "OmegaDeg", "Omega", omegaDeg, 0, 90, "deg",
            minInclusive: false, maxInclusive: true);

        // Example: 2theta 30 with omega 15 passes; omega 30 fails, since equal values are
        // rejected. A NaN here skips this test, but Between above has already reported it.
        if (omegaDeg >= twoThetaDeg)
        {
            issues.Add(Error("OmegaDeg",
                "Omega must be smaller than 2theta in reflection."));
        }

        return issues;
    }

    /// <summary>
    /// Transmission modes return early, so the reflection rules below never apply to them. Only the
    /// flat-plate mode checks a fixed omega; in capillary mode a fixed omega is not checked at all.
    /// </summary>
    private static void Goniometer(List<ValidationIssue> issues, Goniometer g)
    {
        Positive(issues, "Goniometer.PrimaryRadiusMm", "Primary radius",
            g.PrimaryRadiusMm);

        if (g.SecondaryRadiusMm is { } secondary)
        {
            Positive(issues, "Goniometer.SecondaryRadiusMm", "Secondary radius",
                secondary);
        }

        if (IsTransmissionMode(g.Mode))
        {
            if ((g.Mode == GoniometerMode.TransmissionFlatPlate) && g.FixedOmegaDeg is { } tOmega)
            {
                // In transmission through a plate omega spans (0, 180), not the
                // reflection interval.
                Between(issues, "Goniometer.FixedOmegaDeg", "Fixed omega",
                    tOmega, 0, 180, "deg", minInclusive: false, maxInclusive: false);
            }

            return;
        }

        // Modes that are neither transmission nor reflection get a single error and no further
        // goniometer checks.
        if (!IsReflectionMode(g.Mode))
        {
            issues.Add(Error("Goniometer.Mode",
                $"Mode {g.Mode} is not supported yet."));
            return;
        }

        // A given fixed omega must lie in (0, 90]. Asymmetric and ParallelBeam require one;
        // Bragg-Brentano symmetric and Seemann-Bohlin accept its absence.
        if (g.FixedOmegaDeg is { } omega)
        {
            Between(issues, "Goniometer.FixedOmegaDeg", "Fixed omega",
                omega, 0, 90, "deg", minInclusive: false, maxInclusive: true);
        }
        else if (g.Mode is GoniometerMode.Asymmetric or GoniometerMode.ParallelBeam)
        {
            issues.Add(Error("Goniometer.FixedOmegaDeg",
                $"Fixed omega is required in the {g.Mode} mode."));
        }
    }

    /// <summary>
    /// The four modes listed count as reflection; together with IsTransmissionMode this sorts out
    /// every mode the validator supports.
    /// </summary>
    internal static bool IsReflectionMode(GoniometerMode mode) =>
        mode is GoniometerMode.Asymmetric or GoniometerMode.ParallelBeam
            or GoniometerMode.SeemannBohlin or GoniometerMode.BraggBrentanoSymmetric;

    /// <summary>
    /// The runtime source type chooses the branch; any SourceBase type other than a tube or a
    /// synchrotron becomes an unsupported-source error.
    /// </summary>
    private static void Source(
        List<ValidationIssue> issues, SourceBase source, GoniometerMode mode, IWavelengthTable table)
    {
        switch (source)
        {
            case TubeSource tube:
                Positive(issues, "Source.FocusWidthMm", "Focus width", tube.FocusWidthMm);
                Positive(issues, "Source.FocusLengthMm", "Focus length", tube.FocusLengthMm);
                Between(issues, "Source.TakeOffAngleDeg", "Take-off angle",
                    tube.TakeOffAngleDeg, 0, 90, "deg",
                    minInclusive: false, maxInclusive: true);

                // Manual wavelengths take precedence over the anode table. K-alpha1 is required
                // and must be positive; the K-alpha2 and K-beta lines and their ratios are
                // optional, and the ratios may be zero.
                if (tube.ManualWavelengths is { } manual)
                {
                    Positive(issues, "Source.ManualWavelengths.KAlpha1A", "K-alpha1 wavelength", manual.KAlpha1A);
                    OptionalPositive(issues, "Source.ManualWavelengths.KAlpha2A", "K-alpha2 wavelength", manual.KAlpha2A);
                    OptionalPositive(issues, "Source.ManualWavelengths.KBetaA", "K-beta wavelength", manual.KBetaA);
                    OptionalNotNegative(issues, "Source.ManualWavelengths.KAlpha2Ratio", "K-alpha2 ratio", manual.KAlpha2Ratio);
                    OptionalNotNegative(issues, "Source.ManualWavelengths.KBetaRatio", "K-beta ratio", manual.KBetaRatio);
                }
                else if (!Enum.IsDefined(tube.Anode) || table.Find(tube.Anode) is null)
                {
                    // An undefined enum value is rejected before the table is asked, so table.Find
                    // only ever sees defined anodes; a defined anode with no table entry is
                    // rejected the same way.
                    issues.Add(Error("Source.Anode",
                        $"No wavelength entry for anode {tube.Anode}. Enter the wavelengths manually."));
                }

                OptionalNotNegative(issues, "Source.RelativeBandwidth", "Relative bandwidth", tube.RelativeBandwidth);

                // Tube tails are optional as a group; once given, all three values must be finite
                // and not negative, and zero is allowed.
                if (tube.Tails is { } tubeTails)
                {
                    NotNegative(issues, "Source.Tails.LeftTailMm", "Left tube tail", tubeTails.LeftTailMm);
                    NotNegative(issues, "Source.Tails.RightTailMm", "Right tube tail", tubeTails.RightTailMm);
                    NotNegative(issues, "Source.Tails.RelativeHeight", "Tube tail height", tubeTails.RelativeHeight);
                }

                break;

            case SynchrotronSource synchrotron:
                // Exactly one of energy and wavelength must be given; both messages point at the
                // EnergyKeV field.
                if (synchrotron.EnergyKeV is not null && synchrotron.WavelengthA is not null)
                {
                    issues.Add(Error("Source.EnergyKeV",
                        "Give either the energy or the wavelength, not both."));
                }
                else if (synchrotron.EnergyKeV is null && synchrotron.WavelengthA is null)
                {
                    issues.Add(Error("Source.EnergyKeV", "Energy or wavelength is required."));
                }

                // Each given value is still checked for sign even when both are given, so a setup
                // with both present and one of them negative gets two errors.
                OptionalPositive(issues, "Source.EnergyKeV", "Energy", synchrotron.EnergyKeV);
                OptionalPositive(issues, "Source.WavelengthA", "Wavelength", synchrotron.WavelengthA);
                Positive(issues, "Source.BeamHorizontalMm", "Horizontal beam size",
                    synchrotron.BeamHorizontalMm);
                Positive(issues, "Source.BeamVerticalMm", "Vertical beam size",
                    synchrotron.BeamVerticalMm);
                NotNegative(issues, "Source.DivergenceHorizontalDeg", "Horizontal divergence",
                    synchrotron.DivergenceHorizontalDeg);
                NotNegative(issues, "Source.DivergenceVerticalDeg", "Vertical divergence",
                    synchrotron.DivergenceVerticalDeg);
                NotNegative(issues, "Source.RelativeBandwidth", "Relative bandwidth",
                    synchrotron.RelativeBandwidth);
                // The polarization fraction is closed at both ends: 0 and 1 are both valid.
                Between(issues, "Source.LinearPolarizationFraction",
                    "Linear polarization fraction", synchrotron.LinearPolarizationFraction,
                    0, 1, "", minInclusive: true, maxInclusive: true);

                // Among the reflection modes only the parallel beam mode takes
                // a synchrotron source.
                if (IsReflectionMode(mode) && mode != GoniometerMode.ParallelBeam)
                {
                    // Transmission modes accept a synchrotron here, and unsupported modes add
                    // nothing because the goniometer check has already reported them.
                    issues.Add(Error("Goniometer.Mode", "A synchrotron source requires the parallel beam mode."));
                }

                break;

            default:
                issues.Add(Error("Source", "Source type is not supported yet."));
                break;
        }
    }

    /// <summary>
    /// The wavelength a monochromator d-spacing must beat to be able to reflect
    /// the beam at all. With a tube it is the manual K-alpha1 or the table value
    /// of the anode; with a synchrotron it is the wavelength or the one derived
    /// from the energy, when just one of the two is given.
    /// </summary>
    private static double? SourceWavelengthA(SourceBase source, IWavelengthTable table)
    {
        // The arms are tried in order: manual K-alpha1 first, then the table for a defined anode
        // (null when the table has no entry). A synchrotron yields a value only when exactly one
        // of wavelength and energy is set, and energy is converted only when it is positive.
        double? wavelengthA = source switch
        {
            TubeSource tube when tube.ManualWavelengths is { } manual => manual.KAlpha1A,
            TubeSource tube when Enum.IsDefined(tube.Anode)
                => table.Find(tube.Anode)?.KAlpha1A,
            SynchrotronSource { WavelengthA: { } wavelength, EnergyKeV: null }
                => wavelength,
            SynchrotronSource { WavelengthA: null, EnergyKeV: { } energyKeV } when energyKeV > 0
                => UnitConversions.EnergyKeVToWavelengthA(energyKeV),
            _ => null
        };

        // The pattern keeps only finite positive values: NaN fails "> 0", and +Infinity is
        // excluded explicitly. Example: a manual K-alpha1 of -1 gives null, so the d-spacing bound
        // is skipped and only the Positive error from the source check remains.
        return wavelengthA is > 0 and var value and not double.PositiveInfinity
            ? value
            : null;
    }

    /// <summary>
    /// r1 is the goniometer's primary radius and bounds every incident-optics distance to the open
    /// interval (0, r1) whenever it is positive.
    /// </summary>
    private static void Incident(
        List<ValidationIssue> issues, IncidentOptics optics, DiffractometerSetup setup, double r1, double? wavelengthA)
    {
        switch (optics.DivergenceSlit)
        {
            // A fixed slit aperture is open on (0, 90): 90 degrees fails.
            case FixedDivergenceSlit fixedSlit:
                Between(issues, "IncidentOptics.DivergenceSlit.ApertureDeg", "Divergence slit aperture",
                    fixedSlit.ApertureDeg, 0, 90, "deg",
                    minInclusive: false, maxInclusive: false);
                break;

            // The automatic slit needs a positive illuminated length, a maximum aperture in (0,
            // 90) and a positive reference fixed aperture.
            case AutomaticDivergenceSlit automatic:
                Positive(issues, "IncidentOptics.DivergenceSlit.IlluminatedLengthMm", "Illuminated length",
                    automatic.IlluminatedLengthMm);
                Between(issues, "IncidentOptics.DivergenceSlit.MaxApertureDeg", "Maximum slit aperture",
                    automatic.MaxApertureDeg, 0, 90, "deg",
                    minInclusive: false, maxInclusive: false);
                Positive(issues, "IncidentOptics.DivergenceSlit.ReferenceFixedApertureDeg", "Reference fixed aperture",
                    automatic.ReferenceFixedApertureDeg);
                break;

            // This guarded case must come before the plain null case: a missing slit is worth an
            // Information only in reflection modes other than parallel beam. In transmission the
            // Transmission check decides instead.
            case null when setup.Goniometer.Mode != GoniometerMode.ParallelBeam
                           && IsReflectionMode(setup.Goniometer.Mode):
                issues.Add(new ValidationIssue("IncidentOptics.DivergenceSlit",
                    "No divergence slit: the equatorial illumination is not calculated.",
                    ValidationSeverity.Information));
                break;

            case null:
                break;

            // Any other slit subclass is reported as unsupported.
            default:
                issues.Add(Error("IncidentOptics.DivergenceSlit",
                    "Divergence slit type is not supported yet."));
                break;
        }

        // The slit distance is checked only when r1 is positive, because an invalid radius is
        // already reported. Example: with r1 = 240 mm, a distance of 100 passes and 240 fails.
        if (optics.DivergenceSlit is { } divergenceSlit && r1 > 0)
        {
            Between(issues, "IncidentOptics.DivergenceSlit.DistanceToAxisMm", "Divergence slit distance",
                divergenceSlit.DistanceToAxisMm, 0, r1, "mm",
                minInclusive: false, maxInclusive: false);
        }

        // The anti-scatter distance is optional and checked against r1 only when both are usable.
        if (optics.AntiScatterSlit is { } incidentAntiScatter)
        {
            Between(issues, "IncidentOptics.AntiScatterSlit.ApertureDeg", "Anti-scatter slit aperture",
                incidentAntiScatter.ApertureDeg, 0, 90, "deg",
                minInclusive: false, maxInclusive: false);
            OptionalDistance(issues, "IncidentOptics.AntiScatterSlit.DistanceToAxisMm", "Anti-scatter slit distance",
                incidentAntiScatter.DistanceToAxisMm, r1);
        }

        // The mask distance is required, and like the slit it is bounded by r1 only when r1 is
        // positive.
        if (optics.Mask is { } mask)
        {
            Positive(issues, "IncidentOptics.Mask.AxialWidthMm", "Beam mask width", mask.AxialWidthMm);

            if (r1 > 0)
            {
                Between(issues, "IncidentOptics.Mask.DistanceToAxisMm", "Beam mask distance",
                    mask.DistanceToAxisMm, 0, r1, "mm", minInclusive: false, maxInclusive: false);
            }
        }

        // The primary Soller slit uses the same rules as the secondary one, bounded here by r1.
        Soller(issues, optics.Soller, "IncidentOptics.Soller", "Primary Soller", r1);

        // Filter thickness and both attenuation values may be zero but not negative; the distance
        // is optional.
        if (optics.Filter is { } incidentFilter)
        {
            NotNegative(issues, "IncidentOptics.Filter.ThicknessMm", "Filter thickness", incidentFilter.ThicknessMm);
            NotNegative(issues, "IncidentOptics.Filter.MuKAlphaPerMm", "Filter attenuation for K-alpha",
                incidentFilter.MuKAlphaPerMm);
            NotNegative(issues, "IncidentOptics.Filter.MuKBetaPerMm", "Filter attenuation for K-beta",
                incidentFilter.MuKBetaPerMm);
            OptionalDistance(issues, "IncidentOptics.Filter.DistanceToAxisMm", "Filter distance",
                incidentFilter.DistanceToAxisMm, r1);
        }

        // The wavelength passed here sets the lowest d-spacing that can still reflect.
        Monochromator(issues, optics.Monochromator, "IncidentOptics.Monochromator", "Primary monochromator", wavelengthA);

        if (optics.Mirror is { } mirror)
        {
            Positive(issues, "IncidentOptics.Mirror.ExitWidthMm", "Mirror exit width", mirror.ExitWidthMm);
            NotNegative(issues, "IncidentOptics.Mirror.ResidualDivergenceDeg", "Mirror residual divergence",
                mirror.ResidualDivergenceDeg);
            OptionalDistance(issues, "IncidentOptics.Mirror.DistanceToAxisMm", "Mirror distance",
                mirror.DistanceToAxisMm, r1);
        }

        if (optics.Collimator is { } collimator)
        {
            Positive(issues, "IncidentOptics.Collimator.DiameterMm", "Collimator diameter", collimator.DiameterMm);
            Positive(issues, "IncidentOptics.Collimator.LengthMm", "Collimator length", collimator.LengthMm);
            OptionalDistance(issues, "IncidentOptics.Collimator.DistanceToAxisMm", "Collimator distance",
                collimator.DistanceToAxisMm, r1);
        }

        // The focusing optic's values are still range-checked in reflection, but its presence
        // there is an error in itself; unsupported modes add nothing here.
        if (optics.Focusing is { } focusing)
        {
            Positive(issues, "IncidentOptics.Focusing.BeamWidthAtSampleMm", "Focusing beam width at the sample",
                focusing.BeamWidthAtSampleMm);
            Positive(issues, "IncidentOptics.Focusing.FocalSpotSizeMm", "Focal spot size",
                focusing.FocalSpotSizeMm);
            OptionalPositive(issues, "IncidentOptics.Focusing.FocusDistanceMm", "Focus distance",
                focusing.FocusDistanceMm);

            if (IsReflectionMode(setup.Goniometer.Mode))
            {
                issues.Add(Error("IncidentOptics.Focusing",
                    "Focusing on the detector is only valid in transmission."));
            }
        }

        // Parallel beam with a tube needs a mirror or a collimator to make the beam parallel; with
        // a synchrotron no such optic is required.
        if (setup.Goniometer.Mode == GoniometerMode.ParallelBeam
            && setup.Source is TubeSource
            && optics.Mirror is null
            && optics.Collimator is null)
        {
            issues.Add(Error("IncidentOptics.Mirror",
                "Parallel beam mode needs a mirror, a collimator or a synchrotron source."));
        }
    }

    /// <summary>
    /// A single check shared by the primary and the secondary monochromator:
    /// each one takes either the 2theta angle or the d-spacing.
    /// </summary>
    private static void Monochromator(
        List<ValidationIssue> issues, Monochromator? mono, string field, string label, double? wavelengthA)
    {
        // A missing monochromator is allowed and checked no further.
        if (mono is null)
        {
            return;
        }

        // The monochromator distance only has to be positive; unlike the other optics it is not
        // bounded by a radius.
        OptionalPositive(issues, field + ".DistanceToAxisMm", label + " distance",
            mono.DistanceToAxisMm);

        // A given 2theta takes precedence, and the d-spacing is then not checked at all. The
        // interval [0, 180) allows 0 but not 180.
        if (mono.TwoThetaDeg is { } twoTheta)
        {
            Between(issues, field + ".TwoThetaDeg", label + " 2theta",
                twoTheta, 0, 180, "deg", minInclusive: true, maxInclusive: false);
            return;
        }

        if (mono.DSpacingA is { } dSpacing)
        {
            // A d-spacing that is not positive, or is infinite, reuses Positive for its message
            // and skips the wavelength bound.
            if (!(dSpacing > 0) || double.IsInfinity(dSpacing))
            {
                Positive(issues, field + ".DSpacingA", label + " d-spacing", dSpacing);
                return;
            }

            // A spacing at or below half the wavelength asks for a Bragg angle
            // of 90 degrees or more: the optic would not reflect at all.
            if (wavelengthA is { } wavelength)
            {
                // Example: a wavelength of 1.5406 A gives a minimum of 0.7703 A, so a d-spacing of
                // 0.77 fails and 0.78 passes. The strict comparison also rejects exactly half the
                // wavelength, which would need a Bragg angle of 90 degrees.
                var minDSpacingA = wavelength / 2;
                if (!(dSpacing > minDSpacingA))
                {
                    issues.Add(Error(field + ".DSpacingA",
                        string.Format(CultureInfo.InvariantCulture,
                            "{0} d-spacing must be greater than {1:0.####} A, half the source wavelength.",
                            label, minDSpacingA)));
                }
            }

            // With no usable wavelength the bound cannot be worked out, so a positive d-spacing is
            // accepted as it is.
            return;
        }

        // Reached only when neither the 2theta angle nor the d-spacing is given.
        issues.Add(Error(field, label + ": give the 2theta angle or the d-spacing."));
    }

    /// <summary>
    /// The order matters: the sample type is checked first, then whether it matches the mode, and
    /// both return early so that no per-type checks run on a sample the mode cannot use.
    /// </summary>
    private static void Sample(
        List<ValidationIssue> issues, SampleBase sample, GoniometerMode mode)
    {
        if (sample is not (FlatSample or TransmissionPlateSample or CapillarySample))
        {
            issues.Add(Error("Sample", "Sample type is not supported yet."));
            return;
        }

        // RequiredSample returns null for a matching sample and for modes it does not know, so
        // only a real mismatch stops here.
        if (RequiredSample(mode, sample) is { } required)
        {
            issues.Add(Error("Sample",
                $"The {mode} mode needs a {required} sample."));
            return;
        }

        // The switch covers exactly the three types that passed the first check, so it needs no
        // default.
        switch (sample)
        {
            case TransmissionPlateSample plate:
                TransmissionPlate(issues, plate);
                break;

            case CapillarySample capillary:
                Capillary(issues, capillary);
                break;

            case FlatSample flat:
                FlatReflection(issues, flat);
                break;
        }
    }

    /// <summary>
    /// The shape decides which size fields are required; an unknown shape returns at once and skips
    /// every check that follows.
    /// </summary>
    private static void FlatReflection(List<ValidationIssue> issues, FlatSample flat)
    {
        switch (flat.Shape)
        {
            case FlatSampleShape.Rectangular:
                Positive(issues, "Sample.LengthMm", "Sample length", flat.LengthMm);
                Positive(issues, "Sample.AxialWidthMm", "Sample width", flat.AxialWidthMm);
                break;

            case FlatSampleShape.Circular:
                Positive(issues, "Sample.DiameterMm", "Sample diameter", flat.DiameterMm);
                break;
            default:
                issues.Add(Error("Sample.Shape", "Sample shape is not supported yet."));
                return;
        }

        // Thickness and the attenuation values are optional for a reflection sample, but any value
        // given must be positive and finite.
        OptionalPositive(issues, "Sample.ThicknessMm", "Sample thickness", flat.ThicknessMm);
        OptionalPositive(issues, "Sample.MuPerMm", "Linear attenuation coefficient", flat.MuPerMm);
        OptionalPositive(issues, "Sample.MassAttenuationCm2PerG",
            "Mass attenuation coefficient", flat.MassAttenuationCm2PerG);
        OptionalPositive(issues, "Sample.DensityGPerCm3", "Density", flat.DensityGPerCm3);

        // The mass attenuation coefficient and the density form a pair: exactly one of them given
        // is an error, while both or neither is fine.
        if ((flat.MassAttenuationCm2PerG is null) != (flat.DensityGPerCm3 is null))
        {
            issues.Add(Error("Sample.MassAttenuationCm2PerG",
                "Give both the mass attenuation coefficient and the density."));
        }

        // Height displacement may be negative or zero; it only has to be finite.
        if (double.IsNaN(flat.HeightDisplacementMm) || double.IsInfinity(flat.HeightDisplacementMm))
        {
            issues.Add(Error("Sample.HeightDisplacementMm",
                "Height displacement must be a finite number."));
        }

        // The tilt is open at both ends: plus or minus 90 degrees fail.
        Between(issues, "Sample.TiltDeg", "Sample tilt", flat.TiltDeg,
            -90, 90, "deg", minInclusive: false, maxInclusive: false);

        NotNegative(issues, "Sample.HolderCavityDepthMm", "Holder cavity depth",
            flat.HolderCavityDepthMm);

        // The cavity comparison runs only when the depth is positive; a sample thicker than its
        // cavity is only a Warning.
        if (flat.ThicknessMm is { } thickness
            && flat.HolderCavityDepthMm > 0
            && thickness > flat.HolderCavityDepthMm)
        {
            issues.Add(new ValidationIssue("Sample.ThicknessMm",
                "Sample thickness is larger than the holder cavity depth.",
                ValidationSeverity.Warning));
        }

        // A missing attenuation is an Information, since mu can still come from the mass
        // coefficient and density pair.
        if (flat.MuPerMm is null && flat.MassAttenuationCm2PerG is null)
        {
            issues.Add(new ValidationIssue("Sample.MuPerMm",
                "Linear attenuation coefficient not given.",
                ValidationSeverity.Information));
        }
    }

    /// <summary>
    /// r2 is the detection distance from Validate and bounds the diffracted-optics distances the
    /// way r1 bounds the incident ones.
    /// </summary>
    private static void Diffracted(
        List<ValidationIssue> issues, DiffractedOptics optics, double r2, double? wavelengthA)
    {
        if (optics.AntiScatterSlit is { } diffractedAntiScatter)
        {
            Positive(issues, "DiffractedOptics.AntiScatterSlit.WidthMm", "Anti-scatter slit width",
                diffractedAntiScatter.WidthMm);

            // Like the incident side, the anti-scatter distance is skipped when r2 is not
            // positive.
            if (r2 > 0)
            {
                Between(issues, "DiffractedOptics.AntiScatterSlit.DistanceToAxisMm", "Anti-scatter slit distance",
                    diffractedAntiScatter.DistanceToAxisMm, 0, r2, "mm",
                    minInclusive: false, maxInclusive: false);
            }
        }

        Soller(issues, optics.Soller, "DiffractedOptics.Soller", "Secondary Soller", r2);

        if (optics.Filter is { } kBetaFilter)
        {
            NotNegative(issues, "DiffractedOptics.Filter.ThicknessMm", "Diffracted filter thickness",
                kBetaFilter.ThicknessMm);
            NotNegative(issues, "DiffractedOptics.Filter.MuKAlphaPerMm", "Diffracted filter attenuation for K-alpha",
                kBetaFilter.MuKAlphaPerMm);
            NotNegative(issues, "DiffractedOptics.Filter.MuKBetaPerMm", "Diffracted filter attenuation for K-beta",
                kBetaFilter.MuKBetaPerMm);
            OptionalDistance(issues, "DiffractedOptics.Filter.DistanceToAxisMm", "Diffracted filter distance",
                kBetaFilter.DistanceToAxisMm, r2);
        }

        // A receiving slit is optional, but once given it needs a positive width and a positive
        // axial length.
        if (optics.ReceivingSlit is { } receivingSlit)
        {
            Positive(issues, "DiffractedOptics.ReceivingSlit.WidthMm", "Receiving slit width",
                receivingSlit.WidthMm);
            Positive(issues, "DiffractedOptics.ReceivingSlit.AxialLengthMm", "Receiving slit length",
                receivingSlit.AxialLengthMm);
        }

        // The secondary monochromator uses the same wavelength bound as the primary one.
        Monochromator(issues, optics.Monochromator, "DiffractedOptics.Monochromator", "Secondary monochromator", wavelengthA);

        // Only the analyzer acceptance is checked here; whether an analyzer fits the detector type
        // is checked in AreaDetectorCombination.
        if (optics.Analyzer is { } analyzer)
        {
            Positive(issues, "DiffractedOptics.Analyzer.AcceptanceDeg", "Analyzer acceptance",
                analyzer.AcceptanceDeg);
        }
    }

    /// <summary>
    /// The runtime detector type chooses the branch; a point detector has no values of its own to
    /// check.
    /// </summary>
    private static void Detector(
        List<ValidationIssue> issues, DetectorBase detector, double r2)
    {
        switch (detector)
        {
            case PointDetector:
                break;

            case LinearDetector linear:
                Positive(issues, "Detector.ActiveLengthMm", "Detector active length",
                    linear.ActiveLengthMm);

                // Exactly one of the channel count and the channel pitch must be given: both
                // given, or both missing, is an error.
                if ((linear.ChannelCount is null) == (linear.ChannelPitchMm is null))
                {
                    issues.Add(Error("Detector.ChannelCount",
                        "Give either the number of channels or the channel pitch."));
                }

                // A given count of 0 or less is rejected; 1 is the smallest valid count.
                if (linear.ChannelCount is { } channels && channels < 1)
                {
                    issues.Add(Error("Detector.ChannelCount",
                        "Number of channels must be at least 1."));
                }

                OptionalPositive(issues, "Detector.ChannelPitchMm", "Channel pitch",
                    linear.ChannelPitchMm);

                NotNegative(issues, "Detector.SensorThicknessMm", "Sensor thickness", linear.SensorThicknessMm);
                NotNegative(issues, "Detector.SensorMuPerMm", "Sensor attenuation coefficient", linear.SensorMuPerMm);

                // The used window is half-open on (0, ActiveLengthMm]: it may equal the active
                // length but not exceed it, and it is checked only when that length is positive.
                if (linear.UsedWindowMm is { } usedWindow && linear.ActiveLengthMm > 0)
                {
                    Between(issues, "Detector.UsedWindowMm", "Used detector window",
                        usedWindow, 0, linear.ActiveLengthMm, "mm",
                        minInclusive: false, maxInclusive: true);
                }

                NotNegative(issues, "Detector.MaskedInnerAngleDeg", "Masked inner angle",
                    linear.MaskedInnerAngleDeg);

                // The masked inner angle must be smaller than the view angle that
                // DetectorGeometry.WindowViewAngleLinearDeg gives for the effective window at
                // distance r2. Both guards keep that call to a positive distance and a positive
                // window; a NaN masked angle skips the test, since NotNegative has already
                // reported it.
                if (r2 > 0
                    && linear.EffectiveWindowMm > 0
                    && linear.MaskedInnerAngleDeg
                        >= DetectorGeometry.WindowViewAngleLinearDeg(
                            linear.EffectiveWindowMm, r2))
                {
                    issues.Add(Error("Detector.MaskedInnerAngleDeg",
                        "Masked inner angle must be smaller than the view angle of the detector window."));
                }

                Positive(issues, "Detector.AxialHeightMm", "Detector axial height",
                    linear.AxialHeightMm);
                break;

            // Area detectors reuse the same checks as the standalone ValidateAreaDetector entry.
            case FlatAreaDetector flat:
                FlatArea(issues, flat);
                break;

            case CurvedAreaDetector curved:
                CurvedArea(issues, curved);
                break;

            default:
                issues.Add(Error("Detector", "Detector type is not supported yet."));
                break;
        }
    }

    /// <summary>
    /// Start and end are each open on (0, 180), and the step must be positive.
    /// </summary>
    private static void Scan(List<ValidationIssue> issues, ScanRange scan, Goniometer g)
    {
        Between(issues, "Scan.StartDeg", "Scan start", scan.StartDeg, 0, 180, "deg", minInclusive: false, maxInclusive: false);
        Between(issues, "Scan.EndDeg", "Scan end", scan.EndDeg, 0, 180, "deg", minInclusive: false, maxInclusive: false);
        Positive(issues, "Scan.StepDeg", "Scan step", scan.StepDeg);
        // The negated comparison also catches NaN. The point-count limit is tested only when the
        // range is ordered. Example: start 10, end 10 gives the ordering error and no point-count
        // check.
        if (!(scan.EndDeg > scan.StartDeg))
        {
            issues.Add(Error("Scan.EndDeg", "Scan end must be greater than the scan start."));
        }
        else if (scan.PointCount > ScanRange.MaxPoints)
        {
            issues.Add(Error("Scan.StepDeg", $"The scan must not exceed {ScanRange.MaxPoints} points."));
        }
    }

    /// <summary>A Soller slit gives its aperture directly or through its spacing and length (UnitConversions.SollerApertureDeg).</summary>
    private static void Soller(List<ValidationIssue> issues, SollerSlit? soller, string field, string label, double radius)
    {
        // A missing Soller slit is allowed.
        if (soller is null)
        {
            return;
        }

        // A given aperture takes precedence and must lie in (0, 90). Without one, both spacing and
        // length are needed, and any spacing or length that is given is still checked for sign.
        if (soller.ApertureDeg is { } aperture)
        {
            Between(issues, field + ".ApertureDeg", label + " aperture", aperture, 0, 90, "deg", minInclusive: false, maxInclusive: false);
        }
        else
        {
            if (soller.SpacingMm is null || soller.LengthMm is null)
            {
                issues.Add(Error(field, label + " needs an aperture, or a spacing and a length."));
            }
            OptionalPositive(issues, field + ".SpacingMm", label + " spacing", soller.SpacingMm);
            OptionalPositive(issues, field + ".LengthMm", label + " length", soller.LengthMm);
        }
        // The distance check applies in both cases and is bounded by the radius passed in, r1 or
        // r2.
        OptionalDistance(issues, field + ".DistanceToAxisMm", label + " distance", soller.DistanceToAxisMm, radius);
    }

    /// <summary>
    /// Every Error-severity issue in this class is built here; Warnings and Informations are built
    /// directly where they arise.
    /// </summary>
    private static ValidationIssue Error(string field, string message) =>
        new(field, message, ValidationSeverity.Error);

    private static void Positive(
        List<ValidationIssue> issues, string field, string label, double value)
    {
        // The negated comparison rejects NaN as well as zero and negatives, and infinity is
        // rejected explicitly. Example: 0, -1, NaN and +Infinity fail, while 1e-9 passes.
        if (!(value > 0) || double.IsInfinity(value))
        {
            issues.Add(Error(field, label + " must be greater than zero."));
        }
    }

    private static void OptionalPositive(
        List<ValidationIssue> issues, string field, string label, double? value)
    {
        // A null value is treated as not given and is accepted.
        if (value is { } given)
        {
            Positive(issues, field, label, given);
        }
    }

    private static void NotNegative(
        List<ValidationIssue> issues, string field, string label, double value)
    {
        // Zero, and negative zero since it compares equal to 0, pass; NaN and infinities fail.
        if (!(value >= 0) || double.IsInfinity(value))
        {
            issues.Add(Error(field, label + " must not be negative."));
        }
    }

    private static void OptionalNotNegative(
        List<ValidationIssue> issues, string field, string label, double? value)
    {
        // A null value is treated as not given and is accepted.
        if (value is { } given)
        {
            NotNegative(issues, field, label, given);
        }
    }

    private static void OptionalDistance(
        List<ValidationIssue> issues, string field, string label, double? value, double radius)
    {
        // The distance is skipped both when it is not given and when the radius is not positive,
        // because a bad radius is already reported elsewhere.
        if (value is { } distanceMm && radius > 0)
        {
            Between(issues, field, label, distanceMm, 0, radius, "mm",
                minInclusive: false, maxInclusive: false);
        }
    }

    private static void Between(
        List<ValidationIssue> issues, string field, string label,
        double value, double min, double max, string unit,
        bool minInclusive, bool maxInclusive)
    {
        // Each end is open or closed on its own. A NaN value fails both comparisons and so always
        // produces an error.
        var above = minInclusive ? value >= min : value > min;
        var below = maxInclusive ? value <= max : value < max;

        if (above && below)
        {
            return;
        }

        // Bounds use the invariant culture so the decimal separator does not depend on the
        // machine; the message does not say whether each end is open or closed.
        var body = string.Format(CultureInfo.InvariantCulture,
            "{0} must be between {1} and {2}", label, min, max);
        // An empty unit leaves no trailing space. Example: "Penetration fraction must be between 0
        // and 1." and "Omega must be between 0 and 90 deg."
        issues.Add(Error(field,
            (unit.Length > 0 ? body + " " + unit : body) + "."));
    }

    /// <summary>
    /// Only the flat-plate and capillary modes count as transmission.
    /// </summary>
    internal static bool IsTransmissionMode(GoniometerMode mode) =>
        mode is GoniometerMode.TransmissionFlatPlate
            or GoniometerMode.TransmissionCapillary;

    /// <summary>
    /// Checks one explicit point in the given mode. Reflection modes use the
    /// reflection rule; through a plate 2theta plus omega must stay below 180.
    /// </summary>
    public static List<ValidationIssue> ValidatePoint(
        GoniometerMode mode, double twoThetaDeg, double omegaDeg)
    {
        // Every mode that is not transmission, unsupported ones included, falls back to the
        // reflection rule of the other overload.
        if (!IsTransmissionMode(mode))
        {
            return ValidatePoint(twoThetaDeg, omegaDeg);
        }

        var issues = new List<ValidationIssue>();
        Between(issues, "TwoThetaDeg", "2theta", twoThetaDeg,
            0, 180, "deg", minInclusive: false, maxInclusive: false);

        // A capillary has no omega to bound.
        if (mode == GoniometerMode.TransmissionCapillary)
        {
            return issues;
        }

        // Omega is the incidence onto the plate.
        Between(issues, "OmegaDeg", "Omega", omegaDeg,
            0, 180, "deg", minInclusive: false, maxInclusive: false);
        // Example: 2theta 120 with omega 50 gives 170 and passes; omega 60 gives 180 and fails. A
        // NaN in either value also fails this test.
        if (!(twoThetaDeg + omegaDeg < 180))
        {
            issues.Add(Error("TwoThetaDeg",
                "2theta must be smaller than 180 - omega in transmission through a plate."));
        }

        return issues;
    }

    /// <summary>
    /// Names the required sample type when what is set does not match the mode,
    /// or null when it does.
    /// </summary>
    private static string? RequiredSample(GoniometerMode mode, SampleBase sample) =>
        IsReflectionMode(mode)
            ? (sample is FlatSample ? null : "flat reflection")
            : mode switch
            {
                GoniometerMode.TransmissionFlatPlate => sample is TransmissionPlateSample
                    ? null : "flat plate",
                GoniometerMode.TransmissionCapillary => sample is CapillarySample
                    ? null : "capillary",
                _ => null
            };

    /// <summary>
    /// Unlike a reflection sample, a plate needs a positive thickness; the attenuation rules are
    /// shared with the capillary.
    /// </summary>
    private static void TransmissionPlate(
        List<ValidationIssue> issues, TransmissionPlateSample plate)
    {
        Positive(issues, "Sample.LengthMm", "Sample length", plate.LengthMm);
        Positive(issues, "Sample.AxialWidthMm", "Sample width", plate.AxialWidthMm);
        Positive(issues, "Sample.ThicknessMm", "Sample thickness", plate.ThicknessMm);
        Attenuation(issues,
            plate.MuPerMm, plate.MassAttenuationCm2PerG, plate.DensityGPerCm3);
        Finite(issues, "Sample.DisplacementAlongBeamMm",
            "Sample displacement along the beam", plate.DisplacementAlongBeamMm);
    }

    /// <summary>
    /// The diameter and length must be positive, and the attenuation rules are shared with the
    /// plate sample.
    /// </summary>
    private static void Capillary(List<ValidationIssue> issues, CapillarySample capillary)
    {
        Positive(issues, "Sample.DiameterMm", "Capillary diameter", capillary.DiameterMm);
        Positive(issues, "Sample.LengthMm", "Capillary length", capillary.LengthMm);
        Attenuation(issues,
            capillary.MuPerMm, capillary.MassAttenuationCm2PerG, capillary.DensityGPerCm3);
        Finite(issues, "Sample.DisplacementAlongBeamMm",
            "Capillary displacement along the beam", capillary.DisplacementAlongBeamMm);
        Finite(issues, "Sample.DisplacementAcrossBeamMm",
            "Capillary displacement across the beam", capillary.DisplacementAcrossBeamMm);

        // The engine absorption factor loses accuracy for mu R above 7.
        if (BeamContext.ResolveMu(
            capillary.MuPerMm, capillary.MassAttenuationCm2PerG, capillary.DensityGPerCm3)
            is { } mu
            && capillary.DiameterMm > 0
            && mu * capillary.DiameterMm / 2.0 > 7.0)
        {
            // R is half the diameter, and mu is whatever BeamContext.ResolveMu returns from the
            // given values; when it returns null, no warning is added. Example: mu 2 per mm and a
            // diameter of 8 mm give mu R 8, which warns; a diameter of 7 mm gives 7, which does
            // not.
            issues.Add(new ValidationIssue("Sample.MuPerMm",
                string.Format(CultureInfo.InvariantCulture,
                    "The capillary mu R is above {0}: the engine absorption factor loses accuracy there.",
                    7.0),
                ValidationSeverity.Warning));
        }
    }

    /// <summary>
    /// Same rule as the reflection sample, for a transmission sample: mu is
    /// either given directly or built from the mass attenuation coefficient
    /// and the density, and just one of that pair is not enough.
    /// </summary>
    private static void Attenuation(
        List<ValidationIssue> issues,
        double? muPerMm, double? massAttenuationCm2PerG, double? densityGPerCm3)
    {
        // Each given value must be positive and finite; missing values are accepted here and
        // judged by the two pair rules below.
        OptionalPositive(issues, "Sample.MuPerMm", "Linear attenuation coefficient", muPerMm);
        OptionalPositive(issues, "Sample.MassAttenuationCm2PerG",
            "Mass attenuation coefficient", massAttenuationCm2PerG);
        OptionalPositive(issues, "Sample.DensityGPerCm3", "Density", densityGPerCm3);

        // Exactly one of the mass attenuation coefficient and the density is an error, because the
        // pair is needed to build mu.
        if ((massAttenuationCm2PerG is null) != (densityGPerCm3 is null))
        {
            issues.Add(Error("Sample.MassAttenuationCm2PerG",
                "Give both the mass attenuation coefficient and the density."));
        }

        // A missing attenuation is an Information, not an Error, matching the rule for reflection
        // samples.
        if (muPerMm is null && massAttenuationCm2PerG is null)
        {
            issues.Add(new ValidationIssue("Sample.MuPerMm",
                "Linear attenuation coefficient not given.",
                ValidationSeverity.Information));
        }
    }

    /// <summary>
    /// Any sign and zero pass; only NaN and infinities are rejected.
    /// </summary>
    private static void Finite(
        List<ValidationIssue> issues, string field, string label, double value)
    {
        if (double.IsNaN(value) || double.IsInfinity(value))
        {
            issues.Add(Error(field, label + " must be a finite number."));
        }
    }

    /// <summary>
    /// Checks specific to the transmission modes: an automatic divergence slit
    /// is not valid there, and missing beam-defining optics is only an Information.
    /// </summary>
    private static void Transmission(
        List<ValidationIssue> issues, DiffractometerSetup setup)
    {
        // The else branch means a setup with an automatic slit gets the error alone, without the
        // missing-optics Information on top.
        if (setup.IncidentOptics.DivergenceSlit is AutomaticDivergenceSlit)
        {
            issues.Add(Error("IncidentOptics.DivergenceSlit",
                "An automatic divergence slit is not valid in transmission."));
        }
        else if (!TransmissionBeamRule.HasBeamDefiningOptics(setup))
        {
            issues.Add(new ValidationIssue("IncidentOptics.DivergenceSlit",
                "No beam-defining optics: the illumination is not calculated.",
                ValidationSeverity.Information));
        }

        // Only a fixed omega already inside (0, 180) is used, since an out-of-range one was
        // reported in the goniometer checks. Example: omega 40 with a scan end of 150 gives 190
        // and warns; a scan end of 130 gives 170 and does not.
        if (setup.Goniometer is { Mode: GoniometerMode.TransmissionFlatPlate } plateGonio
            && plateGonio.FixedOmegaDeg is { } omegaDeg
            && omegaDeg > 0 && omegaDeg < 180
            && setup.Scan.EndDeg + omegaDeg >= 180)
        {
            issues.Add(new ValidationIssue("Scan.EndDeg",
                "Scan ends at or above 2theta = 180 - omega: those points are not calculated.",
                ValidationSeverity.Warning));
        }
    }
}
