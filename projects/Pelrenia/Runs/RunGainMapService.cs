/*
 * Compares two recorded runs by replaying each run's stored output inscription through a fresh
 * runner, turning the outcome into a model pattern, and handing both patterns to the gain locator.
 * CompareAsync reconstructs the simple run first, then the complex one, and the first refusal is
 * returned in place of a map. A reconstruction looks the run up in the history store, reads its
 * inscription text by hash and runs it. It refuses when the engine reports errors or the data
 * fingerprint differs from the recorded one. After the map is built, each run's recorded and
 * recomputed Rwp are compared, and a gap becomes a warning returned with the map.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Pelrenia.Analysis;

namespace Pelrenia.Runs;

/// <summary>Compares two runs of a work through their gain map, rebuilding each run's
/// measured pattern from the output inscription it recorded.</summary>
public sealed class RunGainMapService : IRunGainMapService
{
    /// <summary>The tolerance over which the recomputed run's Rwp is said not to be the
    /// recorded one: past it the engine or the data changed and the map deserves a warning.</summary>
    public const double ReconstructionTolerance = 0.01;

    private readonly IRunHistoryStore store;
    private readonly IModelGainLocator locator;
    private readonly Func<IWorkRunner> runnerFactory;

    /// <param name="store">The history the runs are resolved in.</param>
    /// <param name="locator">The map builder.</param>
    /// <param name="runnerFactory">Builds the runner that replays the recorded inscriptions;
    /// defaults to a <see cref="WorkRunner"/> with its natural collaborators.</param>
    public RunGainMapService(IRunHistoryStore store, IModelGainLocator locator, Func<IWorkRunner>? runnerFactory = null)
    {
        this.store = store ?? throw new ArgumentNullException(nameof(store));
        this.locator = locator ?? throw new ArgumentNullException(nameof(locator));
        // The default factory builds a WorkRunner with all six collaborators null; each
        // reconstruction asks the factory for a new runner, so the two replays share no runner
        // state.
        this.runnerFactory = runnerFactory ?? (() => new WorkRunner(null, null, null, null, null, null));
    }

    /// <inheritdoc />
    public async Task<RunGainMapResult> CompareAsync(string workFolder, int simpleRun, int complexRun,
        ModelGainOptions options, CancellationToken cancellationToken = default)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(workFolder);
        ArgumentNullException.ThrowIfNull(options);

        // The simple run is replayed first; if it is refused, the complex run is never replayed.
        Reconstruction simple = await ReconstructAsync(workFolder, simpleRun, cancellationToken).ConfigureAwait(false);
        if (simple.Refusal is { } simpleRefusal)
            return RunGainMapResult.Refused(simpleRun, complexRun, simpleRefusal.Code, simpleRefusal.Message);

        Reconstruction complex = await ReconstructAsync(workFolder, complexRun, cancellationToken).ConfigureAwait(false);
        if (complex.Refusal is { } complexRefusal)
            return RunGainMapResult.Refused(simpleRun, complexRun, complexRefusal.Code, complexRefusal.Message);

        ModelGainMap map = this.locator.Locate(simple.Pattern, complex.Pattern, options);
        var warnings = new List<RunGainMapWarning>();
        // Experimentals holds the length of the chart's X array. When either run has more than
        // one, only the first_experimental_only warning is added and no Rwp is checked. Otherwise
        // Rwp is checked only when the locator did not refuse.
        if (simple.Experimentals > 1 || complex.Experimentals > 1)
            warnings.Add(new RunGainMapWarning("first_experimental_only",
                "The map covers the first Experimental only; the recorded Rwp covers all of them and is not compared with the recomputed one."));
        else if (map.Refusal == null)
        {
            AddReconstructionWarning(warnings, simpleRun, simple.RecordedRwp, map.RwpSimple);
            AddReconstructionWarning(warnings, complexRun, complex.RecordedRwp, map.RwpComplex);
        }

        return new RunGainMapResult(map, simple.Pattern, complex.Pattern, simpleRun, complexRun,
            simple.RecordedRwp, complex.RecordedRwp, simple.Chi2, complex.Chi2, warnings);
    }

    private static void AddReconstructionWarning(List<RunGainMapWarning> warnings, int run, double recorded, double recomputed)
    {
        // A missing recorded Rwp arrives as NaN and is skipped here, as is a non-positive one,
        // which would otherwise divide by zero below.
        if (!double.IsFinite(recorded) || recorded <= 0 || !double.IsFinite(recomputed))
            return;
        // Relative gap example: recorded 0.1000 and recomputed 0.1008 give 0.008, which is within
        // tolerance. Recomputed 0.1020 gives 0.02, which adds a warning.
        if (System.Math.Abs(recomputed - recorded) / recorded <= ReconstructionTolerance)
            return;
        warnings.Add(new RunGainMapWarning("reconstruction_differs",
            string.Format(CultureInfo.InvariantCulture,
                "Run {0} recomputed gives Rwp {1:0.0000} against the recorded {2:0.0000}: the engine or the data may have changed since the run. Read the map with care, or re-run the model.",
                run, recomputed, recorded)));
    }

    /// <summary>The run's pattern rebuilt from its recorded output inscription, or the reason
    /// it cannot stand in for the run.</summary>
    private async Task<Reconstruction> ReconstructAsync(string workFolder, int number, CancellationToken cancellationToken)
    {
        RunHistoryEntry? entry = this.store.Get(workFolder, number);
        if (entry == null)
            return Reconstruction.Refused("run_not_in_history",
                string.Format(CultureInfo.InvariantCulture,
                    "Run {0} is not in the run history of this work. List the runs with the history and pass two of their numbers.", number));
        // An empty OutputHash skips the store read entirely; a null from ReadText is refused the
        // same way.
        string? izWord = string.IsNullOrEmpty(entry.OutputHash) ? null : this.store.ReadText(workFolder, entry.OutputHash);
        if (izWord == null)
            return Reconstruction.Refused("output_not_recorded",
                string.Format(CultureInfo.InvariantCulture,
                    "Run {0} has no recorded output inscription, because it diverged, was canceled, ended with an error or did not keep its inscription. Re-run the model and keep the inscription, then compare that run.", number));

        IWorkRunner runner = this.runnerFactory();
        runner.SetWork(workFolder, WorkName(workFolder));
        // The replay asks for reflections, a chart snapshot and harvested results; the chart
        // supplies the Experimentals count used later.
        WorkRunOutcome outcome = await runner.RunAsync(new WorkRunRequest(izWord, 'I')
        {
            IncludeReflections = true,
            SnapshotChart = true,
            HarvestResults = true
        }, cancellationToken).ConfigureAwait(false);
        // Checked after the run returns, so a canceled replay throws instead of yielding a pattern
        // or a refusal.
        cancellationToken.ThrowIfCancellationRequested();

        // Any engine error or internal exception discards the outcome; otherwise the factory may
        // still yield null, which is refused the same way.
        ModelPattern? pattern = outcome.Errors.Count > 0 || outcome.InternalExceptionCount > 0
            ? null
            : ModelPatternFactory.From(outcome);
        if (pattern == null)
        {
            // Only the first error's text reaches the message.
            string errors = outcome.Errors.Count > 0 ? outcome.Errors[0].ErrorToString() : "the engine gave no pattern";
            return Reconstruction.Refused("interpret_failed",
                string.Format(CultureInfo.InvariantCulture,
                    "Run {0} could not be recomputed from its recorded inscription ({1}). Re-run the model, then compare the new run.", number, errors));
        }

        string? recordedFingerprint = entry.Summary?.DataFingerprint;
        // The check applies only when the run recorded a fingerprint, and it compares ordinally,
        // so any character difference refuses the run.
        if (!string.IsNullOrEmpty(recordedFingerprint)
            && !string.Equals(recordedFingerprint, pattern.DataFingerprint, StringComparison.Ordinal))
            return Reconstruction.Refused("data_changed_since_run",
                string.Format(CultureInfo.InvariantCulture,
                    "The data of run {0} changed since it ran: the measured pattern recomputed now is not the one the run fitted. Re-run both models on the current data, then compare.", number));

        // A missing recorded Rwp becomes NaN, which makes AddReconstructionWarning skip this run.
        double recordedRwp = entry.Rwp ?? double.NaN;
        return new Reconstruction(pattern, recordedRwp, outcome.Chi2, outcome.Chart.X.Length, null);
    }

    /// <summary>
    /// Trailing separators are trimmed first so a folder path ending in a slash still yields its
    /// last folder name rather than an empty string.
    /// </summary>
    private static string WorkName(string workFolder)
        => Path.GetFileName(workFolder.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar));

    /// <summary>One run reduced to its pattern, or to the reason it has none.</summary>
    private sealed record Reconstruction(ModelPattern Pattern, double RecordedRwp, double Chi2,
        int Experimentals, ModelGainRefusal? Refusal)
    {
        /// <summary>
        /// Pattern is forced to null here, so callers must test Refusal before reading Pattern.
        /// </summary>
        public static Reconstruction Refused(string code, string message) => new(null!, double.NaN, double.NaN, 0, new ModelGainRefusal(code, message));
    }
}
