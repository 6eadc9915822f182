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

    // Job 39: a slip in a typed Cell (a quote left over) is a diagnostic at its line, not a fault reported to the developer.
    [Fact]
    public async Task AMistypedCellLineIsADiagnosticAtItsLine()
    {
        _ = new ViewModelServices();
        var tool = new CrystallographyToolViewModel(reader: new global::Pelrenia.CIF.CellInscriptionReader());
        var faults = new List<Exception>();
        using IDisposable watch = tool.Faults.Subscribe(faults.Add);

        tool.CellText = "Cell  9 9\" 4.0";
        for (int i = 0; i < 100 && tool.Diagnostics.Count == 0; i++)
            await Task.Delay(50);
        await tool.ReadTask;

        Assert.Empty(faults);
        Assert.Contains(tool.Diagnostics, d => d.Line == 1 && d.Message.Contains("Unexpected '\"'"));
    }
}
