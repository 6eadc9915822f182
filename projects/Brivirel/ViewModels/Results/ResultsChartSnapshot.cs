using System.Collections.Generic;
using System.Linq;
using Brivirel.ViewModels.Chart;
using LiveChartsCore;
using LiveChartsCore.Defaults;
using LiveChartsCore.SkiaSharpView;
using LiveChartsCore.SkiaSharpView.Painting;
using SkiaSharp;

namespace Brivirel.ViewModels.Results;

/// <summary>
/// Framework-independent snapshot of the computed results chart: its title, details, axis
/// titles and ranges, its painted curves and its labelled marks.
/// </summary>
internal sealed record ResultsChartSnapshot(
    string? Title,
    string? Details,
    string? XAxisTitle,
    string? YAxisTitle,
    double? XMin,
    double? XMax,
    double? YMin,
    double? YMax,
    IReadOnlyList<ResultsChartSnapshotCurve> Curves,
    IReadOnlyList<ResultsChartSnapshotMark> Marks) { }

/// <summary>
/// One painted curve: its name, its values projected to primitive double lists and its stroke
/// color as 0xAARRGGBB.
/// </summary>
internal sealed record ResultsChartSnapshotCurve(string Name, IReadOnlyList<double> X, IReadOnlyList<double> Y, uint Argb)
{
    /// <summary>
    /// Builds a curve from a line series of <see cref="ObservablePoint"/>; returns null for any
    /// other series or one without values. Uses <paramref name="fallback"/> when the stroke is
    /// not a solid color paint.
    /// </summary>
    public static ResultsChartSnapshotCurve? FromSeries(ISeries series, SKColor fallback)
    {
        // Any series other than a line series of ObservablePoint yields null here and is skipped,
        // not converted.
        var line = series as LineSeries<ObservablePoint>;
        if (line?.Values is null)
            return null;

        var xs = new List<double>();
        var ys = new List<double>();
        foreach (var p in line.Values)
        {
            // A null point becomes NaN in both lists rather than being dropped, so X and Y always
            // keep the same length and index as the series values.
            xs.Add(p?.X ?? double.NaN);
            ys.Add(p?.Y ?? double.NaN);
        }
        var stroke = line.Stroke as SolidColorPaint;
        var color = stroke?.Color ?? fallback;
        // Packs the channels into one 0xAARRGGBB value; each byte is widened to uint before
        // shifting, so alpha lands in the top byte. Example: Alpha 255, Red 16, Green 32, Blue 48
        // gives 0xFF102030.
        var argb = (uint)color.Alpha << 24 | (uint)color.Red << 16 | (uint)color.Green << 8 | color.Blue;
        // A null name becomes an empty string so the curve always has a non-null name.
        return new ResultsChartSnapshotCurve(line.Name ?? string.Empty, xs, ys, argb);
    }
}

/// <summary>
/// A decorated-point label: position (<c>X</c>, <c>Top</c>) plus its label text.
/// </summary>
internal sealed record ResultsChartSnapshotMark(double X, double Top, string Label);
