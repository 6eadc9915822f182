// Stands in for LiveChartsCore.SkiaSharpView.RangeLineSeries<TModel> of later LiveCharts2 releases
// (not in the served 2.0.0-rc5.4): a line series whose points carry a high value (primary) and a low
// one (tertiary). This stand-in draws the high line and fills below it down to the axis, as a
// LineSeries does; it does not fill down to each point's low value.
namespace LiveChartsCore.SkiaSharpView;

public class RangeLineSeries<TModel> : LineSeries<TModel>
{
}
