/*
 * Wraps one LiveCharts series so a view can bind its visibility and colour as ReactiveUI
 * properties. Visibility changes go straight to the series. Colour is kept as a four-byte ARGB
 * array. ProcessColor copies the series' current solid paint into Color. Any other write to Color,
 * including through SetColor, is turned back into a new solid paint on the series. Only
 * ObservablePoint scatter and line series and reflection scatter series are handled; other series
 * keep their paint.
 */
using System;
using System.Reactive.Linq;
using TORRERENChartServices;
using BaseLibrary.DependencyInjection;
using LiveChartsCore;
using LiveChartsCore.Defaults;
using LiveChartsCore.Kernel;
using LiveChartsCore.SkiaSharpView;
using LiveChartsCore.SkiaSharpView.Drawing.Geometries;
using LiveChartsCore.SkiaSharpView.Painting;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using SkiaSharp;

namespace Brivirel.Models.Diffractogram;


public partial class SeriesInfoModel : ReactiveObject
{
    /// <summary>
    /// Supplies the colour comparison used to skip writes that would not change anything.
    /// </summary>
    private IChartServices chartServices;
    private readonly LiveChartsCore.ISeries Series;
    /// <summary>
    /// True only while ConvertColorToByteArray writes Color, so the Color subscription ignores that
    /// value instead of rebuilding the paint it was just read from.
    /// </summary>
    private bool isProcessByteColor;

    [Reactive]
    public partial bool IsVisible { get; set; }

    /// <summary>
    /// Byte order is alpha, red, green, blue; for example {255, 0, 128, 255} means alpha 255, red
    /// 0, green 128, blue 255.
    /// </summary>
    [Reactive]
    public partial byte[] Color { get; set; }

    public string Name { get => Series.Name ?? "Unnamed Series"; }

    #region Constructor

    public SeriesInfoModel(LiveChartsCore.ISeries serie, IChartServices? chartServices = null)
    {
        // An explicit service wins; otherwise one is resolved from the container, and a null
        // result throws.
        this.chartServices = chartServices ??
            Locator.ConstantContainer!.Resolve<IChartServices>() ??
            throw new ArgumentNullException(nameof(chartServices));

        // Set before the subscription below; WhenAnyValue emits the current value on subscribe, so
        // the series is made visible at once.
        this.IsVisible = true;
        this.Series = serie;

        this.WhenAnyValue(x => x.IsVisible)
            .Subscribe(x => this.Series.IsVisible = x);

        // The initial emission is null, which ConvertByteArrayToColor ignores, so construction
        // leaves the series paint untouched.
        this.WhenAnyValue(x => x.Color)
            .Where(_ => !isProcessByteColor)
            .Subscribe(ConvertByteArrayToColor);
    }

    #endregion

    #region Metoda porównania serii danych po ich odniesieniu

    /// <summary>
    /// Matches the same series object or any series sharing the same Values collection by
    /// reference.
    /// </summary>
    public bool IsSameSeries(ISeries other)
    {
        if (other == null)
            return false;

        if (Series == other)
            return true;

        if (Series == null || other == null)
            return false;

        return Series.Values == other.Values;
    }

    #endregion

    /// <summary>
    /// Color stays null until this is called.
    /// </summary>
    public void ProcessColor()
    {
        ConvertColorToByteArray();
    }

    public void SetColor(SKColor color)
    {
        // Returns early when the colour already matches, so no change notification or paint
        // rebuild happens.
        if (chartServices.IsEqual(this.Color, color))
            return;

        this.Color = new[] { color.Alpha, color.Red, color.Green, color.Blue };
    }

    private void ConvertColorToByteArray()
    {
        SolidColorPaint? solidColorPaint = null;
        // For each supported type the stroke is preferred over the fill.
        if (Series is ScatterSeries<ObservablePoint> scatterSeries)
        {
            solidColorPaint = scatterSeries.Stroke as SolidColorPaint ??
                    scatterSeries.Fill as SolidColorPaint;
        }
        else if (Series is LineSeries<ObservablePoint> lineSeries)
        {
            // Unlike the scatter branches, a stroke that is not a SolidColorPaint gives null here
            // instead of falling back to the fill.
            solidColorPaint = (lineSeries.Stroke ?? lineSeries.Fill) as SolidColorPaint;
        }
        else if (Series is ScatterSeries<ObservableReflection, VariableSVGPathGeometry> reflectionScatterSeries)
        {
            solidColorPaint = reflectionScatterSeries.Stroke as SolidColorPaint ??
                    reflectionScatterSeries.Fill as SolidColorPaint;
        }

        // Unsupported series types and non-solid paints leave Color as it was.
        if (solidColorPaint is null)
            return;

        isProcessByteColor = true;
        this.Color = new[] { solidColorPaint.Color.Alpha, solidColorPaint.Color.Red, solidColorPaint.Color.Green, solidColorPaint.Color.Blue };
        isProcessByteColor = false;
    }

    private void ConvertByteArrayToColor(byte[] color)
    {
        // Arrays that are not exactly four bytes are ignored.
        if (color == null || color.Length != 4)
            return;

        if (Series is ScatterSeries<ObservablePoint> scatterSeries)
        {
            if (scatterSeries.Stroke is not null)
            {
                if (scatterSeries.Stroke is SolidColorPaint scatterStroke &&
                    !chartServices.IsEqual(color, scatterStroke.Color))
                {
                    // SKColor takes red, green, blue, alpha, so the ARGB array is read as [1],
                    // [2], [3], [0]; the old stroke thickness is carried over.
                    scatterSeries.Stroke = new SolidColorPaint(new SKColor(color[1], color[2], color[3], color[0]))
                    { StrokeThickness = scatterSeries.Stroke.StrokeThickness };
                }
            }
            else if (scatterSeries.Fill is not null &&
                     scatterSeries.Fill is SolidColorPaint scatterFill &&
                     !chartServices.IsEqual(color, scatterFill.Color))
            {
                // The fill is recoloured only when the series has no stroke at all.
                scatterSeries.Fill = new SolidColorPaint(new SKColor(color[1], color[2], color[3], color[0]))
                { StrokeThickness = scatterSeries.Fill.StrokeThickness };
            }
        }
        else if (Series is LineSeries<ObservablePoint> lineSeries)
        {
            if (lineSeries.Stroke is not null)
            {
                if (lineSeries.Stroke is SolidColorPaint lineStroke &&
                    !chartServices.IsEqual(color, lineStroke.Color))
                {
                    // Line strokes also keep their PathEffect, so a dashed line stays dashed after
                    // recolouring.
                    lineSeries.Stroke = new SolidColorPaint(new SKColor(color[1], color[2], color[3], color[0]))
                    { StrokeThickness = lineSeries.Stroke.StrokeThickness,
                      PathEffect = (lineSeries.Stroke as SolidColorPaint)!.PathEffect };
                }
            }
            else if (lineSeries.Fill is not null &&
                     lineSeries.Fill is SolidColorPaint lineFill &&
                     !chartServices.IsEqual(color, lineFill.Color))
            {
                // The fill keeps its thickness and path effect in the same way as the stroke
                // above.
                lineSeries.Fill = new SolidColorPaint(new SKColor(color[1], color[2], color[3], color[0]))
                { StrokeThickness = lineSeries.Fill.StrokeThickness,
                  PathEffect = (lineSeries.Fill as SolidColorPaint)!.PathEffect };
            }
        }

        else if (Series is ScatterSeries<ObservableReflection, VariableSVGPathGeometry> reflectionScatterSeries)
        {
            if (reflectionScatterSeries.Stroke is not null)
            {
                if (reflectionScatterSeries.Stroke is SolidColorPaint reflectionScatterStroke &&
                    !chartServices.IsEqual(color, reflectionScatterStroke.Color))
                {
                    // Reflection scatter series follow the same stroke-first rule as the
                    // ObservablePoint scatter series.
                    reflectionScatterSeries.Stroke = new SolidColorPaint(new SKColor(color[1], color[2], color[3], color[0]))
                    { StrokeThickness = reflectionScatterSeries.Stroke.StrokeThickness };
                }
            }
            else if (reflectionScatterSeries.Fill is not null &&
                     reflectionScatterSeries.Fill is SolidColorPaint reflectionScatterFill &&
                     !chartServices.IsEqual(color, reflectionScatterFill.Color))
            {
                reflectionScatterSeries.Fill = new SolidColorPaint(new SKColor(color[1], color[2], color[3], color[0]))
                { StrokeThickness = reflectionScatterSeries.Fill.StrokeThickness };
            }
        }
    }

}
