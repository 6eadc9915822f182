using BaseLibrary;
using Brivirel.Business.Files;
using Brivirel.Tests.ViewModels;
using Brivirel.ViewModels.DiffractogramProcessing;
using SkiaSharp;

namespace Brivirel.Tests.Processing;

// The processing page runs its background tool over the selected file (DiffractogramProcessingViewModel -> pipeline -> BackgroundService).
public class ProcessingPageTests
{
    [Fact]
    public async Task The_page_extracts_the_background_of_the_selected_file()
    {
        _ = new ViewModelServices();
        var page = new DiffractogramProcessingViewModel(new FilesBusiness(new FileServices()));
        var x = Enumerable.Range(0, 2001).Select(i => 20 + 0.03 * i).ToArray();
        var y = x.Select(t => 300 - 2 * t + 1000 * Math.Exp(-0.5 * Math.Pow((t - 45) / 0.08, 2))).ToArray();
        var file = new DiffractogramProcessingFileViewModel("p.xy", "p.xy", x, y, SKColors.Black) { IsSelected = true };
        page.Files.Add(file);

        await ((IBackgroundToolHost)page).RunAsync();

        Assert.NotNull(file.BackgroundY);
        int between = Array.FindIndex(x, t => t >= 60);
        Assert.InRange(file.BackgroundY![between], 300 - 120 - 30, 300 - 120 + 30);
    }

    // Search match after peak detection, with the search-match mode off: the detected peaks reach the search.
    [Fact]
    public async Task The_search_takes_the_detected_peaks_outside_the_search_match_mode()
    {
        _ = new ViewModelServices();
        var page = new DiffractogramProcessingViewModel(new FilesBusiness(new FileServices()));
        var x = Enumerable.Range(0, 2001).Select(i => 20 + 0.03 * i).ToArray();
        var y = x.Select(t => 300 + 1000 * Math.Exp(-0.5 * Math.Pow((t - 45) / 0.08, 2)) + 600 * Math.Exp(-0.5 * Math.Pow((t - 62) / 0.08, 2))).ToArray();
        page.Files.Add(new DiffractogramProcessingFileViewModel("p.xy", "p.xy", x, y, SKColors.Black) { IsSelected = true });
        await ((IPeakDetectionToolHost)page).RunAsync();
        page.SearchMatch.SearchCod = false;
        page.SearchMatch.SearchMyCrystals = false;

        await ((ISearchMatchToolHost)page).RunSearchAsync();

        Assert.Contains(page.SearchMatch.Peaks, p => Math.Abs(p.Position - 45) < 0.1);
        Assert.DoesNotContain("No peak list", page.SearchMatch.StatusText ?? "");
    }
}
