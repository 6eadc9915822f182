using System.Reactive.Linq;
using System.Reflection;
using BaseLibrary;
using BaseLibrary.DependencyInjection;
using Brivirel.Business.Crystals;
using Brivirel.Business.Library;
using Brivirel.Models.Basic;
using Brivirel.Models.Crystals;
using Brivirel.Tests.ViewModels;
using Brivirel.ViewModels.Base;
using Brivirel.ViewModels.Crystals;
using CrystalToShow = Brivirel.ViewModels.Crystals.CrystalToShow;
using Brivirel.ViewModels.Library;
using Brivirel.ViewModels.Main;
using Brivirel.ViewModels.Pelrenia;
using ElmeVex;
using Pelrenia.CIF;
using Pelrenia.Objects;
using Pelrenia.Objects.Atoms;

namespace Brivirel.Tests.Library;

/// <summary>Library > My Crystals through LibraryMyCrystalsViewModel with the business objects LibraryBootstrappers registers.</summary>
public sealed class MyCrystalsTests : IDisposable, IClassFixture<Brivirel.Tests.Main.MainFixture>
{
    readonly string root = Directory.CreateTempSubdirectory("brivirel-mycrystalsvm-").FullName;
    readonly ViewModelServices services = new();
    public void Dispose() { Microsoft.Data.Sqlite.SqliteConnection.ClearAllPools(); Directory.Delete(root, true); }

    /// <summary>Corundum: the CIF that the CIF reading, My Crystals and COD page tests read.</summary>
    internal const string Corundum = """
        data_corundum
        _chemical_name_mineral Corundum
        _chemical_formula_sum 'Al2 O3'
        _cell_length_a 4.7589(2)
        _cell_length_b 4.7589(2)
        _cell_length_c 12.991(1)
        _cell_angle_alpha 90
        _cell_angle_beta 90
        _cell_angle_gamma 120
        _symmetry_space_group_name_H-M 'R -3 c'
        _symmetry_Int_Tables_number 167
        loop_
        _atom_site_label
        _atom_site_type_symbol
        _atom_site_fract_x
        _atom_site_fract_y
        _atom_site_fract_z
        _atom_site_occupancy
        _atom_site_U_iso_or_equiv
        Al1 Al3+ 0 0 0.35216 1 0.0030
        O1 O2- 0.30624 0 0.25 1 0.0033
        """;

    /// <summary>The file picker gives the CIF, every confirmation says yes.</summary>
    public class User : DispatchProxy
    {
        public static string[] Picked = [];
        protected override object? Invoke(MethodInfo? method, object?[]? args) => method!.Name switch
        {
            nameof(IDialogService.OpenFile) => Task.FromResult(Picked),
            nameof(IDialogService.ConfirmDialog) => Task.FromResult<bool?>(true),
            _ => method.ReturnType == typeof(Task) ? Task.CompletedTask : null,
        };
    }

    /// <summary>What the view model reports as an error; the jobs expect none.</summary>
    sealed class Errors : List<Exception>, IExceptionServices
    {
        public Task SendException(Exception exception, bool keepWhenOffline, string? messageExtra, string? osVersion) { Add(exception); return Task.CompletedTask; }
        public bool IsConnectedToInternet() => false;
        public bool TelemetryEnabled { get; set; }
    }

    /// <summary>The model page taking the phases (ModelInsertionCoordinator in the program).</summary>
    sealed class Model : IModelInsertionHost
    {
        public readonly List<ModelInsertionRequest> Requests = [];
        public IObservable<bool> CanInsertChanges => Observable.Return(true);
        public IObservable<string> BlockedReasonChanges => Observable.Return<string>(null!);
        public Task<bool> InsertAsync(ModelInsertionRequest request, ModelInsertionPreviewOptions? options = null) { Requests.Add(request); return Task.FromResult(true); }
        public Task<bool> ApplyFullTextAsync(string newText, string summary, string? noChangeSummary = null) => Task.FromResult(false);
    }

    static async Task Until(Func<bool> done)
    {
        for (int i = 0; i < 200 && !done(); i++) await Task.Delay(25);
        Assert.True(done());
    }

    /// <summary>My Crystals as the program builds it, with the corundum CIF imported (the only row).</summary>
    async Task<(LibraryMyCrystalsViewModel Vm, Errors Errors)> ImportedCorundum(IModelInsertionHost model)
    {
        ICrystalServices crystals = new CrystalServices();
        Locator.ConstantContainer.RegisterConstant<ICrystalServices>(crystals);
        Locator.ConstantContainer.RegisterConstant<ICrystalsDBAccess>(new CrystalsDBAccess());
        Locator.ConstantContainer.RegisterConstant<ICrystalSymmetrySource>(new CrystalSymmetrySource());
        Locator.ConstantContainer.RegisterConstant<IWyckoffServices>(new WyckoffServices());
        Locator.ConstantContainer.RegisterConstant<ITrackedCrystalFactory>(new CrystalToShowFactory(crystals, Locator.ConstantContainer.Resolve<IUIThreadServices>()));
        Errors errors = [];
        Locator.ConstantContainer.RegisterConstant<IExceptionServices>(errors);
        PoolBrivirel pool = new(new FileServices());
        pool.SetFolderUser(root);
        string cif = Path.Combine(root, "corundum.cif");
        File.WriteAllText(cif, Corundum);

        LibraryMyCrystalsViewModel vm = new(new LibraryMyCrystalsBusiness(), new MyCrystalDBBusiness(), crystals, new PelreniaTextServices(),
            modelInsertion: model, dialog: DispatchProxy.Create<IDialogService, User>());
        await vm.SetPool(pool);
        await Until(() => vm.Crystals is not null);
        Assert.Empty(vm.Crystals!);

        User.Picked = [cif];
        await vm.ImportCommand.Execute();
        await Until(() => vm.Crystals?.Count == 1 && vm.Crystals[0].DBCrystalId > 0);
        return (vm, errors);
    }

    [Fact]
    public async Task A_cif_is_imported_listed_put_in_the_model_and_deleted()
    {
        Model model = new();
        var (vm, errors) = await ImportedCorundum(model);
        var row = vm.Crystals![0];
        Assert.Equal(("Corundum", "Al2 O3"), (row.MineralName, row.ChemicalFormula));

        vm.SelectedCrystals = [row];
        await vm.AddPhaseToModelCommand.Execute();
        PhaseFragment phase = Assert.Single(Assert.Single(model.Requests).Phases);
        Assert.Contains("Phase \"Corundum\"", phase.Text);
        Assert.Contains("Al1", phase.Text);

        await vm.DeleteCommand.Execute();
        await Until(() => vm.Crystals?.Count == 0);
        Assert.True(vm.IsEmpty);
        Assert.Empty(errors);
    }

    // The mineral name and an atom's Uiso edited in the properties panel are saved (when another crystal, here
    // none, is selected) and read back after Reload.
    [Fact]
    public async Task An_edited_crystal_is_saved_and_read_back_after_reload()
    {
        var (vm, errors) = await ImportedCorundum(new Model());
        vm.IsPropertiesShow = true;
        vm.SelectedCrystals = [vm.Crystals![0]];
        await Until(() => vm.RightPanel is LibraryMyCrystalsPropertiesViewModel);
        var edited = ((LibraryMyCrystalsPropertiesViewModel)vm.RightPanel!).Crystal;
        edited.MineralName = "Sapphire";
        edited.Atoms.First(a => a.LabelUI == "Al1").UisoUI = 0.0050;

        vm.SelectedCrystals = [];
        await Until(() => vm.RightPanel is null);
        await vm.ReloadCommand.Execute();
        await Until(() => vm.Crystals?.Count == 1 && vm.Crystals[0].MineralName == "Sapphire");
        vm.SelectedCrystals = [vm.Crystals![0]];
        await Until(() => vm.RightPanel is LibraryMyCrystalsPropertiesViewModel);
        var read = ((LibraryMyCrystalsPropertiesViewModel)vm.RightPanel!).Crystal;
        Assert.Equal(0.0050, read.Atoms.First(a => a.LabelUI == "Al1").UisoUI, 10);
        Assert.Empty(errors);
    }

    /// <summary>The model editor of the work over a string, behind the program's ModelInsertionCoordinator; the preview, when
    /// asked, runs <see cref="Previewing"/> on it (the user changing its options) and confirms.</summary>
    /// <summary>The Model page's editor as the insertion coordinator sees it (the Data page tests use it too).</summary>
    internal sealed class WorkModel : IModelEditTarget, IModelInsertionEditorHost
    {
        public string Text = "Experimental \"truth\"\n\tRadiation 1.5406 1\n\tpsVoigt 0 0 0.01 0 0.5 0 0\n\tChebyshev 10\n\tInterval 20 80 0.02\n";
        public Action<ModelInsertionPreviewViewModel>? Previewing;
        public Task<bool> EnsureWorkDocumentAsync() => Task.FromResult(true);
        public string GetDocumentText() => Text;
        public bool ApplyModelEdit(string expectedText, int start, int length, string replacement, int line)
        {
            Text = Text.Remove(start, length).Insert(start, replacement);
            return true;
        }
        public bool TryUndoModelEdit() => false;
        public bool CanWriteNow => true;
        public IObservable<bool> CanWriteChanges => Observable.Return(true);
        public IObservable<string?> BlockedReasonChanges => Observable.Return<string?>(null);
        public string? BlockedReasonNow => null;
        public IModelEditTarget Editor => this;
        public void ShowModel() { }
        public bool GetPreview(ModelInsertionAction action) => Previewing is not null;
        public void SetPreview(ModelInsertionAction action, bool value) { }
        public Task<bool?> ShowPreviewAsync(ModelInsertionPreviewViewModel preview, string title) { Previewing!(preview); return Task.FromResult<bool?>(true); }
        public void Notify(byte severity, string message) { }
        public void Notify(byte severity, string message, string? actionText, Action? action) { }
    }

    /// <summary>The reflections the interpreter places for the model text; it must read the text without errors.</summary>
    async Task<List<(int, int, int)>> Interpreted(string text)
    {
        var interpreter = new global::Pelrenia.Interpreter.Interpreter();
        interpreter.SetWorkFolder(root, "work");
        await interpreter.ExecuteTaskAsync('I', text);
        Assert.Empty(interpreter.GetErrors());
        await interpreter.ExecuteTaskAsync('0');
        return [.. interpreter.GetResults()!.Experimentals[0].Phases[0].Reflections.Select(r => (r.H!.Value, r.K!.Value, r.L!.Value))];
    }

    // "Add reflection list" writes ReflectionHKL lines under the cell by default; the model then interprets, the
    // cell placing the listed reflections.
    [Fact]
    public async Task A_reflection_list_added_to_the_model_interprets()
    {
        WorkModel editor = new();
        var (vm, errors) = await ImportedCorundum(new ModelInsertionCoordinator(editor));
        vm.SelectedCrystals = [vm.Crystals![0]];
        await vm.AddReflectionsToModelCommand.Execute();

        Assert.Contains("ReflectionHKL [1 0 4]", editor.Text);
        Assert.Contains((1, 0, 4), await Interpreted(editor.Text));
        Assert.Empty(errors);
    }

    // The reflection type changed in the insertion preview is what goes into the model.
    [Fact]
    public async Task The_reflection_type_changed_in_the_preview_is_inserted()
    {
        WorkModel editor = new() { Previewing = preview => ((FlyoutReflectionsToPelreniaViewModel)preview.ExtraContent!).SelectedType = "ReflectionXI" };
        var (vm, _) = await ImportedCorundum(new ModelInsertionCoordinator(editor));
        vm.SelectedCrystals = [vm.Crystals![0]];
        await vm.AddReflectionsToModelCommand.Execute();

        Assert.Contains("ReflectionXI", editor.Text);
        Assert.DoesNotContain("ReflectionHKL", editor.Text);
    }

    // Turning a site anisotropic gives the U terms of its Uiso on the cell (hexagonal: U12 = U11/2,
    // U13 = U23 = 0), and turning it back gives the equivalent Uiso of the edited terms.
    [Fact]
    public void An_atom_turned_anisotropic_and_back_converts_its_displacement_on_the_cell()
    {
        List<DBCrystal> read = [];
        CifMethods.GetCrystalInfoFromCIF(Corundum, read);
        Locator.ConstantContainer.RegisterConstant<IWyckoffServices>(new WyckoffServices());
        var crystal = new CrystalToShow(read[0], 0, new CrystalServices(), Locator.ConstantContainer.Resolve<IUIThreadServices>());
        var al = crystal.Atoms.First(a => a.LabelUI == "Al1");

        al.IsAnisotropicUI = true;
        Assert.Equal((0.0030, 0.0030, 0.0030, 0.0015, 0.0, 0.0), (al.U11UI, al.U22UI, al.U33UI, Math.Round(al.U12UI, 10), Math.Round(al.U13UI, 10), Math.Round(al.U23UI, 10)));
        al.U33UI = 0.0060;
        al.IsAnisotropicUI = false;
        Assert.Equal(0.0040, al.UisoUI, 10); // (U11 + U22 + U33)/3 on hexagonal axes
    }

    // A cell length edited to zero in the properties panel leaves the crystal unsavable, so the autosave does not
    // write it; the valid length makes it savable again.
    [Fact]
    public void A_crystal_edited_to_a_zero_cell_length_cannot_be_saved()
    {
        List<DBCrystal> read = [];
        CifMethods.GetCrystalInfoFromCIF(Corundum, read);
        Locator.ConstantContainer.RegisterConstant<IWyckoffServices>(new WyckoffServices());
        var crystal = new CrystalToShow(read[0], 0, new CrystalServices(), Locator.ConstantContainer.Resolve<IUIThreadServices>());

        crystal.A = 0;
        Assert.False(crystal.CanSave);
        crystal.A = 4.7589;
        Assert.True(crystal.CanSave);
    }
}
