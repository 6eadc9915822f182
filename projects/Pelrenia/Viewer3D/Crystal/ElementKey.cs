using System.Collections.Immutable;

namespace Viewer3D.Crystal;

/// <summary>
/// A lattice-image reference: an atom and the cell offset that brings the
/// periodic image of that atom into a specific model cell.
/// </summary>
/// <param name="Atom">Index into the ingested crystal's atom table.</param>
/// <param name="Offset">Cell offset of the image (integer multiples of a, b, c).</param>
public readonly record struct AtomImage(int Atom, LatticeShift Offset);

/// <summary>
/// An unordered pair of element symbols used as a bond rule key. The pair is
/// canonicalised by ordinal comparison of the normalised symbols so that
/// <c>C-H</c> and <c>H-C</c> are the same key.
/// </summary>
public readonly record struct ElementPair(string First, string Second)
{
    /// <summary>Constructs a canonically ordered pair from two symbols.</summary>
    public static ElementPair Of(string a, string b)
    {
        // Both symbols are normalised before comparing, so spelling variants of one element map to
        // the same key and order the same way.
        var x = ElementTable.Normalize(a);
        var y = ElementTable.Normalize(b);
        // Ordinal order keeps the key independent of culture; an equal pair such as C-C takes the
        // first branch unchanged.
        return string.CompareOrdinal(x, y) <= 0
            ? new ElementPair(x, y)
            : new ElementPair(y, x);
    }
}
