namespace Viewer3D.Crystal;

/// <summary>The crystal lattice systems.</summary>
public enum CrystalLattice
{
    Triclinic,
    MonoclinicUniqueB,
    /// <summary>
    /// The three monoclinic settings differ by which axis is unique.
    /// </summary>
    MonoclinicUniqueC,
    MonoclinicUniqueA,
    Orthorhombic,
    Tetragonal,
    Rhombohedral,
    Hexagonal,
    Cubic,
}

/// <summary>How a crystal structure is drawn.</summary>
public enum CrystalStyle
{
    BallAndStick,
    SpaceFilling,
    ThermalEllipsoids,
    Polyhedra,
    PolyhedraWithEllipsoids,
}

/// <summary>How atoms are coloured.</summary>
public enum AtomColorScheme
{
    Element,
    Site,
    Occupancy,
    Group,
}

/// <summary>Which text an atom label shows: the label as written, the element, or the site.</summary>
public enum AtomLabelText
{
    Label,
    Element,
    Site,
}

/// <summary>How a crystal is cut away: by the unit cell, by a sphere, or by the finite crystal.</summary>
public enum CrystalClip
{
    Cell,
    Sphere,
    Finite,
}

/// <summary>Why a trajectory read ended.</summary>
public enum TrajectoryReadError
{
    /// <summary>
    /// A read ends on the first of these; warnings never end it.
    /// </summary>
    Malformed,
    FileTooLarge,
    Empty,
    TooManyAtoms,
}
