using Brivirel.Business.Main;

namespace Brivirel.Tests.Main;

/// <summary>A work's Workfile.sin run as the program runs it: through the JobRunner the factory builds.</summary>
public sealed partial class JobRunnerTests : IDisposable
{
    private readonly string folder = Directory.CreateTempSubdirectory("jobrunner").FullName;

    public void Dispose() => Directory.Delete(folder, true);

    private static string Inscription(string source, string a, string scale, string background) => string.Join("\n",
        $"Experimental \"{source}\"",
        "\tRadiation 1.5406 1",
        "\tMonochromatorTwoTheta 0",
        "\tpsVoigt 0 0 0.01 0 0.5 0 0",
        $"\tChebyshev {background}",
        source == "truth" ? "\tInterval 20 80 0.02" : "\tZero 0",
        "\tPhase \"Si\"",
        $"\t\tScale {scale}",
        $"\t\tCell \"F d -3 m:2\" {a}",
        "\t\t\tSi 1/8 1/8 1/8 1 0.005");

    // Job: Run (Marathon) refines a perturbed silicon work: the refined text comes back and Rwp drops.
    [Fact]
    public async Task A_Workfile_run_through_JobRunner_refines_the_work_and_gives_its_results()
    {
        File.WriteAllText(Path.Combine(folder, "Workfile.sin"), await WriteWorkAsync());

        var terminal = new List<string>();
        var job = new JobRunnerFactory().Create(p => terminal.Add(p.Terminal));
        job.SetWork(folder, "work");
        string text = File.ReadAllText(Path.Combine(folder, "Workfile.sin"));
        await job.RunInterpret('I', text);
        double before = (await job.GetResults())!.Rwp;
        await job.RunInterpret('M', text);

        Assert.Empty(job.GetErrors());
        Assert.False(job.IsRunning);
        var results = (await job.GetResults())!;
        Assert.True(results.Rwp < before / 5, $"Rwp {before} -> {results.Rwp}");
        Assert.Equal(5.4309, results.Experimentals[0].Phases[0].Cell.A.Value, 3);
        Assert.StartsWith("a = @5.430", job.GetSinText());
    }

    // Reload objects ('r', passed on every work change) reads no text: a new work's still-empty editor
    // gives no syntax error.
    [Fact]
    public async Task Reload_objects_reads_no_text()
    {
        var job = new JobRunnerFactory().Create(_ => { });
        job.SetWork(folder, "work");
        await job.RunInterpret('r', "");
        Assert.Empty(job.GetErrors());
    }

    // A chart overlay's pass after Reload objects reads and evaluates nothing: no χ² of the text before the edit.
    [Fact]
    public async Task A_phases_overlay_after_Reload_objects_evaluates_nothing()
    {
        var job = new JobRunnerFactory().Create(_ => { });
        job.SetWork(folder, "work");
        await job.RunInterpret('I', Inscription("truth", "5.4309", "1000", "1000"));
        await job.RunInterpret('r', "");
        Assert.Empty((await job.GetPhasesData()).Phases);
        Assert.True(double.IsNaN(job.GetChi2()));
    }

    // Job: run history. A finished run keeps its summary though nothing asked for its results (the results page never opened).
    [Fact]
    public async Task A_recorded_run_keeps_its_summary_without_its_results_being_read()
    {
        var truth = new global::Pelrenia.Interpreter.Interpreter();
        truth.SetWorkFolder(folder, "truth");
        await truth.ExecuteTaskAsync('I', Inscription("truth", "5.4309", "1000", "1000"));
        var chart = truth.GetChartData();
        File.WriteAllLines(Path.Combine(folder, "data.xy"), chart.X[0][0].Select((x, i) => FormattableString.Invariant($"{x} {chart.Yc[0][0][i]}")));
        string text = "a = @5.428\n" + Inscription("data.xy", "a", "@850", "@800");
        var history = new global::Pelrenia.Runs.RunHistoryStore();
        var job = new JobRunner(_ => { }, runHistory: new global::Pelrenia.Runs.RunHistoryRecorder(history));
        job.SetWork(folder, "work");

        await job.RunInterpret('M', text);
        Assert.Null(await job.CompleteRunHistoryAsync(job.GetSinText()));

        var run = Assert.Single(history.List(folder));
        Assert.NotNull(run.Summary);
        Assert.True(run.Summary.RefinedParameters > 0);
    }
}
