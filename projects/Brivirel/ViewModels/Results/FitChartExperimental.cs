namespace Brivirel.ViewModels.Results;

using System.Collections.ObjectModel;
using LiveChartsCore.Defaults;
using global::Pelrenia.Results;

/// <summary>
/// One phase of a fitted experimental, with the tick marks of its reflections.
/// </summary>
public sealed record FitChartPhase(
    string Label,
    ResultsPhase Source,
    ObservableCollection<ObservablePoint> Ticks);

/// <summary>
/// A reflection picked on the chart, together with the reflections of the same phase that overlap it.
/// </summary>
public sealed record FitChartPick(
    ResultsPhase Phase,
    IReadOnlyList<ResultsReflection> Overlapping,
    ResultsReflection Selected);

/// <summary>
/// The curves of one experimental and the phases drawn under it.
/// </summary>
public sealed record FitChartExperimental(
    string Label,
    ObservableCollection<ObservablePoint> Observed,
    ObservableCollection<ObservablePoint> Calculated,
    ObservableCollection<ObservablePoint> Difference,
    IReadOnlyList<FitChartPhase> Phases)
{
    /// <summary>
    /// The result this chart set came from, if one was found.
    /// </summary>
    public ResultsData? Source { get; init; }

    /// <summary>
    /// The y position of the first phase's tick row.
    /// </summary>
    public double FirstTickRowY { get; init; }
}
