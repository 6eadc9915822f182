namespace Viewer3D.Crystal;

/// <summary>What kind of item a selection struck.</summary>
public enum CrystalItemKind
{
    /// <summary>
    /// One kind for each item a selection can strike.
    /// </summary>
    Atom,
    Bond,
    Polyhedron,
    Annotation,
}
