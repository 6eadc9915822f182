/*
 * Handlers for the diffractogram processing page. Some react to data-selection, correction or
 * settings-load changes by rebuilding chart series, reapplying automatic Y zoom and marking
 * settings dirty. Others set search status text, the busy flag or the instrument and K-strip
 * expansion flags, or post notifications for import and apply outcomes. Most ignore their argument
 * and act only on the view model's shared state.
 */
using BaseLibrary;
using _Basic = Brivirel.Models.Basic;
using _Files = Brivirel.Models.Files;
using _COD = Brivirel.Models.COD;
using _Math = Pelrenia.Math;
using System;
using System.Reactive.Linq;
using System.Threading.Tasks;
using SkiaSharp;
using global::Pelrenia.Analysis;
using Brivirel.ViewModels.Chart;
using Brivirel.ViewModels.Base;
using Brivirel.Models.DiffractogramProcessing;
namespace Brivirel.ViewModels.DiffractogramProcessing
{
	public sealed partial class DiffractogramProcessingViewModel : ViewModelPageBase, ISearchMatchHost, IProcessingSeriesHost, IProcessingPipelineHost, IProcessingPersistenceHost, IPeakMarkersHost, IChartAxesHost, ISearchMatchModeHost, ISearchMatchSeedSource, IDenoiseToolHost, IProcessingToolHost, IBackgroundToolHost, IKStripToolHost, IPeakDetectionToolHost, IProfileFitToolHost, ISearchMatchToolHost
	{
		private void _OnApplyFailed(Exception ex)
		{
			// Any exception thrown while reporting the failure is swallowed, so the report itself
			// cannot raise from this handler.
			try
			{
				SendException(ex, "Apply to model", "Unable to apply the result to the model.", notifyUser: true);
			}
			catch
			{
			}
		}
		private void _CollapseInstrument(bool _)
		{
			KStripExpanded = false;
		}
		private void _HandleDataSelection(ReactiveUI.Binding.PropertyValues<bool, bool, bool, bool, bool> state)
		{
			// The five-flag state tuple is never read; any change in it leads to the same rebuild,
			// zoom and dirty mark.
			RebuildSeries();
			Axes.ApplyAutoYZoom();
			persistence.MarkSettingsDirty();
		}
		private void _RebuildKStripWhenVisible(bool isOpen)
		{
			// The peak-detection expansion field decides whether to rebuild; isOpen is ignored.
			if (_peakDetectionExpanded)
			{
				RebuildSeries();
				Axes.ApplyAutoYZoom();
			}
		}
		private void _RebuildForCorrection(bool _)
		{
			// Only zoom and the dirty mark run here; series are not rebuilt.
			Axes.ApplyAutoYZoom();
			persistence.MarkSettingsDirty();
		}
		private void _OnSettingsLoaded(System.Reactive.Unit _)
		{
			RebuildSeries();
			Axes.ApplyAutoYZoom();
			persistence.MarkSettingsDirty();
		}
		private string _SetSearchCanceled()
		{
			// The assignment expression yields the assigned string, which is returned.
			return SearchMatch.StatusText = "Search canceled.";
		}
		private bool _SetBusy()
		{
			return IsBusy = true;
		}
		private string _SetAssemblyCanceled()
		{
			return SearchMatch.StatusText = "Full-pattern refinement failed.";
		}

		private bool _ExpandInstrument() => InstrumentExpanded = true;

		private Task _OnImportFailed(Exception ex)
		{
			// The task from SendException is returned rather than awaited, leaving the caller free
			// to await it.
			return SendException(ex, "Apply to model", "Unable to import a chosen phase into My Crystals.", true);
		}
		private void _OnNothingImported()
		{
			AddNotification(GOSMessageType.Warning, "No chosen phase has a complete crystal structure, so nothing was applied to the model.", true);
		}
		private void _OnApplyCancelled()
		{
			AddNotification(GOSMessageType.Information, "Applying the phases to the model was cancelled.", true);
		}
		private void _ReleaseInscriptionLock()
		{
			// Both flags are cleared together, ending the inscription write and the busy state at
			// once.
			this.IsWritingInscription = false;
			this.IsBusy = false;
		}
	}
}
