using BaseLibrary.Numbers;

namespace Pelrenia.Results;

/// <summary>One reflection of a phase: indices, position, intensities, profile and microstructure.</summary>
public class ResultsReflection
{
    public int? H { get; set; }
    public int? K { get; set; }
    public int? L { get; set; }
    /// <summary>Number of reflections merged into this one.</summary>
    public int Count { get; set; }
    public int? Multiplicity { get; set; }
    /// <summary>The equivalent reflections, each {h, k, l}.</summary>
    public List<int[]> EquivalentRelfections { get; set; }
    /// <summary>The reflections merged into this one.</summary>
    public List<ResultsReflection> SubReflections { get; set; }

    /// <summary>The wavelength, in Å, the reflection was computed for.</summary>
    public double Radiation { get; set; } = double.NaN;
    public NumberESD D { get; set; }
    public NumberESD TwoTheta { get; set; }
    public NumberESD Shift { get; set; }
    public NumberESD ShiftPeak { get; set; }
    public NumberESD Zero { get; set; }
    public NumberESD Displacement { get; set; }
    public NumberESD F { get; set; }
    public NumberESD F2 { get; set; }
    public NumberESD I { get; set; }
    public NumberESD IRelative { get; set; }
    public NumberESD Y { get; set; }
    public NumberESD MultPO { get; set; }
    public NumberESD Absorption { get; set; }
    public NumberESD Polarization { get; set; }

    /// <summary>Observed and calculated intensity summed over the reflection's range.</summary>
    public double IObs { get; set; } = double.NaN;
    public double ICalcInRange { get; set; } = double.NaN;
    public NumberESD IObsNumber { get; set; }
    public NumberESD ICalcNumber { get; set; }
    public NumberESD DeltaNumber { get; set; }

    public ResultsReflectionProfile ProfileTotal { get; set; }

    public NumberESD Size { get; set; }
    public NumberESD ApparentSize { get; set; }
    public NumberESD Strain { get; set; }
    public NumberESD StrainRMS { get; set; }
    public NumberESD StrainMax { get; set; }

    /// <summary>What each site adds to the structure factor.</summary>
    public ResultsSiteContribution[] SiteContributions { get; set; }
    /// <summary>The site that contributes most, -1 when none, and its share.</summary>
    public int TopSiteIndex { get; set; } = -1;
    public double TopSiteShare { get; set; } = double.NaN;
    /// <summary>How much the site contributions cancel each other (|Σ| / Σ||).</summary>
    public double CancellationIndex { get; set; } = double.NaN;
}
