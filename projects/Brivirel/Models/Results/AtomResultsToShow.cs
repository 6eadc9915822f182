/*
 * Wraps one refined atom result for display. Most properties pass the atom's values straight
 * through; the rest turn them into text that is computed again on each read. The constructor turns
 * a severity word into a one-character flag, and Level maps that flag back through SeverityLevels,
 * so the flag is the only severity state the object keeps.
 */
using System.Globalization;
using System.Linq;
using BaseLibrary.Numbers;
using Pelrenia.Results;

namespace Brivirel.Models.Results;

public class AtomResultsToShow
{
    public AtomResultsToShow(ResultsAtom atom, string flagSeverity = null, string flagText = null)
    {
        Atom = atom;
        // Only the exact lowercase words "error" and "warning" give a flag. Null, any other casing
        // or any other word falls to the discard branch and gives an empty flag.
        Flag = flagSeverity switch
        {
            "error" => "!",
            "warning" => "?",
            _ => string.Empty
        };
        // A null text becomes empty, so bound text never sees null.
        FlagText = flagText ?? string.Empty;
    }

    public ResultsAtom Atom { get; }
    public string Label => Atom.Label;
    public int Multiplicity => Atom.Multiplicity;
    public char Wyckoff => Atom.Wyckoff;
    public string Symmetry => Atom.Symmetry;
    public string Type => Atom.Type;
    public NumberESD X => Atom.X;
    public NumberESD Y => Atom.Y;
    public NumberESD Z => Atom.Z;
    public NumberESD Occupation => Atom.Occupation;
    public NumberESD Uiso => Atom.Uiso;
    public NumberESD FPrime => Atom.Fn1;
    public NumberESD FDoublePrime => Atom.Fn2;
    public string XEsdCorrectedText => Corrected(Atom.X, "F5");
    public string YEsdCorrectedText => Corrected(Atom.Y, "F5");
    public string ZEsdCorrectedText => Corrected(Atom.Z, "F5");
    public string OccupationEsdCorrectedText => Corrected(Atom.Occupation, "F4");
    public string UisoEsdCorrectedText => Corrected(Atom.Uiso, "F5");

    public string PatternShareText => ResultsSiteContribution.SignedPercentText(Atom.PatternShare, Atom.PatternShareEsd, Atom.PatternShareEsdCorrected) ?? string.Empty;
    public string ElectronShareText => ResultsNumberText.PercentText(Atom.ElectronShare);
    public string UTotalText => UText(Atom.UTotal, Atom.UanisTotal);
    public string UStaticText => UText(Atom.UStatic, Atom.UanisStatic);
    public string UStaticCorrelatedText => UText(Atom.UStaticCorrelated, Atom.UanisStaticCorrelated);

    public string DebyeTemperatureText =>
        Atom.DebyeTemperature.HasValue
        ? Atom.DebyeTemperature.NumberText ?? string.Empty
        : string.Empty;

    /// <summary>
    /// True whenever UText for the total would take one of its non-empty branches: either an
    /// isotropic value exists or an anisotropic array is present.
    /// </summary>
    public bool HasUTotal => Atom.UTotal.HasValue || Atom.UanisTotal != null;
    public bool HasUDecomposition => Atom.HasUDecomposition;
    public string Flag { get; }
    public SeverityLevel Level => SeverityLevels.FromGlyph(Flag);
    public string FlagText { get; }

    private static string Corrected(NumberESD value, string format)
    {
        return ResultsNumberText.CorrectedEsdText(value, format);
    }

    /// <summary>
    /// The isotropic value wins when it has one. Otherwise the anisotropic components are joined by
    /// single spaces in invariant F5, so {0.01, 0.02} gives "0.01000 0.02000". With neither, the
    /// text is empty.
    /// </summary>
    private static string UText(NumberESD iso, double[] anis)
    {
        if (iso.HasValue)
        {
            return iso.NumberText ?? string.Empty;
        }

        if (anis == null)
        {
            return string.Empty;
        }

        return string.Join(" ", anis.Select(u => u.ToString("F5", CultureInfo.InvariantCulture)));
    }
}
