/*
 * Checks the binary round trip of COD atoms and peaks. Atoms use fixed-size records of
 * BytesPerAtom each, and coordinates come back wrapped into the unit cell. Peaks keep only the
 * usable lines, sorted by d, with a log-scale intensity.
 */
using Brivirel.Models.COD;

namespace Brivirel.Tests.Models;

public class CodPackingTests
{
    [Fact]
    public void AtomsComeBackFromTheirBlobWrappedIntoTheCell()
    {
        CodAtom[] atoms = [new(14, 0.25f, 0.5f, 0.125f, 1f), new(8, -0.25f, 1.25f, 0.999999f, 0.5f), new(1, float.NaN, 0f, 0f, 2f)];
        byte[] blob = CodAtomPacking.Pack(atoms);
        Assert.Equal(atoms.Length * CodAtomPacking.BytesPerAtom, blob.Length);

        // The two extra bytes do not fill a whole record, so they are ignored and three atoms come
        // back.
        var back = CodAtomPacking.Unpack([.. blob, 7, 7]);
        Assert.Equal(3, back.Count);
        Assert.Equal(atoms[0], back[0]);
        // -0.25 wraps to 0.75, 1.25 to 0.25 and 0.999999 to 0. Occupancy 0.5 is stored as byte
        // 128, read back as 128/255.
        Assert.Equal(new CodAtom(8, 0.75f, 0.25f, 0f, 128 / 255f), back[1]);
        // A NaN coordinate becomes 0, and occupancy 2 is clamped to 1.
        Assert.Equal(new CodAtom(1, 0f, 0f, 0f, 1f), back[2]);
        Assert.Null(CodAtomPacking.Pack([]));
        Assert.Empty(CodAtomPacking.Unpack([1, 2, 3]));
    }

    [Fact]
    public void PeaksKeepTheStrongLinesSortedByDWithTheirLogIntensity()
    {
        CodPeak[] peaks = [new(3.3436f, 2f), new(1.5f, 1f), new(2.0f, 0f), new(0.9f, 0.00001f)];
        byte[] blob = CodPeakPacking.Pack(peaks)!;
        // Only two of the four peaks are stored. The zero-intensity line and the 0.00001 line are
        // dropped.
        Assert.Equal(2 * CodPeakPacking.BytesPerPeak, blob.Length);

        var back = CodPeakPacking.Unpack(blob);
        // Lines are sorted by ascending d, and 3.3436 comes back as 3.344.
        Assert.Equal([1.5f, 3.344f], back.Select(x => x.D));
        Assert.Equal(1f, back[1].Intensity, 1e-6f);
        Assert.Equal(0.5f, back[0].Intensity, 0.01f);
        // The legacy linear version reads the intensity byte directly as a fraction of 255. An
        // unknown version (7) yields no peaks.
        Assert.Equal(blob[2] / 255f, CodPeakPacking.Unpack(blob, CodPeakPacking.LegacyLinearFormatVersion)[0].Intensity);
        Assert.Empty(CodPeakPacking.Unpack(blob, 7));
        // A peak with d of zero leaves nothing to pack, so the result is null.
        Assert.Null(CodPeakPacking.Pack([new(0f, 1f)]));
    }
}
