using BaseLibrary.Numbers;

namespace Pelrenia.Results;

/// <summary>One atom (or one element of a shared site) of a refined cell.</summary>
public class ResultsAtom
{
    public string Label { get; set; }
    /// <summary>The atom type, e.g. "O2-".</summary>
    public string Type { get; set; }
    /// <summary>The label, or the type where the atom has none.</summary>
    public string DisplayLabel => string.IsNullOrWhiteSpace(Label) ? Type : Label;
    /// <summary>True when the atom is one element of a site shared by several.</summary>
    public bool IsSiteElement { get; set; }
    /// <summary>Index of the site in the cell; elements of one site share it.</summary>
    public int SiteIndex { get; set; } = -1;
    public int Multiplicity { get; set; }
    /// <summary>Wyckoff letter, or '\0' when unknown.</summary>
    public char Wyckoff { get; set; }
    /// <summary>Site symmetry.</summary>
    public string Symmetry { get; set; }

    public NumberESD X { get; set; }
    public NumberESD Y { get; set; }
    public NumberESD Z { get; set; }
    public NumberESD Occupation { get; set; }
    public NumberESD Uiso { get; set; }
    /// <summary>U11, U22, U33, U12, U13, U23, or null when isotropic.</summary>
    public double[] Uanis { get; set; }
    /// <summary>Anomalous scattering f' and f''.</summary>
    public NumberESD Fn1 { get; set; }
    public NumberESD Fn2 { get; set; }

    /// <summary>Every position of the orbit, fractional [position][x, y, z].</summary>
    public double[][] AllPositions { get; set; }
    /// <summary>The rotation (row-major 3x3) that carries the first position to each one.</summary>
    public double[][] PositionRotations { get; set; }

    /// <summary>True when U was split into thermal and static parts.</summary>
    public bool HasUDecomposition { get; set; }
    public NumberESD UTotal { get; set; }
    public NumberESD UStatic { get; set; }
    public NumberESD UStaticCorrelated { get; set; }
    public double[] UanisTotal { get; set; }
    public double[] UanisStatic { get; set; }
    public double[] UanisStaticCorrelated { get; set; }
    public NumberESD DebyeTemperature { get; set; }

    /// <summary>Share of the pattern's intensity due to this site, a fraction, with its esd.</summary>
    public double PatternShare { get; set; } = double.NaN;
    public double PatternShareEsd { get; set; } = double.NaN;
    public double PatternShareEsdCorrected { get; set; } = double.NaN;
    /// <summary>Share of the cell's electrons on this site, a fraction.</summary>
    public double ElectronShare { get; set; } = double.NaN;
}
