using System;
using System.Collections.Generic;

namespace Brivirel.ViewModels.Results.Reflection;

/// <summary>
/// The view resolves a pointer or keyboard position to an object by distance — toolkit-free
/// arithmetic.
/// </summary>
public static class ArgandHitTestMath
{
    /// <summary>Distance from (px, py) to the segment (x1,y1)-(x2,y2) — clamped to the ends.</summary>
    public static double SegmentDistance(double px, double py, double x1, double y1, double x2, double y2)
    {
        double dx = x2 - x1, dy = y2 - y1;
        double lengthSquared = dx * dx + dy * dy;
        // A zero-length segment has no direction; t = 0 measures to its single point and avoids
        // dividing by zero.
        double t = lengthSquared > 0
            ? Math.Clamp(((px - x1) * dx + (py - y1) * dy) / lengthSquared, 0, 1)
            : 0;
        // With t clamped to [0, 1] the foot stays on the segment, so a point past an end measures
        // to that end.
        double ex = px - (x1 + t * dx), ey = py - (y1 + t * dy);
        return Math.Sqrt(ex * ex + ey * ey);
    }

    /// <summary>
    /// The index of the nearest segment within <paramref name="tolerance"/>, or −1 — on a tie the
    /// earlier segment wins.
    /// </summary>
    public static int Nearest(IReadOnlyList<(double X1, double Y1, double X2, double Y2)> segments,
        double px, double py, double tolerance = 6)
    {
        ArgumentNullException.ThrowIfNull(segments);
        int best = -1;
        double bestDistance = tolerance;
        for (int i = 0; i < segments.Count; i++)
        {
            var (x1, y1, x2, y2) = segments[i];
            double d = SegmentDistance(px, py, x1, y1, x2, y2);
            // Strict < keeps the earlier segment on a tie; the second clause lets a first hit
            // exactly at tolerance count. E.g. tolerance 6 and d = 6 picks that segment, and a
            // later d = 6 does not replace it.
            if (d < bestDistance || (best < 0 && d <= bestDistance)) { best = i; bestDistance = d; }
        }
        return best;
    }
}
