using System.Globalization;

namespace Brivirel.ViewModels.Chart;

/// <summary>
/// Formats the touch-tooltip text (the position-and-value readout for a
/// plotted series). Backend-free and gesture-free.
/// </summary>
/// <remarks>
/// <para>
/// All values are formatted with the invariant culture, so the readout never
/// mixes a locale decimal separator with the literal <c>°</c> sign.
/// </para>
/// <para>
/// Formatting only - the owner decides what to hit-test (and may return several
/// points at once); these turn a chosen point's coordinates into a readout.
/// </para>
/// </remarks>
public static class ChartTooltipText
{
    /// <summary>Formats an angular position, e.g. <c>2θ 84.345°</c>.</summary>
    public static string Angle(double twoTheta) =>
        double.IsFinite(twoTheta)
            ? "2θ " + twoTheta.ToString("F3", CultureInfo.InvariantCulture) + "°"
            : string.Empty;

    /// <summary>Formats an intensity: integers unless |value| &lt; 100.</summary>
    public static string Intensity(double intensity)
    {
        // NaN and infinities give an empty string, which Point treats as "no readout".
        if (!double.IsFinite(intensity))
            return string.Empty;
        // Small values keep up to three decimals with trailing zeros dropped: 12.5 shows as "12.5"
        // and 0.0042 as "0.004". From 100 up the value is rounded: 1234.6 shows as "1235".
        return Math.Abs(intensity) < 100d
            ? intensity.ToString("0.###", CultureInfo.InvariantCulture)
            : intensity.ToString("F0", CultureInfo.InvariantCulture);
    }

    /// <summary>Formats a full <c>2θ, intensity</c> readout for a point.</summary>
    public static string Point(double twoTheta, double intensity)
    {
        string lhs = Angle(twoTheta);
        string rhs = Intensity(intensity);
        // The readout is all or nothing: if either part is not finite, the result is empty rather
        // than half a readout, e.g. "2θ 84.345°, 1235".
        return lhs.Length > 0 && rhs.Length > 0
            ? lhs + ", " + rhs
            : string.Empty;
    }
}
