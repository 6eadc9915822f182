namespace Viewer3D.Crystal;

/// <summary>
/// Picking 역조회값: 광선이 hit한 아이템 하나의 결정학 의미.
/// </summary>
public sealed record CrystalItemInfo(
    CrystalItemKind Kind,
    int AtomIndex,
    int BondIndex,
    LatticeShift Offset,
    bool IsCompletion)
{
    /// <summary>Polyhedron index, or -1 when the item is not a polyhedron.</summary>
    public int PolyhedronIndex { get; init; } = -1;
    /// <summary>
    /// Annotation index, or -1 when the item is not an annotation; like PolyhedronIndex it is set
    /// only through an initializer.
    /// </summary>
    public int AnnotationIndex { get; init; } = -1;
}
