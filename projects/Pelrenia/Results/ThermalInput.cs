namespace Pelrenia.Results;

/// <summary>
/// What the thermal analysis of a cell works from: its sites with their displacement tensors and
/// the cation-anion bonds of the bond valence sums, in Cartesian axes.
/// </summary>
public sealed class ThermalInput
{
    public List<ThermalInputSite> Sites { get; init; } = [];
    public List<ThermalInputBond> Bonds { get; init; } = [];
}

/// <summary>A site: labels, ion, oxidation state, mass, and U in Cartesian axes (U11 U22 U33 U12 U13 U23, Å²) with its esd.</summary>
public sealed class ThermalInputSite
{
    public List<string> Labels { get; init; } = [];
    public bool IsMixedSite { get; init; }
    public string Ion { get; init; }
    public double Nox { get; init; } = double.NaN;
    /// <summary>Mean atomic mass of the site, in u.</summary>
    public double Mass { get; init; } = double.NaN;
    /// <summary>Null when the site has no displacement parameter.</summary>
    public double[] U { get; init; }
    public double[] UEsd { get; init; }
    public bool IsAnisotropic { get; init; }
    /// <summary>True when the model declares a static part of U.</summary>
    public bool HasStaticPart { get; init; }
}

/// <summary>A bond from a central site to an image of a neighbour: the Cartesian vector between them and its esd, with bond valence parameters.</summary>
public sealed class ThermalInputBond
{
    public int Central { get; init; }
    public int Neighbor { get; init; }
    /// <summary>Central to neighbour, in Å.</summary>
    public double[] Vector { get; init; }
    public double DistanceEsd { get; init; } = double.NaN;
    public string Symmetry { get; init; }
    /// <summary>Bond valence parameters R0 (Å) and b; R0 NaN when the table has none for the pair.</summary>
    public double R0 { get; init; } = double.NaN;
    public double B { get; init; } = 0.37;
}
