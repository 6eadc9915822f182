/*
 * Declares a conversion from an observable collection of chart series into another series
 * collection, by the method's name into observable-point series.
 */
using LiveChartsCore;
using LiveChartsCore.Defaults;
using LiveChartsCore.SkiaSharpView;
using Brivirel.Models.Basic;
using ReactiveUI;
using System.Collections.ObjectModel;

namespace Brivirel.ViewModels.LiveCharts{
    public interface IReflectionSeriesConverter{
        ObservableCollection<ISeries> TransformObservableReflectionToObservablePointSeries(ObservableCollection<ISeries> series);
    }
}
