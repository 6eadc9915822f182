using System;
using System.IO;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Input.Platform;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using LiveChartsCore;
using LiveChartsCore.Kernel.Sketches;
using LiveChartsCore.SkiaSharpView.SKCharts;
using Brivirel.ViewModels.Chart;
using SkiaSharp;

namespace Brivirel.CustomControls;

/// <summary>
/// Renders a LiveCharts 2 cartesian chart control to PNG and SVG. One
/// <see cref="SKCartesianChart"/> snapshot feeds both formats — PNG from an SKSurface,
/// SVG from an <see cref="SKSvgCanvas"/> — so the two outputs cannot drift.
/// <para>
/// The chart's theme background is resolved and handed to the snapshot explicitly;
/// otherwise the export would fall back to a default background instead of the theme's.
/// </para>
/// </summary>
public sealed class CartesianChartImageSource : IChartImageSource
{
    /// <summary>PNG resolution multiplier — two physical pixels per logical pixel.</summary>
    public const float PngScale = 2f;

    private readonly Control chart;

    /// <summary>Wraps a cartesian chart control; other controls are rejected.</summary>
    public CartesianChartImageSource(Control chart)
    {
        ArgumentNullException.ThrowIfNull(chart);
        // Only cartesian charts are accepted, because the snapshot is built as an SKCartesianChart
        // over this view.
        if (chart is not ICartesianChartView)
        {
            throw new ArgumentException("The control is not a cartesian chart.", nameof(chart));
        }

        this.chart = chart;
    }

    public byte[]? RenderPng()
    {
        var snapshot = SnapshotChart();
        if (snapshot is null)
        {
            return null;
        }

        // Rounded up so the scaled chart is never clipped: a 100.5 wide snapshot at scale 2
        // becomes 201 pixels.
        var width = (int)Math.Ceiling(snapshot.Width * PngScale);
        var height = (int)Math.Ceiling(snapshot.Height * PngScale);
        using var surface = SKSurface.Create(new SKImageInfo(width, height));
        var canvas = surface.Canvas;
        // The surface is cleared to the theme background before drawing, so transparent areas in
        // the PNG show the theme colour.
        canvas.Clear(snapshot.Background);
        // Scaling the canvas, not the chart, keeps the layout in logical pixels while the output
        // has twice the resolution.
        canvas.Scale(PngScale);
        snapshot.DrawOnCanvas(canvas);
        canvas.Flush();
        using var image = surface.Snapshot();
        using var encoded = image.Encode(SKEncodedImageFormat.Png, quality: 100);
        return encoded.ToArray();
    }

    public string? RenderSvg()
    {
        var snapshot = SnapshotChart();
        if (snapshot is null)
        {
            return null;
        }

        using var stream = new MemoryStream();
        // The SVG canvas must be disposed before the stream is read, because the document is only
        // completed on disposal.
        using (var canvas = SKSvgCanvas.Create(SKRect.Create(snapshot.Width, snapshot.Height), stream))
        {
            using var background = new SKPaint { Color = snapshot.Background, Style = SKPaintStyle.Fill };
            canvas.DrawRect(SKRect.Create(snapshot.Width, snapshot.Height), background);
            snapshot.DrawOnCanvas(canvas);
        }

        return System.Text.Encoding.UTF8.GetString(stream.ToArray());
    }

    public async Task<bool> CopyPngAsync(byte[] png)
    {
        // A detached or windowless chart has no clipboard; false reports that nothing was copied.
        var clipboard = TopLevel.GetTopLevel(chart)?.Clipboard;
        if (clipboard is null)
        {
            return false;
        }

        using var stream = new MemoryStream(png);
        // The clipboard keeps the bitmap, and reads it whenever another program pastes: it is not
        // disposed here.
        var bitmap = new Bitmap(stream);
        await clipboard.SetBitmapAsync(bitmap);
        return true;
    }

    /// <summary>Builds a detached snapshot of the live chart for export. Null while the
    /// chart is unmeasured (no bounds to export).</summary>
    private LiveChartsCore.SkiaSharpView.SKCharts.SKCartesianChart? SnapshotChart()
    {
        var size = chart.Bounds.Size;
        // Under one pixel in either direction the chart has not been measured yet.
        if (size.Width < 1 || size.Height < 1)
        {
            return null;
        }

        // The snapshot is built from the live chart view, so the export matches what is rendered.
        var snapshot = new LiveChartsCore.SkiaSharpView.SKCharts.SKCartesianChart((ICartesianChartView)chart)
        {
            Width = (int)Math.Round(size.Width),
            Height = (int)Math.Round(size.Height),
            Background = ThemeBackground(chart),
        };
        return snapshot;
    }

    /// <summary>The theme's background brush for the control, as an opaque SKColor,
    /// resolved for the control's current theme variant; white when the resource is
    /// missing or not a solid colour brush.</summary>
    internal static SKColor ThemeBackground(Control control)
    {
        if (control.TryFindResource("Brivirel.Brush.Background", control.ActualThemeVariant, out var value)
            && value is ISolidColorBrush { Color: var color })
        {
            // Alpha is forced to opaque so an exported image never has a see-through background.
            return new SKColor(color.R, color.G, color.B, 255);
        }

        return SKColors.White;
    }
}
