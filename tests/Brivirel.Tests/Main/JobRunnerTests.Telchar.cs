using Brivirel.Business.Main;
using Brivirel.Models.Job;

namespace Brivirel.Tests.Main;

/// <summary>Telchar run through the JobRunner as the Fit page runs it: Stop while it refines, and the text it hands back.</summary>
public sealed partial class JobRunnerTests
{
    private async Task<string> WriteWorkAsync()
    {
        var truth = new global::Pelrenia.Interpreter.Interpreter();
        truth.SetWorkFolder(folder, "truth");
        await truth.ExecuteTaskAsync('I', Inscription("truth", "5.4309", "1000", "1000"));
        var chart = truth.GetChartData();
        File.WriteAllLines(Path.Combine(folder, "data.xy"), chart.X[0][0].Select((x, i) =>
            FormattableString.Invariant($"{x} {chart.Yc[0][0][i] + System.Math.Sqrt(chart.Yc[0][0][i]) * System.Math.Sin(i * 1.7)}")));
        return "a = @5.428\n" + Inscription("data.xy", "a", "@850", "@800");
    }

    // Job: Stop during Telchar ends as a stop on Telchar's last text, and the next Walk runs its cycles.
    [Fact]
    public async Task A_Telchar_stopped_while_it_refines_ends_as_a_stop_and_the_next_Walk_refines()
    {
        string text = await WriteWorkAsync();
        var terminal = new List<string>();
        IJobRunner? job = null;
        var published = new List<string>();
        job = new JobRunnerFactory().Create(p => terminal.Add(p.Terminal), (inscription, chart) =>
        {
            lock (published) published.Add(inscription);
            if (published.Count == 1) _ = job!.RunInterpret('W', inscription);
        });
        job.SetWork(folder, "work");

        await job.RunInterpret('T', text);

        Assert.NotEmpty(published);
        Assert.Equal(global::Pelrenia.Runs.WorkRunExceptionStage.None, job.LastExceptionStage);
        Assert.Empty(job.GetErrors());
        Assert.Equal(published[^1], job.GetSinText());
        terminal.Clear();
        await job.RunInterpret('W', text);
        Assert.Contains(terminal, t => t.StartsWith("Cycle 1:"));
    }

    // Job: the values Telchar refines come back with their esds, also after a Walk of the same work.
    [Fact]
    public async Task The_text_a_Telchar_run_hands_back_keeps_the_esds_of_its_last_refining_pass()
    {
        string text = await WriteWorkAsync();
        var job = new JobRunnerFactory().Create(_ => { });
        job.SetWork(folder, "work");
        await job.RunInterpret('W', text);

        await job.RunInterpret('T', text);

        Assert.Empty(job.GetErrors());
        Assert.Matches(@"^a = @5\.430\d*\{±0\.000\d+\}\n", job.GetSinText());
        Assert.Matches(@"Scale @\d+(\.\d+)?\{±\d+(\.\d+)?\}", job.GetSinText());
    }

    // The results of a Telchar run (the Results page, Results.txt, the report) carry the esds its text writes.
    [Fact]
    public async Task The_results_of_a_Telchar_run_carry_the_esds_of_its_text()
    {
        var job = new JobRunnerFactory().Create(_ => { });
        job.SetWork(folder, "work");
        await job.RunInterpret('T', await WriteWorkAsync());

        double esd = double.Parse(System.Text.RegularExpressions.Regex.Match(job.GetSinText(), @"^a = @[\d.]+\{±([\d.]+)\}").Groups[1].Value, System.Globalization.CultureInfo.InvariantCulture);
        Assert.Equal(esd, (await job.GetResults()).Experimentals[0].Phases[0].Cell.A.ESD, esd * 1e-6);
    }
}
