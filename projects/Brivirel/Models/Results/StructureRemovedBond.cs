/*
 * Names a bond by its central and neighbor atoms, each given by a name and an ordinal, plus the
 * integer triple A/B/C.
 */
namespace Brivirel.Models.Results;

public sealed class StructureRemovedBond
{
    public string Central { get; set; } = string.Empty;
    public int CentralOrdinal { get; set; }
    public string Neighbor { get; set; } = string.Empty;
    public int NeighborOrdinal { get; set; }
    public int A { get; set; }
    public int B { get; set; }
    public int C { get; set; }
}
