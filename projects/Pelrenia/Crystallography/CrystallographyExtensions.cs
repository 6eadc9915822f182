using Pelrenia.Objects.Atoms;

namespace Pelrenia.Crystallography;

/// <summary>What the symmetry of a space group fixes on a Wyckoff position.</summary>
public static class CrystallographyExtensions
{
    /// <summary>The free components of the displacement tensor on a Wyckoff position of a group.</summary>
    public static AdpConstraints GetAdpConstraints(this WyckoffInfo wyckoffInfo, SpaceGroupInfo group)
    {
        // A point of the position with general values of its parameters has the position's site symmetry.
        double[] p = WyckoffServices.Apply(wyckoffInfo, [0.1123, 0.2341, 0.3517]);
        return SpaceGroupOperations.FromSpaceGroup(group).GetSiteSymmetry(p[0], p[1], p[2]).AdpConstraints;
    }
}
