/*
 * Computes a silicon pattern by running the interpreter on an input with the true cell, and saves
 * it as an x–y data file. It then records two runs that fit that file, one with a slightly wrong
 * cell and one with the true cell. The gain map service compares the two recorded runs and must
 * find that the second fits better, with no refusal and at least one map point. Dispose removes
 * the temporary work folder.
 */
using System.Globalization;
using Pelrenia.Analysis;
using Pelrenia.Runs;

namespace Brivirel.Tests.Results;

/// <summary>The gain map between two recorded runs of a work, replayed by the engine (what ResultsGainMapViewModel shows).</summary>
public sealed class RunGainMapTests : IDisposable
{
    private readonly string work = Directory.CreateTempSubdirectory("gainmap").FullName;

    public void Dispose() => Directory.Delete(work, true);

    /// <summary>
    /// Only the truth input gets the Interval line; inputs that read data.xy get a Zero line in its
    /// place.
    /// </summary>
    private static string Inscription(string source, string a) => string.Join("\n",
        $"Experimental \"{source}\"",
        "\tRadiation 1.5406 1",
        "\tMonochromatorTwoTheta 0",
        "\tpsVoigt 0 0 0.01 0 0.5 0 0",
        "\tChebyshev 1000",
        source == "truth" ? "\tInterval 20 80 0.02" : "\tZero 0",
        "\tPhase \"Si\"",
        "\t\tScale 1000",
        $"\t\tCell \"F d -3 m:2\" {a}",
        "\t\t\tSi 1/8 1/8 1/8 1 0.005");

    [Fact]
    public async Task TheGainMapOfTwoRunsShowsTheBetterCellFittingBetter()
    {
        // The data: the pattern of silicon at a = 5.4309 Å.
        var truth = new global::Pelrenia.Interpreter.Interpreter();
        truth.SetWorkFolder(work, "truth");
        await truth.ExecuteTaskAsync('I', Inscription("truth", "5.4309"));
        var chart = truth.GetChartData();
        // The calculated profile of the first pattern is written one point per line in invariant
        // culture, so decimals use a point whatever the machine's locale.
        File.WriteAllLines(Path.Combine(work, "data.xy"), chart.X[0][0].Select((x, i) =>
            string.Create(CultureInfo.InvariantCulture, $"{x} {chart.Yc[0][0][i]}")));

        // Two recorded runs: a cell a little off, then the right one.
        RunHistoryStore store = new();
        string off = Inscription("data.xy", "5.4350"), right = Inscription("data.xy", "5.4309");
        // Each run records the same inscription as both its input and its output.
        int simple = store.Complete(store.Begin(work, "seq 1", 'I', off), new RunHistoryCompletion("converged", null, null, off)).Number!.Value;
        int complex = store.Complete(store.Begin(work, "seq 2", 'I', right), new RunHistoryCompletion("converged", null, null, right)).Number!.Value;

        RunGainMapResult result = await new RunGainMapService(store, new ModelGainLocator()).CompareAsync(work, simple, complex, new ModelGainOptions());

        Assert.Null(result.Map.Refusal);
        // The run with the true cell is expected to have the lower Rwp.
        Assert.True(result.Map.RwpComplex < result.Map.RwpSimple);
        Assert.NotEmpty(result.Map.Points);
    }
}
