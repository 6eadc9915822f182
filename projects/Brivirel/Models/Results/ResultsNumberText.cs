/*
 * Static helpers that turn result numbers and reflection or site records into display strings,
 * always formatted with the invariant culture. A value that is not finite becomes an empty string,
 * so gaps show as blank cells. Text that was already built and stored on a result object is used
 * when present, and otherwise the raw value is formatted. The comparers place missing or
 * non-finite values after finite ones in both sort directions, so blanks stay at the bottom.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using BaseLibrary.Numbers;
using Pelrenia.Results;

namespace Brivirel.Models.Results;

public static class ResultsNumberText
{
    public static string Finite(double value, string format)
    {
        return double.IsFinite(value)
            ? value.ToString(format, CultureInfo.InvariantCulture)
            : string.Empty;
    }

    public static string WithEsd(double value, double esd, string format)
    {
        // The number is combined with its ESD only when the ESD is finite and strictly positive; a
        // zero, negative or NaN ESD falls back to the plain formatted value.
        return double.IsFinite(value) && double.IsFinite(esd) && esd > 0.0
            ? NumbersMethods.DoubleResultText(value, esd, format)
            : Finite(value, format);
    }

    public static bool HasCorrectedEsd(NumberESD number)
    {
        return double.IsFinite(number.ESDCorrected) && number.ESDCorrected > 0.0;
    }

    public static string CorrectedEsdText(NumberESD number, string format)
    {
        return HasCorrectedEsd(number)
            ? Finite(number.ESDCorrected, format)
            : string.Empty;
    }

    public static double DeltaNormalized(ResultsReflection? reflection)
    {
        // The test is written as !(ICalcInRange > 0.0) so that a NaN calculated intensity is also
        // rejected, since any comparison with NaN is false. Example: IObs 120 and ICalcInRange 100
        // give (120 − 100) / 100 = 0.2.
        return reflection is null || !(reflection.ICalcInRange > 0.0) || !double.IsFinite(reflection.IObs)
            ? double.NaN
            : (reflection.IObs - reflection.ICalcInRange) / reflection.ICalcInRange;
    }

    public static string DeltaNormalizedText(ResultsReflection? reflection)
    {
        double delta = DeltaNormalized(reflection);
        // The three-section format always shows a sign on nonzero values and prints an exact zero
        // unsigned, so 0.2 becomes "+0.200" and −0.05 becomes "-0.050".
        return double.IsFinite(delta)
            ? delta.ToString("+0.000;-0.000;0.000", CultureInfo.InvariantCulture)
            : string.Empty;
    }

    public static string IObsWithEsdText(ResultsReflection reflection)
    {
        // Stored text is used only when the number has a value and its text is not null; otherwise
        // the raw intensity is formatted with five significant digits.
        return reflection.IObsNumber.HasValue && reflection.IObsNumber.NumberText != null
            ? reflection.IObsNumber.NumberText
            : Finite(reflection.IObs, "G5");
    }

    public static string ICalcWithEsdText(ResultsReflection reflection)
    {
        // The fallback formats ICalcInRange, the same value that DeltaNormalized divides by.
        return reflection.ICalcNumber.HasValue && reflection.ICalcNumber.NumberText != null
            ? reflection.ICalcNumber.NumberText
            : Finite(reflection.ICalcInRange, "G5");
    }

    public static string DeltaWithEsdText(ResultsReflection reflection)
    {
        // Without stored text, the delta is computed from the observed and calculated intensities
        // by DeltaNormalizedText.
        return reflection.DeltaNumber.HasValue && reflection.DeltaNumber.NumberText != null
            ? reflection.DeltaNumber.NumberText
            : DeltaNormalizedText(reflection);
    }

    public static int CompareDelta(ResultsReflection? first, ResultsReflection? second, bool descending)
    {
        return CompareFinite(
            first is null ? double.NaN : DeltaNormalized(first),
            second is null ? double.NaN : DeltaNormalized(second),
            descending);
    }

    public static int CompareFinite(double a, double b, bool descending)
    {
        // Non-finite values sort after finite ones whichever direction is chosen, and two
        // non-finite values compare as equal. Example: a = NaN and b = 2 give 1, so a goes after
        // b.
        return !double.IsFinite(a) ? (double.IsFinite(b) ? 1 : 0)
            : !double.IsFinite(b) ? -1
            : descending ? b.CompareTo(a)
            : a.CompareTo(b);
    }

    public static string TopSiteText(ResultsReflection? reflection, IReadOnlyList<ResultsAtom> atoms)
    {
        // The index must fall inside the atom list and the share must be finite; otherwise the
        // result is an empty string rather than an exception.
        if (reflection is null || atoms is null || reflection.TopSiteIndex < 0
            || reflection.TopSiteIndex >= atoms.Count || !double.IsFinite(reflection.TopSiteShare))
            return string.Empty;
        // The share is scaled to a whole percentage, so label "O2" with share 0.456 becomes "O2
        // 46%".
        return atoms[reflection.TopSiteIndex].DisplayLabel + " "
            + (100.0 * reflection.TopSiteShare).ToString("0;-0", CultureInfo.InvariantCulture) + "%";
    }

    public static int CompareTopSite(ResultsReflection? first, ResultsReflection? second, bool descending)
    {
        // No atom list is used here, so only a negative index counts as a missing top site.
        double a = first is null || first.TopSiteIndex < 0 ? double.NaN : first.TopSiteShare;
        double b = second is null || second.TopSiteIndex < 0 ? double.NaN : second.TopSiteShare;
        // This applies the same ordering rules as CompareFinite: missing values go last and equal
        // missing values tie.
        return !double.IsFinite(a) ? (double.IsFinite(b) ? 1 : 0)
            : !double.IsFinite(b) ? -1
            : descending ? b.CompareTo(a)
            : a.CompareTo(b);
    }

    public static string PercentText(double fraction)
    {
        // Example: 0.1234 becomes "12.3", with no percent sign.
        return double.IsFinite(fraction)
            ? (100.0 * fraction).ToString("0.0", CultureInfo.InvariantCulture)
            : string.Empty;
    }

    public static string SignedPercentText(double fraction)
    {
        // Example: −0.05 becomes "-5.0", 0.012 becomes "+1.2" and exactly zero becomes "0.0".
        return double.IsFinite(fraction)
            ? (100.0 * fraction).ToString("+0.0;-0.0;0.0", CultureInfo.InvariantCulture)
            : string.Empty;
    }

    public static string Thermal(ThermalQuantity? quantity)
    {
        // The stored text is returned only when the quantity's value is finite; missing text gives
        // an empty string.
        return quantity is null || !double.IsFinite(quantity.Value)
            ? string.Empty
            : quantity.NumberESD.NumberText ?? string.Empty;
    }

    public static string SignedText(double value)
    {
        return double.IsFinite(value)
            ? value.ToString("+0.000;-0.000;0.000", CultureInfo.InvariantCulture)
            : string.Empty;
    }
}
