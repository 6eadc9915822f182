using System.Globalization;

namespace BaseLibrary.Numbers;

/// <summary>
/// A measured value with its estimated standard deviation (esd), written in the crystallographic
/// form "1.2345(6)": the digits in brackets are the esd in units of the value's last digit.
/// A NumberESD made by the parameterless constructor has no value (HasValue false, all NaN).
/// Numbers order by value (table columns sort with it); one without a value comes first, as NaN.
/// </summary>
public readonly struct NumberESD : IComparable<NumberESD>
{
    public NumberESD()
    {
        Value = double.NaN;
        ESD = double.NaN;
        ESDCorrected = double.NaN;
        HasValue = false;
    }

    public NumberESD(double value, double esd) : this(value, esd, null, null) { }

    /// <param name="stringFormat">The format of the value when it has no usable esd (e.g. "F4").</param>
    /// <param name="text">The text the number was read from; shown when the value is not finite.</param>
    public NumberESD(double value, double esd, string? stringFormat, string? text)
    {
        Value = value;
        ESD = esd;
        ESDCorrected = double.NaN;
        StringFormat = stringFormat;
        Text = text;
        HasValue = true;
    }

    public double Value { get; }
    public double ESD { get; }
    /// <summary>The esd after a correction (e.g. for serial correlation); NaN when there is none.</summary>
    public double ESDCorrected { get; init; }
    public bool HasValue { get; init; }
    public string? StringFormat { get; }
    public string? Text { get; }

    /// <summary>
    /// "value(esd)" when the esd is finite and positive, "value(esd)[corrected esd]" with a corrected esd, else the value alone (in StringFormat, or
    /// "G6"); for a value that is not finite, the text it was read from. Null without a value.
    /// </summary>
    public string? NumberText
        => !HasValue ? null
         : !double.IsFinite(Value) ? Text
         : NumbersMethods.DoubleResultText(Value, ESD, StringFormat ?? "G6", ESDCorrected);

    public int CompareTo(NumberESD other) => (HasValue ? Value : double.NaN).CompareTo(other.HasValue ? other.Value : double.NaN);

    public NumberESD WithCorrectedEsd(double esdCorrected) => this with { ESDCorrected = esdCorrected };

    public override string? ToString() => NumberText;

    /// <summary>
    /// Reads "1.2345(6)", "-12(3)", "1.2e-3(4)" (esd in the mantissa's last digit) or a plain
    /// number (esd NaN), in the invariant culture.
    /// </summary>
    /// <exception cref="FormatException">The text is no number in that form.</exception>
    public static NumberESD Parse(string text)
    {
        ArgumentNullException.ThrowIfNull(text);
        string trimmed = text.Trim();
        int open = trimmed.IndexOf('(');
        if (open < 0)
            return new NumberESD(ParseNumber(trimmed, text), double.NaN, null, text);
        int close = trimmed.IndexOf(')', open);
        if (close < 0)
            throw new FormatException("Missing ')' in \"" + text + "\".");
        string esdDigits = trimmed[(open + 1)..close];
        if (esdDigits.Length == 0 || !esdDigits.All(char.IsAsciiDigit))
            throw new FormatException("The esd of \"" + text + "\" is not a whole number.");
        // An exponent may follow the brackets ("1.23(4)e-2") or stand before them ("1.23e-2(4)").
        string mantissa = trimmed[..open];
        string exponent = trimmed[(close + 1)..];
        int e = mantissa.IndexOfAny(['e', 'E']);
        if (e >= 0)
        {
            if (exponent.Length > 0)
                throw new FormatException("Two exponents in \"" + text + "\".");
            exponent = mantissa[e..];
            mantissa = mantissa[..e];
        }
        double value = ParseNumber(mantissa + exponent, text);
        int dot = mantissa.IndexOf('.');
        int decimals = dot < 0 ? 0 : mantissa.Length - dot - 1;
        double scale = exponent.Length > 0 ? ParseNumber("1" + exponent, text) : 1;
        double esd = double.Parse(esdDigits, CultureInfo.InvariantCulture) * System.Math.Pow(10, -decimals) * scale;
        return new NumberESD(value, esd, null, text);
    }

    private static double ParseNumber(string number, string text)
        => double.TryParse(number, NumberStyles.Float, CultureInfo.InvariantCulture, out double value)
            ? value
            : throw new FormatException("\"" + text + "\" is not a number.");
}
