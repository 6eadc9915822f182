using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reactive;
using Unit = ReactiveUI.Primitives.RxVoid;
using System.Reactive.Linq;
using Brivirel.Models.DiffractogramProcessing;
using Brivirel.ViewModels.Base;
using ReactiveUI;
using ReactiveUI;


namespace Brivirel.ViewModels.DiffractogramProcessing;

/// <summary>
/// Tool view model for automatic peak detection. Owns no GOS or model state — every query and
/// mutation goes through the <see cref="IPeakDetectionToolHost"/>. The host's busy/idle signals are
/// threaded through as observables.
/// </summary>
public sealed class PeakDetectionToolViewModel : ViewModelBase
{
    private PeakDetectionMethodItem? _selectedMethod;
    private bool _isBusy;
    private readonly IPeakDetectionToolHost host;

    /// <summary>The detected peaks of the selected diffractograms.</summary>
    public ObservableCollection<PeakListItemViewModel> PeakList { get; } =
        new ObservableCollection<PeakListItemViewModel>();

    /// <summary>
    /// Creates the tool view model around an abstract host.
    /// </summary>
    public PeakDetectionToolViewModel(
        IPeakDetectionToolHost host,
        Func<IModelInsertionHost?>? modelInsertion = null)
    {
        ArgumentNullException.ThrowIfNull(host);

        var isBusy = host.IsBusy;
        var canRunIdle = host.CanRun;
        var canCopyInscription = host.CanCopyInscription;
        ArgumentNullException.ThrowIfNull(isBusy);
        ArgumentNullException.ThrowIfNull(canRunIdle);
        ArgumentNullException.ThrowIfNull(canCopyInscription);
        this.host = host;

        CopyInscriptionCommand = ReactiveCommand.CreateFromTask(() => host.CopyInscriptionAsync(), canCopyInscription);

        ApplyPeaks = new ApplyToModelViewModel(
            () => host.ApplyPeaksToModelAsync(),
            canCopyInscription.Select(ok => ok ? null : "Detect peaks first."),
            isBusy,
            "Add the detected peaks as the reflection list (Phase \"Profile Fit\") of the selected data "
            + "file in the model. The rest of the model stays as it is.",
            modelInsertion);
        isBusy.Where(b => b).Subscribe(_ => ApplyPeaks.Reset());

        Methods = new[]
        {
            new PeakDetectionMethodItem(
                PeakDetectionMethod.Wavelet,
                "Wavelet (LoG)",
                "Lorentzian-of-Gaussian wavelet ridge detection",
                ProcessingReferences.ForPeakDetection(PeakDetectionMethod.Wavelet)),
            new PeakDetectionMethodItem(
                PeakDetectionMethod.Derivative,
                "Derivatives (Huang)",
                "Successive-derivative peak detection",
                ProcessingReferences.ForPeakDetection(PeakDetectionMethod.Derivative)),
        };
        SelectedMethod = Methods[0];

        // Track the busy state locally so Run can toggle to Cancel.
        isBusy.Subscribe(b => _isBusy = b);

        var runIdleOrBusy = isBusy.CombineLatest(canRunIdle, (busy, idle) => busy || idle);
        RunCommand = ReactiveCommand.Create(() =>
        {
            if (_isBusy) host.Cancel();
            else host.RunAsync();
        }, runIdleOrBusy);

        StepCommand = ReactiveCommand.Create(() => { host.StepAsync(); }, canRunIdle);
    }

    /// <summary>The detection methods selectable in the tool window.</summary>
    public IReadOnlyList<PeakDetectionMethodItem> Methods { get; }

    /// <summary>The selected detection method; changing it updates <see cref="IsWavelet"/> and <see cref="IsDerivative"/>.</summary>
    public PeakDetectionMethodItem? SelectedMethod
    {
        get => _selectedMethod;
        set
        {
            this.RaiseAndSetIfChanged(ref _selectedMethod, value);
            IsWavelet = value != null && value.Method == PeakDetectionMethod.Wavelet;
            IsDerivative = value != null && value.Method == PeakDetectionMethod.Derivative;
            this.RaisePropertyChanged(nameof(SelectedReferences));
        }
    }

    /// <summary>True when the wavelet method is selected (drives the visibility of its parameters).</summary>
    [GeneratedCode("ReactiveUI.SourceGenerators.ReactiveGenerator", "4.0.0.0")]
    [ExcludeFromCodeCoverage]
    public bool IsWavelet
    {
        get => field;
        private set => this.RaiseAndSetIfChanged(ref field, value);
    }

    /// <summary>True when the derivatives method is selected (drives the visibility of its parameters).</summary>
    [GeneratedCode("ReactiveUI.SourceGenerators.ReactiveGenerator", "4.0.0.0")]
    [ExcludeFromCodeCoverage]
    public bool IsDerivative
    {
        get => field;
        private set => this.RaiseAndSetIfChanged(ref field, value);
    }

    /// <summary>Scale ratio Sr (wavelet): 2^(1/Sr) is the square root of the scale-space region.</summary>
    [GeneratedCode("ReactiveUI.SourceGenerators.ReactiveGenerator", "4.0.0.0")]
    [ExcludeFromCodeCoverage]
    public double ScaleRatio
    {
        get => field;
        set => this.RaiseAndSetIfChanged(ref field, value);
    } = 1.18;

    /// <summary>Noise threshold = this factor × the data's standard deviation.</summary>
    [GeneratedCode("ReactiveUI.SourceGenerators.ReactiveGenerator", "4.0.0.0")]
    [ExcludeFromCodeCoverage]
    public double NoiseThresholdFactor
    {
        get => field;
        set => this.RaiseAndSetIfChanged(ref field, value);
    } = 1.0;

    /// <summary>Ridge line gap aperture factor L (wavelet continuity tolerance).</summary>
    [GeneratedCode("ReactiveUI.SourceGenerators.ReactiveGenerator", "4.0.0.0")]
    [ExcludeFromCodeCoverage]
    public double RidgeGapFactor
    {
        get => field;
        set => this.RaiseAndSetIfChanged(ref field, value);
    } = 1.5;

    /// <summary>Zeta-1 factor (wavelet): minimum peak height as a multiple of the wavelet noise level.</summary>
    [GeneratedCode("ReactiveUI.SourceGenerators.ReactiveGenerator", "4.0.0.0")]
    [ExcludeFromCodeCoverage]
    public double Zeta1
    {
        get => field;
        set => this.RaiseAndSetIfChanged(ref field, value);
    }

    /// <summary>Convolution points (derivatives): smoothing window in points, at least 5 and odd in the request.</summary>
    [GeneratedCode("ReactiveUI.SourceGenerators.ReactiveGenerator", "4.0.0.0")]
    [ExcludeFromCodeCoverage]
    public double ConvolutePoints
    {
        get => field;
        set => this.RaiseAndSetIfChanged(ref field, value);
    } = 15;

    /// <summary>Noise factor (derivatives): valley-proximity threshold = the data's std. dev. times this.</summary>
    [GeneratedCode("ReactiveUI.SourceGenerators.ReactiveGenerator", "4.0.0.0")]
    [ExcludeFromCodeCoverage]
    public double NoiseFactor
    {
        get => field;
        set => this.RaiseAndSetIfChanged(ref field, value);
    } = 4;

    /// <summary>When on, step 5 (overlap correction) splits nearly-coincident peaks.</summary>
    [GeneratedCode("ReactiveUI.SourceGenerators.ReactiveGenerator", "4.0.0.0")]
    [ExcludeFromCodeCoverage]
    public bool DetectOverlaps
    {
        get => field;
        set => this.RaiseAndSetIfChanged(ref field, value);
    } = true;

    /// <summary>Runs the detection with the current parameters, or cancels it while the host is busy.</summary>
    public ReactiveCommand<Unit, Unit> RunCommand { get; }

    /// <summary>Applies the single manual peak operation through the host.</summary>
    public ReactiveCommand<Unit, Unit> StepCommand { get; }

    /// <summary>Copies the peaks to the clipboard as an inscription.</summary>
    public ReactiveCommand<Unit, Unit> CopyInscriptionCommand { get; }

    /// <summary>Applies the detected peaks as the selected data file's model reflection list.</summary>
    public ApplyToModelViewModel ApplyPeaks { get; }

    /// <summary>The references of the selected method, shown in the foot area.</summary>
    public IReadOnlyList<PaperReference> SelectedReferences => SelectedMethod?.References ?? Array.Empty<PaperReference>();

    /// <summary>Restores the dialog's default parameter values.</summary>
    public void RestoreDefaults()
    {
        SelectedMethod = Methods[0];
        ScaleRatio = 1.18d;
        NoiseThresholdFactor = 1.0;
        RidgeGapFactor = 1.5;
        Zeta1 = 0;
        ConvolutePoints = 15;
        NoiseFactor = 4;
        DetectOverlaps = true;
        IsEditingPeaks = true;
    }

    /// <summary>Builds the detection request from the current parameter values.</summary>
    public PeakDetectionRequest ToRequest()
    {
        var points = (int)Math.Round(ConvolutePoints);
        if (points < 5) points = 5;
        if ((points & 1) == 0) points++;

        return new PeakDetectionRequest
        {
            Method = SelectedMethod?.Method ?? PeakDetectionMethod.Wavelet,
            ScaleRatio = ScaleRatio > 1d ? ScaleRatio : 1.18d,
            NoiseThresholdFactor = Math.Max(0d, NoiseThresholdFactor),
            RidgeGapFactor = RidgeGapFactor > 0d ? RidgeGapFactor : 1.5d,
            Zeta1 = Math.Max(0d, Zeta1),
            ConvolutePoints = points,
            NoiseFactor = Math.Max(0d, NoiseFactor),
            DetectOverlaps = DetectOverlaps,
        };
    }

    /// <summary>True when the peak list has at least one entry (drives the pick button).</summary>
    [GeneratedCode("ReactiveUI.SourceGenerators.ReactiveGenerator", "4.0.0.0")]
    [ExcludeFromCodeCoverage]
    public bool HasPeaks
    {
        get => field;
        set => this.RaiseAndSetIfChanged(ref field, value);
    }

    /// <summary>
    /// True while peak editing is active: manual peaks can be added by clicking the plot and the peak
    /// label trace is drawn.
    /// </summary>
    [GeneratedCode("ReactiveUI.SourceGenerators.ReactiveGenerator", "4.0.0.0")]
    [ExcludeFromCodeCoverage]
    public bool IsEditingPeaks
    {
        get => field;
        set => this.RaiseAndSetIfChanged(ref field, value);
    } = true;

    /// <summary>
    /// False: peak heights are net, measured from the drawn peak baseline — the output/model
    /// data baseline when one is present, otherwise the drawn data minimum — so heights are non-negative.
    /// True (default): the full data height at the peak position.
    /// </summary>
    [GeneratedCode("ReactiveUI.SourceGenerators.ReactiveGenerator", "4.0.0.0")]
    [ExcludeFromCodeCoverage]
    public bool PeakHeightFromData
    {
        get => field;
        set => this.RaiseAndSetIfChanged(ref field, value);
    } = true;

    /// <summary>
    /// Name of the intensity trace the peak analysis runs on — "Kα1 stripped", "Background-corrected",
    /// "Denoised", "Experimental", or "mixed" across the selection — or null when nothing is selected.
    /// </summary>
    [GeneratedCode("ReactiveUI.SourceGenerators.ReactiveGenerator", "4.0.0.0")]
    [ExcludeFromCodeCoverage]
    public string? PeakInputCurveLabel
    {
        get => field;
        [MemberNotNull("field")]
        internal set => this.RaiseAndSetIfChanged(ref field, value);
    }

    /// <summary>
    /// Sorts the peak list in place; an unknown column sorts by position. Called by the view.
    /// </summary>
    public void SortPeakList(string? memberPath, bool ascending)
    {
        var sorted = memberPath switch
        {
            nameof(PeakListItemViewModel.Height) => ascending
                ? PeakList.OrderBy(p => p.Height).ToList()
                : PeakList.OrderByDescending(p => p.Height).ToList(),
            nameof(PeakListItemViewModel.Fwhm) => ascending
                ? PeakList.OrderBy(p => p.Fwhm).ToList()
                : PeakList.OrderByDescending(p => p.Fwhm).ToList(),
            _ => ascending
                ? PeakList.OrderBy(p => p.Position).ToList()
                : PeakList.OrderByDescending(p => p.Position).ToList(),
        };
        PeakList.Clear();
        foreach (var item in sorted)
        {
            PeakList.Add(item);
        }
    }

    /// <summary>Deletes the selected peaks through the host.</summary>
    public void DeletePeaks(IReadOnlyList<PeakListItemViewModel> selected)
    {
        if (selected is null || selected.Count <= 0)
        {
            return;
        }

        host.DeletePeaks(selected);
    }
}
