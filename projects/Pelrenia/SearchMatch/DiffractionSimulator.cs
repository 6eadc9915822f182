using System.Globalization;
using Pelrenia.CIF;
using Pelrenia.Results;

namespace Pelrenia.SearchMatch;

using Interpreter = global::Pelrenia.Interpreter.Interpreter;

/// <summary>
/// Simulates the powder diffraction pattern of a structure — the forward counterpart to
/// search-match, which is the inverse of this.
/// </summary>
/// <remarks>
/// <para>
/// The model's cell text is run through the interpreter together with a generated grid, in a
/// temporary work folder of its own, and the pattern is read back from the chart data
/// (<c>X</c> and <c>Yc</c>).
/// </para>
/// <para>
/// The interpreters hold state, so a simulator serialises its jobs on <see cref="gate"/>; create one
/// per worker when running several simulations at once.
/// </para>
/// </remarks>
public sealed class DiffractionSimulator : IDiffractionSimulator, IDisposable
{
    private const string DataFileName = "simulated.xy";

    private readonly IStructureEditor editor;
    private readonly Interpreter interpreter;
    private readonly Interpreter reflectionsInterpreter;
    private readonly string workFolder;
    private readonly SemaphoreSlim gate = new(1, 1);
    private bool disposed;

    /// <param name="editor">
    /// The structure editor that writes the model's cell text; a default one when <c>null</c>.
    /// </param>
    public DiffractionSimulator(IStructureEditor? editor = null)
    {
        this.editor = editor ?? new StructureEditor(null);
        interpreter = CreateInterpreter();
        reflectionsInterpreter = CreateInterpreter();

        workFolder = Path.Combine(
            Path.GetTempPath(),
            "Pelrenia",
            "DiffractionSimulator",
            Guid.NewGuid().ToString("N", CultureInfo.InvariantCulture));
        Directory.CreateDirectory(workFolder);
    }

    private static Interpreter CreateInterpreter()
    {
        Interpreter value = new Interpreter();
        value.SetProgressNotification(new Progress<PelreniaProgressArgument>(static _ => { }));
        value.SetFunctionLimitReader(false);
        return value;
    }

    /// <summary>The pattern-calculation interpreter's work folder. For tests.</summary>
    internal string WorkFolder => workFolder;

    /// <summary>Simulates the request's pattern on a thread-pool worker — never the UI thread.</summary>
    public Task<SimulatedPattern?> SimulateAsync(SimulationRequest request, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(request);
        return Task.Run(() => Simulate(request, cancellationToken), CancellationToken.None);
    }

    /// <summary>
    /// Simulates the request's pattern. Blocks until any simulation already in flight finishes,
    /// and returns <c>null</c> if the wait is cancelled.
    /// </summary>
    public SimulatedPattern? Simulate(SimulationRequest request, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(request);
        ObjectDisposedException.ThrowIf(disposed, this);

        if (cancellationToken.IsCancellationRequested)
            return null;

        // The cell text is written before the gate is taken, so the editor never runs under the
        // lock and a cancelled wait still costs this call.
        string cellText = editor.ToCellText(request.Model, "Diffraction Simulator");

        try
        {
            // Cancellation during the wait is reported as a null result, the same as cancellation
            // before it; no exception reaches the caller.
            gate.Wait(cancellationToken);
        }
        catch (OperationCanceledException)
        {
            return null;
        }

        try
        {
            return Run(request, cellText, cancellationToken);
        }
        finally
        {
            // Released only after Run returns or throws, so the two interpreters and the shared
            // data file are never driven by two jobs at once.
            gate.Release();
        }
    }

    /// <summary>The gate every simulation must hold while it drives the interpreter. For tests.</summary>
    internal SemaphoreSlim RunGate => gate;

    /// <remarks>
    /// The pattern is calculated first, on its own. When reflections are asked for and that calculation
    /// reported no errors, the noise-free scan is written to the work folder and a second interpreter
    /// reads it, runs the calculation and then the results task, whose first phase supplies the
    /// reflections and the cell.
    /// </remarks>
    private SimulatedPattern? Run(SimulationRequest request, string cellText, CancellationToken cancellationToken)
    {
        bool withReflections = request.WithReflections;

        // Set on every run rather than once in the constructor, so each job points the interpreter
        // at this simulator's own folder.
        interpreter.SetWorkFolder(workFolder, "Diffraction Simulator");

        // Pattern only, computed on its own.
        using (CancellationTokenRegistration registration = cancellationToken.Register(() => interpreter.ExecuteCancel()))
        {
            interpreter.ExecuteTaskAsync('I', BuildInscription(request, cellText)).GetAwaiter().GetResult();
        }

        // A cancelled run may leave partial chart data, so it is discarded instead of returned.
        if (cancellationToken.IsCancellationRequested)
            return null;

        List<string> errors = interpreter.GetErrors().Select(static e => e.ErrorToString()).ToList();
        PelreniaChartData chart = interpreter.GetChartData();
        // Only the first experimental's segments are used, joined in order; a missing or empty
        // chart gives empty arrays, which skip the reflections pass below.
        double[] t = FirstExperimental(chart.X);
        double[] yc = FirstExperimental(chart.Yc);

        SimulationNoise? noise = request.Noise;
        // Noise is applied to the returned intensities only; yc stays noise-free for the file
        // written below.
        double[] yo = noise is null ? yc : PoissonNoise.Apply(yc, noise.MaxCounts, noise.Seed);

        // Any early exit still returns the pattern, with no reflections and a null cell, so
        // callers always get the grid they asked for when not cancelled.
        if (errors.Count > 0 || !withReflections || t.Length == 0)
        {
            return new SimulatedPattern(
                t,
                yo,
                Array.Empty<SimulatedReflection>(),
                null,
                errors);
        }

        // Write the noise-free scan out so the second inscription reads the same grid.
        File.WriteAllLines(Path.Combine(workFolder, DataFileName), t.Select((z, i) =>
            z.ToString("R", CultureInfo.InvariantCulture) + " " + (yc[i] + 1.0d).ToString("R", CultureInfo.InvariantCulture)));

        string reflectionsInscription = BuildInscription(request, cellText, DataFileName);

        reflectionsInterpreter.SetWorkFolder(workFolder, "Diffraction Simulator");

        using (CancellationTokenRegistration reflectionRegistration =
            cancellationToken.Register(() => reflectionsInterpreter.ExecuteCancel()))
        {
            // The calculation must finish without errors before the results task '0' runs, since
            // the results come from its state.
            reflectionsInterpreter.ExecuteTaskAsync('I', reflectionsInscription).GetAwaiter().GetResult();

            if (!cancellationToken.IsCancellationRequested && reflectionsInterpreter.GetErrors().Count == 0)
                reflectionsInterpreter.ExecuteTaskAsync('0', reflectionsInscription).GetAwaiter().GetResult();
        }

        if (cancellationToken.IsCancellationRequested)
            return null;

        // Replaces the first pass's list, which was empty to get this far.
        errors = reflectionsInterpreter.GetErrors().Select(static e => e.ErrorToString()).ToList();

        if (errors.Count > 0)
        {
            return new SimulatedPattern(
                t,
                yo,
                Array.Empty<SimulatedReflection>(),
                null,
                errors);
        }

        ResultsMain? results = reflectionsInterpreter.GetResults();
        ResultsPhase? phase = results?.Experimentals?.FirstOrDefault()?.Phases?.FirstOrDefault();

        if (phase is null)
        {
            return new SimulatedPattern(
                t,
                yo,
                Array.Empty<SimulatedReflection>(),
                null,
                errors);
        }

        List<SimulatedReflection> reflections = new(phase.Reflections.Count);
        foreach (ResultsReflection reflection in phase.Reflections)
        {
            if (reflection.H is int h && reflection.K is int k && reflection.L is int l)
            {
                reflections.Add(new SimulatedReflection(
                    h,
                    k,
                    l,
                    reflection.D!.Value,
                    reflection.TwoTheta!.Value,
                    reflection.F!.Value,
                    reflection.I!.Value));
            }
        }

        return new SimulatedPattern(
            t,
            yo,
            reflections,
            phase.Cell,
            errors);
    }

    /// <summary>Builds the inscription for one simulation.</summary>
    /// <param name="request">The structure, source and grid.</param>
    /// <param name="cellText">The model's cell text.</param>
    /// <param name="dataFile">
    /// The scan to read, or <c>null</c> to evaluate the requested 2θ interval.
    /// </param>
    internal static string BuildInscription(
        SimulationRequest request,
        string cellText,
        string? dataFile = null)
    {
        SimulationRadiation radiation = request.Radiation;
        // A doublet needs both a positive second wavelength and a positive ratio; otherwise the
        // source is treated as single-line, with zeros for both.
        bool doublet = radiation.Lambda2 is > 0.0d && radiation.Ratio > 0.0d;
        double lambda1 = radiation.Lambda1;
        double lambda2 = doublet ? radiation.Lambda2 ?? 0.0d : 0.0d;

        List<string> lines = ProfileFitScriptBuilder.BuildRadiation(
                lambda1,
                lambda2,
                doublet ? radiation.Ratio : 0.0d,
                !doublet)
            .Split('\n')
            .ToList();

        // A monochromator angle of 0 is the setting the attached note ties to the Lorentz
        // correction.
        lines.Add("MonochromatorTwoTheta 0 // to apply Lorentz correction");

        lines.Add("psVoigt 0.0001 0 0.02 0 0.5 0 0");

        lines.Add("Chebyshev 0");

        // Without a data file the inscription evaluates its own grid over the requested interval.
        if (dataFile is null)
        {
            // Invariant formatting keeps a decimal point whatever the thread culture; at least one
            // decimal and up to eight are written, for example 0.02 as 0.02 and 5 as 5.0.
            lines.Add(FormattableString.Invariant(
                $"Interval {request.TwoThetaMin:0.0#######} {request.TwoThetaMax:0.0#######} {request.Step:0.0#######}"));
        }

        SearchMatchPhaseScriptBuilder.PhaseBlock block = new(
            "Simulator",
            1,
            cellText,
            ProfileLines(request));
        // The data file name doubles as the inscription's data name; without one, the fixed name
        // is used.
        return SearchMatchPhaseScriptBuilder.BuildFromLines(dataFile ?? "simulator", lines, [block]);
    }

    /// <summary>
    /// The model's declared microstructure as the phase's profile lines, or <c>null</c> when none are declared.
    /// </summary>
    private static string? ProfileLines(SimulationRequest request)
    {
        IReadOnlyList<string>? profile = request.Microstructure?.ProfileLines(request.Model);

        // An empty list is treated like none, so the phase gets no profile lines at all rather
        // than an empty block.
        return profile is { Count: > 0 }
            ? string.Join("\n", profile)
            : null;
    }

    private static double[] FirstExperimental(double[][][] data)
    {
        double[][]? first = data is { Length: > 0 } ? data[0] : null;
        return first is null ? Array.Empty<double>() : first.Where(static s => s is not null).SelectMany(static s => s!).ToArray();
    }

    public void Dispose()
    {
        if (disposed)
            return;

        disposed = true;
        // Disposing while a job holds the gate makes its Release throw; the work folder is also
        // removed under it.
        gate.Dispose();

        try
        {
            // Failures to delete the folder are swallowed, so Dispose does not throw over a
            // leftover temporary folder.
            Directory.Delete(workFolder, true);
        }
        catch (IOException)
        {
        }
        catch (UnauthorizedAccessException)
        {
        }
    }
}
