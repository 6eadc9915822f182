/*
 * Validates a diffractometer setup and sends each request to an engine built for that call. Point
 * and scan work goes to a transmission or a reflection point calculator, chosen by goniometer
 * mode. Area detector work goes to an AreaDetectorCalculator, and unit and Fit2D conversions go to
 * static helpers. Every calculation that takes a setup first validates the whole setup and throws
 * one ArgumentException holding all error messages, while warnings pass through. The only state
 * kept between calls is the wavelength table; a fresh BeamContext is built for each call.
 */
namespace Pelrenia.Diffractometer;
using Math = System.Math;

/// <summary>
/// Diffractometer engine. It validates a setup and computes point and scan results, the FPA export, area detector frames,
/// pixels and maps, frame scan plans, Fit2D conversions and unit conversions.
/// </summary>
/// <remarks>Goniometer modes: BraggBrentanoSymmetric, ParallelBeam, TransmissionFlatPlate, TransmissionCapillary.</remarks>
public sealed class DiffractometerCalculator : IDiffractometerCalculator
{
    private readonly IWavelengthTable wavelengthTable;

    public DiffractometerCalculator(IWavelengthTable? wavelengthTable = null)
    {
        // Falls back to the radiation list table when no table is given, so validation and beam
        // contexts always have one.
        this.wavelengthTable = wavelengthTable ?? new RadiationListWavelengthTable();
    }

    public IReadOnlyList<ValidationIssue> Validate(DiffractometerSetup setup)
    {
        return SetupValidator.Validate(setup, wavelengthTable);
    }

    public DiffractometerPointResult CalculateAt(
        DiffractometerSetup setup, double twoThetaDeg, double? omegaDeg = null)
    {
        var calculator = CreateCalculator(setup);
        // Omega is resolved before the point check, so a mode conflict is reported by
        // ResolveOmega's own exception. An example is an omega passed for a capillary.
        var omega = ResolveOmega(setup.Goniometer, twoThetaDeg, omegaDeg);

        ThrowIfErrors(SetupValidator.ValidatePoint(setup.Goniometer.Mode, twoThetaDeg, omega), nameof(twoThetaDeg));
        return calculator.Calculate(twoThetaDeg, omega);
    }

    public DiffractometerScanResult CalculateScan(DiffractometerSetup setup)
    {
        var calculator = CreateCalculator(setup);
        var pointCount = setup.Scan.PointCount;
        var scan = new ScanSeries(pointCount);

        for (var index = 0; index < pointCount; index++)
        {
            // Each angle is computed from its index rather than by adding steps, so rounding does
            // not build up. With start 10, step 0.02 and index 3 this gives 10.06.
            var twoThetaDeg = setup.Scan.StartDeg + index * setup.Scan.StepDeg;
            // With no explicit omega the mode picks it: theta in the symmetric mode, otherwise the
            // fixed value or a mode default.
            var omega = ResolveOmega(setup.Goniometer, twoThetaDeg, null);

            // A point outside the geometry stays inactive in the series instead of raising an exception.
            var valid = !SetupValidator.ValidatePoint(setup.Goniometer.Mode, twoThetaDeg, omega).Any(i => i.Severity == ValidationSeverity.Error);
            // A null point marks the index as inactive while its 2theta and omega are still
            // recorded.
            var point = valid ? calculator.Calculate(twoThetaDeg, omega) : null;
            scan.Set(index, twoThetaDeg, omega, point);
        }

        return scan.ToResult();
    }

    public FpaExport BuildFpaExport(DiffractometerSetup setup)
    {
        var calculator = CreateCalculator(setup);
        // TryCreate gives null when the setup has no area detector, and that null is passed on to
        // the builder.
        return FpaExportBuilder.Build(setup, calculator, AreaDetectorCalculator.TryCreate(setup, new BeamContext(setup, wavelengthTable)), false);
    }

    public AreaDetectorFrameResult CalculateAreaFrame(DiffractometerSetup setup)
    {
        return CreateAreaCalculator(setup).Frame();
    }

    public FrameScanResult PlanFrameScan(DiffractometerSetup setup, double overlap)
    {
        var area = CreateAreaCalculator(setup);

        // The negated range check also rejects NaN, which fails every comparison.
        if (!(overlap >= 0 && overlap < 1))
        {
            throw new ArgumentException("Frame overlap must be at least 0 and smaller than 1.", nameof(overlap));
        }

        // A curved detector has no arm to step, so only a flat arm-mounted detector can be
        // planned.
        if (!area.HasArm)
        {
            throw new ArgumentException("The frame scan needs a flat area detector on the arm: a curved detector does not move.", nameof(setup));
        }

        return area.PlanFrameScan(setup.Scan, overlap);
    }

    /// <summary>Maps a single 2theta and chi pair onto the detector.</summary>
    public AreaPixelResult CalculateAreaPixelAt(DiffractometerSetup setup, double twoThetaDeg, double chiDeg)
    {
        var area = CreateAreaCalculator(setup);

        // Written as a negated range so that NaN is rejected along with values outside 0 to 180.
        if (!(twoThetaDeg >= 0 && twoThetaDeg <= 180))
        {
            throw new ArgumentException("2theta must be between 0 and 180 deg.", nameof(twoThetaDeg));
        }

        if (!double.IsFinite(chiDeg))
        {
            throw new ArgumentException("Chi must be a finite number.", nameof(chiDeg));
        }

        return area.PixelAt(twoThetaDeg, chiDeg);
    }

    public AreaDetectorMap BuildAreaDetectorMap(DiffractometerSetup setup, int maxCellsPerAxis = 1024)
    {
        return CreateAreaCalculator(setup).Map(maxCellsPerAxis);
    }

    /// <summary>Converts a flat area detector into Fit2D units.</summary>
    public Fit2DConversionResult ToFit2D(FlatAreaDetector detector)
    {
        ThrowIfErrors(SetupValidator.ValidateAreaDetector(detector), nameof(detector));
        return Fit2DConversion.ToFit2D(detector);
    }

    /// <summary>Rebuilds a flat area detector from a Fit2D calibration and the <paramref name="template"/> detector.</summary>
    public FlatAreaDetector FromFit2D(Fit2DGeometry geometry, FlatAreaDetector template)
    {
        ArgumentNullException.ThrowIfNull(geometry);
        ThrowIfErrors(SetupValidator.ValidateAreaDetector(template), nameof(template));
        return Fit2DConversion.FromFit2D(geometry, template);
    }

    public double EnergyKeVToWavelengthA(double energyKeV)
    {
        return UnitConversions.EnergyKeVToWavelengthA(energyKeV);
    }

    public double WavelengthAToEnergyKeV(double wavelengthA)
    {
        return UnitConversions.WavelengthAToEnergyKeV(wavelengthA);
    }

    /// <summary>Opening angle in deg of a Soller collimator plate stack.</summary>
    public double SollerApertureDeg(double spacingMm, double lengthMm)
    {
        return UnitConversions.SollerApertureDeg(spacingMm, lengthMm);
    }

    public double SollerSpacingMm(double apertureDeg, double lengthMm)
    {
        return UnitConversions.SollerSpacingMm(apertureDeg, lengthMm);
    }

    /// <summary>Linear attenuation in 1/mm from a mass attenuation coefficient in cm2/g and a density in g/cm3.</summary>
    public double LinearAttenuationPerMm(double massAttenuationCm2PerG, double densityGPerCm3)
    {
        return UnitConversions.LinearAttenuationPerMm(massAttenuationCm2PerG, densityGPerCm3);
    }

    /// <summary>Builds the calculator for the goniometer mode of the setup.</summary>
    private IPointCalculator CreateCalculator(DiffractometerSetup setup)
    {
        // Validation must come before BeamContext is built, so the context never sees a setup with
        // errors.
        ThrowIfErrors(SetupValidator.Validate(setup, wavelengthTable), nameof(setup));
        var context = new BeamContext(setup, wavelengthTable);

        // The transmission modes get their own calculator; every other mode uses the reflection
        // PointCalculator.
        return SetupValidator.IsTransmissionMode(setup.Goniometer.Mode)
            ? new TransmissionPointCalculator(setup, context)
            : new PointCalculator(setup, context);
    }

    /// <summary>The detector map engine of the setup, which needs an area detector.</summary>
    private AreaDetectorCalculator CreateAreaCalculator(DiffractometerSetup setup)
    {
        ThrowIfErrors(SetupValidator.Validate(setup, wavelengthTable), nameof(setup));

        var context = new BeamContext(setup, wavelengthTable);
        // Turns a missing area detector into an ArgumentException, so callers of the area methods
        // never receive null.
        return AreaDetectorCalculator.TryCreate(setup, context)
               ?? throw new ArgumentException("The setup has no area detector.", nameof(setup));
    }

    /// <summary>Resolves omega: it follows 2theta in the symmetric mode, takes a fixed goniometer value when needed, or defaults to theta.</summary>
    internal static double ResolveOmega(Goniometer goniometer, double twoThetaDeg, double? omegaDeg)
    {
        // Theta is half of 2theta. For 2theta = 40 it is 20.
        var thetaDeg = twoThetaDeg / 2.0;

        switch (goniometer.Mode)
        {
            case GoniometerMode.BraggBrentanoSymmetric:
                // A caller's omega is accepted only within 1e-9 of theta. For 2theta = 40, an
                // omega of 20 passes and 20.001 throws.
                if (omegaDeg.HasValue && Math.Abs(omegaDeg.Value - thetaDeg) > 1.0e-9)
                {
                    throw new ArgumentException("Omega is fixed at theta in the symmetric mode.", nameof(omegaDeg));
                }

                return thetaDeg;

            case GoniometerMode.ParallelBeam:
                // Precedence runs from the explicit omega, to the goniometer's fixed omega, to
                // theta.
                return omegaDeg ?? goniometer.FixedOmegaDeg ?? thetaDeg;

            case GoniometerMode.TransmissionFlatPlate:
                if (omegaDeg != null)
                {
                    return omegaDeg.Value;
                }

                // Without a fixed value, the plate's symmetric transmission omega is derived from
                // 2theta.
                return goniometer.FixedOmegaDeg == null
                    ? TransmissionPlateMath.SymmetricOmegaDeg(twoThetaDeg)
                    : goniometer.FixedOmegaDeg.Value;

            case GoniometerMode.TransmissionCapillary:
                if (omegaDeg.HasValue)
                {
                    throw new ArgumentException("Omega does not apply to a capillary.", nameof(omegaDeg));
                }

                // A capillary has no omega, so NaN travels through the point and scan results in
                // its place.
                return double.NaN;

            default:
                // Any other mode takes the explicit omega or else the goniometer's fixed value.
                return omegaDeg ?? goniometer.FixedOmegaDeg!.Value;
        }
    }

    private static void ThrowIfErrors(IReadOnlyList<ValidationIssue> issues, string parameterName)
    {
        // Only errors are collected; warnings never stop a calculation.
        var errors = issues.Where(i => i.Severity == ValidationSeverity.Error).Select(i => i.Message).ToList();
        if (errors.Count > 0)
        {
            // All error messages are joined with spaces into one exception, so the caller sees
            // every problem at once.
            throw new ArgumentException(string.Join(" ", errors), parameterName);
        }
    }
}
