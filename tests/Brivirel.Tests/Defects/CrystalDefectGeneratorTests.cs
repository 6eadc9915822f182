/*
 * Builds defect blocks from a one-atom simple cubic cell and checks their geometry and strain. The
 * checks cover vacancy relaxation, the edge dislocation's Burgers circuit and dilatation field,
 * and an edge-glide animation whose frames slip the upper half by one Burgers vector. Generate
 * takes the cell with either a DefectRequest, returning a DefectBlock, or a
 * DefectAnimationRequest, returning a DefectAnimation.
 */
using Pelrenia.Objects.Crystallography.Defects;

namespace Brivirel.Tests.Defects;

public class CrystalDefectGeneratorTests
{
    /// <summary>
    /// The cell edge, which all distances below are compared against.
    /// </summary>
    private const double A = 3.35;

    // alpha-Po: simple cubic, one atom per cell.
    private static readonly DefectCrystalCell SimpleCubic = new(A, A, A, 90, 90, 90) { Sites = [new("Po", DefectVector.Zero)] };

    /// <summary>
    /// Distance measured in the XY plane only, so atoms along Z at the same in-plane position count
    /// as equally far from the line.
    /// </summary>
    private static double InPlane(DefectVector v) => Math.Sqrt(v.X * v.X + v.Y * v.Y);

    [Fact]
    public void VacancyLeavesOneSiteEmptyAndItsNeighboursRelaxInward()
    {
        // BlockCells 3 gives a block 6 cells wide, as the atom count below shows: 216 sites less
        // the vacancy.
        DefectBlock block = CrystalDefectGenerator.Generate(SimpleCubic, new DefectRequest(DefectKind.Vacancy) { BlockCells = 3, RelaxVacancy = true });

        Assert.Equal(6 * 6 * 6 - 1, block.Atoms.Count);
        // No atom lies at the core, so the removed site is the one at the core.
        Assert.DoesNotContain(block.Atoms, a => a.Reference.DistanceTo(block.Core) < 1e-6);
        // In simple cubic the first shell lies one edge away and holds six atoms.
        var neighbours = block.Atoms.Where(a => Math.Abs(a.Reference.DistanceTo(block.Core) - A) < 1e-6).ToList();
        Assert.Equal(6, neighbours.Count);
        // A negative dot product of the offset from the core with the displacement means the atom
        // moved towards the vacancy.
        Assert.All(neighbours, a => Assert.True((a.Reference - block.Core).Dot(a.Displacement) < 0));
        double near = neighbours.Average(a => a.Displacement.Length);
        double far = block.Atoms.Where(a => a.Reference.DistanceTo(block.Core) > 2.5 * A).Max(a => a.Displacement.Length);
        // The relaxation must decay: the first shell moves more than four times as far as any atom
        // beyond 2.5 edges.
        Assert.True(near > 4 * far, $"near {near}, far {far}");
    }

    [Fact]
    public void EdgeDislocationHasItsBurgersVectorAsClosureFailureAndStrainsMostAtItsCore()
    {
        // 20 × 20 × 3 cells of one atom each. The count below shows the dislocation adds no atoms.
        DefectBlock block = CrystalDefectGenerator.Generate(SimpleCubic,
            new DefectRequest(DefectKind.EdgeDislocation) { Cells = new(20, 20, 3), Poisson = 0.3 });

        Assert.Equal(20 * 20 * 3, block.Atoms.Count);
        Assert.Equal("a[100]", block.BurgersText);
        Assert.Equal(A, block.Burgers!.Value.Length, 6);
        BurgersCircuit circuit = block.Circuit!;
        // The circuit returns to its starting atom, yet in the reference crystal it fails to close
        // by exactly b.
        Assert.Equal(circuit.Steps[0].Atom, circuit.Steps[^1].Atom);
        Assert.True(circuit.ClosureFailure.DistanceTo(block.Burgers.Value) < 1e-6, $"closure {circuit.ClosureFailure}");

        // Compression above the glide plane, tension below, falling off away from the line.
        var byDistance = block.Atoms.Where(a => double.IsFinite(a.Dilatation) && Math.Abs(a.Reference.Z) < 1e-6
                && Math.Abs(a.Reference.X) < 8 * A && Math.Abs(a.Reference.Y) < 8 * A)
            .OrderBy(a => InPlane(a.Reference - block.Core)).ToList();
        DefectAtom above = byDistance.First(a => a.Reference.Y > block.Core.Y && Math.Abs(a.Reference.X - block.Core.X) < A);
        DefectAtom below = byDistance.First(a => a.Reference.Y < block.Core.Y && Math.Abs(a.Reference.X - block.Core.X) < A);
        Assert.True(above.Dilatation < 0 && below.Dilatation > 0, $"above {above.Dilatation}, below {below.Dilatation}");
        // The nearest atom above the core must be strained over ten times more than the ten
        // farthest atoms in the window.
        Assert.True(Math.Abs(above.Dilatation) > 10 * byDistance.TakeLast(10).Max(a => Math.Abs(a.Dilatation)));
        Assert.Contains(block.Atoms, a => a.Class == DefectAtomClass.ExtraHalfPlane);
    }

    [Fact]
    public void EdgeGlideSlipsTheTopHalfByBOverItsFrames()
    {
        // A small 8 × 8 × 2 block keeps the ten-frame animation quick.
        var request = new DefectAnimationRequest(DefectAnimationKind.EdgeGlide,
            new DefectRequest(DefectKind.EdgeDislocation) { Cells = new(8, 8, 2) }) { Frames = 10 };

        DefectAnimation animation = CrystalDefectGenerator.Generate(SimpleCubic, request);

        Assert.Equal(10, animation.Frames.Count);
        Assert.Equal(10, animation.StepTexts.Count);
        // Slip is the mean plastic X displacement of the upper half minus that of the lower half.
        double Slip(DefectBlock frame) =>
            frame.Atoms.Where(a => a.Reference.Y > 0).Average(a => a.PlasticDisplacement.X)
            - frame.Atoms.Where(a => a.Reference.Y < 0).Average(a => a.PlasticDisplacement.X);
        Assert.Equal(0, Slip(animation.Frames[0]), 6);
        // The first frame has no slip, and the last has slipped by one Burgers vector, equal to A.
        Assert.Equal(A, Slip(animation.Frames[^1]), 6);
    }
}
