using System;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using Brivirel.ViewModels.Base;
using ReactiveUI;

namespace Brivirel.ViewModels.DiffractogramProcessing;

public sealed partial class DiffractogramProcessingViewModel : ViewModelPageBase, ISearchMatchHost, IProcessingSeriesHost, IProcessingPipelineHost, IProcessingPersistenceHost, IPeakMarkersHost, IChartAxesHost, ISearchMatchModeHost, ISearchMatchSeedSource, IDenoiseToolHost, IProcessingToolHost, IBackgroundToolHost, IKStripToolHost, IPeakDetectionToolHost, IProfileFitToolHost, ISearchMatchToolHost
{
    // ------------------------------------------------------------------
    //  Per-stage reactive auto-rerun
    //
    //  Each per-operation panel re-runs the chain while its tool's settings are
    //  edited, so the user sees the downstream stack update continuously instead of
    //  one Apply per slider tick.
    // ------------------------------------------------------------------

    /// <summary>
    /// Subscribes the auto-chain triggers. Peak-detection settings are throttled 600 ms
    /// (trailing edge swallows slider-drag bursts) before firing the recompute, coalesced
    /// through PendingRerunLatch: if a run is in-flight it only records that a rerun is
    /// pending; settling happens when IsBusy goes back to false.
    /// <para> <br/>
    /// Stage ownership (via <see cref="PendingRerunLatch"/>):
    ///   denoise / background / kstrip / peak-detection / search-match each get own latch.
    /// </para>
    /// </summary>
    private void WireCustomBackgroundAndAutoRun()
    {
        // Custom-mode background: re-stamp the chart on the background toggle and the custom
        // function selection (skipping the initial value).
        persistenceDisposables.Add(Background.WhenAnyValue(x => x.IsCustom).Skip(1).Subscribe(_ =>
        {
            // Toggling custom mode changes which traces exist, so the series are rebuilt before
            // the axes are re-zoomed around them.
            RebuildSeries();
            // Re-frame the Y axes to include the custom trace.
            Axes.ApplyAutoYZoom();
        }));
        // Skip(1) drops the value emitted on subscription, so wiring alone does not invalidate the
        // fit or redraw.
        persistenceDisposables.Add(Background.WhenAnyValue(x => x.SelectedCustomFunction).Skip(1).Subscribe(_ =>
        {
            // A different fit formula — drop the cache rather than reuse a stale model.
            customBg.InvalidateFit();
            // The fit was invalidated above so that this rebuild draws the newly selected formula
            // rather than the cached one.
            RebuildSeries();
        }));

        // "A stage panel edited; settle the chain" for denoise / background / kstrip / peak; each
        // latch losing the IsBusy race records the request, settled once IsBusy turns false.
        var peakMarkersAppliedUpstream = Observable.Merge(
            PeakDetection.WhenAnyValue(x => x.SelectedMethod).Skip(1).Select(_ => Unit.Default),
            PeakDetection.WhenAnyValue(x => x.ScaleRatio).Skip(1).Select(_ => Unit.Default),
            PeakDetection.WhenAnyValue(x => x.NoiseThresholdFactor).Skip(1).Select(_ => Unit.Default),
            PeakDetection.WhenAnyValue(x => x.RidgeGapFactor).Skip(1).Select(_ => Unit.Default),
            PeakDetection.WhenAnyValue(x => x.Zeta1).Skip(1).Select(_ => Unit.Default),
            PeakDetection.WhenAnyValue(x => x.ConvolutePoints).Skip(1).Select(_ => Unit.Default),
            PeakDetection.WhenAnyValue(x => x.NoiseFactor).Skip(1).Select(_ => Unit.Default),
            PeakDetection.WhenAnyValue(x => x.DetectOverlaps).Skip(1).Select(_ => Unit.Default))
            .Where(_ => !persistence.IsSaveSuppressed);
        // The trailing-edge throttle means edits at 0, 200 and 500 ms produce a single recompute
        // at about 1100 ms. The timer runs on the task pool, so the work is marshalled back to the
        // UI thread before it touches view-model state.
        persistenceDisposables.Add(peakMarkersAppliedUpstream.Throttle(TimeSpan.FromMilliseconds(600), TaskPoolScheduler.Default).Subscribe(unit =>
            uiThreadServices.RunOnUIThreadAsync(() =>
            {
                // With the panel collapsed or nothing selected, the edit is dropped and the latch
                // is left untouched, so no later rerun comes from it.
                if (!_peakDetectionExpanded || !HasSelection)
                {
                    // Returning here means the edit is simply discarded; reopening the panel does
                    // not replay it.
                    return;
                }

                // Request decides with the IsBusy value read now: true means run immediately;
                // false means the edit is only recorded and the busy-to-idle handler below runs it
                // later.
                if (peakRerunLatch.Request(IsBusy))
                {
                    RecomputeSelectedPeaksAsync();
                }
            })));

        // Every source skips its initial value, so hooking up these streams does not itself
        // trigger a recompute; only later user edits do.
        WireStageAutoRerun(Observable.Merge(
            Denoise.WhenAnyValue(x => x.SelectedMethod).Skip(1).Select(_ => Unit.Default),
            Denoise.WhenAnyValue(x => x.Family).Skip(1).Select(_ => Unit.Default),
            Denoise.WhenAnyValue(x => x.Order).Skip(1).Select(_ => Unit.Default),
            Denoise.WhenAnyValue(x => x.Levels).Skip(1).Select(_ => Unit.Default),
            Denoise.WhenAnyValue(x => x.ThresholdMode).Skip(1).Select(_ => Unit.Default),
            Denoise.WhenAnyValue(x => x.PerLevelNoise).Skip(1).Select(_ => Unit.Default),
            Denoise.WhenAnyValue(x => x.PenalizedAutoLambda).Skip(1).Select(_ => Unit.Default),
            Denoise.WhenAnyValue(x => x.PenalizedLambda).Skip(1).Select(_ => Unit.Default),
            Denoise.WhenAnyValue(x => x.SavitzkyGolayWindow).Skip(1).Select(_ => Unit.Default),
            Denoise.WhenAnyValue(x => x.SavitzkyGolayPolynomialOrder).Skip(1).Select(_ => Unit.Default),
            Denoise.WhenAnyValue(x => x.Gr2rMonteCarloSamples).Skip(1).Select(_ => Unit.Default)),
            () => _denoiseExpanded, denoiseRerunLatch, RecomputeSelectedDenoiseAsync);

        // Background edits are gated by the background panel's own expanded flag and latch,
        // independent of the denoise stage.
        WireStageAutoRerun(Observable.Merge(
            Background.WhenAnyValue(x => x.SelectedMethod).Skip(1).Select(_ => Unit.Default),
            Background.WhenAnyValue(x => x.ArplsLambdaExponent).Skip(1).Select(_ => Unit.Default),
            Background.WhenAnyValue(x => x.SnipMaxHalfWindow).Skip(1).Select(_ => Unit.Default),
            Background.WhenAnyValue(x => x.PolynomialDegree).Skip(1).Select(_ => Unit.Default),
            Background.WhenAnyValue(x => x.RCut).Skip(1).Select(_ => Unit.Default),
            Background.WhenAnyValue(x => x.UseLorchWindow).Skip(1).Select(_ => Unit.Default)),
            () => _backgroundExpanded, backgroundRerunLatch, RecomputeSelectedBackgroundAsync);

        // KStrip has its own latch, so a pending strip rerun is not lost when another stage's
        // request is taken.
        WireStageAutoRerun(Observable.Merge(
            KStrip.WhenAnyValue(x => x.SelectedMethod).Skip(1).Select(_ => Unit.Default),
            KStrip.WhenAnyValue(x => x.AutoPenalty).Skip(1).Select(_ => Unit.Default),
            KStrip.WhenAnyValue(x => x.Penalty).Skip(1).Select(_ => Unit.Default)),
            () => _kstripExpanded, kstripRerunLatch, RecomputeSelectedKStripAsync);

        // On the busy → idle edge drain whichever per-tool latch recorded a pending run while
        // busy, re-running the recorded stage over the user's settled settings.
        persistenceDisposables.Add(this.WhenAnyValue(x => x.IsBusy)
            .Skip(1)
            .Where(busy => !busy)
            .ObserveOn(TaskPoolScheduler.Default)
            .Subscribe(becameIdle => uiThreadServices.RunOnUIThreadAsync(() =>
            {
                // The latches are drained in pipeline order (denoise, background, kstrip, peak,
                // search-match), so upstream stages are re-run before downstream ones. IsBusy is
                // read again for each latch, so if an earlier rerun here sets it, later latches
                // stay pending until the next idle edge.
                if (denoiseRerunLatch.TryTake(IsBusy) && _denoiseExpanded && HasSelection)
                {
                    RecomputeSelectedDenoiseAsync();
                }

                if (backgroundRerunLatch.TryTake(IsBusy) && _backgroundExpanded && HasSelection)
                {
                    RecomputeSelectedBackgroundAsync();
                }

                if (kstripRerunLatch.TryTake(IsBusy) && _kstripExpanded && HasSelection)
                {
                    RecomputeSelectedKStripAsync();
                }

                if (peakRerunLatch.TryTake(IsBusy) && _peakDetectionExpanded && HasSelection)
                {
                    RecomputeSelectedPeaksAsync();
                }

                // Search-match only re-runs while that mode is active and at least one candidate
                // is chosen. A pending request is still taken, and so cleared, when either
                // condition fails.
                if (searchMatchRerunLatch.TryTake(IsBusy) && SearchMatchMode.IsSearchMatchMode && SearchMatch.Chosen.Count > 0)
                {
                    RecomputeSearchMatchRoundsAsync(false);
                }
            })));
    }
}
