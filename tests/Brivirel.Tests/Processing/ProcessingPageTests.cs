/*
 * Runs the processing page's tools through its tool-host interfaces on synthetic patterns:
 * background extraction, then peak detection feeding search-match, then a Data page refresh that
 * must keep saved results. Every test creates ViewModelServices and discards it, so only its
 * constructor's effects matter.
 */
using System.Reactive.Linq;
using BaseLibrary;
using Brivirel.Business.Files;
using Brivirel.Models.Basic;
using Brivirel.Tests.ViewModels;
using Brivirel.ViewModels.DiffractogramProcessing;
using Brivirel.ViewModels.Files;
using SkiaSharp;

namespace Brivirel.Tests.Processing;

// The processing page runs its background tool over the selected file (DiffractogramProcessingViewModel -> pipeline -> BackgroundService).
public class ProcessingPageTests : IClassFixture<Brivirel.Tests.Main.MainFixture>
{
    [Fact]
    public async Task The_page_extracts_the_background_of_the_selected_file()
    {
        _ = new ViewModelServices();
        var page = new DiffractogramProcessingViewModel(new FilesBusiness(new FileServices()));
        // There are 2001 points from 20° to 80° in steps of 0.03°.
        var x = Enumerable.Range(0, 2001).Select(i => 20 + 0.03 * i).ToArray();
        var y = x.Select(t => 300 - 2 * t + 1000 * Math.Exp(-0.5 * Math.Pow((t - 45) / 0.08, 2))).ToArray();
        var file = new DiffractogramProcessingFileViewModel("p.xy", "p.xy", x, y, SKColors.Black) { IsSelected = true };
        page.Files.Add(file);

        // RunAsync is reached through the IBackgroundToolHost interface the page implements.
        await ((IBackgroundToolHost)page).RunAsync();

        Assert.NotNull(file.BackgroundY);
        int between = Array.FindIndex(x, t => t >= 60);
        // At 60° the line gives 300 - 120 = 180, and the extracted background may differ by up to
        // 30.
        Assert.InRange(file.BackgroundY![between], 300 - 120 - 30, 300 - 120 + 30);
    }

    // Search match after peak detection, with the search-match mode off: the detected peaks reach the search.
    [Fact]
    public async Task The_search_takes_the_detected_peaks_outside_the_search_match_mode()
    {
        _ = new ViewModelServices();
        var page = new DiffractogramProcessingViewModel(new FilesBusiness(new FileServices()));
        var x = Enumerable.Range(0, 2001).Select(i => 20 + 0.03 * i).ToArray();
        // There are two peaks, at 45° and 62°, on a flat base of 300.
        var y = x.Select(t => 300 + 1000 * Math.Exp(-0.5 * Math.Pow((t - 45) / 0.08, 2)) + 600 * Math.Exp(-0.5 * Math.Pow((t - 62) / 0.08, 2))).ToArray();
        page.Files.Add(new DiffractogramProcessingFileViewModel("p.xy", "p.xy", x, y, SKColors.Black) { IsSelected = true });
        await ((IPeakDetectionToolHost)page).RunAsync();
        page.SearchMatch.SearchCod = false;
        // Both search sources are off, so the assertions look only at the peak list and the status
        // text.
        page.SearchMatch.SearchMyCrystals = false;

        await ((ISearchMatchToolHost)page).RunSearchAsync();

        Assert.Contains(page.SearchMatch.Peaks, p => Math.Abs(p.Position - 45) < 0.1);
        // The status must not contain "No peak list"; a null status counts as empty.
        Assert.DoesNotContain("No peak list", page.SearchMatch.StatusText ?? "");
    }

    // ⟳ on the Data page re-reads the work's folder; the unchanged file stays ticked with its background, on
    // the page and in results.json.
    [Fact]
    public async Task A_data_page_refresh_keeps_the_processing_of_unchanged_files()
    {
        _ = new ViewModelServices();
        string root = Directory.CreateTempSubdirectory("brivirel-processing-").FullName;
        var pool = new PoolBrivirel(new FileServices());
        // The user folder is set first, so that FolderWorks is defined on the next line.
        pool.SetFolderUser(root);
        string work = Directory.CreateDirectory(Path.Combine(pool.FolderWorks!, "W")).FullName;
        // Invariant formatting writes a decimal point whatever the culture.
        File.WriteAllLines(Path.Combine(work, "p.xy"), Enumerable.Range(0, 2001).Select(i => 20 + 0.03 * i)
            .Select(t => FormattableString.Invariant($"{t} {300 - 2 * t + 1000 * Math.Exp(-0.5 * Math.Pow((t - 45) / 0.08, 2))}")));
        pool.SetWorkActive(work, null);
        var business = new FilesBusiness(new FileServices());
        var data = new FilesListViewModel(null!, business, new FileServices(), null);
        // The Data list and the processing page share one pool and one FilesBusiness.
        await data.SetPool(pool);
        var page = new DiffractogramProcessingViewModel(business);
        await page.SetPool(pool);
        // The page is shown, a file is ticked, the background is run and the page is hidden,
        // before the refresh happens.
        page.ViewAppeared();
        page.Files[0].IsSelected = true;
        await ((IBackgroundToolHost)page).RunAsync();
        page.ViewDisappeared();

        // The refresh re-reads the work folder, where the file is unchanged.
        await data.UpdateFileToShowCommand.Execute();
        // Showing and hiding the page again makes it take up the refreshed file list.
        page.ViewAppeared();
        page.ViewDisappeared();

        var file = Assert.Single(page.Files);
        Assert.True(file.IsSelected && file.HasBackground);
        // The saved state is checked as raw JSON text in results.json, in the
        // .diffractogram-processing folder of the work.
        Assert.Contains("\"HasBackground\":true", File.ReadAllText(Path.Combine(work, ".diffractogram-processing", "results.json")));
        Directory.Delete(root, true);
    }
}
