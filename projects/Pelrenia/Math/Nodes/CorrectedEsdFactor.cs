using System.Globalization;

namespace Pelrenia.Math.Nodes;

/// <summary>
/// The esd factor an inscription may write after its esd (<c>{±0.003*2.1}</c>): the esd the fit
/// reports, multiplied by the factor, is the corrected esd.
/// </summary>
public static class CorrectedEsdFactor
{
    /// <summary>
    /// The corrected esd of <paramref name="esd"/> under the written <paramref name="factor"/>,
    /// or null when the factor text is no number.
    /// </summary>
    public static double? FromFactor(double esd, string factor)
        => double.TryParse(factor, NumberStyles.Float, CultureInfo.InvariantCulture, out double value) ? esd * value : null;

    /// <summary>
    /// A corrected esd is usable when it is finite and positive.
    /// </summary>
    public static bool IsValid(double value) => double.IsFinite(value) && value > 0;
}
