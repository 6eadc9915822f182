using System;
using System.Collections.Generic;

namespace Brivirel.ViewModels.Chart;

/// <summary>
/// Pure range helpers for the chart axes:
/// <see cref="XExtent"/> derives the full x range of the curve data and
/// <see cref="YWindow"/> derives a y view range restricted to the visible x
/// window.
/// </summary>
public static class AxisRangeMath
{
    /// <summary>Accumulates the min/max y of points whose x lies within [xmin, xmax].</summary>
    public static void AccumulateYInRange(double[] x, double[] y, double xmin, double xmax,
        ref double ymin, ref double ymax)
    {
        // Arrays of unequal length are paired only up to the shorter one; extra x or y values are
        // ignored.
        int n = Math.Min(x.Length, y.Length);
        for (int i = 0; i < n; i++)
        {
            // Both bounds are inclusive, and a NaN x fails neither test, so it is not skipped.
            if (x[i] < xmin || x[i] > xmax) continue;
            if (y[i] < ymin) ymin = y[i];
            if (y[i] > ymax) ymax = y[i];
        }
    }

    /// <summary>
    /// Derives a padded y view range from all curves, considering only points
    /// whose x lies within [<paramref name="xmin"/>, <paramref name="xmax"/>];
    /// null when no point qualifies or the qualifying points span no y range.
    /// </summary>
    public static (double Min, double Max)? YWindow(IEnumerable<(double[] X, double[] Y)> curves,
        double xmin, double xmax, double padFraction)
    {
        // Starting inverted means the first qualifying point sets both bounds; with no qualifying
        // point they stay inverted.
        double ymin = double.MaxValue;
        double ymax = double.MinValue;
        foreach (var (x, y) in curves)
            AccumulateYInRange(x, y, xmin, xmax, ref ymin, ref ymax);
        // This catches both no qualifying point and a single flat y value, since ymax equals ymin
        // then.
        if (ymax <= ymin) return null;
        // For example y from 10 to 110 with padFraction 0.05 gives pad 5 and a window of 5 to 115.
        double pad = (ymax - ymin) * padFraction;
        return (ymin - pad, ymax + pad);
    }

    /// <summary>First and last element covering a curve's x column.</summary>
    /// <returns>Null for an empty column.</returns>
    public static (double Min, double Max)? XExtent(double[] x)
    {
        // Only the endpoints are read, so the column is assumed sorted in x, ascending or
        // descending.
        if (x == null || x.Length == 0) return null;
        double first = x[0];
        double last = x[x.Length - 1];
        // A descending column is swapped so Min is never above Max.
        if (last < first) (first, last) = (last, first);
        return (first, last);
    }
}
