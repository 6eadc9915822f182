using System;
using System.Globalization;

namespace Brivirel.ViewModels.Tools.Diffractometer.Scene;

/// <summary>Invariant-culture formatting for the labels, callouts and tooltips
/// the scene builds, so every number on one drawing follows the same rule and
/// never varies by the user's locale.</summary>
internal static class SceneNumberFormat
{
    /// <summary>At most three decimal places, trailing zeros trimmed; non-zero
    /// magnitudes below 0.01 use three significant figures instead. NaN gives
    /// "n/a" and infinities give "infinite" or "-infinite".</summary>
    public static string Number(double value)
    {
        // Three outcomes only: a usable reading, n/a, or infinite.
        if (double.IsNaN(value))
            return "n/a";
        // The check for NaN comes first because NaN compared with zero is false, so it would
        // otherwise be labelled "-infinite".
        if (double.IsInfinity(value))
            return (value > 0 ? "" : "-") + "infinite";
        // Zero takes the fixed format and prints "0". A tiny value such as 0.000123 would round to
        // "0" under "0.###", so it gets G3 instead.
        double a = Math.Abs(value);
        return a is > 0 and < 0.01
            ? value.ToString("G3", CultureInfo.InvariantCulture)
            : value.ToString("0.###", CultureInfo.InvariantCulture);
    }

    /// <summary><see cref="Number"/> plus the unit — "150 mm", "27.44 mm";
    /// every length this model draws is in millimetres
    /// (<see cref="ScenePoint"/>), so the unit is stated once here rather than
    /// at every call site.</summary>
    public static string Mm(double value) => Number(value) + " mm";

    /// <summary>"38.532°" — <see cref="Number"/> plus the degree sign.</summary>
    public static string Deg(double value) => Number(value) + "°";
}
