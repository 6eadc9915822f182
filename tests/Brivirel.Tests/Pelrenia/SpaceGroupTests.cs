/*
 * Checks space-group expansion from Hermann–Mauguin and Hall symbols, site symmetry, origin
 * shifts, parsing of xyz operations, Laue-class reflection multiplicities, molar masses and cell
 * metrics. Every test builds its groups from symbols through SpaceGroupOperations.FromSymbol or
 * SGMethods.GetSpaceGroup, and no state is shared between tests.
 */
using Pelrenia.Crystallography;
using Pelrenia.Objects.Atoms;
using Pelrenia.Objects.Crystallography;

namespace Brivirel.Tests.Pelrenia;

public class SpaceGroupTests
{
    [Theory]
    [InlineData("F m -3 m", 225, 192)]
    [InlineData("P 21/c", 14, 4)]
    [InlineData("I a -3 d", 230, 96)]
    [InlineData("R -3 m:H", 166, 36)]
    [InlineData("-P 2ybc", 14, 4)]
    public void HallExpansionGivesTheGroupsOperations(string symbol, int number, int count)
    {
        SpaceGroupOperations group = SpaceGroupOperations.FromSymbol(symbol)!;

        Assert.Equal(number, group.SpaceGroup.ITCNumber);
        Assert.Equal(count, group.Operations.Count);
        // The expansion always puts an operation with an identity rotation first.
        Assert.True(group.Operations[0].IsRotationIdentity);
    }

    [Fact]
    public void OperationsGenerateTheEquivalentPositions()
    {
        // P 21/c: x,y,z; -x,-y,-z; -x,y+1/2,-z+1/2; x,-y+1/2,z+1/2.
        var p21c = SpaceGroupOperations.FromSymbol("P 1 21/c 1")!;
        // Images are rounded to six places so the set drops duplicates. The expected values show
        // coordinates wrapped into [0,1): for example, -x,-y,-z sends (0.1,0.2,0.3) to
        // (-0.1,-0.2,-0.3), which becomes (0.9,0.8,0.7).
        var images = p21c.Operations.Select(o => o.ApplyToPoint(0.1, 0.2, 0.3)).Select(p => (Math.Round(p.X, 6), Math.Round(p.Y, 6), Math.Round(p.Z, 6))).ToHashSet();
        Assert.Equal([(0.1, 0.2, 0.3), (0.1, 0.3, 0.8), (0.9, 0.7, 0.2), (0.9, 0.8, 0.7)], images.Order());

        // In F m -3 m the origin is a 4a site (m-3m) and x,0,0 a 24e site (4mm, x free).
        var fm3m = SpaceGroupOperations.FromSymbol("Fm-3m")!;
        // The point group m-3m has 48 operations and the F lattice has four centring translations.
        // With 192 operations in all, a site of full symmetry has multiplicity 4 and no free
        // coordinate.
        SiteSymmetry origin = fm3m.GetSiteSymmetry(0, 0, 0);
        Assert.Equal((4, "m-3m", 0), (origin.Multiplicity, origin.PointGroupSymbol, origin.FreeCoordinateCount));
        SiteSymmetry axis = fm3m.GetSiteSymmetry(0.2, 0, 0);
        Assert.Equal((24, "4mm"), (axis.Multiplicity, axis.PointGroupSymbol));
        // FreeCoordinates holds coordinate indices, so 0 means x.
        Assert.Equal([0], axis.FreeCoordinates);
        // On the 4mm axis, ADP component 0 stays free and component 3 is fixed by the site
        // symmetry.
        Assert.True(axis.AdpConstraints.IsFreeComponent(0) && !axis.AdpConstraints.IsFreeComponent(3));

        // A position a little off an inversion centre is put on it.
        var (x, y, z, multiplicity) = p21c.SymmetrizeSite(0.00003, 0.5, 0.99998, 1e-3);
        // With tolerance 1e-3, 0.99998 wraps to 0 and 0.00003 snaps to 0, which lands on an
        // inversion centre. In P21/c that site has multiplicity 2, half the general 4.
        Assert.Equal((0, 0.5, 0, 2), (Math.Round(x, 9), Math.Round(y, 9), Math.Round(z, 9), multiplicity));
    }

    [Fact]
    public void OriginChoicesDifferByAShiftAndSymbolsResolve()
    {
        var origin1 = SpaceGroupOperations.FromSymbol("P 4/n m m:1")!.Operations;
        var origin2 = SpaceGroupOperations.FromSymbol("P 4/n m m:2")!.Operations;
        // Origin choices 1 and 2 of P4/nmm describe the same group, so some shift maps one
        // operation list onto the other.
        Assert.True(SpaceGroupOperations.TryFindOriginShift(origin1, origin2, out double[] shift));
        // Every origin-1 operation, once shifted, must match some origin-2 operation through its
        // Key.
        Assert.All(origin1, op => Assert.Contains(origin2, o => o.Key() == op.ShiftOrigin(shift).Key()));
        // P4/mmm is a different group, so no shift exists.
        Assert.False(SpaceGroupOperations.TryFindOriginShift(origin1, SpaceGroupOperations.FromSymbol("P 4/m m m")!.Operations, out _));

        SymmetryOperation op = null!;
        // The parser accepts surrounding quotes, spaces and the decimal 0.5. ToXyzString writes
        // the operation back without spaces and with the translation as the fraction 1/2.
        Assert.True(SymmetryOperation.TryParseXyz("'-x+1/2, y, -z+0.5'", ref op));
        Assert.Equal("-x+1/2,y,-z+1/2", op.ToXyzString());
        // An unknown symbol gives an info with ITCNumber 0 rather than an exception.
        Assert.Equal(0, SGMethods.GetSpaceGroup("no such group").ITCNumber);
        Assert.Equal(1, SGMethods.AxisChoice(SGMethods.GetSpaceGroup("P 1 1 21/b")));
        Assert.Equal(Symbols.Lattice.Rhombohedral, SGMethods.GetSpaceGroup("R -3 m:R").Lattice);
    }

    /// <summary>
    /// Rows compare the two trigonal Laue classes: (101) has 12 equivalents in P-31m but 6 in
    /// P-3m1. The last row is the unique-axis-c monoclinic setting, where (120) has 2.
    /// </summary>
    [Theory]
    [InlineData("F m -3 m", 1, 0, 0, 6)]
    [InlineData("F m -3 m", 1, 1, 1, 8)]
    [InlineData("F m -3 m", 1, 2, 3, 48)]
    [InlineData("P 63/m m c", 1, 0, 0, 6)]
    [InlineData("P -3 1 m", 1, 0, 1, 12)]
    [InlineData("P -3 m 1", 1, 0, 1, 6)]
    [InlineData("R -3 m:R", 1, 0, 0, 6)]
    [InlineData("P 1 1 2/m", 1, 2, 0, 2)]
    public void LaueClassGivesTheReflectionMultiplicity(string symbol, int h, int k, int l, int multiplicity)
    {
        SpaceGroupInfo info = SGMethods.GetSpaceGroup(symbol);
        // GetLaue takes the number by reference and returns a nullable value, so .Value requires a
        // Laue class to be found.
        Symbols.Laue laue = SGMethods.GetLaue(ref info.ITCNumber)!.Value;
        // The cell parameters are passed as null. GetListHKL is still expected to give the
        // multiplicity from the lattice type, axis choice and Laue class.
        LatticeBase lattice = LatticeBase.LatticeConstruct(info.Lattice, null!, 0, SGMethods.AxisChoice(info));

        Assert.Equal(multiplicity, lattice.GetListHKL([h, k, l], laue).Multiplicity);
    }

    [Fact]
    public void FormulaMassAndMetric()
    {
        Assert.True(ChemicalFormulaMass.TryGetMolarMass("Ca(OH)2", out double mass));
        Assert.Equal(74.092, mass, 3);
        // The middle dot joins the water of hydration into the formula's mass.
        Assert.True(ChemicalFormulaMass.TryGetMolarMass("CuSO4·5H2O", out mass));
        Assert.Equal(249.68, mass, 2);
        // An unknown element symbol makes the lookup fail rather than contribute zero.
        Assert.False(ChemicalFormulaMass.TryGetMolarMass("Xq2O", out _));

        LatticeBase cubic = LatticeBase.LatticeConstruct(Symbols.Lattice.Cubic, [4, 4, 4, 90, 90, 90], 0, 0);
        // For a cubic cell with a = 4, the volume is 4³ = 64 and the reciprocal length AS is 1/4 =
        // 0.25.
        Assert.Equal((64.0, 0.25), (Math.Round(cubic.Volume, 9), Math.Round(cubic.AS, 12)));
    }
}
