using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace Brivirel.ViewModels.Chart;

/// <summary>
/// Pure TSV serialization of chart curves: header comments per curve followed
/// by tab-delimited points.
/// </summary>
public static class ChartDataText
{
    /// <summary>All curves as header comments plus tab-delimited points.</summary>
    /// <param name="curves">Curves to serialize.</param>
    /// <returns>Trailing-newline text, empty when no curve has a finite point.</returns>
    /// <exception cref="ArgumentNullException">
    /// Thrown when <paramref name="curves"/> is null.
    /// </exception>
    public static string Format(IEnumerable<ChartCurveData> curves)
    {
        ArgumentNullException.ThrowIfNull(curves);
        var sb = new StringBuilder();
        foreach (var curve in curves)
        {
            // Non-finite points are dropped before the empty check, so a curve of only NaN or
            // infinity values writes nothing, not even its header.
            var points = curve.Points
                .Where(p => double.IsFinite(p.X) && double.IsFinite(p.Y))
                .ToArray();
            if (points.Length == 0) continue;
            // A blank line separates curves, and none is written before the first curve or after
            // the last.
            if (sb.Length > 0) sb.Append('\n');
            sb.Append("# Curve: ").Append(curve.Name).Append('\n');
            // The column header is written per curve, so every block can be read on its own.
            sb.Append("# 2θ (°)\tIntensity\n");
            foreach (var (x, y) in points)
                sb.Append(x.ToString("R", CultureInfo.InvariantCulture))
                    .Append('\t')
                    .Append(y.ToString("R", CultureInfo.InvariantCulture))
                    .Append('\n');
        }
        return sb.ToString();
    }
}
