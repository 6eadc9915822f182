/*
 * Maps a value within a range onto an index on a discrete scale, with an option to reverse the
 * order.
 */
namespace Brivirel.ViewModels.Results;

internal static class LevelScaleMath
{
    public static double Fraction(double value, double min, double max)
    {
        // Returns 0 when max is not above min, including equal, inverted or NaN bounds.
        return !(max > min)
            ? 0
            : Math.Clamp((value - min) / (max - min), 0, 1);
    }

    public static bool? IsDescending(IReadOnlyList<double> levels)
    {
        return levels.Count <= 1
            ? null
            : levels[0] > levels[^1];
    }

    public static int IndexFor(double value, double min, double max, int steps, bool descending = false)
    {
        double fraction = Fraction(value, min, max);

        if (descending)
            fraction = 1 - fraction;

        // Math.Round breaks ties toward the even number: a fraction of 0.5 with 6 steps gives 2.5,
        // which becomes 2.
        return (int)Math.Round(fraction * (steps - 1));
    }
}
