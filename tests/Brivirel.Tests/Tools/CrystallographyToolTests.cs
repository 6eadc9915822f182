using Brivirel.Tests.ViewModels;
using Brivirel.ViewModels.Tools.Crystallography;

namespace Brivirel.Tests.Tools;

public class CrystallographyToolTests
{
    [Fact]
    public async Task ATypedCellIsReadAndDrawnAsA3DModel()
    {
        _ = new ViewModelServices();
        var tool = new CrystallographyToolViewModel(reader: new global::Pelrenia.CIF.CellInscriptionReader());

        tool.CellText = CrystalDefectsToolTests.PoloniumCell;
        for (int i = 0; i < 100 && tool.Result is null; i++)
            await Task.Delay(50);
        await tool.ReadTask;

        Assert.True(tool.Result is { Success: true });
        tool.Structure.EnsureScene();
        Assert.NotNull(tool.Structure.Scene);
        // Simple cubic with touching atoms fills pi/6 of space.
        Assert.Equal(Math.PI / 6, tool.SpherePackingFraction!.Value, 6);
    }
}
