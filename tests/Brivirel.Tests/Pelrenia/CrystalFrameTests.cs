/*
 * Checks that MicrostructureCrystalFrame places a hexagonal cell with c along z, and that plane
 * geometry is resolved through reciprocal vectors. It also covers the monoclinic basis and a cell
 * with no usable lengths.
 */
using Pelrenia.Math;
using Pelrenia.Results;
using Pelrenia.Results.Microstructure;
using BaseLibrary.Math;
using BaseLibrary.Numbers;

namespace Brivirel.Tests.Pelrenia;

public class CrystalFrameTests
{
    [Fact]
    public void HexagonalCellStandsWithCAlongZAndItsPlanesNormalToTheirReciprocalVectors()
    {
        var cell = new ResultsCell { A = new NumberESD(3, 0), B = new NumberESD(3, 0), C = new NumberESD(5, 0), Alpha = new NumberESD(90, 0), Beta = new NumberESD(90, 0), Gamma = new NumberESD(120, 0), Lattice = "Hexagonal" };
        MicrostructureCrystalFrame frame = MicrostructureCrystalFrame.Resolve(cell);
        Assert.Equal((2, true), (frame.Lattice, frame.HasCell));

        // c maps to (0, 0, 5). a + b has squared length 9 + 9 + 2 · 9 · cos 120°, which is 9, so
        // its length is 3.
        double[] c = CrystallographyMethods.PointFromLatticeToCartesian([0, 0, 1], frame.G, frame.Lattice);
        double[] ab = CrystallographyMethods.PointFromLatticeToCartesian([1, 1, 0], frame.G, frame.Lattice);
        Assert.Equal([0, 0, 5], c.Select(x => System.Math.Round(x, 9)));
        Assert.Equal(3, System.Math.Sqrt(ab.Sum(x => x * x)), 9);

        var planes = new ResultsPlaneGeometryResolver();
        Assert.Equal(1, planes.Resolve([0, 0, 1], frame.G, frame.Lattice).Normal.Z, 9);
        // (100) of a hexagonal lattice is normal to [210], not to [100].
        Assert.Equal([2, 1, 0], planes.NormalDirection([1, 0, 0], frame.G, 12));
        // The zero index has no plane, so it throws.
        Assert.Throws<ArgumentException>(() => planes.Resolve([0, 0, 0], frame.G, frame.Lattice));
        // Two collinear vectors cannot span a basis, so the result is null.
        Assert.Null(planes.BasisFromLattice(frame.G, frame.Lattice, new Point3D(1, 0, 0), new Point3D(2, 0, 0)));

        // The monoclinic setting keeps b along y whatever beta is; no cell, no frame.
        double[,] m = MicrostructureCrystalFrame.CartesianBasis([4, 5, 6, 90, 110, 90], "Monoclinic");
        // Column 1 of the basis is b, which stays (0, 5, 0) with beta at 110°.
        Assert.Equal((0, 5, 0), (System.Math.Round(m[0, 1], 9), m[1, 1], System.Math.Round(m[2, 1], 9)));
        // A zero a length gives a frame with no cell.
        Assert.False(MicrostructureCrystalFrame.Resolve(new ResultsCell { A = new NumberESD(0, 0), B = new NumberESD(1, 0), C = new NumberESD(1, 0) }).HasCell);
    }
}
