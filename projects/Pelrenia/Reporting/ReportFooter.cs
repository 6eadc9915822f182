/*
 * Footer text puts the date first, then each version in order.
 */
namespace Pelrenia.Reporting;

public sealed record ReportFooter(string Date, IReadOnlyList<string> Versions)
{
    /// <summary>
    /// Example: Date "d" with Versions ["a","b"] gives "d · a · b"; no versions gives "d".
    /// </summary>
    public string Text => string.Join(" · ", new[] { Date }.Concat(Versions));
}
