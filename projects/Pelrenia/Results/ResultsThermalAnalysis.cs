namespace Pelrenia.Results;

/// <summary>
/// The thermal analysis of a cell at one temperature: bond lengths corrected for thermal motion
/// with the rigid-bond test, rigid groups, and per-site corrected bond valence sums and apparent
/// Debye temperatures.
/// </summary>
public class ResultsThermalAnalysis
{
    public double? TemperatureK { get; set; }
    /// <summary>Where the temperature came from, in words.</summary>
    public string TemperatureSource { get; set; }
    /// <summary>True when U was split into thermal and static parts before the analysis.</summary>
    public bool HasDecomposition { get; set; }
    public List<ResultsThermalBond> Bonds { get; set; } = [];
    public List<ResultsRigidGroup> Groups { get; set; } = [];
    public List<ResultsThermalSite> Sites { get; set; } = [];
    /// <summary>Global instability index from the corrected bond lengths, and its change.</summary>
    public ThermalQuantity GiiCorrected { get; set; }
    public ThermalQuantity GiiDifferential { get; set; }
    public List<string> Notes { get; set; } = [];

    /// <summary>What the columns of the thermal analysis mean, one paragraph each.</summary>
    public static IReadOnlyList<string> Explanation { get; } =
    [
        "Thermal motion shortens the apparent bond length: the atoms sit at the mean of their displacements, not on the bond. The corrected distance adds that back for the chosen motion model (independent, riding, rigid body or within the polyhedron).",
        "The rigid-bond test of Hirshfeld compares the mean-square displacements of the two atoms along the bond; for a real chemical bond they differ by less than the tolerance.",
        "The differential columns give the change of a value between the refined structure and the one corrected for thermal motion at the measurement temperature.",
        "The apparent Debye temperature of a site follows from its U at the measurement temperature; a very low value points at static disorder or a wrong site."
    ];
}

/// <summary>A bond of the thermal analysis.</summary>
public class ResultsThermalBond
{
    public string CentralLabel { get; set; }
    public string NeighborLabel { get; set; }
    public string Symmetry { get; set; }
    public ThermalBondModel Model { get; set; }
    public ThermalQuantity Distance { get; set; }
    public ThermalQuantity Corrected { get; set; }
    public ThermalQuantity CorrectedDifferential { get; set; }
    /// <summary>The label of the riding atom and the riding-model distance, when the model is riding.</summary>
    public string RiderLabel { get; set; }
    public ThermalQuantity RidingCorrected { get; set; }
    /// <summary>Difference of the mean-square displacements along the bond (Hirshfeld), its tolerance and verdict.</summary>
    public ThermalQuantity HirshfeldDelta { get; set; }
    public double HirshfeldTolerance { get; set; } = double.NaN;
    public bool? HirshfeldPassed { get; set; }
    public string Note { get; set; }
    public string StaticHint { get; set; }
}

/// <summary>A rigid group of the thermal analysis: its members and T, L, S tensors or librations.</summary>
public class ResultsRigidGroup
{
    public string CentralLabel { get; set; }
    public ThermalBondModel Model { get; set; }
    public List<string> MemberLabels { get; set; } = [];
    public List<string> SharedAnions { get; set; } = [];
    public List<ThermalQuantity> T { get; set; } = [];
    public List<ThermalQuantity> L { get; set; } = [];
    public List<ThermalQuantity> S { get; set; } = [];
    public ThermalQuantity LibrationT { get; set; }
    public ThermalQuantity LibrationL { get; set; }
    public double PaulingStrength { get; set; } = double.NaN;
    public double FitWR { get; set; } = double.NaN;
    public int DataCount { get; set; }
    public int TlsParameterCount { get; set; }
    public List<string> Indeterminate { get; set; } = [];
    /// <summary>Anions whose U falls below the cation's (the weak rigid-body test).</summary>
    public List<string> WeakTestViolations { get; set; } = [];
    public string Note { get; set; }
}

/// <summary>A site of the thermal analysis.</summary>
public class ResultsThermalSite
{
    public List<string> Labels { get; set; } = [];
    public bool IsMixedSite { get; set; }
    public ThermalQuantity BondValenceSumCorrected { get; set; }
    public ThermalQuantity BondValenceSumDifferential { get; set; }
    public ThermalQuantity ApparentDebyeTemperature { get; set; }
}

/// <summary>The bond valence restraints of a cell that take the thermal correction, and their temperature.</summary>
public class ResultsThermalRestraint
{
    public bool HasRestraint { get; set; }
    public double TemperatureK { get; set; } = double.NaN;
    public List<ResultsThermalSite> Sites { get; set; } = [];
}

/// <summary>The temperature a thermal analysis is made at, and where it came from.</summary>
public sealed record ThermalAnalysisOptions(double TemperatureK, string TemperatureSource);
