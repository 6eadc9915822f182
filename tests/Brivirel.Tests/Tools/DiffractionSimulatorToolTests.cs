using Brivirel.Tests.ViewModels;
using Brivirel.ViewModels.Tools.Crystallography;
using Brivirel.ViewModels.Tools.DiffractionSimulator;
using LiveChartsCore.Defaults;
using Pelrenia.CIF;

namespace Brivirel.Tests.Tools;

public class DiffractionSimulatorToolTests
{
    // Built as the Tools line-up builds it, the simulator simulates a loaded halite at Cu Kα and draws the pattern on its chart.
    [Fact]
    public async Task TheToolSimulatesALoadedStructureAndDrawsThePattern()
    {
        _ = new ViewModelServices();
        var tool = new DiffractionSimulatorViewModel(engineGate: new CrystallographyEngineGate(), dialog: null, activeWork: null);
        var faults = new List<Exception>();
        using var watch = tool.Faults.Subscribe(faults.Add);
        StructureModel model = new StructureEditor().FromCellText("Cell \"F m -3 m\" 5.64\n\tNa \"Na1\" 0 0 0 1 0.01\n\tCl \"Cl1\" 0.5 0.5 0.5 1 0.01\n").Model!;

        tool.Load(model, "Halite");
        await tool.LastRun!;

        Assert.True(faults.Count == 0, string.Join("\n", faults));
        Assert.Null(tool.ErrorText);
        Assert.Contains(tool.Pattern!.Reflections, r => (System.Math.Abs(r.H), System.Math.Abs(r.K), System.Math.Abs(r.L)) == (2, 0, 0) || (System.Math.Abs(r.H), System.Math.Abs(r.K), System.Math.Abs(r.L)) == (0, 0, 2));
        var points = (IEnumerable<ObservablePoint>)tool.Chart.PatternSeries[1].Values!;
        Assert.Equal(tool.Pattern.TwoTheta.Length, points.Count());
        tool.Closing();
    }

    // The Silicon tutorial's Cell uses the root line a = @5.425: the active work's block comes with it and reads (it
    // failed, "Unknown variable 'a'"), and Use in model writes the Cell block back alone, the line kept.
    [Fact]
    public void AWorkCellComesWithTheVariablesItUsesAndGoesBackAlone()
    {
        string work = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Tutorials", "Silicon", "sample.sin"));
        var editor = new StructureEditor();

        string cell = Assert.Single(SimulatorSources.CellBlocks(work)).Text;
        StructureModel model = Assert.IsType<StructureModel>(editor.FromCellText(cell).Model);
        Assert.Equal(5.425, model.Lattice[0], 6);
        string written = SimulatorSources.ReplaceCell(work, cell, editor.ToCellText(model, "Diffraction Simulator"))!;

        int at = work.IndexOf("\t\tCell", StringComparison.Ordinal);
        Assert.StartsWith(work[..at], written);
        Assert.StartsWith("\t\tCell \"F d -3 m:2\" 5.425", written[at..]);
    }

    // With the Group tool, a click on an atom of the simulator's structure offers its group as a rigid body (the structure
    // never passed its clicks to the simulator, so Define rigid body stayed off).
    [Fact]
    public async Task AClickOnAnAtomWithTheGroupToolOffersARigidBody()
    {
        _ = new ViewModelServices();
        var tool = new DiffractionSimulatorViewModel(engineGate: new CrystallographyEngineGate(), dialog: null, activeWork: null);
        tool.Load(new StructureEditor().FromCellText("Cell \"F m -3 m\" 5.64\n\tNa \"Na1\" 0 0 0 1 0.01\n\tCl \"Cl1\" 0.5 0.5 0.5 1 0.01\n").Model!, "Halite");
        await tool.LastRun!;
        // The structure view asks for its scene as it opens.
        tool.Structure.EnsureScene();
        var scene = tool.Structure.CrystalScene!;
        tool.Tool = SimulatorTool.Group;
        bool canDefine = false;
        using var watch = tool.DefineRigidBodyCommand.CanExecute.Subscribe(v => canDefine = v);

        tool.Structure.Click(scene.Scene.Items.Select(item => item.Id).First(id => scene.Lookup(id) is { Kind: global::Viewer3D.Crystal.CrystalItemKind.Atom }));

        Assert.True(canDefine);
        tool.Closing();
    }

    // Data acquisition switches the page on and enables Back to the structure (the mode's change was never announced).
    [Fact]
    public void DataAcquisitionOpensThePageAndEnablesBack()
    {
        _ = new ViewModelServices();
        var tool = new DiffractionSimulatorViewModel(engineGate: new CrystallographyEngineGate(), dialog: null, activeWork: null);
        bool canExit = false;
        using var watch = tool.ExitAcquisitionCommand.CanExecute.Subscribe(v => canExit = v);

        tool.EnterAcquisitionCommand.Execute().Subscribe();

        Assert.True(canExit);
        Assert.True(tool.Acquisition.IsActive);
        tool.Closing();
    }
}
