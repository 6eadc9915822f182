/*
 * Maps severity words and flag glyphs to SeverityLevel values and labels, and defines read-only
 * row objects that present result records as text. Each row formats its numbers through
 * ResultsNumberText, so values that are not finite show as blanks. SiteValenceResultsToShow turns
 * a finding severity into a glyph when it is created, and its Level converts that glyph back
 * through SeverityLevels.FromGlyph. As a result, an "error" finding reaches Error, "warning"
 * reaches Caution, and any other severity, including "info", reaches None.
 */
using Pelrenia.Results;

namespace Brivirel.Models.Results;

public static class SeverityLevels
{
    public static SeverityLevel FromFinding(string severity)
    {
        // The string matches are exact and case-sensitive, so "Error" or an empty string gives
        // None.
        return severity switch
        {
            "error" => SeverityLevel.Error,
            "warning" => SeverityLevel.Caution,
            "info" => SeverityLevel.Info,
            _ => SeverityLevel.None
        };
    }

    public static SeverityLevel FromGlyph(string glyph)
    {
        return glyph switch
        {
            "!" => SeverityLevel.Error,
            "?" => SeverityLevel.Caution,
            _ => SeverityLevel.None
        };
    }

    public static string Label(SeverityLevel level)
    {
        // Caution is shown with the label "Warning", matching the "warning" finding it comes from;
        // None gives an empty label.
        return level switch
        {
            SeverityLevel.Error => "Error",
            SeverityLevel.Caution => "Warning",
            SeverityLevel.Success => "Success",
            SeverityLevel.Info => "Info",
            _ => string.Empty
        };
    }
}

/// <summary>
/// A row for one site's contribution, built once when it is created from an atom and its
/// contribution record.
/// </summary>
public class SiteContributionToShow
{
    public SiteContributionToShow(ResultsAtom atom, ResultsSiteContribution contribution)
    {
        Site = atom.DisplayLabel ?? string.Empty;
        Ion = atom.Type ?? string.Empty;
        // The share is kept as a plain number in percent (0.25 gives 25.0) alongside the formatted
        // ShareText.
        SharePercent = 100.0 * contribution.Share;
        // Any null text returned here is replaced by an empty string, so the property is never
        // null.
        ShareText = ResultsSiteContribution.SignedPercentText(contribution.Share, contribution.ShareEsd, contribution.ShareEsdCorrected) ?? string.Empty;
        FSiteText = ResultsNumberText.Finite(contribution.FSite, "F2");
        PhaseDeltaText = ResultsNumberText.Finite(contribution.PhaseDelta, "F1");
        CText = ResultsNumberText.Finite(contribution.C, "G5");
    }

    public string Site { get; }
    public string Ion { get; }
    public double SharePercent { get; }
    public string ShareText { get; }
    public string FSiteText { get; }
    public string PhaseDeltaText { get; }
    public string CText { get; }
}

/// <summary>
/// Wraps a site valence result with optional thermal data and a flag; the text properties are
/// recalculated on every read from the wrapped objects.
/// </summary>
public class SiteValenceResultsToShow
{
    public SiteValenceResultsToShow(
        ResultsSiteValence site,
        string? flagSeverity = null,
        string? flagText = null,
        ResultsThermalSite? thermal = null)
    {
        Value = site;
        Thermal = thermal;
        // The labels of a mixed site are joined with "+", so ["Fe1", "Mg1"] gives "Fe1+Mg1".
        Site = string.Join("+", site.Labels);
        // Only "error" and "warning" produce a glyph; any other severity, or none, leaves the flag
        // empty.
        Flag = flagSeverity switch
        {
            "error" => "!",
            "warning" => "?",
            _ => string.Empty
        };
        FlagText = flagText ?? string.Empty;
    }

    public ResultsSiteValence Value { get; }
    public ResultsThermalSite? Thermal { get; }
    /// <summary>
    /// When Thermal is null, the null-conditional passes null to ResultsNumberText.Thermal, which
    /// returns an empty string.
    /// </summary>
    public string BondValenceSumCorrectedText => ResultsNumberText.Thermal(Thermal?.BondValenceSumCorrected);
    public string BondValenceSumDifferentialText => ResultsNumberText.Thermal(Thermal?.BondValenceSumDifferential);
    public string DebyeTemperatureText => ResultsNumberText.Thermal(Thermal?.ApparentDebyeTemperature);
    public string Site { get; }
    public string Ion => Value.Ion;
    public string NoxText => ResultsNumberText.Finite(Value.Nox, "F2");
    public string BondValenceSumText => ResultsNumberText.Finite(Value.BondValenceSum, "F3");
    /// <summary>
    /// The deviation is shown signed to three decimals, for example "+0.125" or "-0.040".
    /// </summary>
    public string DeviationText => ResultsNumberText.SignedText(Value.Deviation);
    public int CoordinationNumber => Value.CoordinationNumber;
    public string MeanDistanceText => ResultsNumberText.Finite(Value.MeanDistance, "F4");
    public string MinDistanceText => ResultsNumberText.Finite(Value.MinDistance, "F4");
    public string BaurDistortionText => ResultsNumberText.Finite(Value.BaurDistortion, "F4");
    public string ShannonDistanceText => ResultsNumberText.Finite(Value.ShannonExpectedDistance, "F3");
    public bool IsMixedSite => Value.IsMixedSite;
    public string Note => Value.Note ?? string.Empty;
    public string Flag { get; }
    public string FlagText { get; }

    public SeverityLevel Level => SeverityLevels.FromGlyph(Flag);
}

/// <summary>
/// A row for one pair of correlated parameters; the correlation coefficient is shown signed to
/// three decimals, so 0.8512 becomes "+0.851".
/// </summary>
public class CorrelationPairToShow
{
    public CorrelationPairToShow(string parameter1, int line1, string parameter2, int line2, double rho)
    {
        Parameter1 = parameter1;
        Line1 = line1;
        Parameter2 = parameter2;
        Line2 = line2;
        Rho = rho;
    }

    public string Parameter1 { get; }
    public int Line1 { get; }
    public string Parameter2 { get; }
    public int Line2 { get; }
    public double Rho { get; }
    public string RhoText => ResultsNumberText.SignedText(Rho);
}

public class CorrelationParameterToShow
{
    public CorrelationParameterToShow(string parameter, int line, double value, double esd, double esdCorrected = double.NaN)
    {
        Parameter = parameter;
        Line = line;
        Value = value;
        Esd = esd;
        EsdCorrected = esdCorrected;
    }

    public string Parameter { get; }
    public int Line { get; }
    public double Value { get; }
    public double Esd { get; }
    public double EsdCorrected { get; }
    public string ValueText => ResultsNumberText.Finite(Value, "G4");
    /// <summary>
    /// The corrected ESD is added in brackets only when it is finite and positive and the plain ESD
    /// is finite. Example: Esd 0.0012 and EsdCorrected 0.0025 give "0.0012 [0.0025]", while the
    /// default NaN gives just "0.0012".
    /// </summary>
    public string EsdText => !double.IsFinite(EsdCorrected) || EsdCorrected <= 0.0 || !double.IsFinite(Esd)
        ? ResultsNumberText.Finite(Esd, "G4")
        : ResultsNumberText.Finite(Esd, "G4") + " [" + ResultsNumberText.Finite(EsdCorrected, "G4") + "]";
}
