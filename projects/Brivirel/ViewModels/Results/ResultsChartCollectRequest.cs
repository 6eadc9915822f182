using System;
using Pelrenia;
using Pelrenia.Results;

namespace Brivirel.ViewModels.Results;

/// <summary>
/// Everything a chart picture needs to be collected: the chart, the results model it reads from, and
/// the two factories that turn a <see cref="ResultsPhase" /> into a phase view model.
/// </summary>
/// <param name="Results">The model behind the figure.</param>
/// <param name="Chart">The picture's specification.</param>
/// <param name="LivePhase">The factory for the live workspace.</param>
/// <param name="DetachedPhase">The factory for a detached figure.</param>
public sealed record ResultsChartCollectRequest(
    ResultsMain Results,
    PelreniaChartData Chart,
    Func<ResultsPhase, ResultsPhaseViewModel> LivePhase,
    Func<ResultsPhase, ResultsPhaseViewModel> DetachedPhase);
