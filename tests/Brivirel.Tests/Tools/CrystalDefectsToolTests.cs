using BaseLibrary.Numbers;
using Brivirel.Tests.ViewModels;
using Brivirel.ViewModels.Tools.CrystalDefects;
using Pelrenia.CIF;
using Pelrenia.Objects.Crystallography.Defects;
using Pelrenia.Results;

namespace Brivirel.Tests.Tools;

public class CrystalDefectsToolTests
{
    // Stand-in for 020's CellInscriptionReader (out of the build): any Cell reads as alpha-Po, one atom in a 3.35 A cube.
    internal sealed class PoloniumReader : ICellInscriptionReader
    {
        public CellInscriptionResult Read(string cellText, CellInscriptionOptions? options = null) => new()
        {
            Cell = new ResultsCell
            {
                A = new(3.35, 0), B = new(3.35, 0), C = new(3.35, 0), Alpha = new(90, 0), Beta = new(90, 0), Gamma = new(90, 0),
                Atoms = [new ResultsAtom { Label = "Po1", Type = "Po", X = new(0, 0), Y = new(0, 0), Z = new(0, 0) }],
            },
        };
    }

    [Fact]
    public async Task ATypedCellIsBuiltAsAVacancyBlockWithOneSiteEmpty()
    {
        _ = new ViewModelServices();
        var tool = new CrystalDefectsToolViewModel(reader: new PoloniumReader());

        // A Cell typed in the editor is built after the typing pause.
        tool.CellText = "Cell 3.35 3.35 3.35 90 90 90";
        for (int i = 0; i < 100 && tool.Block is null; i++)
            await Task.Delay(50);
        await tool.GenerateTask;

        Assert.Equal(DefectKind.Vacancy, tool.SelectedDefect!.Kind);
        Assert.NotNull(tool.Block);
        Assert.Equal(tool.CellsA * tool.CellsB * tool.CellsC - 1, tool.Block!.Atoms.Count);
        // The block is drawn: the scene of the 3D view holds it.
        tool.Structure.EnsureScene();
        Assert.NotNull(tool.Structure.Scene);
    }
}
