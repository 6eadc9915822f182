using Unit = ReactiveUI.Primitives.RxVoid;
using System;
using System.Threading.Tasks;
using System.Reactive.Linq;
using ReactiveUI;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using Brivirel.Business.Crystals;
using Brivirel.Business.COD;
using Brivirel.ViewModels.Base;
using Brivirel.ViewModels.Library;
using BaseLibrary;

namespace Brivirel.ViewModels.DiffractogramProcessing;

/// <summary>
/// The Search Match mode controls: the Search / Close toggle, the Write inscription and
/// Apply to model gates once phases are chosen, and the crystal-information card of a
/// selected phase. The work itself is done through the injected host.
/// </summary>
public sealed partial class SearchMatchModeViewModel : ViewModelBase
{
    private readonly EntryCardController entryCard;
    private readonly ISearchMatchModeHost host;

    public SearchMatchModeViewModel(
        IMyCrystalsDBBusiness myCrystals,
        ICodDbAccess cod,
        Action ensureCodDatabasePath,
        IUIThreadServices uiThread,
        ISearchMatchModeHost host,
        Func<IModelInsertionHost> modelInsertion = null)
    {
        // Both the host and its busy stream are checked before wiring, since every gate below
        // combines with that stream.
        ArgumentNullException.ThrowIfNull(host);
        var isBusy = host.IsBusy;
        ArgumentNullException.ThrowIfNull(isBusy);

        this.host = host;
        this.entryCard = new EntryCardController(
            myCrystals,
            cod,
            ensureCodDatabasePath,
            card => uiThread.RunOnUIThreadAsync(() => EntryCard = card));
        // Writing needs chosen phases and an idle host; a busy host disables it even when phases
        // are chosen.
        var writeable = this
            .WhenAnyValue(x => x.CanWriteInscription)
            .CombineLatest(isBusy, (can, busy) => can && !busy);
        this.WritePelreniaInscriptionCommand = ReactiveCommand.CreateFromTask(
            () => host.WritePelreniaInscriptionAsync(),
            writeable);
        this.CloseEntryCardCommand = ReactiveCommand.Create(() => this.ClearCard());
        // With no insertion host given, it is resolved on demand rather than at construction.
        modelInsertion ??= () => ModelInsertionHostAccess.Resolve(null);
        var blocked = ModelInsertionHostAccess.BlockedReason(modelInsertion);
        var canInsert = ModelInsertionHostAccess.CanInsert(modelInsertion);
        // Apply needs the write gate plus an insertion host that can take the phases.
        this.ApplyToModelCommand = ReactiveCommand.CreateFromTask(
            this.ApplyToModelAsync,
            writeable.CombineLatest(canInsert, (can, insert) => can && insert));
        // The tooltip gives the reason the gate blocks, or the ready prompt.
        this.WhenAnyValue(x => x.CanWriteInscription)
            .CombineLatest(
                blocked,
                (can, reason) => can
                    ? reason ?? "Add the chosen phases to the Experimental of the selected data file in the model (imports them to My Crystals, like Write model). The rest of the model stays as it is."
                    : "Choose phases to apply them to the model.")
            .Subscribe(tip => this.ApplyToModelTip = tip);

        // Toggling the mode ends it, or starts it, detecting peaks first when there are none.
        var toggleable = this
            .WhenAnyValue(x => x.IsSearchMatchMode, x => x.CanSearchMatch)
            .CombineLatest(isBusy, (state, busy) => state.Property1 || state.Property2 || !busy);
        this.ToggleModeCommand = ReactiveCommand.CreateFromTask(this.ToggleModeAsync, toggleable);
    }

    /// <summary>
    /// The toggle: ends the mode, or starts a search (peak detection first when the loaded
    /// files have none, then the mode on).
    /// </summary>
    private async Task ToggleModeAsync()
    {
        // The order matters: ending the mode wins, then starting directly, and only when neither
        // applies are peaks detected first.
        if (this.IsSearchMatchMode)
        {
            this.IsSearchMatchMode = false;
        }
        else if (this.CanSearchMatch)
        {
            this.IsSearchMatchMode = true;
        }
        else if (await this.host.DetectPeaksForSearchMatchAsync())
        {
            this.IsSearchMatchMode = true;
        }
    }

    /// <summary>
    /// Write the chosen phases into the model's Experimental through the <see cref="host"/>;
    /// <see cref="IsApplied"/> only on success.
    /// </summary>
    private async Task ApplyToModelAsync()
    {
        // The flag is cleared before the call so a failed apply never shows a previous success.
        this.IsApplied = false;
        if (await this.host.ApplyToModelAsync())
        {
            this.IsApplied = true;
        }
    }

    [Reactive] public partial bool IsSearchMatchMode { get; set; }
    [Reactive] public partial bool CanSearchMatch { get; internal set; }
    [Reactive] public partial bool CanWriteInscription { get; internal set; }

    /// <summary>True once the chosen phases were written to the model's Experimental.</summary>
    [Reactive] public partial bool IsApplied { get; internal set; }

    /// <summary>
    /// The reason the apply gate is blocked, spelled out for the tooltip, or the ready prompt
    /// when the command can run.
    /// </summary>
    [Reactive] public partial string ApplyToModelTip { get; private set; }

    [Reactive] public partial CrystalInfoCardViewModel EntryCard { get; private set; }

    public ReactiveCommand<Unit, Unit> WritePelreniaInscriptionCommand { get; }

    public ReactiveCommand<Unit, Unit> CloseEntryCardCommand { get; }

    public ReactiveCommand<Unit, Unit> ToggleModeCommand { get; }

    public ReactiveCommand<Unit, Unit> ApplyToModelCommand { get; }

    /// <summary>
    /// Load the phase's entry and open its crystal-information card (COD or My Crystals).
    /// </summary>
    public Task ShowCardAsync(Models.DiffractogramProcessing.SearchMatchPhase phase) => this.entryCard.ShowAsync(phase);

    /// <summary>
    /// Close the card and dispose its crystal (the reset and the card-close paths).
    /// </summary>
    public void ClearCard()
    {
        // The property is cleared before the controller so the view drops the card before its
        // crystal is disposed.
        this.EntryCard = null;
        this.entryCard.Clear();
    }
}
