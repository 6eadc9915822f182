/*
 * Turns LiveCharts series into tab-separated text and into PNG, JPEG or SVG images drawn off
 * screen with SkiaSharp. Every export reads a series as X,Y pairs through Points. The image
 * methods put copies made by CopyISerie into off-screen charts; a copy is a same-typed series over
 * ObservablePoint values whose look is copied by reflection. Cartesian builds each styled chart,
 * and Draw stacks the main chart and an optional strip chart on one canvas with their X axes lined
 * up. The typeface and culture from the constructor are shared by every text paint and every
 * written number.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using LiveChartsCore;
using LiveChartsCore.Defaults;
using LiveChartsCore.Kernel;
using LiveChartsCore.Kernel.Sketches;
using LiveChartsCore.Measure;
using LiveChartsCore.Painting;
using LiveChartsCore.SkiaSharpView;
using LiveChartsCore.SkiaSharpView.Painting;
using LiveChartsCore.SkiaSharpView.SKCharts;
using LiveChartsCore.SkiaSharpView.VisualElements;
using SkiaSharp;

namespace SolteLin;

/// <summary>
/// The charts business (also called GOSChartsBusiness): copies series off the screen charts and
/// writes them as text or draws them to images. typeface draws the texts of the images (the default
/// one when null); culture writes the numbers of the text files (invariant when null).
/// </summary>
public class TORRERENChartsBusiness(SKTypeface? typeface = null, CultureInfo? culture = null) : IGOSChartsBusiness
{
    /// <summary>
    /// Chooses the output in SaveToImageCartesianChart; SVG writes vector drawing commands instead
    /// of an encoded bitmap.
    /// </summary>
    public enum FormatImage { PNG, JPG, SVG }

    /// <summary>
    /// Every number in the text files is formatted with this culture, so a culture that uses a
    /// decimal comma writes commas.
    /// </summary>
    private readonly CultureInfo culture = culture ?? CultureInfo.InvariantCulture;

    /// <summary>Look of a series that a copy keeps, where both types have the property.</summary>
    private static readonly string[] CopiedProperties =
    [
        "IsVisible", "IsVisibleAtLegend", "Fill", "Stroke", "GeometrySize", "MinGeometrySize", "GeometryFill", "GeometryStroke",
        "GeometrySvg", "LineSmoothness", "EnableNullSplitting", "DataPadding", "ScalesXAt", "ScalesYAt", "ZIndex", "MiniatureShapeSize"
    ];

    /// <summary>
    /// Copies a series into a new ObservablePoint series, optionally scaled so the largest absolute
    /// Y equals normalizeTo, or 1 when normalizeTo is NaN. Example: Y values 2, -5 and 4 with
    /// normalizeTo 10 give factor 10 / 5 = 2, so the copy has 4, -10 and 8.
    /// </summary>
    public ISeries CopyISerie(ISeries serie, bool normalize = false, double normalizeTo = double.NaN)
    {
        List<(double? X, double? Y)> points = Points(serie);
        double factor = 1;
        if (normalize)
        {
            // A series of zeros or gaps stays as it is.
            double largest = points.Select(p => Math.Abs(p.Y ?? 0)).DefaultIfEmpty(0).Max();
            // Only a positive largest value scales; an empty series or one of zeros keeps factor
            // 1.
            if (largest > 0)
                factor = (double.IsNaN(normalizeTo) ? 1 : normalizeTo) / largest;
        }

        // The copy has the source's own type with ObservablePoint values where that can be built,
        // so the values set next fit it.
        ISeries copy = NewSeriesLike(serie);
        copy.Name = serie.Name;
        // A null Y stays null, because null times the factor is null, so gaps survive the copy.
        copy.Values = new ObservableCollection<ObservablePoint>(points.Select(p => new ObservablePoint(p.X, p.Y * factor)));
        foreach (string name in CopiedProperties)
        {
            // Properties are matched by name only, so the two types need not be related; the
            // assignability check below still has to pass.
            var source = serie.GetType().GetProperties().FirstOrDefault(p => p.Name == name && p.CanRead);
            var target = copy.GetType().GetProperties().FirstOrDefault(p => p.Name == name && p.CanWrite);
            if (source is null || target is null || !target.PropertyType.IsAssignableFrom(source.PropertyType))
                continue;
            object? value = source.GetValue(serie);
            // A null the series was not given is the theme's default, which the copy takes itself.
            if (value is null && !(UserSets(serie)?.Contains(name) ?? false))
                continue;
            try
            {
                // A paint draws in one chart, so the copy gets its own.
                target.SetValue(copy, value is Paint paint ? paint.CloneTask() : value);
            }
            catch (System.Reflection.TargetInvocationException)
            {
                // A value the copy's type refuses (an SVG path on a fixed geometry) keeps its default.
            }
        }

        return copy;
    }

    /// <summary>
    /// Writes every series whose X values match the first series' X values, in order, as one table
    /// with a shared X column. Any other series go to a second file with a "_points" suffix in the
    /// same folder. Returns both paths, the second null when all series share the column. Example:
    /// for "run.txt" with one series on X 0,1,2 and another on X 0,2, the second series goes to
    /// "run_points.txt".
    /// </summary>
    public (string sharedX, string others) SaveToTextCartesianChart(IEnumerable<ISeries> series, IEnumerable<ISeries> secondSeries, string path, string xName)
    {
        // Drops points without X and series left with no points. An unnamed series is called
        // "Series n", where n is its position counted after null series are removed but before
        // empty ones are.
        var all = (series ?? []).Concat(secondSeries ?? []).Where(s => s is not null)
            .Select((s, i) => (Name: Cell(s.Name ?? "Series " + (i + 1)), Points: Points(s).Where(p => p.X.HasValue).ToList()))
            .Where(s => s.Points.Count > 0).ToList();
        // With nothing to write, no file is created.
        if (all.Count == 0)
            return (null, null);

        string xHeader = Cell(string.IsNullOrWhiteSpace(xName) ? "X" : xName);
        // Points without X were removed above, so the first series' X list gives the rows of the
        // shared table.
        var reference = all[0].Points.Select(p => p.X).ToList();
        // SequenceEqual needs the same count and the same X in every position; the first series
        // always matches itself.
        var shared = all.Where(s => s.Points.Select(p => p.X).SequenceEqual(reference)).ToList();
        var others = all.Where(s => !shared.Contains(s)).ToList();

        StringBuilder text = new();
        text.AppendLine(string.Join('\t', shared.Select(s => s.Name).Prepend(xHeader)));
        // Every shared series has exactly reference.Count points, so indexing by row stays in
        // range.
        for (int row = 0; row < reference.Count; row++)
            text.AppendLine(string.Join('\t', shared.Select(s => Number(s.Points[row].Y)).Prepend(Number(reference[row]))));
        File.WriteAllText(path, text.ToString());

        if (others.Count == 0)
            return (path, null);

        // Each other series has its own X column; shorter series leave their cells empty.
        string othersPath = Path.Combine(Path.GetDirectoryName(path) ?? string.Empty,
                                         Path.GetFileNameWithoutExtension(path) + "_points" + Path.GetExtension(path));
        // The same builder is reused for the second file.
        text.Clear();
        // Each other series takes two columns, its own X and its Y, headed for example "X (Temp)"
        // and then "Temp".
        text.AppendLine(string.Join('\t', others.Select(s => $"{xHeader} ({s.Name})\t{s.Name}")));
        int rows = others.Max(s => s.Points.Count);
        // Rows run to the longest series. A shorter series fills its two cells with a lone tab,
        // which keeps the later columns in place.
        for (int row = 0; row < rows; row++)
            text.AppendLine(string.Join('\t', others.Select(s => row < s.Points.Count
                ? Number(s.Points[row].X) + "\t" + Number(s.Points[row].Y)
                : "\t")));
        File.WriteAllText(othersPath, text.ToString());
        return (path, othersPath);
    }

    /// <summary>
    /// Draws series, plus secondSeries as a strip chart below it when any of them has points, into
    /// a width by height image written to path.
    /// </summary>
    public void SaveToImageCartesianChart(IEnumerable<ISeries> series, IEnumerable<ISeries> secondSeries, bool isDarkTheme, string title,
                                          string xName, string yName, string path, FormatImage format,
                                          LegendPosition legendPosition, int width, int height,
                                          double? minX, double? maxX, double? minY, double? maxY)
    {
        SKColor background = isDarkTheme ? new SKColor(0x20, 0x20, 0x20) : SKColors.White;
        SKColor text = isDarkTheme ? new SKColor(0xF0, 0xF0, 0xF0) : new SKColor(0x30, 0x30, 0x30);

        // Series with no points are left out of the strip.
        var strip = (secondSeries ?? []).Where(s => s is not null && Points(s).Count > 0).ToList();
        if (strip.Count > 0)
        {
            // Both charts get one X range, the data's where none is given.
            var xs = (series ?? []).Concat(strip).Where(s => s is not null).SelectMany(Points).Where(p => p.X.HasValue).Select(p => p.X!.Value).ToList();
            // Fills only a limit the caller left null; with no X values at all, DefaultIfEmpty
            // makes it 0.
            minX ??= xs.DefaultIfEmpty().Min();
            maxX ??= xs.DefaultIfEmpty().Max();
        }
        // The strip under the chart takes a fifth of the height, the chart the rest.
        int chartHeight = strip.Count > 0 ? height * 4 / 5 : height;
        // With a strip, integer division sets the sizes: a height of 501 gives a chart of 2004 / 5
        // = 400 and a strip of 101.
        List<SKCartesianChart> charts = [Cartesian(series, title, xName, yName, legendPosition, width, chartHeight, minX, maxX, minY, maxY, text, 1)];
        if (strip.Count > 0)
        {
            // The strip has no title, axis names, legend or Y limits, and shares the main chart's
            // X range.
            SKCartesianChart stripChart = Cartesian(strip, null, null, null, LegendPosition.Hidden, width, height - chartHeight, minX, maxX, null, null, text, 1);
            stripChart.YAxes.First().Labels = [];
            charts.Add(stripChart);
        }

        using FileStream stream = File.Create(path);
        // The SVG canvas is declared after the stream, so it is disposed first and finishes its
        // output while the file is still open.
        if (format == FormatImage.SVG)
        {
            using SKCanvas canvas = SKSvgCanvas.Create(new SKRect(0, 0, width, height), stream);
            Draw(canvas, background, charts);
            return;
        }

        using SKSurface surface = SKSurface.Create(new SKImageInfo(width, height));
        Draw(surface.Canvas, background, charts);
        using SKImage image = surface.Snapshot();
        using SKData data = image.Encode(format == FormatImage.JPG ? SKEncodedImageFormat.Jpeg : SKEncodedImageFormat.Png, 95);
        // The encoder's quality argument affects only JPEG output; PNG ignores it.
        data.SaveTo(stream);
    }

    /// <summary>
    /// Renders one chart on white with dark text to PNG bytes; scale multiplies the title, axis and
    /// legend text sizes.
    /// </summary>
    public byte[] RenderCartesianChartPng(IEnumerable<ISeries> series, string title, string xName, string yName,
                                          LegendPosition legendPosition, int width, int height,
                                          double? minX, double? maxX, double? minY, double? maxY, double scale)
    {
        SKCartesianChart chart = Cartesian(series, title, xName, yName, legendPosition, width, height, minX, maxX, minY, maxY, new SKColor(0x30, 0x30, 0x30), scale);
        chart.Background = SKColors.White;
        return Png(chart);
    }

    /// <summary>
    /// Unlike Cartesian, this passes the caller's series to the chart as they are, without copying
    /// them.
    /// </summary>
    public byte[] RenderPieChartPng(IEnumerable<ISeries> series, string title, LegendPosition legendPosition, int width, int height, double scale)
    {
        SKColor text = new(0x30, 0x30, 0x30);
        return Png(new SKPieChart
        {
            Width = width,
            Height = height,
            Background = SKColors.White,
            Series = (series ?? []).ToList(),
            Title = Title(title, text, scale),
            LegendPosition = legendPosition,
            LegendTextPaint = TextPaint(text),
            LegendTextSize = 13 * scale
        });
    }

    /// <summary>
    /// The points of a series as X,Y; a gap has null values. Plain numbers and ObservableValue take
    /// their index as X.
    /// </summary>
    internal static List<(double? X, double? Y)> Points(ISeries serie)
    {
        List<(double? X, double? Y)> points = [];
        int index = 0;
        // A null series or null Values gives an empty list.
        foreach (object? value in serie?.Values ?? Array.Empty<object>())
        {
            switch (value)
            {
                case ObservablePoint point:
                    points.Add((point.X, point.Y));
                    break;
                case ObservableValue single:
                    // The value's position in Values becomes its X.
                    points.Add((index, single.Value));
                    break;
                case IChartEntity entity:
                    // An empty coordinate becomes a gap; otherwise the secondary value is X and
                    // the primary value is Y.
                    points.Add(entity.Coordinate.IsEmpty ? (null, null) : (entity.Coordinate.SecondaryValue, entity.Coordinate.PrimaryValue));
                    break;
                // Strings are excluded even though they are IConvertible, so text is never parsed
                // as a number; values of any other type are skipped.
                case IConvertible number when value is not string:
                    points.Add((index, number.ToDouble(CultureInfo.InvariantCulture)));
                    break;
            }
            // Grows for every value, skipped or not, so an index X is always the position in the
            // original list.
            index++;
        }
        return points;
    }

    /// <summary>
    /// The properties that were set on the series rather than left to the chart theme; LiveCharts
    /// keeps them in a private set.
    /// </summary>
    private static HashSet<string>? UserSets(ISeries serie)
        => typeof(ChartElement).GetField("_userSets", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
            ?.GetValue(serie) as HashSet<string>;

    /// <summary>The same series type with ObservablePoint values, else a line or scatter series.</summary>
    private static ISeries NewSeriesLike(ISeries serie)
    {
        // For a generic series only the first type argument is swapped, for example
        // LineSeries<double> becomes LineSeries<ObservablePoint>.
        Type type = serie.GetType();
        if (type.IsGenericType)
        {
            Type[] arguments = type.GetGenericArguments();
            arguments[0] = typeof(ObservablePoint);
            try
            {
                // A type whose arguments break a constraint, or that has no parameterless
                // constructor, falls through to the line or scatter series below.
                if (Activator.CreateInstance(type.GetGenericTypeDefinition().MakeGenericType(arguments)) is ISeries same)
                    return same;
            }
            catch (ArgumentException) { }
            catch (MissingMethodException) { }
        }
        return serie is IScatterSeries ? new ScatterSeries<ObservablePoint>() : new LineSeries<ObservablePoint>();
    }

    private SKCartesianChart Cartesian(IEnumerable<ISeries> series, string? title, string? xName, string? yName, LegendPosition legendPosition,
                                       int width, int height, double? minX, double? maxX, double? minY, double? maxY, SKColor text, double scale)
    {
        // Grid lines use the text colour made partly transparent.
        SKColor separators = text.WithAlpha(0x30);
        // A local helper, so both axes get the same paints and sizes; an empty name gives no axis
        // title.
        Axis Axis(string? name, double? min, double? max) => new()
        {
            Name = string.IsNullOrEmpty(name) ? null : name,
            NamePaint = TextPaint(text),
            NameTextSize = 14 * scale,
            LabelsPaint = TextPaint(text),
            TextSize = 12 * scale,
            SeparatorsPaint = new SolidColorPaint(separators),
            MinLimit = min,
            MaxLimit = max
        };

        // Puts copies into the off-screen chart, not the caller's series. Its transparent
        // background lets the colour Draw clears the canvas with show through.
        return new SKCartesianChart
        {
            Width = width,
            Height = height,
            Background = SKColors.Transparent,
            Series = (series ?? []).Where(s => s is not null).Select(s => CopyISerie(s)).ToList(),
            XAxes = [Axis(xName, minX, maxX)],
            YAxes = [Axis(yName, minY, maxY)],
            Title = Title(title, text, scale),
            LegendPosition = legendPosition,
            LegendTextPaint = TextPaint(text),
            LegendTextSize = 13 * scale
        };
    }

    /// <summary>
    /// A blank title gives no title element at all, so no space is kept for one.
    /// </summary>
    private LabelVisual? Title(string? title, SKColor text, double scale) => string.IsNullOrWhiteSpace(title) ? null : new LabelVisual
    {
        Text = title,
        TextSize = 18 * scale,
        Padding = new LiveChartsCore.Drawing.Padding(12 * scale),
        Paint = TextPaint(text)
    };

    /// <summary>
    /// Makes a new paint on each call, so no paint object is shared between charts or elements.
    /// </summary>
    private SolidColorPaint TextPaint(SKColor color)
    {
        SolidColorPaint paint = new(color);
        if (typeface is not null)
            paint.SKTypeface = typeface;
        return paint;
    }

    /// <summary>The charts one under the other on the background.</summary>
    private static void Draw(SKCanvas canvas, SKColor background, List<SKCartesianChart> charts)
    {
        canvas.Clear(background);
        // top is where the next chart starts; each chart is shifted down by the heights of the
        // charts before it.
        int top = 0;
        foreach (SKCartesianChart chart in charts)
        {
            // A strip under the first chart takes its left and right margins, so the X axes line up.
            if (chart != charts[0])
            {
                Chart first = charts[0].CoreChart;
                // The first chart has already been drawn earlier in this loop, so its draw margin
                // is the one it used. The right margin is the width left to the right of its plot
                // area, and the bottom margin stays automatic.
                chart.DrawMargin = new Margin(first.DrawMarginLocation.X, 4,
                                              charts[0].Width - first.DrawMarginLocation.X - first.DrawMarginSize.Width, Margin.Auto);
            }
            // Save and Restore undo the translation after each chart, so the next one starts from
            // the canvas origin.
            canvas.Save();
            canvas.Translate(0, top);
            chart.SaveImage(canvas, false);
            canvas.Restore();
            top += chart.Height;
        }
    }

    private static byte[] Png(InMemorySkiaSharpChart chart)
    {
        using SKImage image = chart.GetImage();
        using SKData data = image.Encode(SKEncodedImageFormat.Png, 100);
        return data.ToArray();
    }

    // Tabs and line breaks would break the columns.
    private static string Cell(string text) => text.Replace('\t', ' ').Replace('\r', ' ').Replace('\n', ' ');

    /// <summary>
    /// A missing value writes an empty cell.
    /// </summary>
    private string Number(double? value) => value?.ToString(culture) ?? string.Empty;
}
