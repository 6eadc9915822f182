using LiveChartsCore;

namespace Brivirel.ViewModels.DiffractogramProcessing;

// A series list paired with the single marker series shared across them.
internal sealed record ChartSeriesResult(ISeries[] Series, ISeries PeakSeries);
