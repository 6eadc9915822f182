/*
 * Tests the value-with-esd number type. Text such as 1.2346(6) carries the uncertainty in the
 * bracketed last digits, and the number is formatted back with the rule of 19. The tests also
 * cover exponents, malformed text, numbers with no usable esd or value, and sort order.
 */
using BaseLibrary.Numbers;

namespace Brivirel.Tests.BaseLibrary;

public class NumberESDTests
{
    [Theory]
    [InlineData("1.2346(6)", 1.2346, 0.0006)]
    [InlineData("1.23457(15)", 1.23457, 0.00015)]
    [InlineData("1235(12)", 1235, 12)]
    [InlineData("-0.52(3)", -0.52, 0.03)]
    public void ParseAndFormatRoundTrip(string text, double value, double esd)
    {
        NumberESD number = NumberESD.Parse(text);
        // A tolerance of twelve decimals allows only binary rounding, so the esd digits must land
        // exactly on the last digit of the value.
        Assert.Equal(value, number.Value, 12);
        Assert.Equal(esd, number.ESD, 12);
        // Formatting the parsed value and esd must give back the original text, so parsing and
        // formatting agree on the number of digits.
        Assert.Equal(text, new NumberESD(number.Value, number.ESD).NumberText);
    }

    /// <summary>
    /// Third case traced: the esd 123 has leading digits 12, which is not above 19, so two digits
    /// are kept and the esd becomes 120. The value is then rounded to that same tens place, so
    /// 1234.5 becomes 1230.
    /// </summary>
    [Theory]
    [InlineData(1.234567, 0.00064, "1.2346(6)")]   // leading esd digits above 19: one digit
    [InlineData(1.234567, 0.00015, "1.23457(15)")] // 19 or less: two digits
    [InlineData(1234.5, 123, "1230(120)")]         // esd above the unit digit
    public void FormatRoundsByTheRuleOf19(double value, double esd, string expected)
        => Assert.Equal(expected, new NumberESD(value, esd).NumberText);

    [Fact]
    public void ExponentAppliesToTheEsd()
    {
        // The exponent scales the bracketed esd as well as the mantissa: 1.2e-3(4) has esd 0.0004,
        // not 0.4.
        NumberESD number = NumberESD.Parse("1.2e-3(4)");
        Assert.Equal(0.0012, number.Value, 12);
        Assert.Equal(0.0004, number.ESD, 12);
    }

    /// <summary>
    /// Rejected forms: text that is not a number, an unclosed bracket, a bracket holding a
    /// non-digit, and empty brackets.
    /// </summary>
    [Theory]
    [InlineData("abc")]
    [InlineData("1.2(")]
    [InlineData("1.2(x)")]
    [InlineData("1.2()")]
    public void ParseRejectsMalformedText(string text)
        => Assert.Throws<FormatException>(() => NumberESD.Parse(text));

    [Fact]
    public void TextWithoutUsableEsdOrValue()
    {
        // A default NumberESD has neither a value nor text.
        Assert.Null(new NumberESD().NumberText);
        Assert.False(new NumberESD().HasValue);
        // When the esd is NaN or zero, only the given format string is applied. When the value is
        // NaN, the given fallback text is shown instead.
        Assert.Equal("0.1235", new NumberESD(0.123456, double.NaN, "F4", null).NumberText);
        Assert.Equal("0.1235", new NumberESD(0.123456, 0, "F4", null).NumberText);
        Assert.Equal("n/a", new NumberESD(double.NaN, 0.1, null, "n/a").NumberText);
        // Text without brackets parses to an esd of NaN, not zero.
        Assert.True(double.IsNaN(NumberESD.Parse("2.5").ESD));
        Assert.Equal(0.5, new NumberESD(1, 0.1).WithCorrectedEsd(0.5).ESDCorrected);
        // Table columns sort by value; a number without one comes first.
        Assert.Equal([new NumberESD(), new NumberESD(1, 0.1), new NumberESD(2, 0)],
            new[] { new NumberESD(2, 0), new NumberESD(), new NumberESD(1, 0.1) }.Order().ToArray());
    }
}
