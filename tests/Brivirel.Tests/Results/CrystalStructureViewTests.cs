using BaseLibrary.Numbers;
using Brivirel.Tests.ViewModels;
using Brivirel.ViewModels.Results.Structure;
using Pelrenia.Results;

namespace Brivirel.Tests.Results;

/// <summary>The 3D structure view of a refined phase, built from its results cell.</summary>
public class CrystalStructureViewTests : IClassFixture<ViewModelServices>
{
    private static ResultsAtom Atom(string label, string type, double[][] positions) => new()
    {
        Label = label, Type = type, Occupation = new NumberESD(1, 0),
        X = new NumberESD(positions[0][0], 0), Y = new NumberESD(positions[0][1], 0), Z = new NumberESD(positions[0][2], 0),
        AllPositions = positions,
    };

    [Fact]
    public void AResultsCellIsDrawnWithItsAtomsAndItsIonsBondToTheirCounterIons()
    {
        double[][] na = [[0, 0, 0], [0, 0.5, 0.5], [0.5, 0, 0.5], [0.5, 0.5, 0]];
        double[][] cl = [[0.5, 0.5, 0.5], [0.5, 0, 0], [0, 0.5, 0], [0, 0, 0.5]];
        ResultsCell cell = new()
        {
            A = new NumberESD(5.64, 0), B = new NumberESD(5.64, 0), C = new NumberESD(5.64, 0),
            Alpha = new NumberESD(90, 0), Beta = new NumberESD(90, 0), Gamma = new NumberESD(90, 0),
            SGHM = "F m -3 m", SGNum = 225,
            Atoms = [Atom("Na", "Na+", na), Atom("Cl", "Cl-", cl)],
        };

        var view = new CrystalStructureViewModel();
        var structure = InscriptionStructureAdapter.Show(view, cell);
        // The view's control attaches, and the scene is built for it.
        view.EnsureScene();

        Assert.Equal(8, structure!.Atoms.Count);
        Assert.NotNull(view.Scene);
        // Within 3.5 Å the bond search pairs each cation with the anions (2.82 Å), never with a like ion.
        var candidates = ResultsStructureAdapter.BondCandidates(
            [new BondCandidateSite("Na", "Na+", na, [0, 1, 2, 3], new global::Viewer3D.Crystal.LatticeShift[4]),
             new BondCandidateSite("Cl", "Cl-", cl, [4, 5, 6, 7], new global::Viewer3D.Crystal.LatticeShift[4])],
            structure);
        Assert.NotEmpty(candidates);
        Assert.All(candidates, b => Assert.NotEqual(structure.Atoms[b.First].Label[..2], structure.Atoms[b.Second].Label[..2]));
    }

    // Job: the thermal motion animation. A new view plays at the 1× its speed choice shows and draws the probability level its combo shows.
    [Fact]
    public void ANewViewPlaysAndDrawsWhatItsChoicesShow()
    {
        var view = new CrystalStructureViewModel();

        Assert.Equal(CrystalStructureViewModel.PlaybackRates[view.SpeedIndex], view.PlaybackRate);
        Assert.Equal(1, view.PlaybackRate);
        Assert.Equal(CrystalStructureViewModel.ProbabilityLevels[view.ProbabilityLevelIndex], view.ProbabilityLevel);
        Assert.Equal(new global::Viewer3D.Crystal.CrystalSceneOptions().PolyhedronOpacity, view.PolyhedronOpacity);
    }
}
