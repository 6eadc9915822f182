/*
 * Keeps one peak-line series over a point collection that Rebuild refills for the selected file.
 * Each required position takes its height from the detected peak at the same position within 1e-6;
 * otherwise it uses a net height computed on the input curve, which is fetched at most once per
 * rebuild. The heights become line points against the file's baseline and minimum Y, and Count
 * holds how many peaks were drawn.
 */
using System.Collections.ObjectModel;
using LiveChartsCore;
using LiveChartsCore.Defaults;

namespace Brivirel.ViewModels.DiffractogramProcessing;

/// <summary>
/// Draws the required peaks of the selected file onto the refined chart.
/// </summary>
public sealed class RequiredPeakMarkersController
{
    private readonly ObservableCollection<ObservablePoint> points = [];

    private ISeries? chartSeries;

    /// <summary>
    /// Created on first access and bound to the point collection, so later rebuilds only change the
    /// points.
    /// </summary>
    internal ISeries ChartSeries => chartSeries ?? (chartSeries = ChartSeriesBuilder.CreatePeakLineSeries("Selected peaks", points, ChartSeriesBuilder.ColorRequiredPeaks));

    public int Count { get; private set; }

    public void Rebuild(DiffractogramProcessingFileViewModel? file, IReadOnlyList<double> requiredPositions, Func<DiffractogramProcessingFileViewModel, double[]?> inputCurve)
    {
        ArgumentNullException.ThrowIfNull(requiredPositions);
        ArgumentNullException.ThrowIfNull(inputCurve);

        // Clearing first means an early return leaves no markers and Count at 0.
        Clear();
        if (file is null || requiredPositions.Count == 0 || file.X.Length == 0)
            return;

        double[]? detectedX = file.PeakX;
        double[]? detectedHeights = file.PeakHeights;
        double[]? input = null;
        var toDraw = new List<(double Pos, double Height)>(requiredPositions.Count);
        foreach (double pos in requiredPositions)
        {
            int detectedIndex = detectedX is null
                ? -1
                : Array.FindIndex(detectedX, p => Math.Abs(p - pos) <= 1e-6);
            double height;
            if (detectedIndex >= 0 && detectedHeights is not null && detectedIndex < detectedHeights.Length)
                height = detectedHeights[detectedIndex];
            else
            {
                input ??= inputCurve(file);
                height = PeakLineGeometry.ManualPeakNetHeight(file, input, pos);
            }

            toDraw.Add((pos, height));
        }

        double yMin = file.Y.Length > 0 ? file.Y.Min() : 0;

        foreach (ObservablePoint p in PeakLineGeometry.BuildPeakLinePoints(toDraw, file.X, PeakLineGeometry.PeakDrawBaseline(file), yMin))
            points.Add(p);

        Count = toDraw.Count;
    }

    public void Clear()
    {
        points.Clear();
        Count = 0;
    }
}
