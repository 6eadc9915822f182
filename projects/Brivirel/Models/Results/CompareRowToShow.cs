/*
 * Holds one row comparing two values under a label with a note. The private constructor means rows
 * come only from the Number and Text factories.
 */
namespace Brivirel.Models.Results;

public class CompareRowToShow
{
    public string Label { get; }
    public string First { get; }
    public string Second { get; }
    public string Note { get; }

    private CompareRowToShow(string label, string first, string second, string note)
    {
        Label = label;
        First = first;
        Second = second;
        Note = note;
    }

    /// <summary>
    /// The note is second minus first, and only when both are finite. For example, 1.5 then 1.2
    /// passes -0.3 to SignedText. A NaN or an infinity on either side leaves the note empty.
    /// </summary>
    public static CompareRowToShow Number(string label, double first, double second, string format)
    {
        return new CompareRowToShow(
            label,
            ResultsNumberText.Finite(first, format),
            ResultsNumberText.Finite(second, format),
            double.IsFinite(first) && double.IsFinite(second)
                ? ResultsNumberText.SignedText(second - first)
                : string.Empty);
    }

    public static CompareRowToShow Text(string label, string first, string second, string note)
    {
        return new CompareRowToShow(label, first, second, note);
    }
}
