using BaseLibrary.Numbers;

namespace Pelrenia.Results;

/// <summary>A bond distance from a central site to one image of a neighbour site.</summary>
public class ResultsBondDistance
{
    public string CentralLabel { get; set; }
    public string CentralType { get; set; }
    public int CentralSiteIndex { get; set; }
    /// <summary>True when the central site has no label of its own (its type stands in for it).</summary>
    public bool CentralUnlabeled { get; set; }
    public string NeighborLabel { get; set; }
    public string NeighborType { get; set; }
    public int NeighborSiteIndex { get; set; }
    /// <summary>Which position of the neighbour's orbit; -1 when not known.</summary>
    public int NeighborPositionIndex { get; set; } = -1;
    public bool NeighborUnlabeled { get; set; }
    /// <summary>The lattice translation of the neighbour's image, {na, nb, nc}.</summary>
    public int[] LatticeShift { get; set; }
    /// <summary>The symmetry operation that gives the neighbour's image.</summary>
    public string Symmetry { get; set; }

    public double Distance { get; set; } = double.NaN;
    public double DistanceEsd { get; set; } = double.NaN;
    public double DistanceEsdCorrected { get; set; } = double.NaN;
    /// <summary>Where the esd comes from (full covariance, diagonal only...).</summary>
    public string EsdSource { get; set; }

    public NumberESD DistanceNumber => new(Distance, DistanceEsd) { ESDCorrected = DistanceEsdCorrected };
}
