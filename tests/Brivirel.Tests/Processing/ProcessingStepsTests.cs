/*
 * Builds six step view models with a ProcessingStepTracker and checks how Complete, ClearFrom and
 * ResetAll move them between Pending, Done and Stale.
 */
using Brivirel.ViewModels.DiffractogramProcessing;
using ReactiveUI;

namespace Brivirel.Tests.Processing;

// The processing steps (denoise → background → K-alpha2 → peaks → profile fit → search-match) through 043's step tracker.
public class ProcessingStepsTests
{
    private static (ProcessingStepTracker Tracker, ProcessingStepViewModel[] Steps) Build()
    {
        // The kinds are cast from 1 to 6, so steps[i] holds the kind with value i + 1; the tests
        // take steps[2] to be KAlpha2.
        var steps = Enumerable.Range(1, 6)
            .Select(k => new ProcessingStepViewModel((ProcessingStepKind)k, ((ProcessingStepKind)k).ToString(), busy => ReactiveCommand.Create(() => { }, busy)))
            .ToArray();
        return (new ProcessingStepTracker(TimeProvider.System, steps), steps);
    }

    [Fact]
    public void A_rerun_makes_later_results_stale_and_reset_clears_the_steps()
    {
        var (tracker, steps) = Build();
        foreach (var kind in new[] { ProcessingStepKind.Denoise, ProcessingStepKind.Background, ProcessingStepKind.KAlpha2, ProcessingStepKind.Peaks })
            tracker.Complete(kind);
        Assert.All(steps[..4], s => Assert.Equal(ProcessingStepState.Done, s.State));

        // Completing Background again leaves Denoise Done and marks the later Done steps Stale.
        // The profile-fit step was never done, so it stays Pending.
        tracker.Complete(ProcessingStepKind.Background);
        Assert.Equal(ProcessingStepState.Done, steps[0].State);
        Assert.Equal(ProcessingStepState.Stale, steps[2].State);
        Assert.Equal(ProcessingStepState.Stale, steps[3].State);
        Assert.Equal(ProcessingStepState.Pending, steps[4].State);

        // ClearFrom returns KAlpha2 and the steps after it to Pending and does not touch
        // Background.
        tracker.ClearFrom(ProcessingStepKind.KAlpha2);
        Assert.Equal(ProcessingStepState.Done, steps[1].State);
        Assert.Equal(ProcessingStepState.Pending, steps[2].State);

        tracker.ResetAll();
        Assert.All(steps, s => Assert.Equal(ProcessingStepState.Pending, s.State));
    }
}
