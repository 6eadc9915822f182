namespace Pelrenia.Results;

/// <summary>The coordination polyhedron of a site: vertices, faces and distortion measures.</summary>
public class ResultsCoordinationPolyhedron
{
    public List<ResultsPolyhedronVertex> Vertices { get; set; } = [];
    public List<ResultsPolyhedronFace> Faces { get; set; } = [];
    /// <summary>Volume in Å³.</summary>
    public double Volume { get; set; } = double.NaN;
    public double QuadraticElongation { get; set; } = double.NaN;
    /// <summary>Bond angle variance in deg².</summary>
    public double BondAngleVariance { get; set; } = double.NaN;
    /// <summary>Distance of the central atom from the centroid, in Å.</summary>
    public double CentralShift { get; set; } = double.NaN;
}

/// <summary>A vertex of a coordination polyhedron: fractional position and distance to the centre.</summary>
public class ResultsPolyhedronVertex
{
    public double[] Fractional { get; set; }
    public double Distance { get; set; } = double.NaN;
}

/// <summary>A face of a coordination polyhedron, as indices into its vertices.</summary>
public class ResultsPolyhedronFace
{
    public int[] Vertices { get; set; } = [];
}
