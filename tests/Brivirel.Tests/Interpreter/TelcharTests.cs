/*
 * Tests Telchar against synthetic silicon data. WriteDataAsync runs a truth inscription and writes
 * its calculated profile plus deterministic noise to data.xy. A work inscription with perturbed
 * starting values then reads that file and is run through Telchar, and the Rwp of the result is
 * compared with the start. Other tests take the same data through WorkRunner and the run history
 * store, fit iron peaks with ProfileFitService, and adjust problem parameters in text. Truth and
 * work runs use separate work names in one temporary folder, so data.xy must be written before any
 * work run reads it.
 */
using System.Globalization;
using Pelrenia.Runs;
using Pelrenia.Telchar;

namespace Brivirel.Tests.Interpreter;

public sealed class TelcharTests : IDisposable
{
    private readonly string folder = Directory.CreateTempSubdirectory("telchar").FullName;

    public void Dispose() => Directory.Delete(folder, true);

    /// <summary>Silicon under Cu Kα1; the truth computes the data over an Interval, the work reads data.xy.</summary>
    private static string Inscription(string source, double a, double scale, double background) => string.Join("\n",
        $"Experimental \"{source}\"",
        "\tRadiation 1.5406 1",
        "\tMonochromatorTwoTheta 0",
        "\tpsVoigt 0 0 0.01 0 0.5 0 0",
        FormattableString.Invariant($"\tChebyshev {background}"),
        source == "truth" ? "\tInterval 20 80 0.02" : "\tZero 0",
        "\tPhase \"Si\"",
        FormattableString.Invariant($"\t\tScale {scale}"),
        FormattableString.Invariant($"\t\tCell \"F d -3 m:2\" {a}"),
        "\t\t\tSi 1/8 1/8 1/8 1 0.005");

    private async Task WriteDataAsync()
    {
        var truth = new global::Pelrenia.Interpreter.Interpreter();
        truth.SetWorkFolder(folder, "truth");
        // The truth is a = 5.4309 Å with scale 1000 and background 1000; the work inscriptions
        // below start away from these values.
        await truth.ExecuteTaskAsync('I', Inscription("truth", 5.4309, 1000, 1000));
        var chart = truth.GetChartData();
        // The noise is √y·sin(1.7·i): deterministic, so every run sees the same data, and scaled
        // like counting noise. For example, a point with y = 400 moves by at most ±20.
        File.WriteAllLines(Path.Combine(folder, "data.xy"), chart.X[0][0].Select((x, i) =>
            FormattableString.Invariant($"{x} {chart.Yc[0][0][i] + System.Math.Sqrt(chart.Yc[0][0][i]) * System.Math.Sin(i * 1.7)}")));
    }

    private async Task<double> RwpOfAsync(string text)
    {
        var interpreter = new global::Pelrenia.Interpreter.Interpreter();
        interpreter.SetWorkFolder(folder, "work");
        await interpreter.ExecuteTaskAsync('I', text);
        // Errors are checked before reading Rwp, so a failed run cannot pass a comparison by
        // accident.
        Assert.Empty(interpreter.GetErrors());
        return interpreter.GetRwp();
    }

    [Fact]
    public async Task Telchar_releases_the_parameters_of_a_perturbed_work_and_lowers_Rwp()
    {
        await WriteDataAsync();
        // Starts off the truth: a 5.4285 vs 5.4309, scale 850 vs 1000, background 800 vs 1000.
        string start = Inscription("data.xy", 5.4285, 850, 800);
        double before = await RwpOfAsync(start);
        var telchar = new Telchar();
        telchar.SetWorkFolder(folder, "work");
        var lines = new List<string>();
        // 40 caps the steps. The synchronous progress records each message on the reporting
        // thread, so the list is complete when RunAsync returns and can be printed if the Rwp
        // assertion fails.
        var result = await telchar.RunAsync(start, 40, new SynchronousProgress(m => lines.Add(m.ToString())));

        string final = Assert.IsType<string>(result.Object);
        Assert.Contains("Scale @", final);
        // The final text is run again from scratch to measure its own Rwp, which must fall below a
        // third of the starting value.
        double after = await RwpOfAsync(final);
        Assert.True(after < before / 3, $"Rwp {before} -> {after}\n{string.Join("\n", lines)}");
        Assert.Contains(lines, l => l.Contains("[Release]"));
    }

    [Fact]
    public async Task WorkRunner_runs_a_Workfile_through_Telchar_with_real_results_and_its_run_enters_the_history()
    {
        await WriteDataAsync();
        string text = Inscription("data.xy", 5.4285, 850, 800);
        File.WriteAllText(Path.Combine(folder, "Workfile.sin"), text);
        var runner = new WorkRunner();
        runner.SetWork(folder, "work");
        // The run gets the content read back from Workfile.sin, with the same 40-step cap as the
        // direct Telchar test.
        var outcome = await runner.RunAsync(new WorkRunRequest(File.ReadAllText(Path.Combine(folder, "Workfile.sin")), WorkRunModes.Telchar) { TelcharMaxSteps = 40 });

        Assert.Empty(outcome.Errors);
        Assert.True(outcome.Rwp < await RwpOfAsync(text) / 3, $"Rwp {outcome.Rwp}: {outcome.TelcharMessage}");
        // The refined cell edge must come back to the truth's 5.4309 to three decimals.
        Assert.Equal(5.4309, outcome.Results!.Experimentals[0].Phases[0].Cell.A.Value, 3);

        var history = new RunHistoryStore();
        // Begin returns a pending entry that Complete closes with the outcome. List must then hold
        // exactly that one entry, carrying the same Rwp.
        var pending = history.Begin(folder, "telchar", WorkRunModes.Telchar, text);
        Assert.True(history.Complete(pending, new RunHistoryCompletion("completed", outcome.Chi2, outcome.Rwp, outcome.FinalInscription)).Ok);
        var entry = Assert.Single(history.List(folder));
        Assert.Equal(outcome.Rwp, entry.Rwp);
    }

    /// <summary>The profile fit of the processing window: seeded peaks of an iron pattern refined by Telchar, a missing one added.</summary>
    [Fact]
    public async Task The_profile_fit_service_refines_seeded_peaks_and_adds_the_missing_one()
    {
        var truth = new global::Pelrenia.Interpreter.Interpreter();
        truth.SetWorkFolder(folder, "truth");
        await truth.ExecuteTaskAsync('I', "Experimental \"truth\"\n\tRadiation 1.5406 1\n\tpsVoigt 0 0 0.02 0 0.5 0 0\n\tChebyshev 50\n\tInterval 40 105 0.02\n\tPhase \"Fe\"\n\t\tScale 1\n\t\tCell \"I m -3 m\" 2.8665\n\t\t\tFe 0 0 0 1 0.003");
        var chart = truth.GetChartData();
        File.WriteAllLines(Path.Combine(folder, "iron.xy"), chart.X[0][0].Select((x, i) => FormattableString.Invariant($"{x} {chart.Yc[0][0][i] + System.Math.Sqrt(chart.Yc[0][0][i]) * System.Math.Sin(i * 1.7)}")));
        // The tallest calculated point sets the seed heights below: top, top/6 and top/4.
        double top = chart.Yc[0][0].Max();

        // Three seeds sit near the iron peaks at 44.6, 65.1 and 82.4° with widths of 0.15 to
        // 0.18°; the refinement is capped at 30 steps.
        var fit = await new global::Pelrenia.SearchMatch.ProfileFitService().FitAsync(folder, ["iron.xy"], [44.6, 65.1, 82.4], [top, top / 6, top / 4], [0.15, 0.16, 0.18], 50,
            new global::Pelrenia.SearchMatch.Contracts.ProfileFitRequest { IsMonochromatic = true, Lambda1 = 1.5406, MaxRefinementSteps = 30 });

        // The peak at 98.95° was not seeded: the review of the peak list adds it from the residual.
        Assert.False(fit.HasErrors, string.Join("; ", fit.Errors));
        // Positions are rounded to 0.1° and sorted, so the order in which peaks were found does
        // not matter. The seeds may settle slightly (44.6 to 44.7), and a fourth peak must appear
        // at 98.9.
        Assert.Equal([44.7, 65.0, 82.3, 98.9], fit.Peaks.Select(p => System.Math.Round(p.Position, 1)).Order());
        Assert.True(fit.Chi2 < 1, $"χ² {fit.Chi2}");
    }

    [Fact]
    public void Two_problems_on_one_parameter_nudge_it_once()
    {
        // The same problem is passed twice. The parameter must still rise only once, from 1 to
        // 1.05 rather than to 1.05² = 1.1025, and be reported once in changed.
        var problem = new TelcharTextTools.ProblemAdjust(2, 0, 1, global::Pelrenia.Objects.ParameterProblemAction.Increase);
        var (text, changed) = TelcharTextTools.AdjustProblemParameters(new global::Pelrenia.Objects.PelreniaTextServices(), "Phase \"Si\"\n\tScale @1", [problem, problem], false);

        Assert.Equal("Phase \"Si\"\n\tScale @1.05", text);
        Assert.Single(changed);
    }

    /// <summary>
    /// Report calls through on the caller's thread. Progress&lt;T&gt; would post to a captured
    /// context instead, and messages could still be pending when RunAsync returns.
    /// </summary>
    private sealed class SynchronousProgress(Action<TelcharMessage> report) : IProgress<TelcharMessage>
    {
        public void Report(TelcharMessage value) => report(value);
    }
}
