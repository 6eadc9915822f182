using Pelrenia.Objects;
using NodeType = Pelrenia.ProcessCodeBasic.ProcessTextServices.NodeType;

namespace Pelrenia.Diffractometer.Inscription;
using Math = System.Math;

/// <summary>
/// Builds the reference simulation script for a diffractometer setup.
/// </summary>
public sealed class ReferenceSimulationBuilder
{
    /// <summary>
    /// Width sampling step in degrees; MaxIn widens its window by the same 0.5 so that a nearby
    /// sample is always taken in.
    /// </summary>
    private const double WidthScanStepDeg = 0.5;
    /// <summary>
    /// Roughly eight scan points across the narrowest peak, e.g. FWHM 0.08° gives a step of 0.01°.
    /// </summary>
    private const double StepsPerFwhm = 8.0;
    private const double MaxStepDeg = 0.02;
    private const double MinStepDeg = 0.001;
    /// <summary>
    /// First 2θ of the reference scan in degrees.
    /// </summary>
    public const double StartDeg = 4.0;
    /// <summary>
    /// Last 2θ of the reference scan in degrees.
    /// </summary>
    public const double EndDeg = 150.0;
    /// <summary>
    /// Data file named by the scan interval of the simulation.
    /// </summary>
    public const string DataFileName = "reference.xy";
    /// <summary>
    /// Spacing between neighbouring reference peaks, as a multiple of the local FWHM.
    /// </summary>
    public const double SpacingFactor = 20.0;
    /// <summary>
    /// Largest number of reference peaks.
    /// </summary>
    public const int MaximumReflections = 16;
    /// <summary>
    /// Smallest spacing between reference peaks.
    /// </summary>
    public const double MinimumSpacingDeg = 9.125;
    /// <summary>
    /// Minimum number of reference peaks, used when the spacing constraint leaves fewer.
    /// </summary>
    public const int MinimumReflections = 8;
    /// <summary>
    /// Intensity of every reference peak.
    /// </summary>
    public const double ReflectionIntensity = 1000.0;
    /// <summary>
    /// Constant background counts.
    /// </summary>
    public const double Background = 10.0;
    /// <summary>
    /// Warning added when the source defines no emission width.
    /// </summary>
    public const string NoEmissionWidthWarning = "No emission line width in the source: the analytic profile leaves the spectral broadening out.";

    private readonly IPelreniaTextServices textServices;
    private readonly IPools pools;
    private readonly InscriptionWriter writer;
    private readonly IInscriptionExportBuilder exportBuilder;
    private readonly IDiffractometerCalculator calculator;

    /// <summary>
    /// Relative bandwidth of the source emission, or <c>null</c> when the source has none.
    /// </summary>
    public static double? EmissionBandwidth(DiffractometerSetup setup) =>
        setup.Source switch
        {
            TubeSource tube => tube.RelativeBandwidth,
            SynchrotronSource synchrotron => synchrotron.RelativeBandwidth,
            _ => null
        };

    public ReferenceSimulationBuilder(IPelreniaTextServices textServices, IPools pools,
        IInscriptionExportBuilder? exportBuilder = null, IDiffractometerCalculator? calculator = null)
    {
        // Both services are needed here because the writer below is built from them.
        this.textServices = textServices ?? throw new ArgumentNullException(nameof(textServices));
        this.pools = pools ?? throw new ArgumentNullException(nameof(pools));
        writer = new InscriptionWriter(textServices, pools);
        this.exportBuilder = exportBuilder ?? new InscriptionExportBuilder();
        // Without injected dependencies, the default export builder and calculator are used.
        this.calculator = calculator ?? new DiffractometerCalculator();
    }

    /// <summary>
    /// Builds the reference simulation script for <paramref name="setup"/>.
    /// </summary>
    public ReferenceSimulation Build(DiffractometerSetup setup)
    {
        ArgumentNullException.ThrowIfNull(setup);

        // Throws when the setup has no usable width anywhere in the scan. That happens before any
        // script is built.
        FwhmProfile widths = FwhmRange(setup);
        double step = Step(widths.Min);
        List<string> warnings = [];
        // Each peak keeps half a gap clear of the scan ends.
        List<double> positions = Positions(widths);

        // Spacing example for the fallback: (150 - 4) / 8 = 18.25°, so peaks sit at bin centres
        // 13.125°, 31.375°, … 140.875°.
        if (positions.Count < MinimumReflections)
        {
            // Wide peaks leave too few reference peaks at the required spacing; the minimum
            // number is then spread evenly over the scan range.
            double spacing = (EndDeg - StartDeg) / MinimumReflections;
            positions =
            [
                .. Enumerable.Range(0, MinimumReflections).Select(i => StartDeg + spacing * (i + 0.5))
            ];
            warnings.Add(FormattableString.Invariant(
                $"The peaks are wide: only {MinimumReflections} reference reflections fit, {spacing / widths.Max:0.#} FWHM apart, and their tails may overlap."));
        }

        double? emissionBandwidth = EmissionBandwidth(setup);
        // Synchrotron sources get a pseudo-Voigt emission line with a zero mixing field. Every
        // other source gets a Lorentzian.
        bool lorentzian = setup.Source is not SynchrotronSource;
        // A null, zero or negative bandwidth counts as no emission width.
        bool emissionWidth = emissionBandwidth is > 0.0;
        if (!emissionWidth)
        {
            warnings.Add(NoEmissionWidthWarning);
        }

        FpaExport export = exportBuilder.Build(setup);
        List<ObjectFields> objects = writer.BuildObjects(export);
        List<ObjectFields> sampleObjects = [];
        List<ObjectFields> instrumentObjects = [];

        for (int i = 0; i < objects.Count; i++)
        {
            // The objects must match export.Entries one to one and in the same order; otherwise
            // the index pairs the wrong entry.
            FpaExportEntry entry = export.Entries[i];
            (entry.Placement == FpaPlacement.Experimental ? instrumentObjects : sampleObjects).Add(objects[i]);
            if (emissionWidth
                && string.Equals(entry.ObjectClass, "Radiation", StringComparison.OrdinalIgnoreCase)
                && entry.Parameters.Count > 0)
            {
                // The first Radiation parameter is taken as the wavelength. The line width scales
                // with it, e.g. 1.54 × 0.0004 = 0.000616.
                double wavelength = entry.Parameters[0].Value;
                double spread = wavelength * emissionBandwidth.Value;
                objects[i].Children.Add(lorentzian
                    ? Numbers("LorentzWavelength", wavelength, spread)
                    : Numbers("PsvoigtWavelength", wavelength, spread, 0));
            }
        }

        const int scanFields = 4;
        // Field indices 0 to 3 give the start, end, step and data file order that the Interval
        // object expects.
        ObjectFields scan = new(pools, "Interval",
        [
            (NodeType.PlainValue, InscriptionWriter.Number(StartDeg), 0),
            (NodeType.PlainValue, InscriptionWriter.Number(EndDeg), 1),
            (NodeType.PlainValue, InscriptionWriter.Number(step), 2),
            (NodeType.String, $"\"{DataFileName}\"", 3)
        ], []);

        List<ObjectFields> children = new(scanFields + sampleObjects.Count + 2);
        children.Add(scan);
        children.AddRange(sampleObjects);
        // A single Chebyshev coefficient gives a flat background at this count level.
        children.Add(Numbers("Chebyshev", Background));
        ObjectFields reflections = ReflectionPhase(pools, positions.Select(InscriptionWriter.Number),
            InscriptionWriter.Number(ReflectionIntensity));
        // The source objects go into the reference phase, before its reflections.
        reflections.Children.InsertRange(0, instrumentObjects);
        children.Add(reflections);

        string script = textServices.GetPelreniaText(
        [
            new ObjectFields(pools, "Simulation", [], children)
        ]);

        return new ReferenceSimulation(script, step, positions, widths.Min, widths.Max, emissionWidth, warnings);
    }

    private static List<double> Positions(FwhmProfile widths)
    {
        List<double> positions = [];
        // The first peak is placed half a gap after the start, so its tails stay inside the scan.
        double x = StartDeg + Gap(widths, StartDeg, 0.5);

        // A position is kept only if half a gap still fits before EndDeg.
        while (x + Gap(widths, x, 0.5) <= EndDeg)
        {
            positions.Add(x);
            // The full gap is measured from the current peak, so spacing grows where the peaks
            // widen.
            x += Gap(widths, x, 1.0);
        }

        return positions;
    }

    /// <summary>
    /// FWHM-proportional spacing between neighbouring reference peaks. The gap is iterated
    /// because a wider gap can take in wider peaks and thus grow itself.
    /// </summary>
    private static double Gap(FwhmProfile widths, double from, double fraction)
    {
        // The gap is never below MinimumSpacingDeg. For example, FWHM 0.3 gives 20 × 0.3 = 6°,
        // which is raised to 9.125°.
        double gap = fraction * Math.Max(SpacingFactor * widths.MaxIn(from, from), MinimumSpacingDeg);

        // The loop stops after 50 rounds, or as soon as the gap no longer grows.
        for (int attempt = 0; attempt < 50; attempt++)
        {
            // The width is re-read over the whole span the gap now covers.
            double next = fraction * Math.Max(SpacingFactor * widths.MaxIn(from, from + gap), MinimumSpacingDeg);

            if (next <= gap)
            {
                break;
            }

            gap = next;
        }

        return gap;
    }

    /// <summary>
    /// The phase carrying the reference reflections at the given 2θ positions, each with one
    /// intensity.
    /// </summary>
    internal static ObjectFields ReflectionPhase(IPools pools, IEnumerable<string> positions, string intensity)
    {
        List<ObjectFields> children = [];

        foreach (string position in positions)
        {
            children.Add(new ObjectFields(pools, "ReflectionXI",
            [
                (NodeType.PlainValue, position, 0),
                (NodeType.PlainValue, intensity, 1)
            ], []));
        }

        // Every reflection goes into one phase, named "reference".
        return new ObjectFields(pools, "Phase",
        [
            (NodeType.String, "\"reference\"", 0)
        ], children);
    }

    /// <summary>
    /// The instrument's own FWHM over the whole scan, sampled every 0.5°, with its extrema.
    /// </summary>
    private FwhmProfile FwhmRange(DiffractometerSetup setup)
    {
        // The calculator samples a copy of the setup over the fixed reference range. The caller's
        // scan is left untouched.
        DiffractometerScanResult scan = calculator.CalculateScan(setup with
        {
            Scan = new ScanRange { StartDeg = StartDeg, EndDeg = EndDeg, StepDeg = WidthScanStepDeg }
        });

        List<double> twoTheta = [];
        List<double> widths = [];

        for (int i = 0; i < scan.EstimatedFwhmDeg.Length; i++)
        {
            double fwhm = scan.EstimatedFwhmDeg[i];

            // Zero, negative, NaN and infinite widths are dropped, so Min and Max come only from
            // real widths.
            if (fwhm > 0.0 && double.IsFinite(fwhm))
            {
                twoTheta.Add(scan.TwoThetaDeg[i]);
                widths.Add(fwhm);
            }
        }

        if (widths.Count == 0)
        {
            throw new InvalidOperationException($"The setup gives no peak width between {StartDeg:0.#} and {EndDeg:0.#} degrees.");
        }

        return new FwhmProfile(twoTheta.ToArray(), widths.ToArray(), widths.Min(), widths.Max());
    }

    private sealed record FwhmProfile(double[] TwoTheta, double[] Fwhm, double Min, double Max)
    {
        /// <summary>
        /// Largest FWHM over [from - 0.5, to + 0.5]; the plain maximum when no sample lies
        /// in that window.
        /// </summary>
        public double MaxIn(double from, double to)
        {
            double value = 0.0;

            for (int i = 0; i < TwoTheta.Length; i++)
            {
                if (TwoTheta[i] >= from - 0.5 && TwoTheta[i] <= to + 0.5)
                {
                    value = Math.Max(value, Fwhm[i]);
                }
            }

            // When no sample falls in the window, the overall maximum is used. That errs towards
            // wider spacing.
            return value > 0.0 ? value : Max;
        }
    }

    /// <summary>
    /// Scan step: about eight steps across the smallest FWHM, rounded to 0.001 deg, no coarser
    /// than 0.02 deg nor finer than 0.001 deg.
    /// </summary>
    private static double Step(double fwhmMin) =>
        Math.Clamp(Math.Round(fwhmMin / StepsPerFwhm, 3), MinStepDeg, MaxStepDeg);

    /// <summary>
    /// The values become plain fields, indexed 0, 1, … in argument order.
    /// </summary>
    private ObjectFields Numbers(string objectClass, params double[] values)
    {
        List<(NodeType NodeType, string Value, int Index)> fields = new(values.Length);

        foreach (double value in values)
        {
            fields.Add((NodeType.PlainValue, InscriptionWriter.Number(value), fields.Count));
        }

        return new ObjectFields(pools, objectClass, fields, []);
    }
}
