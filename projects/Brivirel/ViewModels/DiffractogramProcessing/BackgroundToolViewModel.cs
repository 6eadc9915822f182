/*
 * Holds the options and commands of a diffractogram background-extraction panel and hands the
 * actual work to an injected host. The host supplies three observables (busy, runnable while idle,
 * baseline available) that gate every command, and its async methods do the detection, running,
 * fitting, saving and model insertion. Setting the selected method or custom function derives
 * boolean flags the view can bind to. ToRequest converts and clamps the current parameters into a
 * BackgroundRequest. Three ApplyToModelViewModel instances insert a baseline or function text into
 * the model and are reset when their source changes.
 */
using EvroMex;
using BaseLibrary.DependencyInjection;
using Brivirel.Models.DiffractogramProcessing;
using Brivirel.ViewModels.Base;
using ReactiveUI;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using Unit = ReactiveUI.Primitives.RxVoid;
using System.Reactive.Linq;
using System.Threading.Tasks;

namespace Brivirel.ViewModels.DiffractogramProcessing;

/// <summary>
/// Background estimation workspace of the diffractogram processing module.
/// </summary>
public sealed partial class BackgroundToolViewModel : ViewModelBase
{
    private BackgroundMethodItem? _selectedMethod;
    /// <summary>
    /// Last value pushed by the host's busy observable; the Run command reads it to choose between
    /// cancelling and starting. It is false until the observable first emits.
    /// </summary>
    private bool _isBusy;
    private readonly IBackgroundToolHost host;
    /// <summary>
    /// May be null; CopyTextAsync then completes without copying anything.
    /// </summary>
    private readonly ICopyTextClipboard? clipboard;
    private CustomFunctionItem? _selectedCustomFunction;

    /// <summary>
    /// Reordered in place by SortPointList; deletions are handed to the host instead of being
    /// removed here.
    /// </summary>
    public ObservableCollection<BackgroundPointItemViewModel> CustomPoints { get; } = new();

    [Reactive] private bool _isEditingPoints = true;
    [Reactive] private bool _isFreeFormFunction;
    [Reactive] private string? _customInscription;
    [Reactive] private bool _hasCustomPoints;

    public BackgroundToolViewModel(IBackgroundToolHost host, ICopyTextClipboard? clipboard = null, Func<IModelInsertionHost?>? modelInsertion = null)
    {
        // A missing clipboard argument falls back to the container's registration.
        this.clipboard = clipboard ?? Locator.ConstantContainer.Resolve<ICopyTextClipboard>();
        ArgumentNullException.ThrowIfNull(host);

        var isBusy = host.IsBusy;
        var canRunIdle = host.CanRun;
        var canUseBaseline = host.CanUseBaseline;
        // All three host observables are null-checked before any command is built, because each
        // command's can-execute is wired to one of them.
        ArgumentNullException.ThrowIfNull(isBusy);
        ArgumentNullException.ThrowIfNull(canRunIdle);
        ArgumentNullException.ThrowIfNull(canUseBaseline);

        this.host = host;

        // Point detection is only offered while the host reports it can run idle, so it cannot
        // overlap a running computation.
        DetectPointsCommand = ReactiveCommand.CreateFromTask(() => host.DetectPointsAsync(), canRunIdle);

        Methods = new[]
        {
            new BackgroundMethodItem(BackgroundMethod.Arpls, "arPLS (penalized)", "Asymmetrically reweighted penalized least squares", ProcessingReferences.ForBackground(BackgroundMethod.Arpls)),
            new BackgroundMethodItem(BackgroundMethod.Snip, "SNIP (iterative clipping)", "Statistics-sensitive non-linear iterative peak-clipping", ProcessingReferences.ForBackground(BackgroundMethod.Snip)),
            new BackgroundMethodItem(BackgroundMethod.Polynomial, "Polynomial (iterative)", "Iterative polynomial fitting", ProcessingReferences.ForBackground(BackgroundMethod.Polynomial)),
            new BackgroundMethodItem(BackgroundMethod.Pdf, "PDF (sine transform)", "Pair distribution function (sine Fourier transform)", ProcessingReferences.ForBackground(BackgroundMethod.Pdf)),
            new BackgroundMethodItem(BackgroundMethod.Custom, "Custom (marked points)", "Function fitted to user-marked anchor points (via Telchar)", ProcessingReferences.ForBackground(BackgroundMethod.Custom)),
        };
        // Assigned through the property rather than the field, so IsArpls is true and
        // SelectedReferences is current from construction on.
        SelectedMethod = Methods[0];

        CustomFunctions = new[]
        {
            new CustomFunctionItem(CustomBackgroundFunction.Chebyshev, "Chebyshev"),
            new CustomFunctionItem(CustomBackgroundFunction.Polynomial, "Polynomial"),
            new CustomFunctionItem(CustomBackgroundFunction.CosineFourier, "Cosine Fourier"),
            new CustomFunctionItem(CustomBackgroundFunction.FreeForm, "Custom (model)"),
        };
        // Going through the property also sets IsFreeFormFunction, which is false for the first
        // entry.
        SelectedCustomFunction = CustomFunctions[0];

        isBusy.Subscribe(b => _isBusy = b);
        // Run stays enabled while busy so the same button can cancel: busy=true with idle=false
        // gives true, while busy=false with idle=false disables it.
        var canRun = isBusy.CombineLatest(canRunIdle, (busy, idle) => busy || idle);

        // While a computation is running the Run button cancels it; otherwise it starts one.
        RunCommand = ReactiveCommand.Create(() =>
        {
            if (_isBusy)
            {
                host.Cancel();
            }
            else
            {
                // The returned task is not awaited, so the command finishes as soon as RunAsync
                // returns and the button is immediately usable for cancelling.
                host.RunAsync();
            }
        }, canRun);

        // Unlike Run, Step is gated only on canRunIdle, so it is disabled while a computation is
        // running.
        StepCommand = ReactiveCommand.Create(() => { host.StepAsync(); }, canRunIdle);

        // Only offered once a baseline has been extracted (any method).
        SaveBaselineCommand = ReactiveCommand.CreateFromTask(() => host.SaveBaselineAsync(), canUseBaseline);

        // Copies the currently extracted baseline as a background file.
        CopyBackgroundFileCommand = ReactiveCommand.CreateFromTask(() => host.CopyBackgroundFileAsync(), canUseBaseline);

        // Fitting needs an extracted baseline, hence the same gate as saving and copying it.
        FitChebyshevCommand = ReactiveCommand.CreateFromTask(() => host.FitChebyshevAsync(), canUseBaseline);
        // Both copy commands are enabled only while their text is non-blank; a null text would
        // otherwise be copied as an empty string.
        CopyChebyshevCommand = ReactiveCommand.CreateFromTask(() => CopyTextAsync(ChebyshevFunction), this.WhenAnyValue(x => x.ChebyshevFunction, s => !string.IsNullOrWhiteSpace(s)));
        CopyCustomFunctionCommand = ReactiveCommand.CreateFromTask(() => CopyTextAsync(CustomFunctionText), this.WhenAnyValue(x => x.CustomFunctionText, s => !string.IsNullOrWhiteSpace(s)));

        // Uses the baseline as the BackgroundFile of the selected data file in the model.
        // Gated on a baseline having been extracted.
        ApplyBackgroundFile = new ApplyToModelViewModel(
            () => host.ApplyBackgroundFileToModelAsync(),
            canUseBaseline.Select(ok => ok ? null : "Extract a baseline with the Background tool first."),
            isBusy,
            "Save the baseline to the work folder and use it as the BackgroundFile of the selected data file in the model.",
            modelInsertion);

        // The function text is read when the apply action runs, so the latest fit is inserted. The
        // message observable yields a hint while the text is blank and null when applying is
        // allowed, the same convention as the baseline gate above.
        ApplyChebyshev = new ApplyToModelViewModel(
            () => host.ApplyBackgroundToModelAsync(ChebyshevFunction ?? string.Empty),
            this.WhenAnyValue(x => x.ChebyshevFunction, s => string.IsNullOrWhiteSpace(s) ? "Fit a Chebyshev function to the baseline first." : null),
            isBusy,
            "Use this Chebyshev function as the background of the selected data file in the model.",
            modelInsertion);

        ApplyCustomFunction = new ApplyToModelViewModel(
            () => host.ApplyBackgroundToModelAsync(CustomFunctionText ?? string.Empty),
            this.WhenAnyValue(x => x.CustomFunctionText, s => string.IsNullOrWhiteSpace(s) ? "Fit the function to the marked points first." : null),
            isBusy,
            "Use this function as the background of the selected data file in the model.",
            modelInsertion);

        // A change of the function invalidates whatever a previous insertion left in the model.
        this.WhenAnyValue(x => x.ChebyshevFunction).Skip(1).Subscribe(_ => ApplyChebyshev.Reset());
        // Skip(1) drops the value WhenAnyValue emits on subscription, so building the view model
        // does not trigger a reset.
        this.WhenAnyValue(x => x.CustomFunctionText).Skip(1).Subscribe(_ => ApplyCustomFunction.Reset());

        // A new baseline is a new decomposition: the model must be fed again.
        isBusy.Where(b => b).Subscribe(_ => ApplyBackgroundFile.Reset());
    }

    public ApplyToModelViewModel ApplyBackgroundFile { get; }

    public ApplyToModelViewModel ApplyChebyshev { get; }

    public ApplyToModelViewModel ApplyCustomFunction { get; }

    /// <summary>
    /// Null text is sent as an empty string.
    /// </summary>
    private Task CopyTextAsync(string? text) => clipboard is null ? Task.CompletedTask : clipboard.CopyToClipBoard(text ?? string.Empty);

    public IReadOnlyList<CustomFunctionItem> CustomFunctions { get; }

    public CustomFunctionItem? SelectedCustomFunction
    {
        get => _selectedCustomFunction;
        set
        {
            this.RaiseAndSetIfChanged(ref _selectedCustomFunction, value);
            // Re-evaluated on every set, even when RaiseAndSetIfChanged found no change; a null
            // selection yields false.
            IsFreeFormFunction = value?.Function == CustomBackgroundFunction.FreeForm;
        }
    }

    [Reactive] private int _autoPointCount = 15;
    [Reactive] private string? _customFunctionText;
    [Reactive] private string? _customFitError;

    public ReactiveCommand<Unit, Unit> CopyCustomFunctionCommand { get; }

    public ReactiveCommand<Unit, Unit> DetectPointsCommand { get; }

    /// <summary>
    /// Re-orders the backing collection by the given column ("Position" or "Intensity").
    /// </summary>
    public void SortPointList(string? memberPath, bool ascending)
    {
        // Any memberPath other than "Intensity", including null, sorts by Position. ToList
        // materialises the order before Clear, since a deferred OrderBy enumerated after clearing
        // would yield nothing.
        var ordered = memberPath == "Intensity"
            ? (ascending ? CustomPoints.OrderBy(p => p.Intensity) : CustomPoints.OrderByDescending(p => p.Intensity)).ToList()
            : (ascending ? CustomPoints.OrderBy(p => p.Position) : CustomPoints.OrderByDescending(p => p.Position)).ToList();

        // The collection instance is kept so bindings stay attached; observers see a reset
        // followed by one add per point.
        CustomPoints.Clear();
        foreach (var point in ordered)
        {
            CustomPoints.Add(point);
        }
    }

    /// <summary>
    /// Deletes the given marked points.
    /// </summary>
    public void DeletePoints(IReadOnlyList<BackgroundPointItemViewModel> selected)
    {
        // A null or empty selection is ignored and the host is not called.
        if (selected is { Count: > 0 })
        {
            host.DeletePoints(selected);
        }
    }

    public IReadOnlyList<BackgroundMethodItem> Methods { get; }

    public BackgroundMethodItem? SelectedMethod
    {
        get => _selectedMethod;
        set
        {
            this.RaiseAndSetIfChanged(ref _selectedMethod, value);
            IsArpls = value?.Method == BackgroundMethod.Arpls;
            IsSnip = value?.Method == BackgroundMethod.Snip;
            IsPolynomial = value?.Method == BackgroundMethod.Polynomial;
            IsPdf = value?.Method == BackgroundMethod.Pdf;
            IsCustom = value?.Method == BackgroundMethod.Custom;
            // SelectedReferences is computed from SelectedMethod, so its change notification has
            // to be raised explicitly here.
            this.RaisePropertyChanged(nameof(SelectedReferences));
        }
    }

    [Reactive] private bool _isArpls;
    [Reactive] private bool _isSnip;
    [Reactive] private bool _isPolynomial;
    [Reactive] private bool _isPdf;
    [Reactive] private bool _isCustom;

    // Method parameters. arPLS uses a log10 exponent for lambda.
    [Reactive] private double _arplsLambdaExponent = 5.0;
    /// <summary>
    /// Kept as double for the view; ToRequest rounds it to an int of at least 1.
    /// </summary>
    [Reactive] private double _snipMaxHalfWindow = 40;
    /// <summary>
    /// Rounded and clamped to at least 1 in ToRequest, like the SNIP window.
    /// </summary>
    [Reactive] private double _polynomialDegree = 5;
    [Reactive] private double _rCut = 1.0;
    [Reactive] private bool _useLorchWindow = false;

    /// <summary>
    /// Plain auto-property: unlike the other parameters it raises no change notification.
    /// </summary>
    public int RPoints { get; set; } = 200;

    public ReactiveCommand<Unit, Unit> RunCommand { get; }

    public ReactiveCommand<Unit, Unit> StepCommand { get; }

    public ReactiveCommand<Unit, Unit> SaveBaselineCommand { get; }

    public ReactiveCommand<Unit, Unit> CopyBackgroundFileCommand { get; }

    public ReactiveCommand<Unit, Unit> FitChebyshevCommand { get; }

    public ReactiveCommand<Unit, Unit> CopyChebyshevCommand { get; }

    [Reactive] private string? _chebyshevFunction;

    /// <summary>
    /// References of the currently selected method.
    /// </summary>
    public IReadOnlyList<PaperReference> SelectedReferences => SelectedMethod?.References ?? Array.Empty<PaperReference>();

    /// <summary>
    /// Restores the default extraction options.
    /// </summary>
    public void RestoreDefaults()
    {
        // These values mirror the field initializers, so a changed default has to be updated in
        // both places. Setting SelectedMethod here also refreshes the method flags and references.
        SelectedMethod = Methods[0];
        ArplsLambdaExponent = 5.0;
        SnipMaxHalfWindow = 40;
        PolynomialDegree = 5;
        RCut = 1.0;
        UseLorchWindow = false;
        RPoints = 200;
        SelectedCustomFunction = CustomFunctions[0];
        CustomInscription = null;
        AutoPointCount = 15;
        IsEditingPoints = true;
        ChebyshevFunction = null;
        CustomFunctionText = null;
        CustomFitError = null;
    }

    /// <summary>
    /// Creates the background request of the selected method for the given wavelength.
    /// </summary>
    public BackgroundRequest ToRequest(double wavelength)
    {
        // A null selection falls back to arPLS. Example: exponent 5 gives lambda 10^5 = 100000. A
        // SNIP window of 40.4 becomes 40, while 0.3 rounds to 0 and is raised to 1. Math.Round
        // rounds halves to even, so a degree of 2.5 becomes 2. An RCut below 0.1 is raised to 0.1.
        return new BackgroundRequest
        {
            Method = SelectedMethod?.Method ?? BackgroundMethod.Arpls,
            Wavelength = wavelength,
            ArplsLambda = Math.Pow(10, ArplsLambdaExponent),
            SnipMaxHalfWindow = Math.Max(1, (int)Math.Round(SnipMaxHalfWindow)),
            PolynomialDegree = Math.Max(1, (int)Math.Round(PolynomialDegree)),
            RCut = Math.Max(0.1, RCut),
            RPoints = RPoints,
            UseLorchWindow = UseLorchWindow,
        };
    }
}
