using Pelrenia.Results;

namespace Brivirel.ViewModels.Results;

/// <summary>
/// Decides how two projected 3D images are drawn when their points-per-angstrom scales are linked.
/// Only ever compares scales of the same physical kind: linking a positional electron-density
/// volume to a magnetic one would tie together two unrelated shapes, so the pair is only computed
/// within one group and everything else keeps its own scale.
/// </summary>
internal static class ImageScaleLock
{
    /// <summary>
    /// <c>null</c> unless linking is on and both scales are real; the larger of the two otherwise.
    /// </summary>
    public static double? Shared(bool locked, double a, double b)
    {
        // The negated comparisons also reject NaN, which would otherwise pass a plain "<= 0" test.
        if (!locked || !(a > 0) || !(b > 0))
            return null;
        // Taking the larger scale means both images are drawn at the finer of the two scales.
        return Math.Max(a, b);
    }

    /// <summary>
    /// Two scales are only ever compared within one physical kind and one unit: linking a positional
    /// electron-density volume to a magnetic one would tie together two unrelated shapes, and so
    /// would linking two kinds whose units differ.
    /// </summary>
    public static string Group(Results3DData? data)
        => data is null ? string.Empty : $"{data.TypeData}|{data.Quantity.Unit}";

    /// <summary>
    /// <see cref="Shared(bool, double, double)"/>, but only when the two images share a group;
    /// otherwise each keeps its own natural scale.
    /// </summary>
    public static double? Shared(bool locked, double a, double b, string groupA, string groupB)
        => string.Equals(groupA, groupB, StringComparison.Ordinal) ? Shared(locked, a, b) : null;

    /// <summary>
    /// The largest natural scale among each group's images, keyed by group.
    /// Scales that are not finite or not positive are skipped.
    /// </summary>
    public static Dictionary<string, double> GroupMax(IEnumerable<(string Group, double Scale)> images)
    {
        var max = new Dictionary<string, double>(StringComparer.Ordinal);
        foreach ((string group, double scale) in images)
        {
            // Non-finite and non-positive scales are dropped, so a group whose scales are all
            // invalid has no entry in the result.
            if (!double.IsFinite(scale) || scale <= 0)
                continue;
            // A group's first valid scale is stored unconditionally; later ones replace it only
            // when strictly larger.
            if (!max.TryGetValue(group, out double current) || scale > current)
                max[group] = scale;
        }
        return max;
    }
}
