namespace Pelrenia.CIF;

/// <summary>Another space group the structure's atoms could sit on, with the origin they'd take there.</summary>
public sealed record SubgroupOption(int SpaceGroupIndex, string Symbol, int IndexInGroup, double[] OriginShift);

/// <summary>
/// Where in the new structure one site came from: which site of before, which of its
/// images, and how many cells of the new lattice away. Without a supercell the three
/// cell offsets are zero.
/// </summary>
public sealed record SiteOrigin(int Site, int Image, int Ta, int Tb, int Tc);
