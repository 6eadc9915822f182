using Pelrenia.Diffractometer;

namespace Brivirel.ViewModels.Tools.Diffractometer.Charts;

/// <summary>The diffractometer's scan range limit applied where the figure
/// is drawn. A scan could otherwise hand the figure millions of positions
/// and hang the machine building the picture; the control defends itself
/// at the one place the caller cannot forget.</summary>
internal static class ChartScanRange
{
    internal const int MaxPoints = 2000;

    /// <summary>Same range if it has at most <see cref="MaxPoints"/> positions,
    /// otherwise the same start and end with the step widened so that the
    /// span is split into <see cref="MaxPoints"/> positions. The positions
    /// drawn thus cover the requested range rather than the range with its
    /// tail cut off.</summary>
    internal static ScanRange Cap(ScanRange range)
    {
        ArgumentNullException.ThrowIfNull(range);
        // A range at or under the limit is returned as the same instance. The setup overload
        // relies on this to detect that no change was made.
        if (range.PointCount <= MaxPoints) return range;
        // The divisor is MaxPoints - 1 because both ends count as positions. For example, 10° to
        // 110° gives a step of 100 / 1999 ≈ 0.05003°, which yields exactly 2000 positions from 10°
        // to 110°.
        return range with { StepDeg = (range.EndDeg - range.StartDeg) / (MaxPoints - 1) };
    }

    /// <summary>The setup with its scan range limited; the same instance
    /// when no limit applies.</summary>
    internal static DiffractometerSetup Cap(DiffractometerSetup setup)
    {
        ArgumentNullException.ThrowIfNull(setup);
        ScanRange scan = Cap(setup.Scan);
        // A reference comparison is enough here because Cap returns the same instance when no
        // limit applies.
        return ReferenceEquals(scan, setup.Scan) ? setup : setup with { Scan = scan };
    }
}
