using System.Collections;
using ReactiveUI;
using Brivirel.ViewModels.Base;
using System.Reactive;
using System.Reactive.Linq;
using LiveChartsCore;
using LiveChartsCore.Defaults;
using LiveChartsCore.Kernel.Sketches;
using LiveChartsCore.SkiaSharpView;
using SkiaSharp;

namespace Brivirel.ViewModels.DiffractogramProcessing;

public sealed partial class ChartSeriesViewModel : ViewModelBase
{
    private readonly Action<bool> hasPeaksChanged;
    private ISeries? peakSeries;
    private bool _hasPeaksSeries;

    public ChartSeriesViewModel(Action<bool> hasPeaksChanged)
    {
        this.hasPeaksChanged = hasPeaksChanged;
        // Two WhenAnyValue groups are merged because the eight toggles exceed one overload's arity
        // split here; Skip(1) on each drops the initial value every WhenAnyValue emits on
        // subscribe, so only real checkbox flips fire.
        VisibilityChanged = Observable.Merge(
            this.WhenAnyValue(
                    x => x.ShowExperimental, x => x.ShowDenoised, x => x.ShowKAlpha1,
                    x => x.ShowKAlpha2, x => x.ShowPeaks, x => x.ShowProfileFit)
                .Skip(1)
                .Select(_ => Unit.Default),
            this.WhenAnyValue(
                    x => x.ShowBackground, x => x.ShowCorrected)
                .Skip(1)
                .Select(_ => Unit.Default));
    }

    /// <summary>
    /// Replaced wholesale rather than mutated; the chart notices a change only when the reference
    /// changes.
    /// </summary>
    [Reactive] public partial IEnumerable<ISeries> Series { get; private set; } = [];
    [Reactive] public partial IEnumerable<ISeries> PreviewSeries { get; internal set; } = [];

    [Reactive] public partial bool ShowExperimental { get; set; } = true;
    [Reactive] public partial bool ShowDenoised { get; set; } = true;
    [Reactive] public partial bool ShowKAlpha1 { get; set; } = true;
    [Reactive] public partial bool ShowKAlpha2 { get; set; } = true;
    [Reactive] public partial bool ShowBackground { get; set; } = true;
    [Reactive] public partial bool ShowCorrected { get; set; } = true;
    [Reactive] public partial bool ShowPeaks { get; set; } = true;
    [Reactive] public partial bool ShowProfileFit { get; set; } = true;

    [Reactive] public partial bool HasDenoisedSeries { get; internal set; }
    [Reactive] public partial bool HasBackgroundSeries { get; internal set; }
    [Reactive] public partial bool HasKStrippedSeries { get; internal set; }

    /// <summary>
    /// True when the committed chart actually carries a peak series, i.e. there are
    /// peaks to list. This is what gates the table: it follows the published chart,
    /// not <see cref="ShowPeaks"/>, so the table and the peak markers always agree.
    /// </summary>
    public bool HasPeaksSeries
    {
        get => _hasPeaksSeries;
        internal set
        {
            // The callback runs even when the value is unchanged, so the owner is told on every
            // assignment, including repeated false from RestoreDefaults.
            this.RaiseAndSetIfChanged(ref _hasPeaksSeries, value);
            hasPeaksChanged(value);
        }
    }

    [Reactive] public partial bool HasProfileFitSeries { get; internal set; }

    public SeriesVisibility Toggles =>
        new(ShowExperimental, ShowDenoised, ShowKAlpha1, ShowKAlpha2,
            ShowBackground, ShowCorrected, ShowPeaks, ShowProfileFit);

    /// <summary>Fires whenever a series checkbox is flipped (not on chart rebuilds).</summary>
    public IObservable<Unit> VisibilityChanged { get; }

    internal void ApplyFlags(SeriesFlags flags)
    {
        HasDenoisedSeries = flags.Denoised;
        HasBackgroundSeries = flags.Background;
        HasKStrippedSeries = flags.KStripped;
        HasPeaksSeries = flags.Peaks;
        HasProfileFitSeries = flags.ProfileFit;
    }

    internal void Publish(ChartSeriesResult built)
    {
        // The peak series is remembered separately so PeakSeriesPresent can test whether this
        // exact instance made it into the published array.
        peakSeries = built.PeakSeries;
        Series = built.Series;
    }

    /// <summary>
    /// Reassigns <see cref="Series"/> to a different array holding the same items,
    /// so that the chart sees a reference change and re-reads its series.
    /// </summary>
    internal void Republish()
    {
        // Only an array is cloned; any other IEnumerable is left as is and no change is raised.
        if (Series is ISeries[] same)
            Series = (ISeries[])same.Clone();
    }

    /// <summary>
    /// Whether the peaks series is the one currently published into <see cref="Series"/>.
    /// The peaks series is kept alive across peak (re)detection so its marker visual
    /// survives, yet a run whose toggle is off must not draw the old markers.
    /// </summary>
    internal bool PeakSeriesPresent()
    {
        if (peakSeries == null || Series is not ISeries[] published)
            return false;
        // Reference lookup: a rebuilt series with equal content but a different instance counts as
        // absent.
        return Array.IndexOf(published, peakSeries) >= 0;
    }

    /// <summary>
    /// Availability flags are cleared before the toggles are reset, so the peaks callback reports
    /// false first.
    /// </summary>
    public void RestoreDefaults()
    {
        HasDenoisedSeries = false;
        HasBackgroundSeries = false;
        HasKStrippedSeries = false;
        HasPeaksSeries = false;
        HasProfileFitSeries = false;
        ShowExperimental = true;
        ShowDenoised = true;
        ShowKAlpha1 = true;
        ShowKAlpha2 = true;
        ShowBackground = true;
        ShowCorrected = true;
        ShowPeaks = true;
        ShowProfileFit = true;
    }
}
