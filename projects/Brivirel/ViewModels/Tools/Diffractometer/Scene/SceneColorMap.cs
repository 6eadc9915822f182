using System;

namespace Brivirel.ViewModels.Tools.Diffractometer.Scene;

/// <summary>The dose colour map: viridis, interpolated linearly in sRGB between
/// its stops.</summary>
public static class SceneColorMap
{
    /// <summary>viridis at five evenly spaced stops, dark purple to yellow.</summary>
    private static readonly SceneColor[] Stops =
    [
        new(68, 1, 84),
        new(59, 82, 139),
        new(33, 145, 140),
        new(94, 201, 98),
        new(253, 231, 37),
    ];

    /// <summary>Maps <paramref name="value"/> linearly onto [<paramref name="min"/>,
    /// <paramref name="max"/>] and returns the interpolated colour.
    ///
    /// <para>A degenerate range (<paramref name="max"/> &lt;= <paramref name="min"/>)
    /// or a non-finite value is not an error: it returns the map's midpoint.</para></summary>
    public static SceneColor At(double value, double min, double max)
    {
        // A reversed or equal min and max gives a range of zero or less, which the check below
        // treats as degenerate, so the division never sees a zero divisor.
        double range = max - min;
        double fraction = double.IsFinite(value) && double.IsFinite(range) && range > 0
            ? (value - min) / range
            : 0.5;
        return AtFraction(fraction);
    }

    /// <summary>Interpolates the stop table at <paramref name="fraction"/>
    /// (clamped to [0, 1]; a non-finite fraction takes the midpoint, the same
    /// fallback <see cref="At"/> gives a zero-width interval).</summary>
    public static SceneColor AtFraction(double fraction)
    {
        // The clamped fraction is scaled to stop units: with five stops, 0.6 becomes 2.4, which
        // lands between stops 2 and 3 at t = 0.4.
        double f = (double.IsFinite(fraction) ? Math.Clamp(fraction, 0.0, 1.0) : 0.5) * (Stops.Length - 1);
        // A fraction of exactly 1 scales to 4; capping the index at Stops.Length - 2 keeps i + 1
        // in range, so the result is stop 3 mixed with stop 4 at t = 1, the last stop.
        int i = Math.Min((int)f, Stops.Length - 2);
        double t = f - i;
        SceneColor a = Stops[i];
        SceneColor b = Stops[i + 1];
        return new SceneColor(Mix(a.R, b.R, t), Mix(a.G, b.G, t), Mix(a.B, b.B, t));
    }

    /// <summary>
    /// The result rounds to the nearest integer. Because t is in [0, 1], it stays between a and b,
    /// so the cast to byte cannot overflow. For example, 33 to 94 at t = 0.4 gives 57.4, which
    /// rounds to 57.
    /// </summary>
    private static byte Mix(byte a, byte b, double t) => (byte)Math.Round(a + ((b - a) * t));
}
