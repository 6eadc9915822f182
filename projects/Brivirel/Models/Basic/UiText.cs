/*
 * Builds count phrases such as "1 file" or "3 files", with invariant-culture digits.
 */
namespace Brivirel.Models.Basic;

public static class UiText
{
    public static string Count(int count, string singular, string? plural = null)
    {
        return count.ToString(System.Globalization.CultureInfo.InvariantCulture)
             + " " + Noun(count, singular, plural);
    }

    public static string Noun(int count, string singular, string? plural = null)
    {
        // Every count other than 1 takes the plural, and the default plural adds "s": Noun(0,
        // "file") gives "files".
        return count == 1 ? singular : plural ?? singular + "s";
    }
}
