using BaseLibrary.Numbers;

namespace Pelrenia.Results;

/// <summary>The refined cell of a phase with its space group, sites and the geometry derived from them.</summary>
public class ResultsCell : IResults
{
    public NumberESD A { get; set; }
    public NumberESD B { get; set; }
    public NumberESD C { get; set; }
    public NumberESD Alpha { get; set; }
    public NumberESD Beta { get; set; }
    public NumberESD Gamma { get; set; }
    public NumberESD Volume { get; set; }
    public NumberESD Density { get; set; }

    /// <summary>The lattice (crystal system) name of the space group.</summary>
    public string Lattice { get; set; }
    public string SGHM { get; set; }
    public string SGHall { get; set; }
    public int SGNum { get; set; }
    /// <summary>The Laue class of the space group.</summary>
    public string Laue { get; set; }
    public List<string> SymmetryOperations { get; set; }
    /// <summary>Why the symmetry operations may not be the group's own, empty when they are.</summary>
    public string SymmetryOperationsWarning { get; set; }

    public List<ResultsAtom> Atoms { get; set; } = [];
    /// <summary>Empty sites (voids) found in the structure, given as atoms.</summary>
    public List<ResultsAtom> Voids { get; set; }
    public List<ResultsBondDistance> BondDistances { get; set; } = [];
    public List<ResultsBondAngle> BondAngles { get; set; } = [];
    public List<ResultsSiteValence> SiteValences { get; set; } = [];
    /// <summary>Global instability index, in valence units (NaN when not computed).</summary>
    public double GlobalInstabilityIndex { get; set; } = double.NaN;
    public List<ResultsRigidBody> RigidBodies { get; set; }
    /// <summary>What a thermal analysis of this cell works from (null when the engine gave none).</summary>
    public ThermalInput ThermalInput { get; set; }
    public ResultsThermalAnalysis Thermal { get; set; }
    public ResultsThermalRestraint ThermalRestraint { get; set; }
}
