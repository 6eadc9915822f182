/*
 * Builds a new chart series collection from an existing one. Each scatter series whose values are
 * ObservableReflection is rebuilt as a scatter series of ObservablePoint. The rebuilt series keeps
 * the fill, name, geometry size, data padding, SVG geometry and stroke. Every other series is
 * passed to the charts helper's CopyISerie, and its result is added. Results come out in input
 * order, one per input series.
 */
using System.Collections.ObjectModel;
using BaseLibrary.DependencyInjection;
using SolteLin;
using LiveChartsCore;
using LiveChartsCore.Defaults;
using LiveChartsCore.SkiaSharpView;
using LiveChartsCore.SkiaSharpView.Drawing.Geometries;
using Brivirel.ViewModels.LiveCharts;

namespace Brivirel.Business.Diffractogram
{
    public class DiffractogramBusiness : IDiffractogramBusiness
    {
        private IGOSChartsBusiness _chartsBusiness;
        public DiffractogramBusiness(IGOSChartsBusiness? chartsBusiness = null)
        {
            // The helper is taken from the argument first, then from the container. A new
            // TORRERENChartsBusiness is created only when both give null.
            _chartsBusiness = chartsBusiness  ?? Locator.ConstantContainer.Resolve<IGOSChartsBusiness>() ?? new TORRERENChartsBusiness();
        }
        public ObservableCollection<ISeries> TransformObservableReflectionToObservablePointSeries(ObservableCollection<ISeries> series)
        {
            // Null input yields null, not an empty collection.
            if (series == null)
                return null;
            ObservableCollection<ISeries> newCollection = new ObservableCollection<ISeries>();

            for (int i = 0; i < series.Count; i++)
            {
                if (series[i] is ScatterSeries<ObservableReflection, VariableSVGPathGeometry> reflectionSerie)
                {
                    // If Values is not an ObservableCollection, the rebuilt series gets no points.
                    ObservableCollection<ObservableReflection> reflections = reflectionSerie.Values as ObservableCollection<ObservableReflection> ?? new ObservableCollection<ObservableReflection>();
                    ObservableCollection<ObservablePoint> observablePoints= new ObservableCollection<ObservablePoint>();

                    for (int j = 0; j < reflections?.Count; j++)
                    {
                        // Null entries are skipped. For example, three reflections with one null
                        // give two points.
                        if (reflections[j] != null)
                            observablePoints.Add(reflections[j]?.ToObservablePoint() ?? new ObservablePoint());
                    }

                    ISeries serie = new ScatterSeries<ObservablePoint, VariableSVGPathGeometry>()
                    {
                        Fill=reflectionSerie.Fill,
                        Name = reflectionSerie.Name,
                        GeometrySize = reflectionSerie.GeometrySize,
                        DataPadding = reflectionSerie.DataPadding,
                        GeometrySvg = reflectionSerie.GeometrySvg,
                        Stroke=reflectionSerie.Stroke,
                        Values = observablePoints,
                    };
                    newCollection.Add(serie);

                }
                else
                    newCollection.Add(_chartsBusiness.CopyISerie(series[i]));
            }
            return newCollection;
        }
    }
}
