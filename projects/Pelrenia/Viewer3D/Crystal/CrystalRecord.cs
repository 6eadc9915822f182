namespace Viewer3D.Crystal;

/// <summary>Coordinates in unit-cell fractions rather than angstroms.</summary>
public readonly record struct FractionalPoint(double X, double Y, double Z);

/// <summary>What building a structure's scene will cost, without building one.</summary>
public sealed record CrystalSceneEstimate(
    int Atoms, int Polyhedra, int Cost, int Ceiling, LatticeShift Fits, double FitsRadius)
{
    /// <summary>Whether the scene's cost stays within its ceiling.</summary>
    public bool Fit => Cost <= Ceiling;
}
