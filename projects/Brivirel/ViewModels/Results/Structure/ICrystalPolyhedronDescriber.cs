namespace Brivirel.ViewModels.Results.Structure;

/// <summary>
/// Writes out a polyhedron (S009 §4.4; S008 §5.2) — in the order of the origin table after
/// folding, one block per near site (§5.2.3): the site, its centres, the multiplicity the
/// coordination shell carries.
/// </summary>
public interface ICrystalPolyhedronDescriber
{
    /// <summary>
    /// One block per near site, written in the order of the origin table after folding.
    /// </summary>
    string DescribePolyhedron(int polyhedronIndex);
}
