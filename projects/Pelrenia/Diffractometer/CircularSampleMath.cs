/*
 * Provides the disc geometry that the circular-sample illumination code uses: the chord at an
 * axial offset, the beam-averaged flat fraction, and the lit area. The averaging splits [0, min(r,
 * h/2)] at given chord breaks and the rim, and applies a shared 16-node Gauss-Legendre panel rule
 * to each piece. Strips past the rim add nothing, but the mean still divides by h/2.
 */
using System.Diagnostics.CodeAnalysis;
using Pelrenia.Math;

namespace Pelrenia.Diffractometer;

internal static class CircularSampleMath
{
    private const int NodesPerPanel = 16;
    /// <summary>
    /// Built once when the type initialises and shared read-only by every call. It assumes nodes
    /// and weights on [0,1], so weight·span integrates over one panel.
    /// </summary>
    private static readonly (double[] Nodes, double[] Weights) Panel = CapillaryMath.GaussLegendreOnUnitInterval(NodesPerPanel);

    public static double ChordMm(double diameterMm, double axialOffsetMm)
    {
        double r = diameterMm / 2;
        double offset = System.Math.Abs(axialOffsetMm);
        if (offset >= r)
            return 0;
        // For example, d = 10 and offset 3 give 2·√(25−9) = 8 mm. The result is 0 at or beyond the
        // rim.
        return 2 * System.Math.Sqrt(r * r - offset * offset);
    }

    /// <summary>
    /// Returns the chord at the beam's outer axial edge, h/2. It is 0 once the beam is as wide as
    /// the disc.
    /// </summary>
    public static double ShortestIlluminatedChordMm(double diameterMm, double beamAxialWidthMm)
        => ChordMm(diameterMm, beamAxialWidthMm / 2);

    /// <summary>
    /// The mean of a single-chord fraction over the beam's axial width h: the strip at axial offset y
    /// sees the chord 2·√(r²−y²) and, past the rim, nothing. The integral over [0, h/2] is split where
    /// a listed chord length is reached and at the rim, and each panel takes the Gauss-Legendre rule.
    /// </summary>
    public static double AverageOverIlluminatedWidth(double diameterMm, double beamAxialWidthMm,
                                                     double[] chordBreaksMm, Func<double, double> fractionOfChord)
    {
        double r = diameterMm / 2, halfWidth = beamAxialWidthMm / 2;
        double top = System.Math.Min(r, halfWidth);
        var edges = new List<double> { 0, top };
        foreach (double chord in chordBreaksMm)
        {
            // Inverts chord = 2·√(r²−y²). For r = 5 and chord 8, y = 3. An infinite or over-long
            // chord clamps to y = 0 and is skipped, as are breaks at or past top.
            double y = System.Math.Sqrt(System.Math.Max(0, r * r - chord * chord / 4));
            if (y > 0 && y < top)
                edges.Add(y);
        }
        edges.Sort();
        double sum = 0;
        for (int k = 1; k < edges.Count; k++)
        {
            double start = edges[k - 1], span = edges[k] - start;
            for (int i = 0; i < NodesPerPanel; i++)
                sum += Panel.Weights[i] * span * fractionOfChord(ChordMm(diameterMm, start + span * Panel.Nodes[i]));
        }
        // Division by the full half-width, not top, means a beam wider than the disc averages in
        // zero for the unlit rim strips.
        return sum / halfWidth;
    }

    public static double IlluminatedAreaMm2(double diameterMm, double sourceSideMm,
                                            double oppositeSideMm, double beamAxialWidthMm)
    {
        double r = diameterMm / 2;
        // Only |y| ≤ min(h,d)/2 is lit, so halfHeight never exceeds the radius.
        double halfHeight = System.Math.Min(beamAxialWidthMm, diameterMm) / 2;
        return SideArea(r, halfHeight, sourceSideMm) + SideArea(r, halfHeight, oppositeSideMm);
    }

    private static double SideArea(double radius, double h, double reachMm)
    {
        if (reachMm >= radius)
            return DiscStrip(radius, h);
        double yc = System.Math.Sqrt(radius * radius - reachMm * reachMm);
        // Inside yc the disc reaches past reachMm, so the lit width is reachMm. Beyond yc the disc
        // edge limits it, and the half-disc strip between yc and h is added.
        return h <= yc
            ? 2 * reachMm * h
            : 2 * reachMm * yc + DiscStrip(radius, h) - DiscStrip(radius, yc);
    }

    /// <summary>
    /// Returns ∫ √(R²−Y²) dY from −y to y, the half of the disc within |Y| ≤ y. The clamps keep
    /// Sqrt and Asin in range when rounding puts y slightly past R.
    /// </summary>
    private static double DiscStrip(double radius, double y)
        => y * System.Math.Sqrt(System.Math.Max(0, radius * radius - y * y))
           + radius * radius * System.Math.Asin(System.Math.Min(1, y / radius));
}
