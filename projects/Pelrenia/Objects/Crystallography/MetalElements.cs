namespace Pelrenia.Objects.Crystallography;

/// <summary>Which elements are metals: all but the nonmetals and the metalloids.</summary>
public static class MetalElements
{
    // H He B C N O F Ne Si P S Cl Ar Ge As Se Br Kr Sb Te I Xe At Rn Ts Og.
    private static readonly HashSet<int> NotMetals = [1, 2, 5, 6, 7, 8, 9, 10, 14, 15, 16, 17, 18, 32, 33, 34, 35, 36, 51, 52, 53, 54, 85, 86, 117, 118];

    /// <summary>Whether the element of atomic number <paramref name="z"/> is a metal.</summary>
    public static bool IsMetal(int z) => z >= 1 && z <= 118 && !NotMetals.Contains(z);
}
