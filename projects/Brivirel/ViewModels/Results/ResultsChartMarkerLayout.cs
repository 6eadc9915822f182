namespace Brivirel.ViewModels.Results;
using global::Pelrenia.Results;
using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>Which side of its tick a marker's label is drawn on.</summary>
internal enum MarkerLabelSide {
    Right,
    Left,
}

/// <summary>A marker with its label side decided.</summary>
internal sealed record PlacedMarker(double X, string Label, MarkerLabelSide Side);

/// <summary>
/// Decides on which side of its tick each marker's label is drawn. The labels are drawn in the plot
/// rather than along the axis, so they can never collide with the tick labels; the only collision they
/// can have with one another is horizontal, and that alone is resolved here. Markers are taken in
/// ascending position, and whenever two adjacent labels would overlap, the earlier one moves to the left -
/// because a label is drawn to the right of its tick by default.
/// Markers outside the data's horizontal range are ignored: the axis does not show them, so accounting
/// for them would move the labels of markers that are visible.
/// </summary>
internal static class ResultsChartMarkerLayout {

    /// <summary>Decides the label side of each marker.</summary>
    /// <param name="markers">The markers.</param>
    /// <param name="xStart">The lower bound of the data's horizontal range.</param>
    /// <param name="xEnd">The upper bound of the data's horizontal range.</param>
    /// <returns>The placed markers, in ascending position of the markers that lie within the range.</returns>
    internal static IReadOnlyList<PlacedMarker> Place(IReadOnlyList<ResultsChartMarker> markers, double xStart, double xEnd) {
        ArgumentNullException.ThrowIfNull(markers);
        // A non-finite range or one where xStart is not below xEnd gives no markers. NaN also
        // fails the negated comparison.
        if (!double.IsFinite(xStart) || !double.IsFinite(xEnd) || !(xStart < xEnd)) {
            return [];
        }
        PlacedMarker[] placed = [.. markers.Where(m => double.IsFinite(m.X) && m.X >= xStart && m.X <= xEnd)
            .OrderBy(m => m.X)
            .Select(m => new PlacedMarker(m.X, m.Label, MarkerLabelSide.Right))];
        // Labels closer than 8% of the range count as overlapping. For example, with a range of 0
        // to 50 they must be at least 4 apart.
        double margin = 0.08 * (xEnd - xStart);
        for (int i = 1; i < placed.Length; i++) {
            // A label already moved left is not moved again. In a run of close markers only every
            // second label moves, so markers at 1, 2 and 3 in that range give Left, Right, Right.
            if (placed[i].X - placed[i - 1].X >= margin || placed[i - 1].Side == MarkerLabelSide.Left) {
                continue;
            }
            // Records are immutable, so the array element is replaced with a copy.
            placed[i - 1] = placed[i - 1] with { Side = MarkerLabelSide.Left };
        }
        return placed;
    }
}
