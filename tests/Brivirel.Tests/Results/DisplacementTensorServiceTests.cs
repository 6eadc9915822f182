/*
 * Builds a tetragonal cell with an anisotropic atom, an isotropic atom and an atom with no U. It
 * runs DisplacementTensorService on the cell and checks the per-position tensors and the split
 * into static and thermal parts.
 */
using BaseLibrary.Numbers;
using Pelrenia.Results;

namespace Brivirel.Tests.Results;

public class DisplacementTensorServiceTests
{
    /// <summary>
    /// The cell is tetragonal, 4 × 4 × 6 Å, with all angles 90°.
    /// </summary>
    private static ResultsCell Cell(params ResultsAtom[] atoms) => new()
    {
        A = new NumberESD(4, 0), B = new NumberESD(4, 0), C = new NumberESD(6, 0),
        Alpha = new NumberESD(90, 0), Beta = new NumberESD(90, 0), Gamma = new NumberESD(90, 0), Atoms = [.. atoms]
    };

    [Fact]
    public void AnisotropicUIsRotatedToEachPositionAndStaticPartsSplitTheThermalOne()
    {
        ResultsAtom anisotropic = new()
        {
            Uanis = [0.01, 0.02, 0.03, 0, 0, 0], AllPositions = [[0, 0, 0], [0.5, 0.5, 0]],
            // The second position is the 4-fold rotation about c of this tetragonal cell.
            PositionRotations = [[1, 0, 0, 0, 1, 0, 0, 0, 1], [0, -1, 0, 1, 0, 0, 0, 0, 1]]
        };
        ResultsAtom isotropic = new() { Uiso = new NumberESD(0.02, 0.001), UStatic = new NumberESD(0.005, 0) };
        ResultsAtom none = new();

        DisplacementTensors tensors = new DisplacementTensorService().Compute(Cell(anisotropic, isotropic, none));

        PositionDisplacement first = tensors.Atoms[0].Positions[0];
        // The tensor is diagonal, so its eigenvalues are its diagonal entries.
        Assert.Equal([0.01, 0.02, 0.03], first.Total.Eigenvalues.Select(v => Math.Round(v, 10)));
        // Ueq is the mean of the eigenvalues, (0.01 + 0.02 + 0.03)/3 = 0.02.
        Assert.Equal(0.02, first.Total.Ueq, 10);
        // Anisotropy is the largest eigenvalue over the smallest, 0.03/0.01 = 3.
        Assert.Equal(3.0, first.Total.Anisotropy, 10);
        // Without a UStatic there is no thermal part.
        Assert.Null(first.Thermal);
        // The 4-fold rotation swaps U11 and U22, giving 0.02, 0.01, 0.03.
        Assert.Equal([0.02, 0.01, 0.03, 0, 0, 0], tensors.Atoms[0].Positions[1].Total.Cartesian6.Select(v => Math.Round(v, 10)));

        PositionDisplacement iso = tensors.Atoms[1].Positions.Single();
        // The thermal part is the total minus the static part: 0.02 - 0.005 = 0.015.
        Assert.Equal(0.015, iso.Thermal.Ueq, 10);
        Assert.Equal(0.005, iso.Static.Ueq, 10);
        Assert.False(tensors.Atoms[2].HasU);
    }
}
