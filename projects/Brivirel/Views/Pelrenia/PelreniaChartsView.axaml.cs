/*
 * Redraws the diffractogram chart manually, and only once the view model's sync object is
 * installed on it and the chart has axes. InstallChartsSyncAndSignal sets that object, raises the
 * ready flag and notifies the view model. ViewDisappeared clears the flag and notifies a reset.
 * Redraw requests come from size changes, from attaching the view model and from a 'U' interaction
 * that the base class leaves unhandled. In dev mode the time from each update's start to its
 * finish is shown as text.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Threading;
using BaseLibrary;
using BaseLibrary.DependencyInjection;
using LiveChartsCore.Kernel;
using LiveChartsCore.Kernel.Events;
using LiveChartsGeneratedCode;
using LiveChartsCore.SkiaSharpView.Avalonia;
using Brivirel.CustomControls;
using Brivirel.Models.Basic;
using Brivirel.Services;
using Brivirel.ViewModels.Base;
using Brivirel.ViewModels.Chart;
using Brivirel.ViewModels.LiveCharts;
using Brivirel.ViewModels.Pelrenia;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using LiveChartsCore.SkiaSharpView;
using Avalonia.Data;

namespace Brivirel.Views.Pelrenia {
  public partial class PelreniaChartsView : UserControlViewModelInterface<PelreniaChartsViewModel> {
    IUIThreadServices uiThreadServices;

    private bool chartsSyncReady;
    /// <summary>
    /// Static, so every instance shares these manual-update settings, with automatic updating and
    /// throttling off.
    /// </summary>
    private static readonly ChartUpdateParams ManualChartUpdateParams = new() {
      IsAutomaticUpdate = false,
      Throttling = false
    };

    public PelreniaChartsView() {
      // A null result throws, so uiThreadServices is never null once the constructor has finished.
      uiThreadServices = Locator.ConstantContainer.Resolve<IUIThreadServices>() ?? throw new ArgumentNullException(nameof(uiThreadServices));
      InitializeComponent();
      AvaloniaHelps.ControlChangingSize(diffractogram, 500); // Wait 0,5 s
      diffractogram.PropertyChanged += (sender, e) => {
        // Any change to Bounds, from a resize or a new layout, requests a redraw, which is dropped
        // until the sync is ready.
        if (e.Property.Name == "Bounds") {
          TryUpdateChart(diffractogram);
        }
      };
      // chartsSyncReady is still false here, so this call returns without updating.
      TryUpdateChart(diffractogram);

      diffractogram.UpdateFinished += Diffractogram_UpdateFinished;
      diffractogram.UpdateStarted += Diffractogram_UpdateStarted;
    }

    protected override void AssociatedVM() {
      InstallChartsSyncAndSignal();
      TryUpdateChart(diffractogram);
    }

    /// <summary>
    /// Instalace view-thread dispatcheru na VM a signál readiness (idempotentní).
    /// Voláno z <see cref="AssociatedVM"/> a z <see cref="ViewAppeared"/>.
    /// </summary>
    private void InstallChartsSyncAndSignal() {
      if (vm == null) {
        return;
      }

      // From here on the chart uses the view model's sync object.
      diffractogram.SyncContext = vm.ToSyncThreadSafe;
      chartsSyncReady = true;
      // Repeat calls from AssociatedVM and ViewAppeared set the same values again and notify the
      // view model again.
      vm.NotifyChartsSyncInstalled();
    }

    /// <summary>
    /// Při zobrazení view znovu nainstalovat sync k připojenému VM.
    /// </summary>
    protected override void ViewAppeared() {
      InstallChartsSyncAndSignal();
      base.ViewAppeared();
    }

    protected override void ViewDisappeared() {
      // With the flag cleared, resize and 'U' requests are ignored while the view is hidden.
      // SyncContext keeps its last value.
      chartsSyncReady = false;
      vm?.NotifyChartsSyncReset();
      base.ViewDisappeared();
    }

    private TimeSpan ti;
    private bool measureTime;

    private void Diffractogram_UpdateStarted(LiveChartsCore.Kernel.Sketches.IChartView chart) {
      if (this.vm is null || !this.vm.ModeDev)
        return;
      // measureTime pairs this stamp with the next finish event.
      this.ti = BrivirelStatic.SW.Elapsed;
      this.measureTime = true;
    }

    private void Diffractogram_UpdateFinished(LiveChartsCore.Kernel.Sketches.IChartView chart) {
      // The view model is told about every finished update, whether or not timing is active.
      vm?.UpdatedChart();

      // A start at 1.200 s and a finish at 1.450 s on the stopwatch give tf = 250 ms.
      if (!measureTime || this.vm is null || !this.vm.ModeDev)
        return;

      this.measureTime = false;
      TimeSpan tf = BrivirelStatic.SW.Elapsed - this.ti;

      try {
        uiThreadServices.RunOnUIThreadAsync(() => {
          this.BenchmarkerText.Text =
            AnimationTimingText.Format(tf, this.diffractogram.AnimationsSpeed);
        });
      } catch (Exception) {
        throw;
      }
    }

    protected override async Task<object?> InteractionInvoke(char type, object? parameters) {
      object? result = null;
      try {
        result = await base.InteractionInvoke(type, parameters);
      } catch (Exception) {
        throw;
      }

      // A non-null result means the base class handled the request, so 'U' is acted on only when
      // base returns null.
      if (result is not null) {
        return result;
      }

      if (type == 'U') {
        // Awaited, so the caller resumes only after the update attempt on the UI thread.
        await uiThreadServices
          .RunOnUIThreadAsync(() => TryUpdateChart(diffractogram));
      }
      return null;
    }

    private void TryUpdateChart(CartesianChart chart) {
      if (!chartsSyncReady) {
        return;
      }
      if (!CartesianChartAxesGuard.HasAxes(chart)) {
        return;
      }

      chart.CoreChart.Update(ManualChartUpdateParams);
    }
  }
}
