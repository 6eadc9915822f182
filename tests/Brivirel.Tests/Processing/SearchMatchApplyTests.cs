using System.Reactive.Linq;
using BaseLibrary;
using BaseLibrary.DependencyInjection;
using Brivirel.Business.COD;
using Brivirel.Business.Crystals;
using Brivirel.Business.Files;
using Brivirel.Models.Basic;
using Brivirel.Models.COD;
using Brivirel.Models.Crystals;
using Brivirel.Models.DiffractogramProcessing;
using Brivirel.Tests.ViewModels;
using Brivirel.ViewModels.Base;
using Brivirel.ViewModels.Crystals;
using Brivirel.ViewModels.DiffractogramProcessing;
using Brivirel.ViewModels.Files;
using Brivirel.ViewModels.Library;
using Pelrenia.CIF;
using CodCifSource = Pelrenia.SearchMatch.CodCifSource;
using ICodCifSource = Pelrenia.SearchMatch.ICodCifSource;
using Pelrenia.SearchMatch.Contracts;

namespace Brivirel.Tests.Processing;

// Processing > Search match > Apply to model: the chosen COD phases go to the model and into My Crystals.
public sealed class SearchMatchApplyTests : IDisposable, IClassFixture<Brivirel.Tests.Main.MainFixture>
{
    readonly string folder = Directory.CreateTempSubdirectory("brivirel-smapply-").FullName;
    public void Dispose()
    {
        Locator.ConstantContainer.RegisterConstant<IModelInsertionHost>(null!);
        Locator.ConstantContainer.RegisterConstant<ICodCifSource>(null!);
        Microsoft.Data.Sqlite.SqliteConnection.ClearAllPools();
        Directory.Delete(folder, true);
    }

    sealed class Model : IModelInsertionHost
    {
        public IObservable<bool> CanInsertChanges => Observable.Return(true);
        public IObservable<string> BlockedReasonChanges => Observable.Return<string>(null!);
        public Task<bool> InsertAsync(ModelInsertionRequest request, ModelInsertionPreviewOptions? options = null) => Task.FromResult(true);
        public Task<bool> ApplyFullTextAsync(string newText, string summary, string? noChangeSummary = null) => Task.FromResult(false);
    }

    // The COD Halite read from its CIF (Observation unset, the COD number as its id) goes through what Library >
    // COD > Import to My Crystals runs and is stored under a key of My Crystals' own; a second Apply adds no copy.
    [Fact]
    public async Task Apply_to_model_imports_a_chosen_COD_phase_into_My_Crystals_once_under_its_own_key()
    {
        _ = new ViewModelServices();
        ICrystalServices crystals = new CrystalServices();
        Locator.ConstantContainer.RegisterConstant<ITrackedCrystalFactory>(new CrystalToShowFactory(crystals, Locator.ConstantContainer.Resolve<IUIThreadServices>()));
        Locator.ConstantContainer.RegisterConstant(crystals);
        Locator.ConstantContainer.RegisterConstant<ICrystalsDBAccess>(new CrystalsDBAccess());
        Locator.ConstantContainer.RegisterConstant<IModelInsertionHost>(new Model());
        string codPath = Path.Combine(folder, "cod.db");
        using (CodDbContext db = new(codPath))
        {
            var halite = new CodEntry { File = 9990001, Mineral = "Halite", Formula = "- Cl Na -", DataBase = "COD" };
            foreach (var p in typeof(CodEntry).GetProperties().Where(p => p.CanWrite && (p.PropertyType == typeof(string) || p.PropertyType == typeof(byte[])) && p.GetValue(halite) == null))
                p.SetValue(halite, p.PropertyType == typeof(string) ? "" : Array.Empty<byte>());
            db.Data.Add(halite);
            db.SaveChanges();
        }
        // The entry's CIF as the COD server gives it, already in the CIF cache.
        Directory.CreateDirectory(Path.Combine(folder, "cif"));
        File.WriteAllText(Path.Combine(folder, "cif", "9990001.cif"), Brivirel.Tests.Pelrenia.CellTextTests.Halite);
        Locator.ConstantContainer.RegisterConstant<ICodCifSource>(new CodCifSource(() => Path.Combine(folder, "cif")));
        var cod = new CodDbAccess();
        cod.SetDbFilePath(codPath);
        var myCrystals = new MyCrystalDBBusiness();
        myCrystals.SetDBFilePath(Path.Combine(folder, "MyCrystals.db"));
        var page = new DiffractogramProcessingViewModel(new FilesBusiness(new FileServices()), myCrystalsBusiness: myCrystals, codDbAccess: cod);
        page.Instrument.SelectedMonochromator = page.Instrument.Monochromators[0];
        page.Instrument.SampleChoice = page.Instrument.Samples[0];
        page.Instrument.GeometryChoice = page.Instrument.Geometries[0];
        page.SearchMatch.Chosen.Add(new SearchMatchPhase { Source = SearchMatchSource.Cod, EntryId = 9990001, Name = "Halite" });

        Assert.True(await ((ISearchMatchModeHost)page).ApplyToModelAsync());
        Assert.False(page.IsWritingInscription); // the view leaves its writing state
        Assert.True(await ((ISearchMatchModeHost)page).ApplyToModelAsync());

        var stored = Assert.Single(await myCrystals.SearchMatchCandidatesAsync(new CodQuery(), 10));
        Assert.Equal(("COD", "9990001"), (stored.Database, stored.DataBaseCode));
        Assert.NotEqual(9990001, stored.DBCrystalId);
    }

    // A chosen COD phase comes back after a restart without its lines; they are rebuilt from the entry's peaks,
    // so it explains the observed peaks again, the same ones as before the restart, in the search-match mode as well.
    [Fact]
    public async Task A_restored_chosen_phase_explains_the_peaks_again_in_the_search_match_mode()
    {
        _ = new ViewModelServices();
        const double lambda = 1.5405929;
        double[] angles = [45, 62];
        string codPath = Path.Combine(folder, "cod.db");
        byte[] packed = CodPeakPacking.Pack([.. angles.Select((t, i) => new CodPeak((float)(lambda / (2 * Math.Sin(t * Math.PI / 360))), 100f - 40 * i))])!;
        using (CodDbContext db = new(codPath))
        {
            var entry = new CodEntry { File = 1, Mineral = "X", DataBase = "COD", PeakFormatVersion = CodPeakPacking.CurrentFormatVersion, Peaks = packed };
            foreach (var p in typeof(CodEntry).GetProperties().Where(p => p.CanWrite && (p.PropertyType == typeof(string) || p.PropertyType == typeof(byte[])) && p.GetValue(entry) == null))
                p.SetValue(entry, p.PropertyType == typeof(string) ? "" : Array.Empty<byte>());
            db.Data.Add(entry);
            db.SaveChanges();
        }
        var cod = new CodDbAccess();
        cod.SetDbFilePath(codPath);
        var pool = new PoolBrivirel(new FileServices());
        pool.SetFolderUser(folder);
        string work = Directory.CreateDirectory(Path.Combine(pool.FolderWorks!, "W")).FullName;
        File.WriteAllLines(Path.Combine(work, "p.xy"), Enumerable.Range(0, 2001).Select(i => 20 + 0.03 * i)
            .Select(t => FormattableString.Invariant($"{t} {300 + angles.Sum(a => 1000 * Math.Exp(-0.5 * Math.Pow((t - a) / 0.08, 2)))}")));
        pool.SetWorkActive(work, null);
        var business = new FilesBusiness(new FileServices());
        await new FilesListViewModel(null!, business, new FileServices(), null).SetPool(pool);
        var before = new DiffractogramProcessingViewModel(business, codDbAccess: cod);
        await before.SetPool(pool);
        before.ViewAppeared();
        before.Files[0].IsSelected = true;
        await ((IPeakDetectionToolHost)before).RunAsync();
        before.SearchMatch.SelectedFitMode = before.SearchMatch.FitModes.First(m => m.Mode == SearchMatchFitMode.PeakHeightMatch);
        // Chosen with its lines, as a search gives it: the rounds leave the file with the residual peaks, and the restart
        // still counts the peaks they started from.
        double[] detected = before.Files[0].PeakHeights!;
        before.SearchMatch.Choose(new SearchMatchPhase { Source = SearchMatchSource.Cod, EntryId = 1, Name = "X",
            Lines = Brivirel.Business.DiffractogramProcessing.SearchMatchService.UnpackCodLines(packed, CodPeakPacking.CurrentFormatVersion) });
        for (int i = 0; i < 400 && before.Files[0].PeakHeights == detected; i++) await Task.Delay(25);
        Assert.NotSame(detected, before.Files[0].PeakHeights);
        before.ViewDisappeared();

        var page = new DiffractogramProcessingViewModel(business, codDbAccess: cod);
        await page.SetPool(pool);
        page.ViewAppeared();
        Assert.Single(page.SearchMatch.Chosen);
        // A search started before the mode is entered counts the restored phase too (it explained no peak).
        for (int i = 0; i < 400 && page.IsBusy; i++) await Task.Delay(25);
        await ((ISearchMatchToolHost)page).RunSearchAsync();
        Assert.StartsWith("The chosen phases explain 2 of", page.SearchMatch.ChosenExplanationText);
        page.SearchMatchMode.IsSearchMatchMode = true;
        for (int i = 0; i < 400 && !page.SearchMatch.ChosenExplanationText.Contains("explain 2 of"); i++) await Task.Delay(25);

        Assert.StartsWith("The chosen phases explain 2 of", page.SearchMatch.ChosenExplanationText);
        page.ViewDisappeared();
    }

    // Opens work A (A/A.xy; B/B.xy beside it, nothing stored) on the page as the program joins it.
    async Task<(PoolBrivirel Pool, FilesBusiness Business, DiffractogramProcessingViewModel Page)> OpenWorkA()
    {
        _ = new ViewModelServices();
        var pool = new PoolBrivirel(new FileServices());
        pool.SetFolderUser(folder);
        foreach (string name in new[] { "A", "B" })
            File.WriteAllLines(Path.Combine(Directory.CreateDirectory(Path.Combine(pool.FolderWorks!, name)).FullName, name + ".xy"),
                Enumerable.Range(0, 2001).Select(i => FormattableString.Invariant($"{20 + 0.03 * i} {300 + 1000 * Math.Exp(-0.5 * Math.Pow((20 + 0.03 * i - 45) / 0.08, 2))}")));
        pool.SetWorkActive(Path.Combine(pool.FolderWorks!, "A"), null);
        var business = new FilesBusiness(new FileServices());
        await new FilesListViewModel(null!, business, new FileServices(), null).SetPool(pool);
        var page = new DiffractogramProcessingViewModel(business);
        await page.SetPool(pool);
        page.ViewAppeared();
        for (int i = 0; i < 400 && page.IsBusy; i++) await Task.Delay(25);
        return (pool, business, page);
    }

    // Opens work A on the page, where inA leaves its state, then work B as the program joins it.
    async Task<DiffractogramProcessingViewModel> OpenWorkAfterAnother(Action<DiffractogramProcessingViewModel> inA)
    {
        var (pool, business, page) = await OpenWorkA();
        inA(page);
        page.ViewDisappeared();

        string second = Path.Combine(pool.FolderWorks!, "B");
        pool.SetWorkActive(second, null);
        for (int i = 0; i < 400 && !business.Files.Any(f => f.GetPathFile().StartsWith(second)); i++) await Task.Delay(25);
        page.ViewAppeared();
        for (int i = 0; i < 400 && page.IsBusy; i++) await Task.Delay(25);
        return page;
    }

    // A work opened after one with candidates and a chosen phase starts with neither (a new work, no stored state).
    [Fact]
    public async Task A_work_opened_after_another_lists_none_of_its_candidates_or_chosen_phases()
    {
        var page = await OpenWorkAfterAnother(a =>
        {
            var halite = new SearchMatchPhase { Source = SearchMatchSource.Cod, EntryId = 1, Name = "Halite" };
            a.SearchMatch.SetCandidates([halite, new SearchMatchPhase { Source = SearchMatchSource.Cod, EntryId = 2, Name = "Silicon" }]);
            a.SearchMatch.Chosen.Add(halite);
        });

        Assert.Empty(page.SearchMatch.Candidates);
        Assert.Empty(page.SearchMatch.Chosen);
        page.ViewDisappeared();
    }

    // A work opened after one with a profile fit (as a live fit leaves it) has no fit results, and its
    // Profile fit step is not Done.
    [Fact]
    public async Task A_work_opened_after_another_shows_none_of_its_profile_fit()
    {
        var page = await OpenWorkAfterAnother(a =>
        {
            a.ProfileFit.LastFitSummary = "Joint fit: 1 file · χ² 4.363 · 35 parameters refined";
            a.ProfileFit.BackgroundFunction = "Chebyshev(1, 2, 3)";
            a.ProfileFit.ProfileFunction = "psVoigt(45, 0.08, 0.5)";
            a.ProfileFit.RefinedScript = "Chebyshev(1, 2, 3)\npsVoigt(45, 0.08, 0.5)";
            a.ProfileFit.RefinedPeaks.Add(new ProfileFitPeakResult(default, default, default));
            a.ProfileFit.HasResults = true;
        });

        Assert.False(page.ProfileFit.HasResults);
        Assert.Null(page.ProfileFit.LastFitSummary ?? page.ProfileFit.BackgroundFunction ?? page.ProfileFit.ProfileFunction ?? page.ProfileFit.RefinedScript);
        Assert.Empty(page.ProfileFit.RefinedPeaks);
        Assert.NotEqual(ProcessingStepState.Done, page.ProfileFitStep.State);
        page.ViewDisappeared();
    }

    // The Data page re-reads the next work (FilesChanged) before this page's WorkActiveChanged flushes the first
    // (notifications delayed to give that order); the first work's results.json keeps its file.
    [Fact]
    public async Task Another_works_files_before_the_switch_reaches_the_page_leave_the_first_works_stored_files()
    {
        var (pool, business, page) = await OpenWorkA();
        page.Files[0].IsSelected = true;
        await ((IBackgroundToolHost)page).RunAsync();
        page.ViewDisappeared();

        using (pool.DelayChangeNotifications())
        {
            pool.SetWorkActive(Path.Combine(pool.FolderWorks!, "B"), null);
            await business.GetFilesWork(pool.FolderWorkActive);
        }

        Assert.Contains("A.xy", File.ReadAllText(Path.Combine(pool.FolderWorks!, "A", ".diffractogram-processing", "results.json")));
    }
}
