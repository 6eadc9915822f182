/*
 * Backs a profile-fit tool panel. The constructor reads the busy, run, step and apply-availability
 * streams from the host, builds the mode, profile, shape and asymmetry choice lists with their
 * first entries selected, and wires the commands and derived flags to them. Run either starts or
 * cancels a fit, depending on the last busy value cached in a field, while Step and Apply forward
 * to the host. ToRequest turns the current choices into a fit request, rounding and clamping the
 * numeric settings. RestoreDefaults puts the selections and settings back to their initial values
 * and clears the results.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using Unit = ReactiveUI.Primitives.RxVoid;
using System.Reactive.Linq;
using System.Runtime.CompilerServices;
using EvroMex;
using Brivirel.ViewModels.Base;
using ReactiveUI;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using global::Pelrenia.SearchMatch.Contracts;

namespace Brivirel.ViewModels.DiffractogramProcessing;

public sealed partial class ProfileFitToolViewModel : ViewModelBase
{
    private ProfileFitModelItem? _selectedModel;

    private ProfileFitModeItem? _selectedMode;

    public ObservableCollection<ProfileFitPeakResult> RefinedPeaks { get; } = [];

    [Reactive(SetModifier = AccessModifier.Private)] private bool isAutoRefinement = true;

    [Reactive(SetModifier = AccessModifier.Private)] private bool isCustomMode;

    [Reactive] private string? customScript;

    /// <summary>
    /// Last value pushed by host.IsBusy, cached so RunCommand can decide synchronously whether a
    /// press cancels the running fit or starts a new one.
    /// </summary>
    private bool _isBusy;

    private readonly ICopyTextClipboard clipboard;

    [Reactive(SetModifier = AccessModifier.Private)] private bool isPerReflection;

    public ProfileFitToolViewModel(IProfileFitToolHost host, ICopyTextClipboard? clipboard = null, Func<IModelInsertionHost?>? modelInsertion = null)
    {
        this.clipboard = clipboard
            ?? BaseLibrary.DependencyInjection.Locator.ConstantContainer.Resolve<ICopyTextClipboard>();

        ArgumentNullException.ThrowIfNull(host);

        IObservable<bool> isBusy = host.IsBusy;
        IObservable<bool> canRunIdle = host.CanRun;
        IObservable<bool> canStep = host.CanStep;
        IObservable<string> applyFitMissing = host.ApplyFitMissing;

        // Each host stream is checked here because all of them are combined or subscribed below,
        // so a missing one fails at construction rather than later.
        ArgumentNullException.ThrowIfNull(isBusy);
        ArgumentNullException.ThrowIfNull(canRunIdle);
        ArgumentNullException.ThrowIfNull(canStep);
        ArgumentNullException.ThrowIfNull(applyFitMissing);

        // Copying is enabled only while RefinedScript is non-empty.
        CopyScriptCommand = ReactiveCommand.CreateFromTask(async () =>
        {
            if (this.clipboard is not null)
                await this.clipboard.CopyToClipBoard(RefinedScript ?? string.Empty);
        },
        this.WhenAnyValue(x => x.RefinedScript, s => !string.IsNullOrEmpty(s)));

        Modes = [
            new ProfileFitModeItem(ProfileFitMode.AutoRefinement, "Auto Refinement"),
            new ProfileFitModeItem(ProfileFitMode.CustomScript, "My Own Profile Fit")
        ];

        // Set before the subscription below. WhenAnyValue emits the current value on subscribe, so
        // both mode flags are correct from the start.
        SelectedMode = Modes[0];

        this.WhenAnyValue(x => x.SelectedMode)
            .Subscribe(m =>
            {
                // A null mode counts as auto refinement, so exactly one of the two flags is true
                // for any selection.
                IsAutoRefinement = m is null || m.Mode != ProfileFitMode.CustomScript;
                IsCustomMode = m is not null && m.Mode == ProfileFitMode.CustomScript;
            });

        Models = [
            new ProfileFitModelItem(ProfileFitProfileModel.PseudoVoigt, "Pseudo-Voigt (psVoigt)",
                "Pseudo-Voigt profile function",
                ProcessingReferences.ForProfileFit(ProfileFitProfileModel.PseudoVoigt))
        ];

        SelectedModel = Models[0];

        ShapeModels = [
            new ProfileFitShapeItem(ProfileFitProfileShape.SharedCaglioti, "Shared Caglioti (default)"),
            new ProfileFitShapeItem(ProfileFitProfileShape.PerReflection, "Per reflection"),
        ];
        SelectedShapeModel = ShapeModels[0];

        // Per-reflection is on only for the PerReflection shape; a null selection behaves as the
        // shared default.
        this.WhenAnyValue(x => x.SelectedShapeModel)
            .Subscribe(m => IsPerReflection = m is not null && m.Shape == ProfileFitProfileShape.PerReflection);

        AsymmetryModels = [
            new ProfileFitAsymmetryItem(ProfileFitAsymmetryModel.None, "None"),
            new ProfileFitAsymmetryItem(ProfileFitAsymmetryModel.Split, "Split (faster)"),
            new ProfileFitAsymmetryItem(ProfileFitAsymmetryModel.Circle, "Circle (more precise)"),
        ];
        SelectedAsymmetryModel = AsymmetryModels[0];


        isBusy.Subscribe(b => _isBusy = b);

        // Run is enabled only in auto mode, and then either while busy, where pressing it cancels,
        // or while the host reports it can start. For example, auto, busy and not idle still
        // yields true.
        IObservable<bool> canRun = Observable.CombineLatest(isBusy, canRunIdle,
            this.WhenAnyValue(x => x.IsAutoRefinement),
            (busy, idle, auto) => auto && (busy || idle));

        RunCommand = ReactiveCommand.Create(() =>
        {
            if (_isBusy)
                host.Cancel();
            else
                host.RunAsync();
        }, canRun);

        StepCommand = ReactiveCommand.Create(() => { host.StepAsync(); }, canStep);

        // In custom mode the host's reason is replaced by a fixed message, since apply uses the
        // Auto Refinement fit; otherwise the host's reason passes through unchanged.
        ApplyScript = new ApplyToModelViewModel(
            () => host.ApplyFitToModelAsync(),
            Observable.CombineLatest(
                applyFitMissing,
                this.WhenAnyValue(x => x.IsCustomMode),
                (reason, custom) => custom
                    ? "Apply to model uses the Auto Refinement fit of the selected data file."
                    : reason),
            isBusy,
            "Replace the Experimental of the selected data file with the refined script.",
            modelInsertion);

        // Skip(1) drops the value emitted on subscription, so only later changes of the refined
        // script discard a pending apply.
        this.WhenAnyValue(x => x.RefinedScript)
            .Skip(1)
            .Subscribe(_ => ApplyScript.Reset());

        // Nothing sensible can be fed to the model while refinement is running,
        // whatever the selected tab.
        isBusy.Where(b => b).Subscribe(_ => ApplyScript.Reset());
    }

    public ApplyToModelViewModel ApplyScript { get; }

    public IReadOnlyList<ProfileFitModeItem> Modes { get; }

    public ProfileFitModeItem? SelectedMode
    {
        get => _selectedMode;
        set => this.RaiseAndSetIfChanged(ref _selectedMode, value);
    }

    public IReadOnlyList<ProfileFitModelItem> Models { get; }

    public IReadOnlyList<ProfileFitShapeItem> ShapeModels { get; }

    [Reactive] private ProfileFitShapeItem? selectedShapeModel;

    public IReadOnlyList<ProfileFitAsymmetryItem> AsymmetryModels { get; }

    [Reactive] private ProfileFitAsymmetryItem? selectedAsymmetryModel;

    public ProfileFitModelItem? SelectedModel
    {
        get => _selectedModel;
        set
        {
            this.RaiseAndSetIfChanged(ref _selectedModel, value);
            // SelectedReferences is computed from SelectedModel, so its change notice is raised by
            // hand, even when the value did not change.
            this.RaisePropertyChanged(nameof(SelectedReferences));
        }
    }

    [Reactive] private double backgroundOrder = 5.0;

    [Reactive] private double cycles = 20.0;

    [Reactive] private bool refinePositions = true;

    [Reactive] private bool reevaluatePeakList = true;

    [Reactive] private string? lastFitSummary;

    [Reactive] private string? errorMessage;

    [Reactive] private string? backgroundFunction;

    [Reactive] private string? profileFunction;

    [Reactive] private string? refinedScript;

    public ReactiveCommand<Unit, Unit> CopyScriptCommand { get; }

    [Reactive] private bool hasResults;

    public ReactiveCommand<Unit, Unit> RunCommand { get; }

    public ReactiveCommand<Unit, Unit> StepCommand { get; }

    /// <summary>
    /// Empty when no model is selected.
    /// </summary>
    public IReadOnlyList<PaperReference> SelectedReferences
        => SelectedModel?.References ?? [];

    /// <summary>
    /// Values match the field initializers and first list entries. Setting SelectedMode and
    /// RefinedScript here also fires their subscriptions, so the mode flags follow, and a pending
    /// apply is reset when the script was non-null.
    /// </summary>
    public void RestoreDefaults()
    {
        SelectedMode = Modes[0];
        SelectedModel = Models[0];
        SelectedShapeModel = ShapeModels[0];
        SelectedAsymmetryModel = AsymmetryModels[0];
        BackgroundOrder = 5.0;
        Cycles = 20.0;
        RefinePositions = true;
        ReevaluatePeakList = true;
        CustomScript = null;
        LastFitSummary = null;
        ErrorMessage = null;
        BackgroundFunction = null;
        ProfileFunction = null;
        RefinedScript = null;
        HasResults = false;
        RefinedPeaks.Clear();
    }

    /// <summary>
    /// Null selections fall back to the same defaults as the first list entries. Numeric settings
    /// are rounded and clamped: BackgroundOrder -2.6 rounds to -3 and becomes 0, Cycles 0.4 rounds
    /// to 0 and becomes 1, and 2.5 rounds to 2 because Math.Round rounds halves to even.
    /// </summary>
    public ProfileFitRequest ToRequest(double lambda1, double lambda2, double tau, bool isMonochromatic)
        => new()
        {
            Profile = SelectedModel?.Model ?? ProfileFitProfileModel.PseudoVoigt,
            ProfileShape = SelectedShapeModel?.Shape ?? ProfileFitProfileShape.SharedCaglioti,
            Asymmetry = SelectedAsymmetryModel?.Model ?? ProfileFitAsymmetryModel.None,
            BackgroundOrder = Math.Max(0, (int)Math.Round(BackgroundOrder)),
            Cycles = Math.Max(1, (int)Math.Round(Cycles)),
            RefinePositions = RefinePositions,
            ReevaluatePeakList = ReevaluatePeakList,
            Lambda1 = lambda1,
            Lambda2 = lambda2,
            Tau = tau,
            IsMonochromatic = isMonochromatic,
        };
}
