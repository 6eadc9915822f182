using System.Globalization;

namespace Pelrenia.Workspace;

/// <summary>
/// What an entered measurement temperature came to, and why it was not accepted.
/// </summary>
public sealed record MeasurementTemperatureParse(
    double? Kelvin,
    string? Error,
    string? Warning)
{
    /// <summary>
    /// True when no error was found: either the text parsed to a physically valid temperature held in
    /// <see cref="Kelvin"/>, or the field was empty and <see cref="Kelvin"/> is null.
    /// </summary>
    public bool IsAccepted => Error is null;
}

/// <summary>
/// Parsing and validation of a temperature typed as text, kept out of the GUI so it is exercised
/// without rendering the shell.
/// </summary>
public static class MeasurementTemperatureInput
{
    /// <summary>
    /// Lower edge of the plausible range for a measurement temperature. An entered value below this
    /// is accepted with a warning rather than refused outright.
    /// </summary>
    public const double PlausibleMinK = 1;

    /// <summary>
    /// Upper edge of the plausible range for a measurement temperature. An entered value above this
    /// is accepted with a warning rather than refused outright.
    /// </summary>
    public const double PlausibleMaxK = 3000;

    /// <summary>True when the value is a temperature the workflow can carry: above absolute zero.</summary>
    public static bool IsValid(double kelvin) => double.IsFinite(kelvin) && kelvin > 0;

    /// <summary>
    /// Parses an entered temperature in kelvin, warning rather than erroring when the value is a
    /// valid temperature outside the plausible range for a measurement.
    /// </summary>
    public static MeasurementTemperatureParse Parse(string? text)
    {
        // Empty input is accepted with no temperature, which lets the user clear a value.
        if (string.IsNullOrWhiteSpace(text))
            return new MeasurementTemperatureParse(null, null, null);

        // Invariant culture means a comma decimal such as "295,5" is rejected rather than read by
        // the local culture.
        if (!double.TryParse(text.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out double value))
        {
            return new MeasurementTemperatureParse(
                null,
                $"'{text.Trim()}' is not a number. Type the temperature in kelvin, for example 295.",
                null);
        }

        // Parsing accepts "NaN", "Infinity" and negatives, so this check is what turns them into
        // errors.
        if (!IsValid(value))
        {
            return new MeasurementTemperatureParse(
                null,
                "The measurement temperature must be a finite number above 0 K.",
                null);
        }

        // Bounds are inclusive: 1 K and 3000 K pass without warning, while 0.5 K or 3500 K are
        // accepted with one.
        string? warning = value < PlausibleMinK || value > PlausibleMaxK
            ? FormattableString.Invariant($"{value:G} K is outside {PlausibleMinK:G} to {PlausibleMaxK:G} K. It was accepted: check that the value is in kelvin.")
            : null;

        return new MeasurementTemperatureParse(value, null, warning);
    }
}
