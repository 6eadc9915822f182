using Brivirel.Tests.ViewModels;
using Brivirel.ViewModels.Tools.CrystalDefects;
using Pelrenia.CIF;
using Pelrenia.Objects.Crystallography.Defects;

namespace Brivirel.Tests.Tools;

public class CrystalDefectsToolTests
{
    // alpha-Po: simple cubic, one atom per cell.
    internal const string PoloniumCell = "Cell \"P m -3 m\" 3.35\n\tPo \"Po1\" 0 0 0 1 0.01\n";

    [Fact]
    public async Task ATypedCellIsBuiltAsAVacancyBlockWithOneSiteEmpty()
    {
        _ = new ViewModelServices();
        var tool = new CrystalDefectsToolViewModel(reader: new CellInscriptionReader());

        // A Cell typed in the editor is built after the typing pause (the default preset's block may come first).
        tool.CellText = PoloniumCell;
        for (int i = 0; i < 100 && tool.Block?.Atoms.All(a => a.Element == "Po") != true; i++)
            await Task.Delay(50);
        await tool.GenerateTask;

        Assert.Equal(DefectKind.Vacancy, tool.SelectedDefect!.Kind);
        Assert.NotNull(tool.Block);
        Assert.Equal(tool.CellsA * tool.CellsB * tool.CellsC - 1, tool.Block!.Atoms.Count);
        // The block is drawn: the scene of the 3D view holds it.
        tool.Structure.EnsureScene();
        Assert.NotNull(tool.Structure.Scene);
    }

    [Fact]
    public async Task TheToolComesBackWithTheDefectAndCellItClosedWith()
    {
        _ = new ViewModelServices();
        string folder = Directory.CreateTempSubdirectory().FullName;
        var tool = new CrystalDefectsToolViewModel(reader: new CellInscriptionReader());
        tool.SetSettingsFolder(folder);
        tool.CellText = PoloniumCell;
        tool.SelectedDefect = tool.Defects.First(d => d.Kind == DefectKind.EdgeDislocation && d.Mechanism is null);
        tool.Closing();

        var reopened = new CrystalDefectsToolViewModel(reader: new CellInscriptionReader());
        reopened.SetSettingsFolder(folder);

        Assert.Equal(DefectKind.EdgeDislocation, reopened.SelectedDefect!.Kind);
        Assert.Equal(PoloniumCell, reopened.CellText);
    }
}
