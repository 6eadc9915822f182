/*
 * Runs the phase search of the diffractogram workspace and turns its chosen phases into a model,
 * plus the reset and preview steps around it. A search command cancels any earlier run, stores a
 * new token source in searchMatchCts, seeds the peak list outside search-match mode and may ask
 * before a large search; the search itself then runs with ConfigureAwait(false), and every change
 * to UI state goes back through RunOnUIThreadAsync. The step tracker lane for SearchMatch is
 * opened before the search and closed as ended, stopped or failed, with a final check in finally.
 * Writing the model follows the same busy/cancel pattern with its own inscriptionCts. Choosing or
 * removing a phase triggers a recompute of the search rounds.
 */
using BaseLibrary;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using BaseLibrary.DependencyInjection;
using BaseLibrary.General;
using LiveChartsCore;
using LiveChartsCore.SkiaSharpView.Drawing.Geometries;
using LiveChartsCore.SkiaSharpView;
using Brivirel.Models.DiffractogramProcessing;
using Brivirel.Models.Basic;
using Brivirel.ViewModels.Base;
using Brivirel.ViewModels.Chart;
using ReactiveUI;
using ReactiveUI.Primitives.Core;
using Brivirel.Business.COD;
using Brivirel.Business.Crystals;
using Brivirel.Business.DiffractogramProcessing;
using Brivirel.Business.Files;
using global::Pelrenia.Analysis;
using global::Pelrenia.CIF;
using global::Pelrenia.Math;
using global::Pelrenia.Objects.Crystallography;
using global::Pelrenia.SearchMatch;
using global::Pelrenia.Telchar;

namespace Brivirel.ViewModels.DiffractogramProcessing
{
   /// <summary>The Diffractogram Processing workspace view model.</summary>
   public sealed partial class DiffractogramProcessingViewModel : ViewModelPageBase, ISearchMatchHost,
      IProcessingSeriesHost, IProcessingPipelineHost, IProcessingPersistenceHost, IPeakMarkersHost,
      IChartAxesHost, ISearchMatchModeHost, ISearchMatchSeedSource, IDenoiseToolHost,
      IProcessingToolHost, IBackgroundToolHost, IKStripToolHost, IPeakDetectionToolHost,
      IProfileFitToolHost, ISearchMatchToolHost
   {
      /// <summary>
      /// The request built here only feeds the large-search question; RunSearchMatchAsync builds
      /// its own, so a null request skips the question and lets that method report the missing peak
      /// list.
      /// </summary>
      private async Task RunSearchMatchCommandAsync()
      {
         // Cancelling first means a second click ends the earlier search through its own
         // OperationCanceledException handler instead of running two searches side by side.
         searchMatchCts?.Cancel();

         CancellationTokenSource cts = new CancellationTokenSource();
         // Stored before any await so CancelSearchMatchProcessing and the ownership check below
         // already see the newest source.
         searchMatchCts = cts;

         // Entering search-match mode (or a new selection in it) seeds the search's peak list;
         // outside the mode the search seeds it here from the selected file's detected peaks.
         if(!SearchMatchMode.IsSearchMatchMode)
         {
            await searchMatchCoordinator.CopyPeaksAsync();
         }

         SearchMatchRequest request = searchMatchCoordinator.BuildRequest();
         if(request != null)
         {
            string question;
            try
            {
               // A null question means the search is small enough to run without asking.
               question = await searchMatchCoordinator.LargeSearchQuestionAsync(request, cts.Token);
            }
            catch(OperationCanceledException)
            {
               // Only the run that still owns searchMatchCts writes the status; if a newer command
               // replaced it, that run's status is left alone.
               if(searchMatchCts == cts)
               {
                  await uiThreadServices.RunOnUIThreadAsync(() => SearchMatch.StatusText = "Search canceled.");
               }
               return;
            }

            // Comparing with true treats both a closed dialog (null) and Cancel (false) as
            // declining the search.
            if(question != null && await NamedConfirmDialog(question, confirm: "Search anyway", keep: "Cancel") != true)
            {
               await uiThreadServices.RunOnUIThreadAsync(() => SearchMatch.StatusText = "Search canceled.");
               return;
            }
         }

         await RunSearchMatchAsync(cts.Token);
      }

      private void CancelSearchMatchProcessing()
      {
         // Read into a local so the field being replaced by a new command between the check and
         // Cancel cannot matter.
         CancellationTokenSource cts = searchMatchCts;
         // An already cancelled source is skipped, so "Canceling…" does not overwrite a status the
         // run has already set.
         if(cts != null && !cts.IsCancellationRequested)
         {
            cts.Cancel();
            SearchMatch.StatusText = "Canceling…";
         }
      }

      /// <summary>Search &amp; Match over the oriented peak list, in the background (the chart loads first).</summary>
      private async Task RunSearchMatchAsync(CancellationToken ct)
      {
         SearchMatchRequest request = searchMatchCoordinator.BuildRequest();
         if(request == null)
         {
            // The coordinator's noise status, when set, explains why no peak list exists;
            // otherwise the generic hint is shown.
            string noPeaks = searchMatchCoordinator.NoiseStatusText
                             ?? "No peak list available: run Profile Fit or Peak Detection first.";
            await uiThreadServices.RunOnUIThreadAsync(() => SearchMatch.StatusText = noPeaks).ConfigureAwait(false);
            return;
         }

         await uiThreadServices.RunOnUIThreadAsync(() =>
               {
            IsBusy = true;
                  StatusText = "Search match…";
                  SearchMatch.StatusText = "Searching databases…";
                  // BeginRun opens the SearchMatch lane; EndRun, Stopped or Failed below must
                  // close it.
                  stepTracker.BeginRun(ProcessingStepKind.SearchMatch);
               }).ConfigureAwait(false);
         try
         {
            await searchMatchCoordinator.SearchAsync(request, ct).ConfigureAwait(false);
            // EndRun is reached only when SearchAsync returned without throwing.
            await uiThreadServices.RunOnUIThreadAsync(() => stepTracker.EndRun(ProcessingStepKind.SearchMatch))
                                  .ConfigureAwait(false);
         }
         catch(OperationCanceledException)
         {
            await uiThreadServices.RunOnUIThreadAsync(() =>
                  {
                     stepTracker.Stopped(ProcessingStepKind.SearchMatch);
                     SearchMatch.StatusText = "Search canceled.";
                  }).ConfigureAwait(false);
         }
         catch(Exception ex)
         {
            // Unlike the model-writing path, this failure is sent with notifyUser: true.
            await SendException(ex, "Search Match", "The phase search failed.", notifyUser: true);
            await uiThreadServices.RunOnUIThreadAsync(() =>
                  {
                     stepTracker.Failed(ProcessingStepKind.SearchMatch, "The phase search did not finish.");
                     SearchMatch.StatusText = "Search failed.";
                  }).ConfigureAwait(false);
         }
         finally
         {
            // An escaped exception must not strand the lane in Running.
            await uiThreadServices.RunOnUIThreadAsync(() =>
                  {
                     if(stepTracker.IsLaneActive(ProcessingStepKind.SearchMatch))
                     {
                        stepTracker.Failed(ProcessingStepKind.SearchMatch, "The search did not finish.");
                     }
                  }).ConfigureAwait(false);
            // While searchMatchGate reports a pending run, IsBusy and StatusText stay set, so the
            // busy state carries over to that run instead of flickering off.
            if(!searchMatchGate.HasPending)
            {
               await uiThreadServices.RunOnUIThreadAsync(() =>
               {
                  IsBusy = false;
                  StatusText = null;
               }).ConfigureAwait(false);
            }
         }
      }

      private void OnPhaseChosen(SearchMatchPhase phase)
      {
         // Peaks explained by the chosen phase at Lambda1 are unmarked before the rounds are
         // recomputed, so the recompute starts from the peaks left marked.
         SearchMatch.UnmarkPeaksExplainedBy(phase, Instrument.Lambda1);
         // Called without awaiting; this handler returns at once.
         RecomputeSearchMatchRoundsAsync();
      }

      /// <summary>
      /// Removing a chosen phase only recomputes the rounds; no peaks are unmarked here.
      /// </summary>
      private void OnChosenRemoved(SearchMatchPhase phase) => RecomputeSearchMatchRoundsAsync();

      /// <summary>Ensures the Chebyshev background of one file, started on the UI thread.</summary>
      private async Task<string> EnsureBackgroundChebyshevOnUiAsync(string workFolder,
         DiffractogramProcessingFileViewModel file, CancellationToken ct)
      {
         // The outer await yields the task that EnsureBackgroundChebyshevAsync started on the UI
         // thread, and the inner await yields its string; the single file is wrapped in a list and
         // progress messages are discarded.
         return await (await uiThreadServices.RunOnUIThreadAsync(() => pipeline.EnsureBackgroundChebyshevAsync(
               workFolder, new List<DiffractogramProcessingFileViewModel> { file }, new Progress<string>(_ => { }), ct))).ConfigureAwait(false);
      }

      /// <summary>Marks Search &amp; Match stale after a UI parameter edit and reruns if no search owns the work.</summary>
      private void RequestSearchMatchParameterRecompute()
      {
         // The latch decides from IsBusy whether to rerun now; when it returns false, nothing
         // reruns from here.
         if(searchMatchRerunLatch.Request(IsBusy))
         {
            RecomputeSearchMatchRoundsAsync(createMissingStages: false);
         }
      }

      /// <summary>
      /// Warns that a database fallback was used, so the match is never silently empty; adds a network
      /// hint when the fallback came from the network.
      /// </summary>
      private async Task NotifyDatabaseFallbackAsync(IReadOnlyList<(string Database, int Year, string File)> fallbacks,
                                                     bool fromNetwork = false)
      {
         // A null or empty list raises no warning.
         if(fallbacks == null || fallbacks.Count == 0)
         {
            return;
         }

         string message = CodFallbackNotice.UserMessage(fallbacks);
         // A blank message from CodFallbackNotice also raises no warning, even when fallbacks
         // exist.
         if(string.IsNullOrWhiteSpace(message))
         {
            return;
         }

         if(fromNetwork)
         {
            // The network hint is appended only when the fallback came from the network.
            message += " Check the connection or try another network: on some Wi-Fi networks the COD server cannot be reached.";
         }
         await uiThreadServices.RunOnUIThreadAsync(() => AddNotification(GOSMessageType.Warning, message)).ConfigureAwait(false);
      }

      /// <summary>Why instrument setup cannot run yet: an incomplete option set, or an incoherent one.</summary>
      private string InstrumentNotReadyMessage(string action)
      {
         // A null conflict means the options are merely incomplete; for example, with action
         // "write the model" the first text ends "… geometry) to write the model."
         string conflict = Instrument.SetupConflict();
         return conflict == null
            ? $"Fill in the instrument options (monochromator, sample and geometry) to {action}."
            : $"The sample and the geometry do not go together: {conflict} Change the sample or the geometry to {action}.";
      }

      /// <summary>Builds the model from the chosen phases and writes it to the work or copies it to the clipboard.</summary>
      private async Task WritePelreniaInscriptionAsync()
      {
         // When the instrument is not ready, the reason is shown, the instrument panel is expanded
         // so it can be completed, and nothing is built.
         if(!Instrument.IsInscriptionReady)
         {
            await OkDialog(InstrumentNotReadyMessage("write the model"));
            await uiThreadServices.RunOnUIThreadAsync(() => InstrumentExpanded = true);
            return;
         }

         // ToList takes a snapshot, so changes to Chosen during the awaits below do not affect
         // this build; an empty selection returns silently.
         List<SearchMatchPhase> chosen = SearchMatch.Chosen.ToList();
         if(chosen.Count == 0)
         {
            return;
         }

         // Without an InscriptionWriter no dialog is shown and writeToWork is false, so the
         // clipboard is the only target.
         bool? writeToWork = InscriptionWriter == null
            ? false
            : await ThreeChoiceDialog(
               "The model of this work (Workfile.sin) will be replaced by the generated model. Do you want to continue?",
               primary: "Yes",
               secondary: "Only copy to clipboard",
               close: "Cancel");

         // null = dialog closed: nothing is written.
         if(writeToWork == null)
         {
            return;
         }

         // Falls back from the selected file with peaks, to any selected file, to the first file;
         // with no files, file is null and the name "dataFile.xye" is used.
         DiffractogramProcessingFileViewModel file = SelectedFileWithPeaks()
                                                     ?? Files.FirstOrDefault(f => f.IsSelected) ?? Files.FirstOrDefault();
         string dataFile = file?.DisplayName ?? "dataFile.xye";
         string tempFolder = Path.GetTempPath();
         // Captured before the awaits, so the declared phases are recorded for the work that was
         // active when writing began.
         string activeWork = ActiveWorkFolder;
         CancellationTokenSource cts = new CancellationTokenSource();
         // The field lets another caller cancel this write; finally clears it only if it still
         // holds this source.
         inscriptionCts = cts;
         CancellationToken ct = cts.Token;
         IsBusy = true;
         IsWritingInscription = true;
         try
         {
            // Import failures of single phases are reported through this callback to
            // SendException.
            SearchMatchCoordinator.InscriptionBuild build = await searchMatchCoordinator
                  .BuildInscriptionAsync(file, chosen, dataFile, tempFolder,
                                         ex => SendException(ex, "Write model",
                                                             "Unable to import a chosen phase into My Crystals."), ct)
                  .ConfigureAwait(false);
            // A cancel that arrives after the build but before writing stops here, so nothing is
            // written or copied.
            ct.ThrowIfCancellationRequested();
            // A null build is reported as no chosen phase having a complete crystal structure.
            if(build == null)
            {
               await uiThreadServices.RunOnUIThreadAsync(() =>
               {
                  AddNotification(GOSMessageType.Warning,
                                  "No chosen phase has a complete crystal structure to write the model.");
               }).ConfigureAwait(false);
               return;
            }
            // Copied into locals so the notification lambdas capture plain values.
            string script = build.Script;
            int skipped = build.Skipped;
            int imported = build.Imported;
            int phaseCount = build.PhaseCount;
            // The fallback warning is sent before either target is written, so it appears on both
            // paths.
            await NotifyDatabaseFallbackAsync(build.DatabaseFallback, build.DatabaseFallbackFromNetwork)
                  .ConfigureAwait(false);
            if(writeToWork == true)
            {
               await InscriptionWriter.WriteToActiveWorkAsync(script).ConfigureAwait(false);
               // Recorded only after the script has been written to the work.
               await RecordDeclaredPhasesAsync(activeWork, build.Declared).ConfigureAwait(false);
               await uiThreadServices.RunOnUIThreadAsync(() =>
               {
                  AddNotification(GOSMessageType.Success,
                                  skipped > 0
                                     ? $"Model written to the work ({UiText.Count(phaseCount, "phase")}, {imported} imported to My Crystals; {skipped} skipped without structure)."
                                     : $"Model written to the work ({UiText.Count(phaseCount, "phase")}, {imported} imported to My Crystals).");
               }).ConfigureAwait(false);
            }
            else
            {
               // The clipboard receives the text returned by
               // AddFirstLineNeedVerifyIdentifiersToClipBoard, not the raw script.
               string clipboard = new global::Pelrenia.Objects.PelreniaTextServices()
                                      .AddFirstLineNeedVerifyIdentifiersToClipBoard(script);
               await CopyToClipBoard(clipboard).ConfigureAwait(false);
               await uiThreadServices.RunOnUIThreadAsync(() =>
               {
                  AddNotification(GOSMessageType.Success,
                                  skipped > 0
                                     ? $"Model copied to the clipboard ({UiText.Count(phaseCount, "phase")}, {imported} imported to My Crystals; {skipped} skipped without structure)."
                                     : $"Model copied to the clipboard ({UiText.Count(phaseCount, "phase")}, {imported} imported to My Crystals).");
               }).ConfigureAwait(false);
            }
         }
         catch(OperationCanceledException)
         {
            await uiThreadServices.RunOnUIThreadAsync(() =>
            {
               // Cancellation is reported as a notification, not sent to SendException.
               AddNotification(GOSMessageType.Success, "Writing the model was cancelled.");
            }).ConfigureAwait(false);
         }
         catch(Exception ex)
         {
            // Other failures go to SendException without the notifyUser flag used by the search.
            await SendException(ex, "Write model", "Unable to build the model.");
         }
         finally
         {
            await uiThreadServices.RunOnUIThreadAsync(() =>
            {
               // Runs on every exit, including the early return when build is null, so the busy
               // flags never stay set.
               IsWritingInscription = false;
               IsBusy = false;
            }).ConfigureAwait(false);
            // A newer write may already have replaced the field; only this write's own source is
            // cleared.
            if(inscriptionCts == cts)
            {
               inscriptionCts = null;
            }
         }
      }

      /// <summary>
      /// Resolves a non-essential service from the global DI container; any failure to resolve
      /// yields null, which consumers treat as "feature off".
      /// </summary>
      private static T TryResolve<T>() where T : class
      {
         // Every exception is swallowed, including ones raised while constructing the service, and
         // yields null.
         try { return Locator.ConstantContainer.Resolve<T>(); } catch { return null; }
      }

      /// <summary>
      /// Opens the database entry card of a phase. Fire and forget: the card manages its own window
      /// and data loading.
      /// </summary>
      private void OnEntryCardRequested(SearchMatchPhase phase) => ShowEntryCardAsync(phase);

      private async Task ShowEntryCardAsync(SearchMatchPhase phase)
      {
         try
         {
            // Exceptions are caught here because OnEntryCardRequested discards this task and
            // nothing else would observe them.
            await SearchMatchMode.ShowCardAsync(phase).ConfigureAwait(false);
         }
         catch(Exception ex)
         {
            await SendException(ex, "Search Match", "Unable to load the database entry card.");
         }
      }

      /// <summary>
      /// Cancels any running search, restores the initial peaks of the selected file and clears the
      /// Search &amp; Match runtime state, card and results before rebuilding the chart series.
      /// </summary>
      private async Task ResetSearchMatchEnvironmentAsync()
      {
         // Clearing the latch first stops a queued parameter rerun from firing on the state being
         // reset.
         searchMatchRerunLatch.Clear();
         // The source is cancelled but not replaced; the running search ends through its
         // cancellation handler.
         searchMatchCts?.Cancel();
         DiffractogramProcessingFileViewModel file = SelectedFileWithPeaks();
         // Initial peaks are restored before the runtime reset and before CopyPeaksAsync reseeds
         // the search list from them; file may be null when no selected file has peaks.
         await searchMatchCoordinator.RestoreInitialPeaksAsync(file).ConfigureAwait(false);
         await uiThreadServices.RunOnUIThreadAsync(() =>
         {
            searchMatchCoordinator.ResetRuntime();
            persistence.HasRestoredChosenPhases = false;
            SearchMatchMode.ClearCard();
            SearchMatchMode.CanWriteInscription = false;
            // Results are marked dirty so persistence treats the cleared state as changed.
            persistence.MarkResultsDirty();
         }).ConfigureAwait(false);
         await searchMatchCoordinator.CopyPeaksAsync().ConfigureAwait(false);
         // The series are rebuilt last, so the chart shows the state after the reset.
         await uiThreadServices.RunOnUIThreadAsync(RebuildSeries).ConfigureAwait(false);
      }

      /// <summary>The first selected file that has a profile fit or peaks.</summary>
      private DiffractogramProcessingFileViewModel SelectedFileWithPeaks() =>
         Files.FirstOrDefault(f => f.IsSelected && (f.HasProfileFit || f.HasPeaks));

      private void ClearPreview()
      {
         // The preview curve and series are cleared, and null limits return the first preview Y
         // axis to automatic scaling.
         Axes.SetPreviewCurve(null, null);
         Curves.PreviewSeries = Array.Empty<ISeries>();
         Axes.PreviewYAxes[0].MinLimit = null;
         Axes.PreviewYAxes[0].MaxLimit = null;
      }

      /// <summary>Applies an immutable preview produced by the coordinator without reading tool VM values.</summary>
      private Task ApplyPreviewAsync(PreviewCurve curve)
      {
         // Only the given curve is read, so the result does not depend on tool values changing
         // during the await.
         return uiThreadServices.RunOnUIThreadAsync(() =>
         {
            Axes.SetPreviewCurve(curve.X, curve.Y);
            Curves.PreviewSeries = curve.Series;
            // Auto zoom runs after the new series are set, so it fits the new curve.
            Axes.ApplyPreviewAutoYZoom();
         });
      }

   }
}
