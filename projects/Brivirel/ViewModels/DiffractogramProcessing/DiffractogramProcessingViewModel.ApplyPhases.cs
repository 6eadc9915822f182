/*
 * Builds an inscription from the phases chosen in Search Match and hands it to the model-insertion
 * host. The method checks that the instrument is ready, then picks a measured file and asks the
 * search-match coordinator to build the inscription. It then reports any database fallback,
 * inserts the request on the UI thread and, once the insertion is confirmed, records the declared
 * phases. The cancellation source is shared through inscriptionCts, so other code can cancel a
 * running build.
 */
using System;
using System.IO;
using System.Linq;
using System.Reactive;
using System.Threading;
using System.Threading.Tasks;
using BaseLibrary.DependencyInjection;
using Brivirel.Business.Crystals;
using Brivirel.Business.DiffractogramProcessing;
using Brivirel.Models.Crystals;
using Brivirel.Models.DiffractogramProcessing;
using Brivirel.ViewModels.Base;
using global::Pelrenia.Analysis;
using global::Pelrenia.Results;
using global::Pelrenia.SearchMatch;

namespace Brivirel.ViewModels.DiffractogramProcessing;

public sealed partial class DiffractogramProcessingViewModel
    : ViewModelPageBase,
      ISearchMatchHost,
      IProcessingSeriesHost,
      IProcessingPipelineHost,
      IProcessingPersistenceHost,
      IPeakMarkersHost,
      IChartAxesHost,
      ISearchMatchModeHost,
      ISearchMatchSeedSource,
      IDenoiseToolHost,
      IProcessingToolHost,
      IBackgroundToolHost,
      IKStripToolHost,
      IPeakDetectionToolHost,
      IProfileFitToolHost,
      ISearchMatchToolHost
{
	private async Task<bool> ApplyPhasesToModelAsync()
	{
		// Without a ready inscription nothing is built; the writing flag is cleared on the UI
		// thread so the view does not stay in its writing state after the dialog closes, and the
		// Instrument card opens, as Write Pelrenia inscription does.
		if (!Instrument.IsInscriptionReady)
		{
			_ = await OkDialog(InstrumentNotReadyMessage("apply the phases to the model"));
			await uiThreadServices.RunOnUIThreadAsync(() => { IsWritingInscription = false; _ExpandInstrument(); });
			return false;
		}

		// An empty selection or a missing insertion host returns false before IsBusy or the
		// writing flag is set, so there is nothing to release.
		var phases = SearchMatch.Chosen.ToList();
		var insertion = ModelInsertionHostAccess.Resolve(ModelInsertion);
		if (phases.Count == 0 || insertion is null)
			return false;

		// The first match wins: the selected file with peaks, then the first file with any X
		// points, then the first file. The result can still be null and is passed on as it is.
		var measured = SelectedFileWithPeaks()
		               ?? Files.FirstOrDefault(f => f.X.Length > 0)
		               ?? Files.FirstOrDefault();
		// With no file found, the name falls back to "dataFile.xye".
		var umweg = measured?.DisplayName ?? "dataFile.xye";
		var fullProfile = Path.GetTempPath();

		var work = ActiveWorkFolder;

		var ctsInscription = new CancellationTokenSource();
		// The source is published before any await so that a cancel request can reach this run
		// while it is building.
		inscriptionCts = ctsInscription;
		var token = ctsInscription.Token;

		IsBusy = true;
		IsWritingInscription = true;
		try
		{
			var built = await searchMatchCoordinator.BuildInscriptionAsync(
				measured, phases, umweg, fullProfile,
				ex => SendException(ex, "Apply to model", "Unable to import a chosen phase into My Crystals."), token)
				.ConfigureAwait(false);
			// A cancellation that arrives just as the build finishes still ends in the cancelled
			// branch rather than inserting.
			token.ThrowIfCancellationRequested();
			if (built is null)
			{
				await uiThreadServices.RunOnUIThreadAsync(() => { IsWritingInscription = false; _OnNothingImported(); })
					.ConfigureAwait(false);
				return false;
			}

			await NotifyDatabaseFallbackAsync(built.DatabaseFallback,
					built.DatabaseFallbackFromNetwork)
				.ConfigureAwait(false);

			var request = built.ToModelInsertionRequest();
			// The UI-thread call returns the insertion task itself, so it is awaited twice: once
			// to start it on the UI thread and once for the user's confirmation.
			var confirmed = await uiThreadServices.RunOnUIThreadAsync(
					() => insertion.InsertAsync(request))
				.ConfigureAwait(false);
			if (!await confirmed.ConfigureAwait(false))
				return false;

			// Declared phases are recorded only after the insertion is confirmed, never for a
			// declined one.
			await RecordDeclaredPhasesAsync(work, built.Declared, true).ConfigureAwait(false);

			if (built.Skipped > 0)
			{
				var skipped = built.Skipped;
				// For example, skipped = 1 logs "the last was skipped", and skipped = 3 logs "the
				// last were skipped".
				await uiThreadServices.RunOnUIThreadAsync(() => LogMessage(
						$"You declared {skipped} more result(s) than the model can insert, so the "
						+ $"last {(skipped == 1 ? "was" : "were")} skipped."))
					.ConfigureAwait(false);
			}

			return true;
		}
		catch (OperationCanceledException)
		{
			await uiThreadServices.RunOnUIThreadAsync(() => { LogMessage("Phase build cancelled"); _OnApplyCancelled(); })
				.ConfigureAwait(false);
			return false;
		}
		catch (Exception exception)
		{
			await SendException(exception, "Apply to model",
				"Unable to apply the chosen phases to the model.", true);
			return false;
		}
		finally
		{
			// Busy and the writing flag are always cleared, whatever the outcome or cancellation.
			await uiThreadServices.RunOnUIThreadAsync(_ReleaseInscriptionLock).ConfigureAwait(false);
			// The field is cleared only if no newer run has replaced it, so a later build's source
			// is not lost.
			if (ReferenceEquals(inscriptionCts, ctsInscription))
				inscriptionCts = null;
		}
	}
}
