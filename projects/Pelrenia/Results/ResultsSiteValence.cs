namespace Pelrenia.Results;

/// <summary>
/// The bond valence sum of a site (or of a site shared by several atoms) and the geometry of its
/// coordination.
/// </summary>
public class ResultsSiteValence
{
    /// <summary>The labels of the site; several for a mixed site.</summary>
    public List<string> Labels { get; set; } = [];
    public bool IsMixedSite { get; set; }
    /// <summary>The ion(s) of the site, comma separated for a mixed site.</summary>
    public string Ion { get; set; }
    /// <summary>Oxidation state written in the inscription.</summary>
    public double Nox { get; set; } = double.NaN;
    public double BondValenceSum { get; set; } = double.NaN;
    /// <summary>Bond valence sum less the oxidation state, in valence units.</summary>
    public double Deviation { get; set; } = double.NaN;
    /// <summary>Neighbours that carry no oxidation state, so their bonds are left out of the sum.</summary>
    public List<string> NeighborsWithoutNox { get; set; } = [];

    public int CoordinationNumber { get; set; }
    public double EffectiveCoordinationNumber { get; set; } = double.NaN;
    public double MeanDistance { get; set; } = double.NaN;
    public double MinDistance { get; set; } = double.NaN;
    public double BaurDistortion { get; set; } = double.NaN;
    /// <summary>The distance the Shannon radii predict for this coordination.</summary>
    public double ShannonExpectedDistance { get; set; } = double.NaN;
    public string Note { get; set; }

    public ResultsCoordinationPolyhedron Polyhedron { get; set; }
    public string PolyhedronNote { get; set; }
    /// <summary>Continuous shape measures against the ideal polyhedra, closest first.</summary>
    public List<ResultsShapeMeasure> ShapeMeasures { get; set; } = [];
    public ResultsShapeMeasure ClosestShape => ShapeMeasures.Count > 0 ? ShapeMeasures[0] : null;
}
