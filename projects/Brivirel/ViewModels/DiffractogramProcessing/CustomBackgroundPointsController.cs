using System.Collections.ObjectModel;
using LiveChartsCore;
using LiveChartsCore.Defaults;
using Brivirel.Business.DiffractogramProcessing;
using Brivirel.Models.DiffractogramProcessing;

namespace Brivirel.ViewModels.DiffractogramProcessing;

/// <summary>
/// Set of user-placed anchor points that anchor a custom background fit.
///
/// It owns the point collection, the point list, the points' chart series, and any
/// pending fit curve. Whether any points exist is reported through the callback
/// given to the constructor. Every change to the points drops the pending fit.
/// </summary>
public sealed class CustomBackgroundPointsController
{
    private readonly ObservableCollection<BackgroundPointItemViewModel> displayList;
    private readonly Action<bool> hasPointsChanged;
    private readonly IBackgroundService backgroundService;
    /// <summary>
    /// points and items are kept index-aligned; RemoveOne relies on the same index in both.
    /// </summary>
    private readonly ObservableCollection<ObservablePoint> points = [];
    private readonly List<BackgroundPointItemViewModel> items = [];
    private ISeries? chartSeries;

    public CustomBackgroundPointsController(
        ObservableCollection<BackgroundPointItemViewModel> displayList,
        Action<bool> hasPointsChanged,
        IBackgroundService backgroundService)
    {
        this.displayList = displayList;
        this.hasPointsChanged = hasPointsChanged;
        this.backgroundService = backgroundService;
    }

    /// <summary>
    /// Created lazily once and bound to the live points collection, so later adds and removals show
    /// without rebuilding the series.
    /// </summary>
    internal ISeries ChartSeries => chartSeries ??= ChartSeriesBuilder.CreateCustomPointSeries(
        "Background points", points, ChartSeriesBuilder.ColorCustomBgPoints);

    public IReadOnlyList<BackgroundPointItemViewModel> Items => items;
    public int Count => items.Count;

    public double[]? FitX { get; private set; }
    public double[]? FitY { get; private set; }

    public void Add(double x, double y)
    {
        var item = new BackgroundPointItemViewModel(x, y);
        points.Add(new ObservablePoint(x, y));
        items.Add(item);
        displayList.Add(item);
        hasPointsChanged(true);
        InvalidateFit();
    }

    /// <summary>
    /// Removes the anchor point nearest to (<paramref name="x"/>, <paramref name="y"/>)
    /// within <paramref name="xTolerance"/> on the position axis, or reports that there
    /// was none in range. The position distance is measured in units of the tolerance,
    /// the intensity distance in units of the span of the points' intensities.
    /// </summary>
    public bool TryRemoveNearest(double x, double y, double xTolerance)
    {
        if (items.Count == 0) return false;

        double yLo = items.Min(p => p.Intensity);
        double yHi = items.Max(p => p.Intensity);
        // At least 1 so a flat or single-point set does not divide by zero and intensity
        // differences stay bounded.
        double yRange = Math.Max(1, yHi - yLo);

        double best = double.MaxValue;
        BackgroundPointItemViewModel? chosen = null;
        foreach (BackgroundPointItemViewModel point in items)
        {
            double dx = Math.Abs(point.Position - x);
            // Points outside the position tolerance are never chosen, however close in intensity.
            if (dx > xTolerance)
                continue;

            // Both distances are scaled to roughly unit size before combining, since position and
            // intensity use different units.
            double ndx = dx / xTolerance;
            double dy = Math.Abs(point.Intensity - y) / yRange;
            double d2 = (ndx * ndx) + (dy * dy);
            // Strict less-than keeps the earliest point on a tie.
            if (d2 < best) { best = d2; chosen = point; }
        }

        if (chosen == null)
            return false;

        RemoveOne(chosen);
        return true;
    }

    public bool Delete(IReadOnlyList<BackgroundPointItemViewModel> toDelete)
    {
        if (toDelete.Count == 0)
            return false;

        // Each removal fires the points callback and drops the fit; items not in the set are still
        // removed from the display list.
        foreach (BackgroundPointItemViewModel item in toDelete)
            RemoveOne(item);
        return true;
    }

    /// <summary>
    /// Replaces the whole set with the given anchors, or clears it when either is
    /// <c>null</c>.
    /// </summary>
    public void Restore(double[]? xs, double[]? ys)
    {
        // The fit is dropped even when the same anchors are restored.
        InvalidateFit();
        points.Clear();
        items.Clear();
        displayList.Clear();

        if (xs == null || ys == null)
        {
            hasPointsChanged(false);
            return;
        }

        // Extra entries in the longer array are ignored.
        int n = Math.Min(xs.Length, ys.Length);
        for (int i = 0; i < n; i++)
        {
            var item = new BackgroundPointItemViewModel(xs[i], ys[i]);
            points.Add(new ObservablePoint(xs[i], ys[i]));
            items.Add(item);
            displayList.Add(item);
        }

        hasPointsChanged(items.Count > 0);
    }

    public void InvalidateFit()
    {
        FitX = null;
        FitY = null;
    }

    public void SetFit(double[] x, double[] y)
    {
        FitX = x;
        FitY = y;
    }

    /// <summary>
    /// Fitting and the curve range assume anchors in ascending position order, whatever order they
    /// were added in.
    /// </summary>
    public (double[] X, double[] Y) OrderedByPosition()
    {
        List<BackgroundPointItemViewModel> ordered = items.OrderBy(p => p.Position).ToList();
        return (ordered.Select(p => p.Position).ToArray(), ordered.Select(p => p.Intensity).ToArray());
    }

    /// <summary>
    /// Fits the custom background function through the current points, and on success
    /// stores the curve evaluated over <paramref name="curveX"/> so it can be reused
    /// without fitting again.
    ///
    /// <paramref name="curveX"/> is read after the fit returns, so it reflects
    /// whatever the axis is showing by then.
    /// </summary>
    public async Task<ChebyshevFitResult> FitAsync(
        string folder, CustomBackgroundFunction func, string? inscription,
        Func<double[]> curveX, IProgress<string>? progress = null,
        CancellationToken cancellationToken = default)
    {
        bool freeForm = func == CustomBackgroundFunction.FreeForm;
        (double[] px, double[] py) = OrderedByPosition();

        ChebyshevFitResult fit = freeForm
            ? await backgroundService.FitCustomInscriptionAsync(
                folder, px, py, inscription!, "custom background", progress, cancellationToken)
            : await backgroundService.FitCustomFunctionAsync(
                folder, px, py, func, "custom background", progress, cancellationToken);

        // Read after the await, so it takes the axis range current when the fit finishes.
        double[] cx = curveX();
        // At least two anchors are needed because the first and last positions give the range
        // passed to the evaluator; any failed condition clears the stored curve.
        if (fit.Success && !string.IsNullOrWhiteSpace(fit.Function)
                        && cx != null && cx.Length > 0 && px.Length >= 2
                        && CustomBackgroundMath.TryEvaluateFit(freeForm, func, fit.Function,
                            px[0], px[^1], cx, out double[] cy))
        {
            SetFit(cx, cy);
        }
        else
        {
            InvalidateFit();
        }

        return fit;
    }

    /// <summary>
    /// Detects anchor points automatically: runs the configured background-extraction
    /// method, reads the resulting baseline at evenly spaced abscissae, and makes those
    /// the anchors, replacing the current set.
    /// </summary>
    public async Task DetectAsync(
        double[] x, double[] inputY, string label, BackgroundRequest request, int count,
        IProgress<string>? progress = null, CancellationToken cancellationToken = default)
    {
        var result = await backgroundService.ExtractAsync(
            x, inputY, label, request, progress, cancellationToken);

        (double[] px, double[] py) = CustomBackgroundMath.SampleBaselinePoints(x, result.Background, count);
        // Restore replaces every existing anchor and drops any fit.
        Restore(px, py);
    }

    private void RemoveOne(BackgroundPointItemViewModel item)
    {
        // The list index also addresses the chart point, since both collections were filled in the
        // same order.
        int i = items.IndexOf(item);
        if (i >= 0)
        {
            points.RemoveAt(i);
            items.RemoveAt(i);
        }

        displayList.Remove(item);
        hasPointsChanged(items.Count > 0);
        InvalidateFit();
    }
}
