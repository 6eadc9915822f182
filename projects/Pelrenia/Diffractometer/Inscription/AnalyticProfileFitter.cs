/*
 * Computes a reference diffraction pattern in a private temporary folder and fits it with a
 * Pseudo-Voigt analytic profile through the Telchar refiner, returning the six fitted values, any
 * Split or Circle constants, chi², Rwp and a quality class. FitAsync admits one fit per instance
 * at a time and owns the folder, which it deletes afterwards. FitInFolderAsync runs the reference
 * text, reads and rewrites reference.xy, and derives starting widths with Guess. It then writes
 * the fit text, refines it, reads the values back, and re-executes the refined text for the
 * statistics. Every use of the shared textServices happens under a lock on it.
 */
namespace Pelrenia.Diffractometer.Inscription;
using Math = System.Math;

using Pelrenia;
using Pelrenia.Objects;
using Pelrenia.ProcessCodeBasic;
using Pelrenia.Telchar;
using System.Globalization;
using System.Text;
using Pelrenia.ProcessCodeBasic.ProcessTextServices;
using Interpreter = global::Pelrenia.Interpreter.Interpreter;

/// <summary>Fits the reference profile with Pseudo-Voigt, preserving its split or circle aperture model.</summary>
public sealed class AnalyticProfileFitter : IAnalyticProfileFitter
{
    /// <summary>
    /// Cap on refinement steps, passed to the Telchar run options in FitInFolderAsync.
    /// </summary>
    public const int MaxSteps = 60;
    private const string WorkName = "analytic profile";
    private const double LorentzGuessX = 1e-4;
    /// <summary>
    /// Scaled by the reference's narrowest width in Guess, so FwhmMinDeg 0.05 gives a starting
    /// fraction of 0.005.
    /// </summary>
    private const double LorentzGuessFraction = 0.1;
    private readonly ITelchar telchar;
    private readonly IInscriptionExportBuilder exportBuilder;
    private readonly IDiffractometerCalculator calculator;
    /// <summary>
    /// Shared by the reference builder, the inscription writer and ReadValues, and locked by each
    /// of those callers.
    /// </summary>
    private readonly PelreniaTextServices textServices = new();
    /// <summary>
    /// One slot, so concurrent FitAsync calls on the same instance queue up and run one after
    /// another.
    /// </summary>
    private readonly SemaphoreSlim gate = new(1, 1);

    /// <summary>
    /// Each dependency left null is replaced by its default implementation.
    /// </summary>
    public AnalyticProfileFitter(
        ITelchar? telchar = null, IInscriptionExportBuilder? exportBuilder = null,
        IDiffractometerCalculator? calculator = null)
    {
        this.telchar = telchar ?? new Telchar();
        this.exportBuilder = exportBuilder ?? new InscriptionExportBuilder();
        this.calculator = calculator ?? new DiffractometerCalculator();
    }

    public async Task<AnalyticProfileFit> FitAsync(
        DiffractometerSetup setup, IProgress<TelcharMessage>? progress,
        CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(setup);
        cancellationToken.ThrowIfCancellationRequested();
        // Waiting happens before the try block, so a cancellation while queued never reaches the
        // Release in finally, and no slot is freed that was never taken.
        await gate.WaitAsync(cancellationToken).ConfigureAwait(false);
        // The "N" format gives 32 hex digits without dashes, so every call gets its own folder
        // name.
        string folder = Path.Combine(Path.GetTempPath(),
            "Pelrenia_AnalyticProfile_" + Guid.NewGuid().ToString("N", CultureInfo.InvariantCulture));
        try
        {
            Directory.CreateDirectory(folder);
            return await FitInFolderAsync(setup, folder, progress, cancellationToken)
                .ConfigureAwait(false);
        }
        finally
        {
            // The gate is freed before cleanup, and IO or access failures while deleting are
            // swallowed so they neither replace the result nor hide an exception from the fit.
            gate.Release();
            try { Directory.Delete(folder, true); }
            catch (IOException) { }
            catch (UnauthorizedAccessException) { }
        }
    }

    private async Task<AnalyticProfileFit> FitInFolderAsync(
        DiffractometerSetup setup, string folder, IProgress<TelcharMessage>? progress,
        CancellationToken cancellationToken)
    {
        ReferenceSimulation reference;
        lock (textServices)
        {
            Pools pools = NewPools();
            reference = new ReferenceSimulationBuilder(textServices, pools,
                exportBuilder, calculator).Build(setup);
        }
        Interpreter interpreter = NewInterpreter(folder);
        // The interpreter collects errors instead of throwing them, so the list is checked right
        // after the run and only the first error is reported.
        await ExecuteAsync(interpreter, reference.Text, cancellationToken).ConfigureAwait(false);
        if (interpreter.GetErrors().Count > 0)
            return Failed(reference, "The reference pattern could not be calculated: "
                + interpreter.GetErrors()[0].ErrorToString());
        // A missing file or one with no numeric rows yields empty arrays, which is reported as a
        // failed reference.
        string dataPath = Path.Combine(folder, "reference.xy");
        (double[] x, double[] y) = ReadData(dataPath);
        if (x.Length == 0)
            return Failed(reference, "The reference pattern was not written.");
        // Round-trip through text, so the fitted data equals the stored copy byte for byte.
        WriteData(dataPath, x, y);
        // Guess and the refinement both work on the arrays just rewritten, so they see the same
        // values the file holds.
        double[] guess = Guess(x, y, reference);
        string inscription;
        lock (textServices) { inscription = FitText(setup, reference, guess); }
        cancellationToken.ThrowIfCancellationRequested();
        // The refiner uses the same folder, so the Experimental object's "reference.xy" resolves
        // to the rewritten file, and its refinement memory is cleared before each fit.
        telchar.SetWorkFolder(folder, WorkName);
        telchar.ResetRefinementMemory();
        TelcharAsymmetryFit fit = await telchar.RefineWithAsymmetryReviewAsync(inscription,
            TelcharRunOptions.Default with { MaxSteps = MaxSteps, Progress = progress },
            cancellationToken).ConfigureAwait(false);
        AnalyticProfileValues? values;
        lock (textServices) { values = ReadValues(fit.Text); }
        // Chi² and Rwp are recomputed from the final parameters.
        await ExecuteAsync(interpreter, fit.Text, cancellationToken).ConfigureAwait(false);
        bool success = interpreter.GetErrors().Count == 0;
        double chi2 = success ? interpreter.GetChi2() : double.NaN;
        double rwp = success ? Rwp(interpreter.GetChartData(), y) : double.NaN;
        // Success needs four things: a clean interpreter run, values that read back, no exception
        // from the refiner, and a message that does not start with "Refinement failed".
        bool isSuccess = success && values is not null && fit.Result.Exception is null
            && fit.Result.Message?.StartsWith("Refinement failed", StringComparison.Ordinal) != true;
        return new AnalyticProfileFit(values, chi2, rwp, isSuccess,
            AnalyticProfileFitQuality.Classify(isSuccess, rwp, reference.Warnings),
            fit.AsymmetryRecord);
    }

    /// <summary>
    /// The reason comes first and the reference warnings follow, joined by "; ", with no values and
    /// empty asymmetry records.
    /// </summary>
    private static AnalyticProfileFit Failed(ReferenceSimulation reference, string reason)
        => new(null, double.NaN, double.NaN, false,
            string.Join("; ", new[] { reason }.Concat(reference.Warnings)), []);

    private Pools NewPools()
    {
        return new Pools(textServices);
    }

    private static Interpreter NewInterpreter(string folder)
    {
        Interpreter interpreter = new();
        // A no-op handler, so the interpreter's progress reports are dropped.
        interpreter.SetProgressNotification(new Progress<PelreniaProgressArgument>(_ => { }));
        interpreter.SetWorkFolder(folder, WorkName);
        return interpreter;
    }

    /// <summary>
    /// WaitAsync only stops the wait on cancellation; the interpreter task itself receives no
    /// token.
    /// </summary>
    private static async Task ExecuteAsync(Interpreter interpreter, string text,
        CancellationToken cancellationToken)
        => await interpreter.ExecuteTaskAsync('0', text).WaitAsync(cancellationToken).ConfigureAwait(false);

    // --- numeric solving ------------------------------------------------------------

    internal static (double[] X, double[] Y) ReadData(string path)
    {
        if (!File.Exists(path))
            return ([], []);
        List<double> xs = [], ys = [];
        foreach (string line in File.ReadLines(path))
        {
            // Space, tab, semicolon and comma all separate fields, so a decimal comma is not read
            // as one. Rows with fewer than two parseable numbers are skipped, and extra columns
            // are ignored.
            string[] parts = line.Split([' ', '\t', ';', ','],
                StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length >= 2
                && double.TryParse(parts[0], NumberStyles.Float, CultureInfo.InvariantCulture, out double x)
                && double.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out double y))
            { xs.Add(x); ys.Add(y); }
        }
        return (xs.ToArray(), ys.ToArray());
    }

    private static void WriteData(string path, double[] x, double[] y)
    {
        // The "R" format round-trips each double exactly; 24 characters per row is only a capacity
        // estimate.
        StringBuilder builder = new(x.Length * 24);
        for (int i = 0; i < x.Length; i++)
            builder.Append(x[i].ToString("R", CultureInfo.InvariantCulture)).Append(' ')
                .Append(y[i].ToString("R", CultureInfo.InvariantCulture)).Append('\n');
        File.WriteAllText(path, builder.ToString());
    }

    /// <summary>
    /// Half-height widths are measured on the data itself, per reflection, because Scherrer
    /// broadening is not resolution: narrow grains widen far beyond the resolved instrumental
    /// width. A pure Scherrer profile is a Lorentzian along 2θ, and a Lorentzian in 2θ has a
    /// half-width perpendicular to the arc equal to the arc distance times tan(θ); squared,
    /// that is linear in tan(θ)², which is exactly the W model `tan²θ+tanθ+const`. The Lorentz
    /// term starts near zero: a reference profile has no measurable Lorentzian part, and a
    /// blind start would freeze Gaussian records into Cauchy shape.
    /// </summary>
    internal static double[] Guess(double[] x, double[] y, ReferenceSimulation reference)
    {
        double lorentzX = LorentzGuessX;
        double lorentzFraction = LorentzGuessFraction * reference.FwhmMinDeg;
        // Used when too few widths are measured or the quadratic is unusable: a constant width
        // term of FwhmMinDeg².
        double[] fallback = [0, 0, reference.FwhmMinDeg * reference.FwhmMinDeg, 0, lorentzX,
            lorentzFraction];
        List<(double X, double W2)> samples = [];
        IReadOnlyList<double> positions = reference.Positions;
        for (int i = 0; i < positions.Count; i++)
        {
            // Each reflection's window runs between the midpoints to its neighbours, with 4 and
            // 150 as the outer limits. For positions 20, 30 and 45 the windows are 4–25, 25–37.5
            // and 37.5–150.
            double from = i == 0 ? 4.0 : (positions[i - 1] + positions[i]) / 2.0;
            double to = i == positions.Count - 1 ? 150.0 : (positions[i] + positions[i + 1]) / 2.0;
            double width = HalfHeightWidth(x, y, from, to);
            // The test also drops NaN widths. The abscissa is tan of half the position in radians,
            // so a peak at 60 gives tan 30° ≈ 0.577.
            if (width > 0)
                samples.Add((Math.Tan(positions[i] / 2.0 * Math.PI / 180.0), width * width));
        }
        // Three points are needed for a quadratic in tan; otherwise keep the constant.
        if (samples.Count < 3)
            return fallback;
        // 3×3 least squares through the normal equations, solved by Cramer's rule.
        double[,] a = new double[3, 3];
        double[] rhs = new double[3];
        // Accumulates Σ basisᵢ·basisⱼ into a and Σ basisᵢ·W² into rhs, the normal equations for W²
        // = c₀t² + c₁t + c₂.
        foreach ((double t, double w2) in samples)
        {
            double[] basis = [t * t, t, 1.0];
            for (int i = 0; i < 3; i++)
            {
                rhs[i] += basis[i] * w2;
                for (int j = 0; j < 3; j++)
                    a[i, j] += basis[i] * basis[j];
            }
        }
        double[]? coefficients = Solve3(a, rhs);
        if (coefficients is null)
            return fallback;
        // W²(θ) must be positive over the whole range.
        for (double angle = 4; angle <= 150; angle++)
        {
            double t = Math.Tan(angle / 2.0 * Math.PI / 180.0);
            if (!(coefficients[0] * t * t + coefficients[1] * t + coefficients[2] > 0))
                return fallback;
        }
        // Six values, matching the six psVoigt parameters that ReadValues requires.
        return [coefficients[0], coefficients[1], coefficients[2], 0, lorentzX, lorentzFraction];
    }

    /// <summary>Full width at half maximum above the flat background of 10 counts.</summary>
    private static double HalfHeightWidth(double[] x, double[] y, double from, double to)
    {
        // upper is the first sample at or above from, and lower is the last at or below to. A
        // window holding fewer than two samples gives NaN.
        int upper = Array.FindIndex(x, v => v >= from);
        int lower = Array.FindLastIndex(x, v => v <= to);
        if (upper < 0 || lower <= upper)
            return double.NaN;
        int peak = upper;
        for (int i = upper; i <= lower; i++)
            if (y[i] > y[peak])
                peak = i;
        // Halfway between the flat background of 10 counts and the peak maximum.
        double half = 10.0 + (y[peak] - 10.0) / 2.0;
        // Walk each side to its half-height crossing.
        int left = peak;
        // If a walk reaches the window edge without dropping below half, the check below returns
        // NaN, since the crossing lies outside the window.
        while (left > upper && y[left] >= half)
            left--;
        int right = peak;
        while (right < lower && y[right] >= half)
            right++;
        if (y[left] >= half || y[right] >= half)
            return double.NaN;
        // Interpolates linearly between the sample below half and its neighbour above. With 90 at
        // 10.0 and 130 at 10.1, a half height of 110 crosses at 10.05.
        double interpolation = (half - y[left]) * (x[left + 1] - x[left]) / (y[left + 1] - y[left]);
        double low = x[left] + interpolation;
        // Mirrors the left side, interpolating between right−1, which is at or above half, and
        // right, which is below it.
        double trailing = (half - y[right - 1]) * (x[right] - x[right - 1]) / (y[right] - y[right - 1]);
        double high = x[right - 1] + trailing;
        return high - low;
    }

    private static double[]? Solve3(double[,] a, double[] b)
    {
        // Cofactor expansion along the first row.
        double Det(double[,] m) => (m[0, 0] * (m[1, 1] * m[2, 2] - m[1, 2] * m[2, 1]))
            - (m[0, 1] * (m[1, 0] * m[2, 2] - m[1, 2] * m[2, 0]))
            + (m[0, 2] * (m[1, 0] * m[2, 1] - m[1, 1] * m[2, 0]));
        double det = Det(a);
        // The negated comparison rejects a zero or NaN determinant; IsFinite rejects an infinite
        // one.
        if (!(Math.Abs(det) > 0) || !double.IsFinite(det))
            return null;
        double[] result = new double[3];
        for (int column = 0; column < 3; column++)
        {
            // Cramer's rule: the column for each unknown is replaced by b on a copy, and that
            // determinant is divided by det(a).
            double[,] m = (double[,])a.Clone();
            for (int row = 0; row < 3; row++)
                m[row, column] = b[row];
            result[column] = Det(m) / det;
        }
        return result;
    }

    // --- reading the fitted text back ------------------------------------------------

    private static bool Is(ObjectFields o, string objectClass)
        => string.Equals(o.ObjectClass, objectClass, StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Parameters are ordered by their third tuple element before each text is evaluated; a null
    /// list gives an empty array.
    /// </summary>
    internal static double[] Numbers(ObjectFields o)
        => (o.Parameters ?? [])
            .OrderBy(p => p.Item3)
            .Select(p => FpaValueReader.Evaluate(p.Item2))
            .ToArray();

    /// <summary>
    /// Reads the six fitted profile values and the aperture constants back from the
    /// refined text.
    /// </summary>
    internal AnalyticProfileValues? ReadValues(string inscription)
    {
        Pools pools = NewPools();
        pools.SetLines(Methods.GetLineList(inscription));
        List<ObjectFields> objects = textServices.GetObjects(ref inscription, pools);
        // The first object that has a class is treated as the diffraction object, and psVoigt is
        // searched among its children.
        int diffraction = objects.FindIndex(o => o.ObjectClass is not null);
        List<ObjectFields>? children = diffraction < 0 ? null : objects[diffraction].Children;
        int function = children?.FindIndex(o => Is(o, "psVoigt")) ?? -1;
        if (function < 0)
            return null;
        double[] values = Numbers(children![function]);
        if (values.Length != 6 || values.Any(v => !double.IsFinite(v)))
            return null;
        List<ObjectFields> modifiers = children[function].Children ?? [];
        // Split is looked up under the psVoigt object and Circle beside it. If both are present,
        // Split wins.
        int split = modifiers.FindIndex(o => Is(o, "Split"));
        int circle = children.FindIndex(o => Is(o, "Circle"));
        (AsymmetryCorrection kind, double[]? constants) = split >= 0
            ? (AsymmetryCorrection.Split, Numbers(modifiers[split]))
            : circle >= 0
                ? (AsymmetryCorrection.Circle, Numbers(children[circle]))
                : (AsymmetryCorrection.None, null);
        // Constants must be exactly three finite numbers, or the whole read returns null.
        if (constants is not null && (constants.Length != 3 || constants.Any(v => !double.IsFinite(v))))
            return null;
        return new AnalyticProfileValues(values, kind, constants);
    }

    // --- text generation -------------------------------------------------------------

    /// <summary>
    /// The reference peaks are drawn from its own reflections, and the analytic function
    /// replaces the modified one. The parameters of that function start as numbers but
    /// carry the <c>#</c> nodes, so they are refinable from the Pelrenia side as well.
    /// </summary>
    private string FitText(DiffractometerSetup setup, ReferenceSimulation reference,
        double[] guess)
    {
        Pools pools = NewPools();
        FpaExport instrument = exportBuilder.BuildInstrument(setup);
        // Every finite instrument parameter gets a '#' prefix; comments and non-finite values are
        // left unchanged.
        instrument = instrument with
        {
            Entries = [.. instrument.Entries.Select(Fixed)]
        };
        List<ObjectFields> objects = new InscriptionWriter(textServices, pools)
            .BuildAnalyticObjects(instrument, new AnalyticProfileValues(guess,
                AsymmetryCorrection.None, []));
        // A Chebyshev background starting at 10 counts, the same flat level HalfHeightWidth
        // assumes, written with a '#' prefix.
        objects.Add(new ObjectFields(pools, "Chebyshev",
            [(NodeType.Real, '#' + InscriptionWriter.Number(10), 0)], [], 0, 0));
        // The reflection positions and the value 1000 are written with an '@' prefix rather than
        // '#'.
        objects.Add(ReferenceSimulationBuilder.ReflectionPhase(pools,
            reference.Positions.Select(p => "@" + InscriptionWriter.Number(p)),
            "@" + InscriptionWriter.Number(1000)));
        FpaExportEntry Fixed(FpaExportEntry entry)
        {
            if (entry.IsComment)
                return entry;
            return entry with
            {
                Parameters = [.. entry.Parameters.Select(p =>
                    double.IsFinite(p.Value)
                        ? p with { Text = '#' + InscriptionWriter.Number(p.Value) } : p)]
            };
        }
        // Everything is nested under an Experimental object naming reference.xy, the file
        // rewritten before Guess.
        return textServices.GetPelreniaText([new ObjectFields(pools, "Experimental",
            [(NodeType.Text, "\"reference.xy\"", 0)],
            objects, 0, 0)], 0);
    }

    /// <summary>The weighted profile residual of the calculated pattern against the reference data.</summary>
    private static double Rwp(PelreniaChartData data, double[] y)
    {
        // The first calculated series must match the reference length. Only positive counts enter,
        // each weighted by 1/y. For y = [100, 400] and a model of [90, 420], the residual is 1 + 1
        // = 2 and the weight is 500, so Rwp = √0.004 ≈ 0.063.
        if (data.Yc.Length == 0 || data.Yc[0].Length == 0 || data.Yc[0][0].Length != y.Length)
            return double.NaN;
        double[] model = data.Yc[0][0];
        double residual = 0, weight = 0;
        for (int i = 0; i < y.Length; i++)
        {
            if (!(y[i] > 0))
                continue;
            double d = y[i] - model[i];
            residual += d * d / y[i];
            weight += y[i];
        }
        return weight > 0 ? Math.Sqrt(residual / weight) : double.NaN;
    }
}
