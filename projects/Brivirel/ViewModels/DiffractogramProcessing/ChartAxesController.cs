/*
 * Keeps the X and Y axes of a main diffractogram chart and a preview chart in step. When either
 * chart's X MinLimit or MaxLimit changes, the change is copied to the other X axis, with a shared
 * flag stopping the copy from echoing back. Both Y axes are then refitted to the data inside the
 * new X window through AxisRangeMath.YWindow. The main chart's curves come from the host, while
 * the preview curve must first be handed in through SetPreviewCurve. A theme change rebuilds every
 * paint and then reapplies the search-match layout, and Dispose detaches the two handlers.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using LiveChartsCore.Kernel;
using LiveChartsCore.SkiaSharpView;
using LiveChartsCore.SkiaSharpView.Painting;
using Brivirel.ViewModels.Chart;
using SkiaSharp;

namespace Brivirel.ViewModels.DiffractogramProcessing;

/// <summary>
/// The 2θ / intensity axes of the diffractogram charts plus the logic that
/// keeps them tied together: links the X ranges of the experimental and preview
/// charts, sizes the Y window to the 2θ window, re-paints the axes when the
/// theme changes and resets the zoom. The mode and the visible curves come
/// from the host interface.
/// </summary>
public sealed class ChartAxesController : IDisposable
{
    private readonly Func<bool> _isYZoomAuto;
    private readonly IChartAxesHost _host;

    /// <summary>
    /// True while one X axis is being written from the other. Writing the preview limits fires
    /// OnPreviewXAxisPropertyChanged, and its SyncMainXFromPreview then returns at once, so the two
    /// axes never ping-pong.
    /// </summary>
    private bool _syncingXAxis;
    /// <summary>
    /// Null until SetPreviewCurve is called; while null or empty, ApplyPreviewAutoYZoom only clears
    /// the preview Y limits.
    /// </summary>
    private double[]? _previewXData;
    private double[]? _previewYData;

    // Theme colours currently applied to the axes.
    private SKColor _axisColor = new(ChartPalette.Default.AxisText);
    /// <summary>
    /// Tick and grid start null, so the first ApplyPalette never takes the early return, even when
    /// the text colour equals the default.
    /// </summary>
    private SKColor? _tickColor;
    private SKColor? _gridColor;
    /// <summary>
    /// Remembered so that ApplyPalette can hide the X labels again after repainting them.
    /// </summary>
    private bool _searchMatchLayout;

    public ChartAxesController(Func<bool> isYZoomAuto, IChartAxesHost host)
    {
        ArgumentNullException.ThrowIfNull(isYZoomAuto);
        ArgumentNullException.ThrowIfNull(host);

        _isYZoomAuto = isYZoomAuto;
        _host = host;

        XAxes = [new Axis { Name = "2θ (degrees)", NamePaint = AxisPaint(), LabelsPaint = AxisPaint(), TextSize = 11, NameTextSize = 12 }];
        YAxes = [new Axis { Name = "Intensity (counts)", NamePaint = AxisPaint(), LabelsPaint = AxisPaint(), TextSize = 11, NameTextSize = 12 }];

        PreviewXAxes = [new Axis { Name = "2θ (degrees)", NamePaint = AxisPaint(), LabelsPaint = AxisPaint(), TextSize = 11, NameTextSize = 12 }];
        PreviewYAxes = [new Axis { Name = "Calculated (preview)", NamePaint = AxisPaint(), LabelsPaint = AxisPaint(), TextSize = 11, NameTextSize = 12 }];

        // Only the two X axes are watched, since Y limits are always derived from them; Dispose
        // removes these handlers.
        XAxes[0].PropertyChanged += OnXAxisPropertyChanged;
        PreviewXAxes[0].PropertyChanged += OnPreviewXAxisPropertyChanged;
    }

    public Axis[] XAxes { get; }
    public Axis[] YAxes { get; }
    public Axis[] PreviewXAxes { get; }
    public Axis[] PreviewYAxes { get; }

    /// <summary>Stores the preview chart curve so both X and Y axes can auto-fit on X changes.</summary>
    public void SetPreviewCurve(double[] x, double[] y)
    {
        // Both arrays are stored as given and nothing is refitted here; call ApplyPreviewAutoYZoom
        // afterwards to fit the new curve.
        _previewXData = x;
        _previewYData = y;
    }

    private void OnXAxisPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        // MinLimit and MaxLimit each raise their own event, so a sync runs twice. The first pass
        // sees the new minimum with the old maximum, and the second pass corrects it.
        if (e.PropertyName is nameof(Axis.MinLimit) or nameof(Axis.MaxLimit))
        {
            SyncPreviewXFromMain();
            ApplyAutoYZoom();
            ApplyPreviewAutoYZoom();
        }
    }

    private void OnPreviewXAxisPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName is nameof(Axis.MinLimit) or nameof(Axis.MaxLimit))
        {
            SyncMainXFromPreview();
            ApplyAutoYZoom();
            ApplyPreviewAutoYZoom();
        }
    }

    private void SyncPreviewXFromMain()
    {
        if (_syncingXAxis)
        {
            return;
        }

        _syncingXAxis = true;
        // Each write fires the preview handler. Its sync is skipped because of the flag, but its Y
        // refits still run before this method returns.
        PreviewXAxes[0].MinLimit = XAxes[0].MinLimit;
        PreviewXAxes[0].MaxLimit = XAxes[0].MaxLimit;
        _syncingXAxis = false;
    }

    private void SyncMainXFromPreview()
    {
        if (_syncingXAxis)
        {
            return;
        }

        _syncingXAxis = true;
        XAxes[0].MinLimit = PreviewXAxes[0].MinLimit;
        XAxes[0].MaxLimit = PreviewXAxes[0].MaxLimit;
        _syncingXAxis = false;
    }

    // Y window for the preview X range.
    public void ApplyPreviewAutoYZoom()
    {
        // A null or empty X array, or a null Y array, leaves the preview to autoscale by clearing
        // its Y limits.
        if (_previewXData is not { Length: > 0 } ||
            _previewYData is not { } previewYData)
        {
            ClearPreviewYLimits();
            return;
        }

        double? minX = PreviewXAxes[0].MinLimit;
        double? maxX = PreviewXAxes[0].MaxLimit;
        if (minX is null || maxX is null)
        {
            ClearPreviewYLimits();
            return;
        }

        // The single preview curve is wrapped as a one-element list, so the same YWindow routine
        // used for the main chart can serve it.
        var curves = new[] { (x: _previewXData, y: previewYData) };
        (double yMin, double yMax)? window = AxisRangeMath.YWindow(curves, minX.Value, maxX.Value, 0.05);
        // When YWindow returns no window, the preview limits are cleared. ApplyAutoYZoom instead
        // keeps the previous main Y limits in that case.
        if (window is { } w)
        {
            PreviewYAxes[0].MinLimit = w.yMin;
            PreviewYAxes[0].MaxLimit = w.yMax;
        }
        else
        {
            ClearPreviewYLimits();
        }
    }

    private void ClearPreviewYLimits()
    {
        PreviewYAxes[0].MinLimit = null;
        PreviewYAxes[0].MaxLimit = null;
    }

    // In search-match mode the X axis labels and names are hidden.
    public void ApplySearchMatchLayout(bool mode)
    {
        // Only the main X labels are hidden. The preview X axis keeps its labels and loses just
        // its name.
        _searchMatchLayout = mode;
        XAxes[0].LabelsPaint = mode ? null : AxisPaint();
        XAxes[0].NamePaint = mode ? null : AxisPaint();
        PreviewXAxes[0].NamePaint = mode ? null : AxisPaint();
    }

    /// <summary>Re-paint the axes to match the app theme.</summary>
    public void ApplyPalette(ChartPalette palette)
    {
        ArgumentNullException.ThrowIfNull(palette);

        SKColor axis = new(palette.AxisText);
        SKColor tick = new(palette.Axis);
        SKColor grid = new(palette.Grid);
        // Compares nullable colours, so a palette identical to the one already applied costs
        // nothing and creates no new paint objects.
        if (axis == _axisColor && tick == _tickColor && grid == _gridColor)
        {
            return;
        }

        _axisColor = axis;
        _tickColor = tick;
        _gridColor = grid;

        // Each AxisPaint call creates a separate paint instance, so no two axes or properties
        // share one.
        foreach (Axis a in new[] { XAxes[0], YAxes[0], PreviewXAxes[0], PreviewYAxes[0] })
        {
            a.LabelsPaint = AxisPaint();
            a.NamePaint = AxisPaint();
            a.TicksPaint = new SolidColorPaint(tick);
            a.SeparatorsPaint = new SolidColorPaint(grid);
        }

        // ApplySearchMatchLayout sets LabelsPaint / NamePaint to null / repaint per mode.
        ApplySearchMatchLayout(_searchMatchLayout);
    }

    /// <summary>
    /// Reads _axisColor at call time, so the colour fields must be updated before any repaint.
    /// </summary>
    private SolidColorPaint AxisPaint() => new(_axisColor);

    // Y window for the current X range from the visible curves.
    public void ApplyAutoYZoom()
    {
        // With auto Y zoom off, the main Y limits are cleared and the chart scales to the whole
        // data range.
        if (!_isYZoomAuto())
        {
            YAxes[0].MinLimit = null;
            YAxes[0].MaxLimit = null;
            return;
        }

        double? minX = XAxes[0].MinLimit;
        double? maxX = XAxes[0].MaxLimit;
        if (minX is null || maxX is null)
        {
            YAxes[0].MinLimit = null;
            YAxes[0].MaxLimit = null;
            return;
        }

        (double yMin, double yMax)? window = AxisRangeMath.YWindow(_host.VisibleCurves(), minX.Value, maxX.Value, 0.05);
        // A null window leaves the current main Y limits untouched.
        if (window is { } w)
        {
            YAxes[0].MinLimit = w.yMin;
            YAxes[0].MaxLimit = w.yMax;
        }
    }

    public void ResetZoom()
    {
        // In search-match mode a reset returns to the shared X range instead of clearing every
        // limit.
        if (_host.IsSearchMatchMode)
        {
            ApplySharedXRange();
            return;
        }

        // Each null written here also fires the X handler. That copies the null across and clears
        // the Y limits, because minX or maxX is now null.
        XAxes[0].MinLimit = null;
        XAxes[0].MaxLimit = null;
        YAxes[0].MinLimit = null;
        YAxes[0].MaxLimit = null;
        PreviewXAxes[0].MinLimit = null;
        PreviewXAxes[0].MaxLimit = null;
        PreviewYAxes[0].MinLimit = null;
        PreviewYAxes[0].MaxLimit = null;
    }

    public void ApplySharedXRange()
    {
        (double min, double max)? range = AxisRangeMath.XExtent(_host.SharedRangeX);
        // With no extent, both X axes are cleared. Their handlers copy each null across and clear
        // the Y limits.
        if (range is not { } r)
        {
            XAxes[0].MinLimit = null;
            XAxes[0].MaxLimit = null;
            PreviewXAxes[0].MinLimit = null;
            PreviewXAxes[0].MaxLimit = null;
            return;
        }

        // The flag is set by hand so the four writes do not cross-copy half-updated limits. The
        // handlers still refit Y on each write, and the final two calls refit once with the
        // complete window.
        _syncingXAxis = true;
        XAxes[0].MinLimit = r.min;
        XAxes[0].MaxLimit = r.max;
        PreviewXAxes[0].MinLimit = r.min;
        PreviewXAxes[0].MaxLimit = r.max;
        _syncingXAxis = false;
        ApplyAutoYZoom();
        ApplyPreviewAutoYZoom();
    }

    // The visible curves of the selected files as (X, Y) points the axis controller
    // can range over.
    internal static List<(double[] x, double[] y)> VisibleCurves(
        IEnumerable<DiffractogramProcessingFileViewModel> files,
        SeriesVisibility visible)
    {
        // Only selected files contribute, and each layer needs its visibility flag, its Has flag
        // and a non-null array. For example, a selected file with Experimental and Peaks shown and
        // peaks present gives two entries: (X, Y) and (PeakX, PeakHeights).
        var curves = new List<(double[] x, double[] y)> ();
        foreach (DiffractogramProcessingFileViewModel file in files)
        {
            if (!file.IsSelected)
            {
                continue;
            }

            if (visible.Experimental)
            {
                curves.Add((file.X, file.Y));
            }

            if (visible.Denoised && file.HasDenoised && file.DenoisedY is { } denoised)
            {
                curves.Add((file.X, denoised));
            }

            // Both K-alpha curves are gated by HasKStripped, just as background and corrected are
            // gated by HasBackground below.
            if (file.HasKStripped)
            {
                if (visible.KAlpha1 && file.KAlpha1Y is { } kAlpha1)
                {
                    curves.Add((file.X, kAlpha1));
                }

                if (visible.KAlpha2 && file.KAlpha2Y is { } kAlpha2)
                {
                    curves.Add((file.X, kAlpha2));
                }
            }

            if (file.HasBackground)
            {
                if (visible.Background && file.BackgroundY is { } background)
                {
                    curves.Add((file.X, background));
                }

                if (visible.Corrected && file.CorrectedY is { } corrected)
                {
                    curves.Add((file.X, corrected));
                }
            }

            // Peaks are paired with their own PeakX positions, not the file's X grid.
            if (visible.Peaks && file.HasPeaks && file.PeakX is { } peakX && file.PeakHeights is { } peakY)
            {
                curves.Add((peakX, peakY));
            }

            // The calculated and background fit curves share the FitX grid, so both are skipped
            // when FitX is null.
            if (visible.ProfileFit && file.HasProfileFit && file.FitX is { } fitX)
            {
                if (file.FitYc is { } fitYc)
                {
                    curves.Add((fitX, fitYc));
                }

                if (file.FitBackgroundY is { } fitBg)
                {
                    curves.Add((fitX, fitBg));
                }
            }
        }

        return curves;
    }

    public void Dispose()
    {
        // Detaches the handlers attached in the constructor, so the axes stop calling into this
        // controller.
        XAxes[0].PropertyChanged -= OnXAxisPropertyChanged;
        PreviewXAxes[0].PropertyChanged -= OnPreviewXAxisPropertyChanged;
    }
}
