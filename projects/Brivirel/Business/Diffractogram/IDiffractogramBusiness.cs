/*
 * Declares the conversion of reflection scatter series into point scatter series, returning a new
 * collection.
 */
using System.Collections.ObjectModel;
using LiveChartsCore;
using LiveChartsCore.SkiaSharpView;
using Brivirel.ViewModels.LiveCharts;

namespace Brivirel.Business.Diffractogram
{
    public interface IDiffractogramBusiness
    {
        ObservableCollection<ISeries> TransformObservableReflectionToObservablePointSeries(ObservableCollection<ISeries> series);
    }
}
