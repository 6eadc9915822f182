namespace Pelrenia.SearchMatch;

/// <summary>
/// Reads the 8-byte per-atom blob of a COD entry: element, three fractional coordinates at 1/65536
/// (16-bit, low byte first) and occupancy 0..1 at 1/255.
/// </summary>
public static class CodAtomBlob
{
    /// <summary>The atoms of a blob; a null or truncated blob (less than one atom) gives none.</summary>
    public static IReadOnlyList<CodAtom> Unpack(byte[]? blob)
    {
        if (blob is null || blob.Length < 8)
            return [];
        var atoms = new List<CodAtom>(blob.Length / 8);
        for (int p = 0; p + 8 <= blob.Length; p += 8)
            atoms.Add(new CodAtom(blob[p],
                (ushort)(blob[p + 1] | (blob[p + 2] << 8)) / 65536f,
                (ushort)(blob[p + 3] | (blob[p + 4] << 8)) / 65536f,
                (ushort)(blob[p + 5] | (blob[p + 6] << 8)) / 65536f,
                (float)(blob[p + 7] / 255d)));
        return atoms;
    }
}
