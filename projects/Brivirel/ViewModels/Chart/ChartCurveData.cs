using System.Collections.Generic;

namespace Brivirel.ViewModels.Chart;

/// <summary>One named curve delivered to the chart, in data coordinates.</summary>
/// <param name="Name">Curve name written in header comments.</param>
/// <param name="Points">The (X, Y) points of the curve.</param>
public sealed record ChartCurveData(string Name, IReadOnlyList<(double X, double Y)> Points);
