using Brivirel.ViewModels.Tools.CrystalDefects;
using Pelrenia.Objects.Crystallography.Defects;

namespace Brivirel.Tests.Tools;

public class DefectSceneTests
{
    // The defects tool's drawing of a vacancy in simple cubic Po: the emptied site is marked, the
    // other 215 atoms drawn, coloured by class with the nearest neighbours apart from the host.
    [Fact]
    public void VacancyIsDrawnWithItsSiteMarkedAndNeighboursKeyed()
    {
        var cell = new DefectCrystalCell(3.35, 3.35, 3.35, 90, 90, 90) { Sites = [new("Po", DefectVector.Zero)] };
        DefectBlock block = CrystalDefectGenerator.Generate(cell, new DefectRequest(DefectKind.Vacancy) { BlockCells = 3, RelaxVacancy = true });
        var options = new DefectSceneOptions { ColorMode = DefectColorMode.Class };

        DefectStructure drawn = DefectSceneComposer.ComposeStructure(block, options, null);
        Assert.Equal(215, drawn.Structure.Atoms.Count);
        Assert.Equal(["Vacant site"], drawn.AnnotationTexts);
        Assert.Equal(["Host", "Nearest neighbours"], DefectSceneComposer.ComposeAppearance(block, options).Legend.Select(e => e.Text));
    }
}
