/*
 * Exposes the chart axes and zoom actions to the view by passing almost every call to a
 * ChartAxesController built in the constructor. The controller gets a lambda that reads
 * IsYZoomAuto, not a copy of it, so later toggles reach the controller. ApplySearchMatchLayout is
 * the only method that also changes state here: it moves the legend before the controller adjusts
 * its own layout. Dispose only disposes the controller.
 */
using System;
using System.Reactive;
using Unit = ReactiveUI.Primitives.RxVoid;
using LiveChartsCore.Measure;
using LiveChartsCore.SkiaSharpView;
using Brivirel.ViewModels.Base;
using Brivirel.ViewModels.Chart;
using ReactiveUI;
using ReactiveUI.SourceGenerators;

namespace Brivirel.ViewModels.DiffractogramProcessing;

public sealed partial class ChartAxesViewModel : ViewModelBase, IDisposable
{
    private readonly ChartAxesController controller;

    public ChartAxesViewModel(IChartAxesHost host)
    {
        // The host is checked before the controller is built.
        ArgumentNullException.ThrowIfNull(host, nameof(host));
        // The lambda reads IsYZoomAuto on each call, so the controller always sees the current
        // value.
        controller = new ChartAxesController(() => IsYZoomAuto, host);
        ResetZoomCommand = ReactiveCommand.Create(ResetZoom);
    }

    /// <summary>
    /// Each get returns whatever array the controller holds at that moment.
    /// </summary>
    public Axis[] XAxes
        => controller.XAxes;
    public Axis[] YAxes
        => controller.YAxes;
    public Axis[] PreviewXAxes
        => controller.PreviewXAxes;
    public Axis[] PreviewYAxes
        => controller.PreviewYAxes;

    [Reactive]
    public partial bool IsYZoomAuto { get; set; }
    // Where the main-plot legend is drawn; moved to the right in search-match mode
    // (see ApplySearchMatchLayout).
    [Reactive]
    public partial LegendPosition ChartLegendPosition { get; private set; }
    = LegendPosition.Top;

    public ReactiveCommand<Unit, Unit> ResetZoomCommand { get; }

    public void SetPreviewCurve(double[] x, double[] y)
        => controller.SetPreviewCurve(x, y);

    public void ApplyPreviewAutoYZoom()
        => controller.ApplyPreviewAutoYZoom();

    public void ApplySearchMatchLayout(bool mode)
    {
        // True puts the legend at the right; false puts it back at the top, which is also its
        // initial value.
        ChartLegendPosition = mode ? LegendPosition.Right : LegendPosition.Top;
        controller.ApplySearchMatchLayout(mode);
    }

    public void ApplyPalette(ChartPalette palette)
        => controller.ApplyPalette(palette);

    public void ApplyAutoYZoom()
        => controller.ApplyAutoYZoom();

    public void ResetZoom()
        => controller.ResetZoom();

    public void ApplySharedXRange()
        => controller.ApplySharedXRange();

    public void Dispose()
        => controller.Dispose();
}
