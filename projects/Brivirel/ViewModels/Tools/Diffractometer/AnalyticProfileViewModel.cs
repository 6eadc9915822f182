namespace Brivirel.ViewModels.Tools.Diffractometer;

using BaseLibrary;
using Brivirel.Business.Results;
using Brivirel.ViewModels.Base;
using ReactiveUI;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using Unit = ReactiveUI.Primitives.RxVoid;
using global::Pelrenia.Diffractometer;
using global::Pelrenia.Diffractometer.Inscription;
using global::Pelrenia.Telchar;
using System.Globalization;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;

/// <summary>
/// The inscription mode and the analytic-profile fit panel of the FPA tab.
/// </summary>
/// <remarks>
/// The button reads Cancel while a fit is in flight and Fit otherwise; it is enabled while a fit
/// is in flight or the analytic mode is selected. A cancelled fit restores the previous result.
/// A fit is bound to the signature of the setup it was made for: a fit carried over a changed
/// setup is marked stale, never applied silently.
/// </remarks>
public sealed partial class AnalyticProfileViewModel : ViewModelBase
{
    /// <summary>
    /// Called once per fit, so each fit gets its own engine instance.
    /// </summary>
    private readonly Func<IAnalyticProfileFitter> fitter;
    private readonly IUIThreadServices ui;
    /// <summary>
    /// Returns null when no setup is selected; the signature is what a fit is bound to and compared
    /// against.
    /// </summary>
    private readonly Func<(DiffractometerSetup Setup, string Signature)?> current;
    private readonly Subject<Unit> changed = new();
    private readonly Subject<Exception> faults = new();

    private CancellationTokenSource? fitCancellation;
    /// <summary>
    /// Null whenever the state is not Fitted, because every Publish except a successful or restored
    /// fit passes null.
    /// </summary>
    private string? fittedSignature;

    internal Task FitTask { get; private set; } = Task.CompletedTask;

    [Reactive] private InscriptionMode mode;
    [Reactive(SetModifier = AccessModifier.Private)] private bool isAnalytic;
    [Reactive(SetModifier = AccessModifier.Private)] private string fitLabel = "Fit";
    [Reactive(SetModifier = AccessModifier.Private)] private AnalyticProfileState state;
    [Reactive(SetModifier = AccessModifier.Private)] private AnalyticProfileFit? fit;
    [Reactive(SetModifier = AccessModifier.Private)] private string status = NotFittedStatus;
    [Reactive(SetModifier = AccessModifier.Private)] private string chi2Text = string.Empty;
    [Reactive(SetModifier = AccessModifier.Private)] private string rwpText = string.Empty;
    [Reactive(SetModifier = AccessModifier.Private)] private string asymmetryText = string.Empty;
    [Reactive(SetModifier = AccessModifier.Private)] private string warning = string.Empty;

    /// <summary>The selected inscription mode - the index the combo box binds.</summary>
    public int ModeIndex
    {
        get => (int)Mode;
        // An out-of-range index from the combo box falls back to the enum's default instead of
        // casting an undefined value.
        set => Mode = Enum.IsDefined(typeof(InscriptionMode), value) ? (InscriptionMode)value : default;
    }

    /// <summary>Fits the analytic profile to the selected setup - and cancels a fit in flight.</summary>
    public ReactiveCommand<Unit, Unit> FitCommand { get; }

    /// <summary>A change of the fit or of the mode, for the view to actuate or withdraw.</summary>
    public IObservable<Unit> Changed => changed.AsObservable();

    /// <summary>The component's exceptions, for the document to report - the surface never faults.</summary>
    public IObservable<Exception> Faults => Observable.Merge(
        FitCommand.ThrownExceptions,
        faults.AsObservable());

    public AnalyticProfileViewModel(
        Func<IAnalyticProfileFitter> fitter,
        IUIThreadServices ui,
        Func<(DiffractometerSetup Setup, string Signature)?> current)
    {
        ArgumentNullException.ThrowIfNull(fitter);
        ArgumentNullException.ThrowIfNull(ui);
        ArgumentNullException.ThrowIfNull(current);

        this.fitter = fitter;
        this.ui = ui;
        this.current = current;

        // Stays enabled while fitting even if the mode leaves AnalyticProfile, so a fit in flight
        // can always be cancelled.
        FitCommand = ReactiveCommand.Create(
            FitOrCancel,
            this.WhenAnyValue(x => x.Mode, x => x.State,
                (mode, state) => state == AnalyticProfileState.Fitting || mode == InscriptionMode.AnalyticProfile));

        this.WhenAnyValue(x => x.Mode).Subscribe(mode =>
            {
                IsAnalytic = mode == InscriptionMode.AnalyticProfile;
                this.RaisePropertyChanged(nameof(ModeIndex));
            });
        // Skip(1) drops the initial value WhenAnyValue emits on subscription, so Changed fires
        // only on real mode changes.
        this.WhenAnyValue(x => x.Mode).Skip(1).Subscribe(_ => changed.OnNext(Unit.Default));
        this.WhenAnyValue(x => x.State).Subscribe(state => FitLabel = state == AnalyticProfileState.Fitting ? "Cancel" : "Fit");
    }

    /// <summary>
    /// Marks the current fit stale when the published setup signature no longer matches it.
    /// </summary>
    public void OnSetupPublished(string signature)
    {
        ArgumentNullException.ThrowIfNull(signature);

        // Only a Fitted result can go stale; Failed, Stale and NotFitted states carry no signature
        // to compare.
        if (State == AnalyticProfileState.Fitted && signature != fittedSignature)
        {
            MarkStale();
        }
    }

    /// <summary>
    /// Cancels the fit in flight - and does nothing otherwise.
    /// </summary>
    public void Cancel() => fitCancellation?.Cancel();

    private void FitOrCancel()
    {
        if (State == AnalyticProfileState.Fitting)
        {
            fitCancellation?.Cancel();
            return;
        }

        // With no current setup the command does nothing and the state is left untouched.
        if (current() is not (var setup, var signature))
        {
            return;
        }

        CancellationTokenSource cancellation = new();
        // The field always points at the newest fit's source, so Cancel reaches only the fit in
        // flight.
        fitCancellation = cancellation;
        FitTask = FitAsync(setup, signature, cancellation);
    }

    private async Task FitAsync(DiffractometerSetup setup, string signature, CancellationTokenSource cancellation)
    {
        (AnalyticProfileState preState, AnalyticProfileFit? preFit, string? preSignature, string preStatus)
            = (State, Fit, fittedSignature, Status);

        State = AnalyticProfileState.Fitting;
        Status = "Fitting the analytic profile…";

        // Progress may report off the UI thread; updates are marshalled and ignored once the fit
        // has left the Fitting state.
        Progress<TelcharMessage> progress = new(message => ui.RunOnUIThreadAsync(() =>
        {
            if (State == AnalyticProfileState.Fitting && message.Detail.Length > 0)
            {
                Status = message.ToString().Trim();
            }
        }));

        try
        {
            IAnalyticProfileFitter engine = fitter();
            // The token goes to Task.Run as well, so a cancel before the work starts also ends in
            // OperationCanceledException.
            AnalyticProfileFit result = await Task.Run(() => engine.FitAsync(setup, progress, cancellation.Token), cancellation.Token);

            if (result.Values is null)
            {
                Publish(AnalyticProfileState.Failed, null, null, result.Warning ?? "The fit did not converge.");
                return;
            }

            (_, string? latest) = current() ?? (setup, null);
            // The setup may have changed while fitting; a result for an old signature is never
            // published as Fitted.
            if (latest != signature)
            {
                MarkStale();
                return;
            }

            Publish(AnalyticProfileState.Fitted, result, signature, "Fitted.");
        }
        catch (OperationCanceledException) when (cancellation.IsCancellationRequested)
        {
            // Restores the previous fit and signature, but with the canceled status instead of the
            // old one.
            Publish(preState, preFit, preSignature, CanceledStatus);

            // A fit restored after cancelling is stale if the setup moved in the meantime.
            if (preState == AnalyticProfileState.Fitted)
            {
                (_, string? latest) = current() ?? (setup, null);
                if (latest != preSignature)
                {
                    MarkStale();
                }
            }
        }
        catch (Exception exception)
        {
            // Reported before Publish so the Faults stream sees the exception even though the
            // surface shows only a message.
            faults.OnNext(exception);
            Publish(AnalyticProfileState.Failed, null, null, "The fit failed: " + exception.Message);
        }
        finally
        {
            // A newer fit may already own the field; clearing it only when it is still ours keeps
            // that fit cancellable.
            if (ReferenceEquals(fitCancellation, cancellation))
            {
                fitCancellation = null;
            }

            cancellation.Dispose();
        }
    }

    private void MarkStale() => Publish(AnalyticProfileState.Stale, null, null, StaleStatus);

    private void Publish(AnalyticProfileState state, AnalyticProfileFit? fit, string? signature, string status)
    {
        // The signature is written first so state observers never see Fitted paired with an old
        // signature.
        fittedSignature = signature;
        Fit = fit;
        Chi2Text = fit is null ? string.Empty : fit.Chi2.ToString("0.###", CultureInfo.InvariantCulture);
        RwpText = fit is null ? string.Empty : RFactorFormatting.RFactor(fit.Rwp);
        AsymmetryText = fit?.Values is { } values ? values.Asymmetry.ToString() : string.Empty;
        // A fit's own warning takes precedence; otherwise only a failure repeats its status as a
        // warning.
        Warning = fit?.Warning ?? (state == AnalyticProfileState.Failed ? status : string.Empty);
        Status = status;
        // State is set last and Changed raised after it, so subscribers read a consistent set of
        // texts.
        State = state;
        changed.OnNext(Unit.Default);
    }

    /// <summary>Displays the fit's R factors - the formatting policy lives in one place.</summary>
    private static readonly IResultFormatting RFactorFormatting = new ResultFormatting();

    /// <summary>Initial status string.</summary>
    internal const string NotFittedStatus = "Press Fit to fit the analytic profile to the FPA of this setup.";

    /// <summary>Label written when the most recent fit no longer matches the setup.</summary>
    internal const string StaleStatus = "The setup changed after the fit: press Fit again.";

    /// <summary>Label written after a fit was canceled.</summary>
    internal const string CanceledStatus = "Fit canceled.";
}
