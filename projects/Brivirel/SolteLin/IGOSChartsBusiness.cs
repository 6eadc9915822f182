using System.Collections.Generic;
using LiveChartsCore;
using LiveChartsCore.Measure;

namespace SolteLin
{
    /// <summary>
    /// Copies chart series and writes them out as text or images, away from the charts on screen.
    /// </summary>
    public interface IGOSChartsBusiness
    {
        /// <summary>
        /// A detached copy with the points as ObservablePoint; with normalize the Y values are scaled
        /// so that the largest magnitude becomes normalizeTo (1 when NaN).
        /// </summary>
        public ISeries CopyISerie(ISeries serie, bool normalize = false, double normalizeTo = double.NaN);

        /// <summary>
        /// Writes the series of both collections as tab-separated text. Series that share the X values
        /// of the first one go to path as one X column and one column each; the others go beside it
        /// to "name_points.ext" as X,Y column pairs. Returns the two paths, null for a file not written.
        /// </summary>
        public (string sharedX, string others) SaveToTextCartesianChart(IEnumerable<ISeries> series, IEnumerable<ISeries> secondSeries, string path, string xName);

        /// <summary>
        /// Draws the series to an image file; the second collection, when it has points, is drawn in a
        /// strip under the main chart with the same X range.
        /// </summary>
        public void SaveToImageCartesianChart(IEnumerable<ISeries> series, IEnumerable<ISeries> secondSeries, bool isDarkTheme, string title,
                                              string xName, string yName, string path, TORRERENChartsBusiness.FormatImage format,
                                              LegendPosition legendPosition, int width, int height,
                                              double? minX, double? maxX, double? minY, double? maxY);

        /// <summary>A light cartesian chart as PNG bytes; scale multiplies text sizes.</summary>
        public byte[] RenderCartesianChartPng(IEnumerable<ISeries> series, string title, string xName, string yName,
                                              LegendPosition legendPosition, int width, int height,
                                              double? minX, double? maxX, double? minY, double? maxY, double scale);

        /// <summary>A light pie chart as PNG bytes; scale multiplies text sizes.</summary>
        public byte[] RenderPieChartPng(IEnumerable<ISeries> series, string title, LegendPosition legendPosition, int width, int height, double scale);
    }
}
