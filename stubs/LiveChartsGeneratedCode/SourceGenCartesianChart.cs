// Stand-in for LiveChartsGeneratedCode.SourceGenCartesianChart of LiveChartsCore.SkiaSharpView.Avalonia (which does
// not run on Avalonia 12): the cartesian chart control, drawn by LiveChartsCore.SkiaSharpView's SKCartesianChart.
using System.Collections;
using Avalonia;
using Avalonia.Input;
using LiveChartsCore;
using LiveChartsCore.Drawing;
using LiveChartsCore.Kernel;
using LiveChartsCore.Kernel.Sketches;
using LiveChartsCore.Measure;
using LiveChartsCore.SkiaSharpView.SKCharts;

namespace LiveChartsGeneratedCode;

/// <summary>Cartesian chart: axes, sections, zoom by the wheel and pan by a left drag as <see cref="ZoomMode"/> allows.</summary>
public abstract class SourceGenCartesianChart : SourceGenChart, ICartesianChartView
{
    public static readonly StyledProperty<IEnumerable<ICartesianAxis>> XAxesProperty =
        AvaloniaProperty.Register<SourceGenCartesianChart, IEnumerable<ICartesianAxis>>(nameof(XAxes), []);
    public static readonly StyledProperty<IEnumerable<ICartesianAxis>> YAxesProperty =
        AvaloniaProperty.Register<SourceGenCartesianChart, IEnumerable<ICartesianAxis>>(nameof(YAxes), []);
    public static readonly StyledProperty<IEnumerable<CoreSection>> SectionsProperty =
        AvaloniaProperty.Register<SourceGenCartesianChart, IEnumerable<CoreSection>>(nameof(Sections), []);
    public static readonly StyledProperty<CoreDrawMarginFrame?> DrawMarginFrameProperty =
        AvaloniaProperty.Register<SourceGenCartesianChart, CoreDrawMarginFrame?>(nameof(DrawMarginFrame));
    public static readonly StyledProperty<ZoomAndPanMode> ZoomModeProperty =
        AvaloniaProperty.Register<SourceGenCartesianChart, ZoomAndPanMode>(nameof(ZoomMode), ZoomAndPanMode.None);
    public static readonly StyledProperty<bool> MatchAxesScreenDataRatioProperty =
        AvaloniaProperty.Register<SourceGenCartesianChart, bool>(nameof(MatchAxesScreenDataRatio));

    private Point? panFrom;

    protected SourceGenCartesianChart()
    {
        // Each chart has its own default axes, as LiveCharts needs one of each to measure.
        SetCurrentValue(XAxesProperty, new List<ICartesianAxis> { new LiveChartsCore.SkiaSharpView.Axis() });
        SetCurrentValue(YAxesProperty, new List<ICartesianAxis> { new LiveChartsCore.SkiaSharpView.Axis() });
    }

    public IEnumerable<ICartesianAxis> XAxes { get => GetValue(XAxesProperty); set => SetValue(XAxesProperty, value); }
    public IEnumerable<ICartesianAxis> YAxes { get => GetValue(YAxesProperty); set => SetValue(YAxesProperty, value); }
    public IEnumerable<CoreSection> Sections { get => GetValue(SectionsProperty); set => SetValue(SectionsProperty, value); }
    public CoreDrawMarginFrame? DrawMarginFrame { get => GetValue(DrawMarginFrameProperty); set => SetValue(DrawMarginFrameProperty, value); }
    public ZoomAndPanMode ZoomMode { get => GetValue(ZoomModeProperty); set => SetValue(ZoomModeProperty, value); }
    public bool MatchAxesScreenDataRatio { get => GetValue(MatchAxesScreenDataRatioProperty); set => SetValue(MatchAxesScreenDataRatioProperty, value); }
    public FindingStrategy FindingStrategy { get; set; } = FindingStrategy.Automatic;
    public double ZoomingSpeed { get; set; } = 0.2;

    private SKCartesianChart Cartesian => (SKCartesianChart)Current;

    public CartesianChartEngine Core => Cartesian.Core;

    protected override InMemorySkiaSharpChart Build() => new SKCartesianChart(this)
    {
        // What the copy leaves out.
        ZoomMode = ZoomMode,
        FindingStrategy = FindingStrategy,
        ZoomingSpeed = ZoomingSpeed,
        MatchAxesScreenDataRatio = MatchAxesScreenDataRatio,
    };

    protected override IEnumerable<IEnumerable?> ObservedCollections() => [Series, VisualElements, XAxes, YAxes, Sections];

    /// <summary>Data coordinates of a point in control pixels, on the given axes (as last drawn).</summary>
    public LvcPointD ScalePixelsToData(LvcPointD point, int xAxisIndex = 0, int yAxisIndex = 0)
    {
        lock (SyncContext)
            return Cartesian.ScalePixelsToData(point, xAxisIndex, yAxisIndex);
    }

    /// <summary>Control pixels of a point in data coordinates, on the given axes (as last drawn).</summary>
    public LvcPointD ScaleDataToPixels(LvcPointD point, int xAxisIndex = 0, int yAxisIndex = 0)
    {
        lock (SyncContext)
            return Cartesian.ScaleDataToPixels(point, xAxisIndex, yAxisIndex);
    }

    protected override void OnPointerWheelChanged(PointerWheelEventArgs e)
    {
        base.OnPointerWheelChanged(e);
        if ((ZoomMode & (ZoomAndPanMode.ZoomX | ZoomAndPanMode.ZoomY)) == 0 || e.Delta.Y == 0)
            return;
        var pivot = e.GetPosition(this);
        lock (SyncContext)
            Core.Zoom(new LvcPoint((float)pivot.X, (float)pivot.Y), e.Delta.Y > 0 ? ZoomDirection.ZoomIn : ZoomDirection.ZoomOut, null, false);
        e.Handled = true;
        PostInvalidate();
    }

    protected override void OnPointerPressed(PointerPressedEventArgs e)
    {
        base.OnPointerPressed(e);
        var point = e.GetCurrentPoint(this);
        var panButton = (ZoomMode & ZoomAndPanMode.InvertPanningPointerTrigger) != 0
            ? point.Properties.IsRightButtonPressed
            : point.Properties.IsLeftButtonPressed;
        panFrom = panButton && (ZoomMode & (ZoomAndPanMode.PanX | ZoomAndPanMode.PanY)) != 0 ? point.Position : null;
    }

    protected override void OnPointerMoved(PointerEventArgs e)
    {
        base.OnPointerMoved(e);
        if (panFrom is not { } from)
            return;
        var to = e.GetPosition(this);
        panFrom = to;
        lock (SyncContext)
            Core.Pan(new LvcPoint((float)(to.X - from.X), (float)(to.Y - from.Y)), true);
        PostInvalidate();
    }

    protected override void OnPointerReleased(PointerReleasedEventArgs e)
    {
        base.OnPointerReleased(e);
        panFrom = null;
    }
}
