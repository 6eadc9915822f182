/*
 * Recomputes the search-match rounds for the chosen phases against the selected file with peaks.
 * Overlapping calls are coalesced through a gate and a shared cancellation source. Each call takes
 * a ticket, cancels the previous run's token and waits to enter the gate. It stops if a newer
 * ticket began meanwhile. A successful recompute reruns search match and reports the database
 * fallback, and IsBusy is cleared only by the call whose ticket is still current.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Brivirel.Business.DiffractogramProcessing;
using Brivirel.Models.DiffractogramProcessing;
using global::Pelrenia.Analysis;
using global::Pelrenia.Results;
using global::Pelrenia.SearchMatch;

namespace Brivirel.ViewModels.DiffractogramProcessing;

public sealed partial class DiffractogramProcessingViewModel
{
	private async Task RecomputeSearchMatchRoundsAsync(bool createMissingStages = true)
	{
		var ticket = searchMatchGate.Begin();
		var entered = false;
		try
		{
			IsBusy = true;
			var previous = searchMatchCts;
			var current = new CancellationTokenSource();
			searchMatchCts = current;
			var token = current.Token;
			// The old run is cancelled only after the new source is stored, so the old run can
			// stop and free the gate this call waits on.
			previous?.Cancel();
			await searchMatchGate.EnterAsync().ConfigureAwait(false);
			entered = true;
			if (!searchMatchGate.IsCurrent(ticket))
				return;

			if (token.IsCancellationRequested)
			{
				await uiThreadServices.RunOnUIThreadAsync(() => LogMessage("Search Match cancelled"))
					.ConfigureAwait(false);
				return;
			}

			await uiThreadServices.RunOnUIThreadAsync(() => IsBusy = true).ConfigureAwait(false);

			var measured = SelectedFileWithPeaks();
			if (measured is null || measured.X.Length == 0)
				return;

			var phases = SearchMatch.Chosen.ToList();
			var work = Path.GetTempPath();
			try
			{
				var recomputed = await searchMatchCoordinator.RecomputeRoundsAsync(
						measured, phases, work,
						EnsureBackgroundChebyshevOnUiAsync,
						pipeline.EnsureKAlpha1Async,
						token, createMissingStages)
					.ConfigureAwait(false);

				// The search is rerun only when the coordinator reports that the rounds were
				// recomputed.
				if (recomputed)
					await RunSearchMatchAsync(token).ConfigureAwait(false);

				await NotifyDatabaseFallbackAsync(searchMatchCoordinator.LastDatabaseFallback, false)
					.ConfigureAwait(false);
			}
			catch (OperationCanceledException)
			{
			}
			catch (Exception exception)
			{
				await SendException(exception, "Search Match (Phase 3)",
					"Full-pattern refinement of the chosen phase failed.", true);

				await uiThreadServices.RunOnUIThreadAsync(() => LogMessage("Search Match finished"))
					.ConfigureAwait(false);
			}
		}
		finally
		{
			// Exit is paired only with a successful entry; a call that never entered abandons its
			// ticket instead.
			if (entered) searchMatchGate.Exit(); else searchMatchGate.Abandon();
			await uiThreadServices.RunOnUIThreadAsync(() =>
			{
				if (searchMatchGate.IsCurrent(ticket))
					IsBusy = false;
			}).ConfigureAwait(false);
		}
	}
}
