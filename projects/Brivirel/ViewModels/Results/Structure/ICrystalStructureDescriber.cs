namespace Brivirel.ViewModels.Results.Structure;

/// <summary>
/// Writes out an item picked in 3D (S007 §9, S009 §4.4). The concrete renderings are
/// assigned per detail by later slices (S011); the view always asks through this contract.
/// </summary>
public interface ICrystalStructureDescriber
{
    /// <summary>S007 §2.11 — the full value set of the atom.</summary>
    string DescribeAtom(int atomIndex);

    /// <summary>S007 Пара 4 — both ends, the vector between them, the module.</summary>
    string DescribeBond(int bondIndex);
}
