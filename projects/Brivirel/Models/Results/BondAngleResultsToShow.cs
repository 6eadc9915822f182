/*
 * Exposes one refined bond angle for display, passing labels, symmetry codes and values through
 * and formatting the angle and its esds as invariant two-decimal text.
 */
using Pelrenia.Results;
using System.Globalization;

namespace Brivirel.Models.Results;

public class BondAngleResultsToShow(ResultsBondAngle result)
{
    public string Neighbor1 => result.Neighbor1Label;
    public string Central => result.CentralLabel;
    public string Neighbor2 => result.Neighbor2Label;
    /// <summary>
    /// Each HasLabel flag is the inverse of the result's matching Unlabeled flag.
    /// </summary>
    public bool CentralHasLabel => !result.CentralUnlabeled;
    public bool Neighbor1HasLabel => !result.Neighbor1Unlabeled;
    public bool Neighbor2HasLabel => !result.Neighbor2Unlabeled;
    public double Angle => result.Angle;
    public string AngleText => result.Angle.ToString("F2", CultureInfo.InvariantCulture);
    public string AngleWithEsdText => result.AngleNumber.NumberText;
    public string Symmetry1 => result.Symmetry1;
    public string Symmetry2 => result.Symmetry2;
    public string AngleEsdText => ResultsNumberText.Finite(result.AngleEsd, "F2");

    /// <summary>
    /// The corrected esd shows only when it is strictly positive. Zero, a negative value and NaN
    /// all fail the test, so each gives empty text.
    /// </summary>
    public string AngleEsdCorrectedText =>
        result.AngleEsdCorrected > 0d
            ? ResultsNumberText.Finite(result.AngleEsdCorrected, "F2")
            : string.Empty;

    public string EsdSource => result.EsdSource ?? string.Empty;
}
