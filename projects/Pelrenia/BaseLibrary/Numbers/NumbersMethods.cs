using System.Globalization;
using System.Security.Cryptography;

namespace BaseLibrary.Numbers;

public static class NumbersMethods
{
    public static bool IsNaN(this double value) => double.IsNaN(value);

    public static bool IsNotNaN(this double value) => !double.IsNaN(value);

    /// <summary>The value rounded to the given decimals, halves away from zero.</summary>
    public static double RoundDecimal(this double value, int decimals) => System.Math.Round(value, decimals, MidpointRounding.AwayFromZero);

    public static double Bigger(double a, double b) => a > b ? a : b;

    public static double Clamp(double value, double min, double max) => value < min ? min : value > max ? max : value;

    /// <summary>
    /// The power of ten of the value's leading digit: 0.042 gives -2, 350 gives 2; 0 for zero or
    /// a value that is not finite.
    /// </summary>
    public static int ScaleOrderNumber(double value)
        => value == 0 || !double.IsFinite(value) ? 0 : (int)System.Math.Floor(System.Math.Log10(System.Math.Abs(value)));

    /// <summary>
    /// The value with its esd in brackets, rounded by the crystallographic rule: the esd keeps two
    /// significant digits when they are 19 or less, else one, and the value is rounded to the same
    /// decimal place: (1.234567, 0.00064) gives "1.2346(6)", (1.234567, 0.00015) gives
    /// "1.23457(15)", (1234.5, 12) gives "1235(12)". An esd that is not finite and positive gives
    /// the value alone in <paramref name="format"/>. A corrected esd that is finite and positive follows in
    /// square brackets, rounded as the esd: (1.234567, 0.00064, 0.0012) gives "1.2346(6)[12]".
    /// </summary>
    public static string DoubleResultText(double value, double esd, string format, double corrected = double.NaN)
    {
        if (!double.IsFinite(value) || !double.IsFinite(esd) || esd <= 0)
            return value.ToString(format, CultureInfo.InvariantCulture);
        int order = ScaleOrderNumber(esd);
        double leading = esd / System.Math.Pow(10, order - 1);
        int decimals = -order + (System.Math.Round(leading, MidpointRounding.AwayFromZero) <= 19 ? 1 : 0);
        string Bracket(double rounded) => double.IsFinite(corrected) && corrected > 0 ? "[" + rounded.ToString("F0", CultureInfo.InvariantCulture) + "]" : string.Empty;
        if (decimals <= 0)
        {
            double unit = System.Math.Pow(10, -decimals);
            double roundedValue = System.Math.Round(value / unit, MidpointRounding.AwayFromZero) * unit;
            double roundedEsd = System.Math.Round(esd / unit, MidpointRounding.AwayFromZero) * unit;
            return roundedValue.ToString("F0", CultureInfo.InvariantCulture) + "(" + roundedEsd.ToString("F0", CultureInfo.InvariantCulture) + ")"
                + Bracket(System.Math.Round(corrected / unit, MidpointRounding.AwayFromZero) * unit);
        }
        double scaledEsd = System.Math.Round(esd * System.Math.Pow(10, decimals), MidpointRounding.AwayFromZero);
        // Math.Round takes at most 15 decimals; past them the F format rounds the value itself.
        return (decimals <= 15 ? System.Math.Round(value, decimals, MidpointRounding.AwayFromZero) : value).ToString("F" + decimals, CultureInfo.InvariantCulture)
            + "(" + scaledEsd.ToString("F0", CultureInfo.InvariantCulture) + ")" + Bracket(System.Math.Round(corrected * System.Math.Pow(10, decimals), MidpointRounding.AwayFromZero));
    }

    /// <summary>A random code of the given length: digits only, or digits and capital letters.</summary>
    public static string GenerateCodeID(int length, bool withLetters = false)
    {
        const string digits = "0123456789";
        const string digitsLetters = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ";
        return RandomNumberGenerator.GetString(withLetters ? digitsLetters : digits, length);
    }
}
