/*
 * Rebuilds a list of chart series. Each scatter series of reflection entries becomes a scatter
 * series of plain points, and every other series is copied through the charts business object. The
 * dependency comes from the constructor, else from the container, else from direct construction.
 * The result is a new collection in the same order as the input.
 */
using System.Collections.ObjectModel;
using BaseLibrary.DependencyInjection;
using SolteLin;
using LiveChartsCore;
using LiveChartsCore.Defaults;
using LiveChartsCore.SkiaSharpView;
using LiveChartsCore.SkiaSharpView.Drawing.Geometries;

namespace Brivirel.ViewModels.LiveCharts
{
    public class ReflectionSeriesConverter : IReflectionSeriesConverter
    {
        private IGOSChartsBusiness _chartsBusiness;
        public ReflectionSeriesConverter(IGOSChartsBusiness chartsBusiness = null)
        {
            _chartsBusiness = chartsBusiness;
            // Each ??= runs only when the step before it left the field null.
            _chartsBusiness ??= Locator.ConstantContainer.Resolve<IGOSChartsBusiness>();
            _chartsBusiness ??= new TORRERENChartsBusiness(null, null);
        }
        public ObservableCollection<ISeries> TransformObservableReflectionToObservablePointSeries(ObservableCollection<ISeries> series)
        {
            // A null input yields null, while an empty input yields an empty collection.
            if (series == null) return null;
            ObservableCollection<ISeries> result = new ObservableCollection<ISeries>();

            for (int i = 0; i < series.Count; i++)
            {
                if (series[i] is ScatterSeries<ObservableReflection, VariableSVGPathGeometry> scatterSerie)
                {
                    // If Values is not an ObservableCollection, the cast gives null. The ?.
                    // comparison in the loop is then false, and the new series gets no values.
                    ObservableCollection<ObservableReflection> oldValues = scatterSerie.Values as ObservableCollection<ObservableReflection>;
                    ObservableCollection<ObservablePoint> newValues = new ObservableCollection<ObservablePoint>();
                    for (int v = 0; oldValues?.Count > v; v++)
                    {
                        // Null entries are dropped, so the output can be shorter than the input.
                        // For example, three reflections with one null give two points.
                        if (oldValues[v] != null) newValues.Add(oldValues[v]?.ToObservablePoint() ?? new ObservablePoint());
                    }

                    // Only fill, name, geometry size, data padding, SVG geometry and stroke are
                    // carried over. Any other setting of the source series keeps the new series'
                    // default.
                    ScatterSeries<ObservablePoint, VariableSVGPathGeometry> transformSerie = new ScatterSeries<ObservablePoint, VariableSVGPathGeometry>
                    {
                        Fill = scatterSerie.Fill,
                        Name = scatterSerie.Name,
                        GeometrySize = scatterSerie.GeometrySize,
                        DataPadding = scatterSerie.DataPadding,
                        GeometrySvg = scatterSerie.GeometrySvg,
                        Stroke = scatterSerie.Stroke,
                        Values = newValues
                    };
                    result.Add(transformSerie);
                }
                else
                {
                    // keep original
                    result.Add(_chartsBusiness.CopyISerie(series[i], false, double.NaN));
                }
            }
            return result;
        }
    }
}
