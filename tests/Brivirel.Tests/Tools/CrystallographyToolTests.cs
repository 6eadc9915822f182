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

    // A typed cell lists its bonds (1.2 times the covalent radii), angles and the bond valence sums of its sites;
    // a value with the esd a run writes back (as the active work's cell loads) reads as its number.
    [Fact]
    public async Task ATypedCellListsItsBondsAnglesAndBondValenceSums()
    {
        _ = new ViewModelServices();
        var tool = new CrystallographyToolViewModel(reader: new global::Pelrenia.CIF.CellInscriptionReader());

        tool.CellText = "Cell \"F m -3 m\" @5.6402{±0.0000061}\n\tNa+ 0 0 0 1 0.003\n\tCl- 0.5 0.5 0.5 1 0.003";
        for (int i = 0; i < 100 && tool.Result is null; i++)
            await Task.Delay(50);
        await tool.ReadTask;

        Assert.Contains(tool.Info!.Bonds, b => b is { Central: "Na+", Neighbor: "Cl-", Distance: "2.8201" });
        Assert.NotEmpty(tool.Info.Angles);
        // Six Cl- at 2.8201 A with R0 2.15 A: 6 exp((2.15 - 2.8201) / 0.37) = 0.981.
        Assert.Contains(tool.Info.Valences, v => v is { Site: "Na+", Coordination: "6", MeanDistance: "2.8201", BondValenceSum: "0.981" });
        // An octahedron is drawn about each of the four Na+ of the cell.
        Assert.Equal(4, tool.Structure.PolyhedronSites[0].Polyhedra.Count);
    }

    // A slip in a typed Cell (a quote left over) is a diagnostic at its line, not a fault reported to the developer.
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
