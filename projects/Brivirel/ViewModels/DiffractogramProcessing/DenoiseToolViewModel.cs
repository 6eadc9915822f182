/*
 * Holds the settings for a diffractogram denoising tool and turns them into run, step and train
 * commands on a host. The host supplies observables for busy state, idle readiness and
 * session-model availability. These are combined with the selected method to decide which commands
 * are enabled. Choosing a method updates a set of visibility flags and republishes the choice
 * through a subject that feeds that enablement. Numeric settings are clamped in their setters, and
 * changing the wavelet family or the Savitzky-Golay window re-clamps the setting that depends on
 * it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using Unit = ReactiveUI.Primitives.RxVoid;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Brivirel.Models.DiffractogramProcessing;
using Brivirel.ViewModels.Base;
using ReactiveUI;
using ReactiveUI;

namespace Brivirel.ViewModels.DiffractogramProcessing;

public sealed class DenoiseToolViewModel : ViewModelBase
{
    /// <summary>
    /// Republishes each SelectedMethod value so the command enablement stream sees method changes;
    /// it starts with the method chosen in the constructor.
    /// </summary>
    private readonly BehaviorSubject<DenoiseMethodItem?> _selectedMethodChanged;
    /// <summary>
    /// Starts false, so the GR2R self-trained method counts as unavailable until the host's stream
    /// emits true.
    /// </summary>
    private readonly BehaviorSubject<bool> _sessionAvailable = new BehaviorSubject<bool>(false);
    /// <summary>
    /// Only assigned in the constructor, so whether the embedded GR2R model can run is fixed for
    /// the life of this object.
    /// </summary>
    private bool _embeddedAvailable;
    private WaveletDenoiseFamily _family = WaveletDenoiseFamily.Coiflet;
    private int _order = 5;
    private DenoiseMethodItem? _selectedMethod;
    private int _gr2rMonteCarloSamples = 5;
    private bool _isBusy;
    private bool _isGr2rTrained;

    public DenoiseToolViewModel(
        IDenoiseToolHost host,
        bool embeddedAvailable
    )
    {
        ArgumentNullException.ThrowIfNull(host);
        var isBusy = host.IsBusy;
        var canRunIdle = host.CanRun;
        var sessionAvailable = host.SessionModelAvailable;
        ArgumentNullException.ThrowIfNull(isBusy);
        ArgumentNullException.ThrowIfNull(canRunIdle);
        ArgumentNullException.ThrowIfNull(sessionAvailable);
        _embeddedAvailable = embeddedAvailable;
        // Forwards every host emission into the local subject, so the latest value can also be
        // read synchronously through its Value property.
        sessionAvailable.Subscribe(_sessionAvailable);
        Methods =
        [
            new DenoiseMethodItem(
                DenoiseMethod.Gr2rTrained,
                "Trained GR2R",
                "Pretrained GR2R network with fixed parameters (embedded)",
                ProcessingReferences.ForDenoise(DenoiseMethod.Gr2rTrained)
            ),
            new DenoiseMethodItem(
                DenoiseMethod.Gr2rSelfTrained,
                "GR2R (train on my data)",
                "GR2R self-trained on your own data (no clean reference needed)",
                ProcessingReferences.ForDenoise(DenoiseMethod.Gr2rSelfTrained)
            ),
            new DenoiseMethodItem(
                DenoiseMethod.Wavelet,
                "Wavelet",
                "Wavelet coefficient shrinkage (VisuShrink)",
                ProcessingReferences.ForDenoise(DenoiseMethod.Wavelet)
            ),
            new DenoiseMethodItem(
                DenoiseMethod.PenalizedLikelihood,
                "Penalized likelihood",
                "Penalized-likelihood smoothing",
                ProcessingReferences.ForDenoise(DenoiseMethod.PenalizedLikelihood)
            ),
            new DenoiseMethodItem(
                DenoiseMethod.SavitzkyGolay,
                "Savitzky-Golay",
                "Savitzky–Golay polynomial smoothing",
                ProcessingReferences.ForDenoise(DenoiseMethod.SavitzkyGolay)
            ),
        ];
        // Index 3 is the penalized likelihood entry in the list above. The subject does not exist
        // yet, so the setter's null-conditional OnNext skips publishing here, and the subject is
        // seeded with this value on the next line.
        SelectedMethod = Methods[3];
        _selectedMethodChanged = new BehaviorSubject<DenoiseMethodItem?>(SelectedMethod);
        // The SelectedMethod setter only recomputes the needs-training warning when the method
        // changes, so it is refreshed here as well when session availability changes.
        _sessionAvailable.Subscribe(av =>
        {
            HasSessionModel = av;
            ShowGr2rNeedsTraining = !av &&
                SelectedMethod?.Method == DenoiseMethod.Gr2rSelfTrained;
        });
        Families = Enum.GetValues<WaveletDenoiseFamily>();
        ThresholdModes = Enum.GetValues<WaveletThresholdMode>();
        ApplyOrderConstraints();
        // Cached so the run command's synchronous action can tell whether to cancel or start.
        isBusy.Subscribe(b => _isBusy = b);
        // CombineLatest emits only once every source has emitted. The two subjects emit at once,
        // so this waits for the first value from canRunIdle.
        var canRun = canRunIdle.CombineLatest(
            _selectedMethodChanged,
            _sessionAvailable,
            (idle, method, sessionAvail) => idle && CanRunFor(method, sessionAvail)
        );
        // Keeps the run button enabled while busy even if running would otherwise be disallowed,
        // so the same button can cancel.
        var buttonInput = isBusy.CombineLatest(canRun, (busy, can) => busy || can);
        RunCommand = ReactiveCommand.Create(
            () =>
            {
                if (_isBusy)
                {
                    // Pressed while busy, the button acts as cancel and does not start a new run.
                    host.Cancel();
                    return;
                }

                host.RunAsync();
            },
            buttonInput
        );
        // Gated by canRun alone, without the busy override, so stepping never doubles as cancel.
        StepCommand = ReactiveCommand.Create(
            () => { host.StepAsync(); },
            canRun
        );
        // Training is gated only by host readiness, not by the selected method or session
        // availability.
        TrainCommand = ReactiveCommand.Create(
            () => { host.TrainGr2rAsync(); },
            canRunIdle
        );
    }

    /// <summary>
    /// A null selection gives a null Method and falls to the default arm, so it counts as runnable.
    /// For example, the self-trained method with no session model gives false, while the embedded
    /// model's result depends only on the constructor flag.
    /// </summary>
    private bool CanRunFor(
        DenoiseMethodItem? method,
        bool sessionAvailable
    ) => method?.Method switch
    {
        DenoiseMethod.Gr2rTrained => _embeddedAvailable,
        DenoiseMethod.Gr2rSelfTrained => sessionAvailable,
        _ => true,
    };

    public IReadOnlyList<DenoiseMethodItem> Methods { get; }

    public DenoiseMethodItem? SelectedMethod
    {
        get => _selectedMethod;
        set
        {
            // The flags below are recomputed even when the value did not change, which is harmless
            // because their own setters only notify on change.
            this.RaiseAndSetIfChanged(ref _selectedMethod, value);
            IsWavelet = value?.Method == DenoiseMethod.Wavelet;
            IsPenalizedLikelihood = value?.Method == DenoiseMethod.PenalizedLikelihood;
            IsSavitzkyGolay = value?.Method == DenoiseMethod.SavitzkyGolay;
            IsGr2rTrained = value?.Method == DenoiseMethod.Gr2rTrained;
            IsGr2rSelfTrained = value?.Method == DenoiseMethod.Gr2rSelfTrained;
            IsGr2r = value?.Method is DenoiseMethod.Gr2rTrained or DenoiseMethod.Gr2rSelfTrained;
            ShowGr2rUnavailable =
                !_embeddedAvailable && value?.Method == DenoiseMethod.Gr2rTrained;
            ShowGr2rNeedsTraining =
                !_sessionAvailable.Value && value?.Method == DenoiseMethod.Gr2rSelfTrained;
            // SelectedReferences is computed from SelectedMethod and has no setter, so its change
            // must be raised by hand.
            this.RaisePropertyChanged(nameof(SelectedReferences));
            _selectedMethodChanged?.OnNext(value);
        }
    }

    public bool IsWavelet { get; private set => this.RaiseAndSetIfChanged(ref field, value); }

    public bool IsPenalizedLikelihood { get; private set => this.RaiseAndSetIfChanged(ref field, value); }

    public bool IsSavitzkyGolay { get; private set => this.RaiseAndSetIfChanged(ref field, value); }

    private bool IsGr2rTrained { set => this.RaiseAndSetIfChanged(ref _isGr2rTrained, value); }

    public bool IsGr2rSelfTrained { get; private set => this.RaiseAndSetIfChanged(ref field, value); }

    public bool IsGr2r { get; private set => this.RaiseAndSetIfChanged(ref field, value); }

    public bool HasSessionModel { get; private set => this.RaiseAndSetIfChanged(ref field, value); }

    public bool ShowGr2rUnavailable { get; private set => this.RaiseAndSetIfChanged(ref field, value); }

    public bool ShowGr2rNeedsTraining { get; private set => this.RaiseAndSetIfChanged(ref field, value); }

    public int Gr2rMonteCarloSamples
    {
        get => _gr2rMonteCarloSamples;
        // Values are clamped to 1..20 before storing; for example 0 becomes 1 and 50 becomes 20.
        set => this.RaiseAndSetIfChanged(ref _gr2rMonteCarloSamples, Math.Clamp(value, 1, 20));
    }

    public int TrainEpochs { get; set => this.RaiseAndSetIfChanged(ref field, value); } = 120;

    public bool IsTraining { get; set => this.RaiseAndSetIfChanged(ref field, value); }

    public string? TrainingStatus { get; set => this.RaiseAndSetIfChanged(ref field, value); }

    public Gr2rTrainParameters ToTrainParameters() => new Gr2rTrainParameters
    {
        Epochs = TrainEpochs,
    };

    public WaveletDenoiseFamily[] Families { get; }

    public WaveletThresholdMode[] ThresholdModes { get; }

    public WaveletDenoiseFamily Family
    {
        get => _family;
        set
        {
            this.RaiseAndSetIfChanged(ref _family, value);
            // The allowed order range depends on the family, so the range bounds and the stored
            // order are refreshed after every family change.
            ApplyOrderConstraints();
        }
    }

    public int Order
    {
        get => _order;
        // The stored order is always passed through the family-specific clamp, using the family
        // current at the time of the set.
        set => this.RaiseAndSetIfChanged(
            ref _order,
            WaveletDenoiseOrders.Clamp(_family, value)
        );
    }

    public int Levels { get; set => this.RaiseAndSetIfChanged(ref field, value); } = 3;

    public WaveletThresholdMode ThresholdMode { get; set => this.RaiseAndSetIfChanged(ref field, value); } = WaveletThresholdMode.Soft;

    public bool PerLevelNoise { get; set => this.RaiseAndSetIfChanged(ref field, value); }

    public int OrderMinimum { get; private set => this.RaiseAndSetIfChanged(ref field, value); }

    public int OrderMaximum { get; private set => this.RaiseAndSetIfChanged(ref field, value); }

    public bool OrderEnabled { get; private set => this.RaiseAndSetIfChanged(ref field, value); }

    public bool PenalizedAutoLambda { get; set => this.RaiseAndSetIfChanged(ref field, value); } = true;

    public double PenalizedLambda { get; set => this.RaiseAndSetIfChanged(ref field, value); } = 100.0;

    /// <summary>
    /// Null signals automatic lambda; otherwise negative entries are floored, so -5 becomes 0.0.
    /// </summary>
    public double? PenalizedLambdaOrNull =>
        PenalizedAutoLambda ? null : Math.Max(0.0, PenalizedLambda);

    public int PenalizedOrder => 2;

    private int _savitzkyGolayWindow = 9;
    private int _savitzkyGolayPolynomialOrder = 2;

    public int SavitzkyGolayWindow
    {
        get => _savitzkyGolayWindow;
        set
        {
            // Forces an odd window of at least 3; for example 2 becomes 3, 8 becomes 9, and 7
            // stays 7.
            var odd = value < 3 ? 3 : ((value & 1) == 0) ? value + 1 : value;
            this.RaiseAndSetIfChanged(ref _savitzkyGolayWindow, odd);
            // Keeps the polynomial order below the window. For example, window 3 with order 5
            // pushes the order down to 2 through its setter, so that change is raised too.
            if (_savitzkyGolayPolynomialOrder >= _savitzkyGolayWindow)
            {
                SavitzkyGolayPolynomialOrder = _savitzkyGolayWindow - 1;
            }
            // The maximum is derived from the window, so bindings to it are refreshed here by
            // hand.
            this.RaisePropertyChanged(nameof(SavitzkyGolayPolynomialMaximum));
        }
    }

    public int SavitzkyGolayPolynomialOrder
    {
        get => _savitzkyGolayPolynomialOrder;
        set
        {
            // Clamps to 0..window-1; with window 9, an entry of 12 becomes 8 and -1 becomes 0.
            var clamped = value < 0
                ? 0
                : value > SavitzkyGolayPolynomialMaximum
                ? SavitzkyGolayPolynomialMaximum
                : value;
            this.RaiseAndSetIfChanged(ref _savitzkyGolayPolynomialOrder, clamped);
        }
    }

    public int SavitzkyGolayPolynomialMaximum => _savitzkyGolayWindow - 1;

    public ReactiveCommand<Unit, Unit> RunCommand { get; }

    public ReactiveCommand<Unit, Unit> StepCommand { get; }

    public ReactiveCommand<Unit, Unit> TrainCommand { get; }

    public IReadOnlyList<PaperReference> SelectedReferences =>
        SelectedMethod?.References ?? Array.Empty<PaperReference>();

    /// <summary>
    /// Carries only the wavelet settings. The penalized-likelihood and Savitzky-Golay values are
    /// exposed through their own properties instead.
    /// </summary>
    public DenoiseRequest ToRequest() => new DenoiseRequest
    {
        Family = Family,
        Order = Order,
        Levels = Levels,
        ThresholdMode = ThresholdMode,
        PerLevelNoise = PerLevelNoise,
    };

    private void ApplyOrderConstraints()
    {
        OrderMinimum = WaveletDenoiseOrders.MinOrder(_family);
        OrderMaximum = WaveletDenoiseOrders.MaxOrder(_family);
        // Haar has no order choice, so order editing is switched off for it.
        OrderEnabled = _family != WaveletDenoiseFamily.Haar;
        // Reassigning the current order runs it through the clamp for the new family, pulling an
        // out-of-range value into bounds.
        Order = _order;
    }

    public void RestoreDefaults()
    {
        // Assigning the method again publishes it through the subject, so command enablement
        // follows the reset.
        SelectedMethod = Methods[3];
        // The family is reset before the order so that 5 is clamped against the Coiflet range
        // rather than the previous family's range.
        Family = WaveletDenoiseFamily.Coiflet;
        Order = 5;
        Levels = 3;
        ThresholdMode = WaveletThresholdMode.Soft;
        PerLevelNoise = false;
        Gr2rMonteCarloSamples = 5;
        TrainEpochs = 120;
        PenalizedAutoLambda = true;
        PenalizedLambda = 100.0;
        // The window is reset before the polynomial order so that the maximum is already 8 when 2
        // is applied.
        SavitzkyGolayWindow = 9;
        SavitzkyGolayPolynomialOrder = 2;
        TrainingStatus = null;
    }
}
