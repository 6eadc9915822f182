using LiveChartsCore;
using LiveChartsCore.Defaults;
using LiveChartsCore.SkiaSharpView;
using SolteLin;

namespace Brivirel.Tests.SolteLin;

public class ChartsBusinessTests
{
    // The diffractogram export: curves on the measured 2θ grid share one X column, the reflection
    // marks with their own positions go to the second file as X,Y pairs.
    [Fact]
    public void TextExportSplitsSeriesBySharedX()
    {
        string path = Path.Combine(Directory.CreateTempSubdirectory().FullName, "S1_chart.txt");
        ISeries[] curves =
        [
            new LineSeries<ObservablePoint> { Name = "Observed", Values = [new(10, 5), new(10.5, 7)] },
            new LineSeries<ObservablePoint> { Name = "Calculated", Values = [new(10, 4.5), new(10.5, null)] }
        ];
        ISeries[] marks = [new ScatterSeries<ObservablePoint> { Name = "Quartz", Values = [new(26.6, 0)] }];

        var (shared, others) = new TORRERENChartsBusiness().SaveToTextCartesianChart(curves, marks, path, "2θ");

        Assert.Equal(path, shared);
        Assert.Equal(["2θ\tObserved\tCalculated", "10\t5\t4.5", "10.5\t7\t"], File.ReadAllLines(shared));
        Assert.Equal(["2θ (Quartz)\tQuartz", "26.6\t0"], File.ReadAllLines(others));
    }
}
