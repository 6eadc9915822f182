/*
 * Formats a measurement temperature and its origin as short English phrases for the results text:
 * Describe gives the value and ToText the source, and both fall back to "not given".
 */
using System.Globalization;
using BaseLibrary.Numbers;

namespace Pelrenia.Results;

/// <summary>The words for where a measurement temperature comes from.</summary>
public static class MeasurementTemperatureSourceText
{
    public static string ToText(MeasurementTemperatureSource source) => source switch
    {
        MeasurementTemperatureSource.Pelrenia => "declared in the model",
        MeasurementTemperatureSource.User => "entered for this work",
        _ => "not given"
    };

    /// <summary>The temperature of an experimental, "293.2(5) K", or "not given".</summary>
    public static string Describe(ResultsExperimental experimental)
    {
        if (experimental?.MeasurementTemperatureK is not double kelvin)
            return "not given";
        // The esd is shown only when it is finite and positive; otherwise the kelvin value is
        // written with six significant digits in the invariant culture.
        string number = double.IsFinite(experimental.MeasurementTemperatureEsd) && experimental.MeasurementTemperatureEsd > 0
            ? new NumberESD(kelvin, experimental.MeasurementTemperatureEsd).NumberText
            : kelvin.ToString("G6", CultureInfo.InvariantCulture);
        return number + " K";
    }
}
