/*
 * Carries out one work request and hands its results to HarvestAsync. In Telchar mode it runs
 * Telchar with options from WorkTelcharOptions, wrapping two callbacks so the latest
 * starting-point probe and refined inscription are captured locally. Afterwards it has the
 * interpreter run that final text in Interpret mode. Any other mode goes straight to the
 * interpreter, with the token wired to ExecuteCancel. Both paths pass HarvestAsync the exception
 * count taken before the run, the stop flag, Telchar's message and the running stopwatch.
 */
using System.Diagnostics;
using Pelrenia.Analysis;
using Pelrenia.Telchar;

namespace Pelrenia.Runs;

/// <summary>The command itself: an interpreter pass, or a Telchar run whose final text the interpreter then reads.</summary>
public sealed partial class WorkRunner
{
    private bool HasPendingWork
    {
        // pendingWork is read under workLock, the same lock its writers are expected to hold, so
        // this never sees a half-updated value.
        get { lock (workLock) return pendingWork is not null; }
    }

    private async Task<WorkRunOutcome> RunCoreAsync(WorkRunRequest request, CancellationToken cancellationToken)
    {
        Stopwatch stopwatch = Stopwatch.StartNew();
        // This is the interpreter's exception count before the run, passed to HarvestAsync as a
        // baseline. A null list counts as zero.
        int exceptionsBefore = Interpreter.GetExceptions()?.Count ?? 0;
        bool telcharCanceled = false;
        string? telcharMessage = null;
        StartingPointProbe? startingPoint = null;
        string text = request.Text;

        if (request.Mode == WorkRunModes.Telchar)
        {
            TelcharRunOptions options = WorkTelcharOptions.Build(folder!, request);
            Action<StartingPointProbe>? observer = options.OnStartingPointProbe;
            Action<TelcharLiveUpdate>? refined = options.OnParameterRefined;
            // Each wrapper records its value first and then forwards to the callback
            // WorkTelcharOptions built. This way text always holds the last inscription Telchar
            // published, even if the run is stopped.
            options = options with
            {
                OnStartingPointProbe = probe => { startingPoint = probe; observer?.Invoke(probe); },
                OnParameterRefined = update => { text = update.Inscription; refined?.Invoke(update); },
            };
            try
            {
                BaseLibrary.GOSResult result = await GetTelchar().RunAsync(text, options, cancellationToken).ConfigureAwait(false);
                telcharMessage = result.Message;
                // A result whose object is not a string keeps the last refined text.
                text = result.Object as string ?? text;
            }
            // A stop: the run ends as stopped on the last text Telchar published.
            catch (OperationCanceledException) when (cancellationToken.IsCancellationRequested)
            {
                telcharMessage = "Telchar was stopped.";
            }
            // The flag is read from the token itself, so it is also true when Telchar returned
            // normally after a stop was requested.
            telcharCanceled = cancellationToken.IsCancellationRequested;
            // The interpreter reads Telchar's final text, so the harvest below reports that model.
            await Interpreter.ExecuteTaskAsync(WorkRunModes.Interpret, text).ConfigureAwait(false);
        }
        else
        {
            // The registration is disposed once the interpreter returns. A stop requested after
            // that does not reach ExecuteCancel.
            using (cancellationToken.Register(() => Interpreter.ExecuteCancel()))
                await Interpreter.ExecuteTaskAsync(request.Mode, text).ConfigureAwait(false);
        }

        return await HarvestAsync(request, exceptionsBefore, telcharCanceled, telcharMessage, stopwatch, startingPoint).ConfigureAwait(false);
    }
}
