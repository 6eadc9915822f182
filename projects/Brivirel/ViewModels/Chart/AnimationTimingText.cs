using System;

namespace Brivirel.ViewModels.Chart;

/// <summary>
/// Title text for the animation timing area: the total render time, followed
/// in parentheses by the time outside the animation when the animation time
/// lies within the total.
/// </summary>
public static class AnimationTimingText
{
    /// <summary>
    /// Formats the total render time, appending the total minus the animation
    /// time in parentheses when the animation time lies within the total.
    /// </summary>
    /// <param name="total">The total render time.</param>
    /// <param name="animation">
    /// The animation time; negative or larger than <paramref name="total"/> to
    /// show the total only.
    /// </param>
    public static string Format(TimeSpan total, TimeSpan animation)
    {
        // "N2" uses the current culture, so group and decimal marks vary by locale; 1234.5 ms
        // reads "1,234.50" in an English culture.
        string totalText = total.TotalMilliseconds.ToString("N2");
        // An animation time outside 0 to total would give a negative or larger-than-total
        // remainder, so only the total is shown.
        if (animation < TimeSpan.Zero || animation > total)
            return totalText + " ms";
        // For total 20 ms and animation 15 ms this gives "20.00(5.00) ms".
        return totalText + "(" + (total - animation).TotalMilliseconds.ToString("N2") + ") ms";
    }
}
