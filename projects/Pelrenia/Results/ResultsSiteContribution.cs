using System.Globalization;

namespace Pelrenia.Results;

/// <summary>What one site adds to the structure factor of a reflection.</summary>
public class ResultsSiteContribution
{
    /// <summary>Signed share of the intensity, a fraction, with its esd.</summary>
    public double Share { get; set; } = double.NaN;
    public double ShareEsd { get; set; } = double.NaN;
    public double ShareEsdCorrected { get; set; } = double.NaN;
    /// <summary>Modulus of the site's structure factor term.</summary>
    public double FSite { get; set; } = double.NaN;
    /// <summary>Phase of the term against the total, in degrees.</summary>
    public double PhaseDelta { get; set; } = double.NaN;
    /// <summary>The term's contribution to the intensity.</summary>
    public double C { get; set; } = double.NaN;

    /// <summary>
    /// A signed share as percent text, "+12.3 ± 0.4%"; the corrected esd is added in brackets when
    /// there is one. Null when the share is not finite.
    /// </summary>
    public static string SignedPercentText(double share, double esd, double esdCorrected)
    {
        if (!double.IsFinite(share))
            return null;
        string text = (100.0 * share).ToString("+0.0;-0.0;0.0", CultureInfo.InvariantCulture);
        if (double.IsFinite(esd) && esd > 0)
            text += " ± " + (100.0 * esd).ToString("0.0", CultureInfo.InvariantCulture);
        if (double.IsFinite(esdCorrected) && esdCorrected > 0)
            text += " (" + (100.0 * esdCorrected).ToString("0.0", CultureInfo.InvariantCulture) + ")";
        return text + "%";
    }
}
