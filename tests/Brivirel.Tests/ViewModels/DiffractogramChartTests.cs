/*
 * Checks how the diffractogram view model turns a fit result into chart series. It feeds SetData
 * one block of three points and compares each named series with the expected (x, y) pairs. The
 * residue series sits in the separate SeriesRe collection under the main chart.
 */
using Brivirel.ViewModels.Base;
using Brivirel.ViewModels.Diffractogram;
using LiveChartsCore.Defaults;
using Pelrenia;

namespace Brivirel.Tests.ViewModels;

public class DiffractogramChartTests : IClassFixture<ViewModelServices>
{
    /// <summary>
    /// The host hands back null for every optional series, so only the curves passed to SetData
    /// appear on the chart.
    /// </summary>
    private sealed class NoOptionalSeries : IDiffractogramToMain
    {
        public Task<PelreniaOptionalChartData> GetPhasesData() => Task.FromResult<PelreniaOptionalChartData>(null!);
        public Task<PelreniaOptionalChartData> GetBackgroundsData() => Task.FromResult<PelreniaOptionalChartData>(null!);
        public Task<PelreniaOptionalChartData> GetReflectionsData() => Task.FromResult<PelreniaOptionalChartData>(null!);
        public Task<PelreniaOptionalChartData> GetWhiteData() => Task.FromResult<PelreniaOptionalChartData>(null!);
    }

    /// <summary>
    /// Values is typed as object, so it is cast to a sequence of ObservablePoint. The points are
    /// turned into (X, Y) tuples so whole arrays can be compared.
    /// </summary>
    private static (double? X, double? Y)[] Points(object? values) =>
        ((IEnumerable<ObservablePoint>)values!).Select(p => (p.X, p.Y)).ToArray();

    // The Fit page: the run's curves become the observed points, the calculated line, the
    // background and the difference (observed minus calculated) under the chart.
    [Fact]
    public async Task FitChartShowsObservedCalculatedBackgroundAndDifference()
    {
        var vm = new DiffractogramViewModel(new NoOptionalSeries());
        // The x values are nested three levels deep, like every y array after them, giving one
        // block with three points.
        double[][][] x = [[[10, 10.5, 11]]];
        await vm.SetData(new PelreniaChartData(x, [[[5, 9, 6]]], [[[4, 10, 6]]], [[[1, 1, 2]]], [[[1, -1, 0]]], ["S1"], true, 1.2));

        Assert.Equal([(10, 5), (10.5, 9), (11, 6)], Points(vm.Series.Single(s => s.Name == "Experimental").Values));
        Assert.Equal([(10, 4), (10.5, 10), (11, 6)], Points(vm.Series.Single(s => s.Name == "Calculated").Values));
        Assert.Equal([(10, 1), (10.5, 1), (11, 2)], Points(vm.Series.Single(s => s.Name == "Background").Values));
        // The residue is observed minus calculated: 5-4 = 1, 9-10 = -1 and 6-6 = 0.
        Assert.Equal([(10, 1), (10.5, -1), (11, 0)], Points(vm.SeriesRe.Single(s => s.Name == "Residue").Values));
    }
}
