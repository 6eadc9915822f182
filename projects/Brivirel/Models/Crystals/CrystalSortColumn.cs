namespace Brivirel.Models.Crystals;

/// <summary>
/// Column sorting options for crystal.
/// </summary>
public enum CrystalSortColumn 
{
    /// <summary>
    /// Declaration order sets each member's underlying value, starting at zero.
    /// </summary>
    Id,
    Database,
    Code,
    Name,
    Composition,
    Lattice,
    SpaceGroup
}
