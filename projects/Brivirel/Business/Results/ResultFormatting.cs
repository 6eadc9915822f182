/*
 * Formats result numbers as text by passing R factors, chi-squared values and value/uncertainty
 * pairs to ResultsNumberText with fixed format strings, and builds unit suffixes, headers and
 * counts directly.
 */
using System.Globalization;
using BaseLibrary.Numbers;
using Brivirel.Models.Results;

namespace Brivirel.Business.Results;

public sealed class ResultFormatting : IResultFormatting
{
    private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

    public string RFactor(double fraction) =>
        ResultsNumberText.Finite(fraction, "0.0000");

    public string Chi2Work(double chi2) =>
        ResultsNumberText.Finite(chi2, "0.00");

    public string Chi2Full(double chi2) =>
        ResultsNumberText.Finite(chi2, "0.0000");

    public string ValueEsd(double value, double esd, string format) =>
        ResultsNumberText.WithEsd(value, esd, format);

    public string ValueEsd(NumberESD number)
    {
        // Missing, NaN or infinite values give an empty string.
        if (!number.HasValue || !double.IsFinite(number.Value))
            return string.Empty;
        return number.NumberText ?? string.Empty;
    }

    public string WithUnit(string value, string unit)
    {
        if (string.IsNullOrEmpty(value) || string.IsNullOrWhiteSpace(unit))
            return value ?? string.Empty;
        // Degree and percent signs attach without a space, so 12.5 with % gives 12.5%, while 3.2
        // with Å gives 3.2 Å.
        return unit == "°" || unit == "%" ? value + unit : $"{value} {unit}";
    }

    public string Header(string name, string unit) =>
        string.IsNullOrWhiteSpace(unit) ? name : $"{name} ({unit})";

    /// <summary>
    /// The invariant culture keeps the comma separator whatever the locale, so 1234567 becomes
    /// 1,234,567.
    /// </summary>
    public string Count(long count) =>
        count.ToString("#,0", Inv);
}
