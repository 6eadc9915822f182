using Brivirel.ViewModels.Tools.Crystallography;
using static Pelrenia.Crystallography.Symbols;

namespace Brivirel.Tests.Tools;

public class CrystallographyQueryTests
{
    // The space-group query: a lone Cell "symbol" line (comments aside) names the group whose
    // operations and Wyckoff positions the symmetry pages describe; a typo names none.
    [Fact]
    public void QueryLineResolvesFm3mWithItsWyckoffPositions()
    {
        Assert.True(SpaceGroupQueryResolver.TryParse("// rock salt\n\nCell \"F m -3 m\"\n", out string symbol, out int line));
        Assert.Equal(("F m -3 m", 3), (symbol, line));
        int index = SpaceGroupQueryResolver.Resolve(symbol);
        Assert.Equal(225, SpaceGroups[index].ITCNumber);
        Assert.Equal("4a 8c 24e 192l", string.Join(" ", SpaceGroups[index].WyckoffInfos
            .Where(w => w.Letter is 'a' or 'c' or 'e' or 'l').Select(w => $"{w.Multiplicity}{w.Letter}")));

        Assert.False(SpaceGroupQueryResolver.TryParse("Cell \"Fm-3m\"\nAtom Na", out _));
        Assert.Equal(-1, SpaceGroupQueryResolver.Resolve("Fq-3m"));
    }

    // The setting transformation line: new axes as columns of P, then the origin shift.
    [Fact]
    public void TransformationLineGivesBasisColumnsAndOrigin()
    {
        Assert.True(TransformationTextParser.TryParse("a - b, a + b, c; 0, 0, 1/2", out double[,] p, out double[] origin));
        Assert.Equal(new double[,] { { 1, 1, 0 }, { -1, 1, 0 }, { 0, 0, 1 } }, p);
        Assert.Equal([0, 0, 0.5], origin);
        Assert.False(TransformationTextParser.TryParse("a, b; 0, 0, 0", out _, out _));
    }
}
