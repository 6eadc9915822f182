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

        var back = CodAtomPacking.Unpack([.. blob, 7, 7]);
        Assert.Equal(3, back.Count);
        Assert.Equal(atoms[0], back[0]);
        Assert.Equal(new CodAtom(8, 0.75f, 0.25f, 0f, 128 / 255f), back[1]);
        Assert.Equal(new CodAtom(1, 0f, 0f, 0f, 1f), back[2]);
        Assert.Null(CodAtomPacking.Pack([]));
        Assert.Empty(CodAtomPacking.Unpack([1, 2, 3]));
    }
}
