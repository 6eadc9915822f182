/*
 * Holds one bond angle result: the central site and two neighbours, each neighbour with its site
 * and position indices, lattice shift and symmetry text, plus the angle and its esd values.
 */
using BaseLibrary.Numbers;

namespace Pelrenia.Results;

/// <summary>A bond angle at a central site between images of two neighbour sites.</summary>
public class ResultsBondAngle
{
    public string CentralLabel { get; set; }
    public int CentralSiteIndex { get; set; }
    public bool CentralUnlabeled { get; set; }

    public string Neighbor1Label { get; set; }
    public int Neighbor1SiteIndex { get; set; }
    /// <summary>
    /// Position indices start at -1 until they are set.
    /// </summary>
    public int Neighbor1PositionIndex { get; set; } = -1;
    public int[] Neighbor1Shift { get; set; }
    public bool Neighbor1Unlabeled { get; set; }
    public string Symmetry1 { get; set; }

    public string Neighbor2Label { get; set; }
    public int Neighbor2SiteIndex { get; set; }
    public int Neighbor2PositionIndex { get; set; } = -1;
    public int[] Neighbor2Shift { get; set; }
    public bool Neighbor2Unlabeled { get; set; }
    public string Symmetry2 { get; set; }

    /// <summary>The angle in degrees, with its esd.</summary>
    public double Angle { get; set; } = double.NaN;
    public double AngleEsd { get; set; } = double.NaN;
    public double AngleEsdCorrected { get; set; } = double.NaN;
    public string EsdSource { get; set; }

    /// <summary>
    /// A new value is built on every read, and it carries the corrected esd along with the plain
    /// one.
    /// </summary>
    public NumberESD AngleNumber => new(Angle, AngleEsd) { ESDCorrected = AngleEsdCorrected };
}
