using Brivirel.Business.COD;
using Brivirel.Business.Crystals;
using Brivirel.Models.DiffractogramProcessing;
using Brivirel.ViewModels.Base;
using Brivirel.ViewModels.Library;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using global::Pelrenia.Basic;

namespace Brivirel.ViewModels.DiffractogramProcessing;

public sealed partial class DiffractogramProcessingViewModel : ViewModelPageBase, ISearchMatchHost, IProcessingSeriesHost, IProcessingPipelineHost, IProcessingPersistenceHost, IPeakMarkersHost, IChartAxesHost, ISearchMatchModeHost, ISearchMatchSeedSource, IDenoiseToolHost, IProcessingToolHost, IBackgroundToolHost, IKStripToolHost, IPeakDetectionToolHost, IProfileFitToolHost, ISearchMatchToolHost
{
	/// <summary>
	/// Outcome of a run over the selected files.
	/// </summary>
	private enum PerFileRunOutcome
	{
		/// <summary>
		/// Zero is the default, so an unset outcome reads as nothing selected.
		/// </summary>
		NothingSelected = 0,
		Completed = 1,
		CompletedWithFailures = 2,
		Cancelled = 3,
	}
}

/// <summary>
/// Shows the crystal card of one requested search-match phase and drops results of fetches
/// overtaken by a newer request.
/// </summary>
public sealed class EntryCardController
{
	readonly IMyCrystalsDBBusiness myCrystals;
	readonly ICodDbAccess cod;
	readonly Action ensureCodDatabasePath;
	readonly Func<CrystalInfoCardViewModel, Task> apply;

	public EntryCardController(IMyCrystalsDBBusiness myCrystals, ICodDbAccess cod,
		Action ensureCodDatabasePath, Func<CrystalInfoCardViewModel, Task> apply)
	{
		this.myCrystals = myCrystals;
		this.cod = cod;
		// Only the two callbacks are required; either database may be null, which yields a null
		// card for its source.
		this.ensureCodDatabasePath = ensureCodDatabasePath ?? throw new ArgumentNullException(nameof(ensureCodDatabasePath));
		this.apply = apply ?? throw new ArgumentNullException(nameof(apply));
	}

	/// <summary>
	/// The phase whose card is currently requested — the race token: a fetch whose
	/// phase is no longer the requested one must not overwrite a newer request.
	/// </summary>
	public SearchMatchPhase Requested { get; private set; }

	/// <summary>
	/// The requested phase comes under display: COD entries are fetched by id, local
	/// entries from the user's crystal database.
	/// Stale fetches — the requested phase changed mid-flight — apply nothing.
	/// </summary>
	public async Task ShowAsync(SearchMatchPhase phase)
	{
		// A null phase leaves Requested and any in-flight fetch untouched; use Clear to drop the
		// current request.
		if (phase is null)
		{
			return;
		}
		// Assigned before the first await: ShowAsync runs synchronously up to
		// its first suspension, so this executes on the caller's thread.
		Requested = phase;
		// Stays null when the store is absent or the lookup finds nothing.
		CrystalInfoCardViewModel card = null;
		if (phase.Source == SearchMatchSource.MyCrystals)
		{
			// Fetch the complete record and build the card from it.
			if (myCrystals is not null && await myCrystals.GetDBCrystalComplete(phase.EntryId).ConfigureAwait(false) is { } crystal)
			{
				card = CrystalInfoCardViewModel.FromCrystal(crystal);
			}
		}
		else
		{
			// Called before the COD lookup on every non-local request, even when cod is null.
			ensureCodDatabasePath();
			if (cod is not null && await cod.GetByIdAsync(phase.EntryId).ConfigureAwait(false) is { } entry)
			{
				card = CrystalInfoCardViewModel.FromCod(entry);
			}
		}
		// The reference check follows both fetches: a later ShowAsync or Clear may have replaced
		// Requested during the await, and applying this card then would overwrite the newer
		// request's card.
		if (!ReferenceEquals(phase, Requested))
		{
			return;
		}
		// A missing entry still reaches apply with a null card, so the display is cleared rather
		// than left showing the previous phase.
		await apply(card).ConfigureAwait(false);
	}

	/// <summary>
	/// Forgets the requested phase: a late result for a pre-clear request finds no
	/// match and applies nothing.
	/// </summary>
	public void Clear() => Requested = null;
}

public interface IBackgroundToolHost : IProcessingToolHost
{
	Task RunAsync();

	Task StepAsync();

	void Cancel();

	IObservable<bool> CanRun { get; }

	Task SaveBaselineAsync();

	void DeletePoints(IReadOnlyList<BackgroundPointItemViewModel> points);

	Task DetectPointsAsync();

	Task CopyBackgroundFileAsync();

	Task FitChebyshevAsync();

	IObservable<bool> CanUseBaseline { get; }

	// Returns false when no copy is possible.
	Task<bool> ApplyBackgroundToModelAsync(string fragment) => Task.FromResult(false);

	// Returns false when no copy is possible.
	Task<bool> ApplyBackgroundFileToModelAsync() => Task.FromResult(false);
}

/// <summary>
/// Item shown in the radiation type selection list.
/// </summary>
public sealed class RadiationAnodeItem
{
	public RadiationAnodeItem(RadiationList.AnodeTube? anode, string label)
	{
		Anode = anode;
		Label = label;
	}

	/// <summary>
	/// Anode material, or null for none.
	/// </summary>
	public RadiationList.AnodeTube? Anode { get; }

	/// <summary>
	/// Display label.
	/// </summary>
	public string Label { get; }

	/// <summary>
	/// The dropdown shows this text when it falls back to ToString.
	/// </summary>
	public override string ToString() => Label;
}

/// <summary>
/// Item shown in the monochromator selection list.
/// </summary>
public sealed class MonochromatorItem
{
	public MonochromatorItem(MonochromatorInfo? info, string label)
	{
		Info = info;
		Label = label;
	}

	/// <summary>
	/// Monochromator, or null for "none".
	/// </summary>
	public MonochromatorInfo? Info { get; }

	/// <summary>
	/// Display label.
	/// </summary>
	public string Label { get; }

	public override string ToString() => Label;
}

/// <summary>
/// One item of the sample-type dropdown: a <see cref="DiffractionSampleType"/>
/// with its label and a settable tooltip.
/// </summary>
public sealed partial class SampleTypeItem : ReactiveObject
{
	public SampleTypeItem(DiffractionSampleType type, string label)
	{
		Type = type;
		Label = label;
	}

	public DiffractionSampleType Type { get; }

	public string Label { get; }

	/// <summary>
	/// The file-type-switch hint shown as the item's tooltip.
	/// </summary>
	[Reactive]
	public partial string ToolTip { get; private set; }

	/// <summary>
	/// Changes only the tooltip; the type and label stay fixed.
	/// </summary>
	internal void SetSwitchHint(string hint) => ToolTip = hint;

	public override string ToString() => Label;
}

/// <summary>
/// One item of the geometry dropdown: a <see cref="DiffractionGeometryType"/> with
/// its label, description and an enablement pair: the reason is null when the
/// geometry is selectable, and the dropdown greys the entry while it is set.
/// </summary>
public sealed partial class GeometryTypeItem : ReactiveObject
{
	public GeometryTypeItem(DiffractionGeometryType type, string label, string description)
	{
		Type = type;
		Label = label;
		Description = description;
	}

	public DiffractionGeometryType Type { get; }

	public string Label { get; }

	/// <summary>
	/// Geometry description; a disabled item's <see cref="ToolTip"/> shows the
	/// reason instead.
	/// </summary>
	public string Description { get; }

	[Reactive]
	public partial bool IsEnabled { get; private set; } = true;

	/// <summary>
	/// Why the entry is greyed, or null when it is selectable.
	/// </summary>
	[Reactive]
	public partial string DisabledReason { get; private set; }

	/// <summary>
	/// What the dropdown entry shows: while the entry is disabled its tooltip is
	/// the reason, otherwise the description.
	/// </summary>
	public string ToolTip => DisabledReason ?? Description;

	/// <summary>
	/// A null reason enables the entry; any other value, even an empty string, disables it and
	/// becomes the tooltip.
	/// </summary>
	internal void SetAvailability(string disabledReason)
	{
		DisabledReason = disabledReason;
		// Derived from the reason so the two values cannot disagree.
		IsEnabled = disabledReason is null;
		// ToolTip is computed from DisabledReason, so its change is raised by hand for the
		// dropdown to refresh it.
		this.RaisePropertyChanged(nameof(ToolTip));
	}

	public override string ToString() => Label;
}
