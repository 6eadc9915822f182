/*
 * Immutable outcome of one work run, with fit statistics, errors, timing, results and chart data
 * required by the constructor, plus optional details set through init properties.
 */
using System.Collections.Generic;
using Pelrenia.Analysis;
using Pelrenia.Results;

namespace Pelrenia.Runs;

public sealed record WorkRunOutcome(
    double Chi2,
    bool Diverged,
    bool CanceledByUser,
    IReadOnlyList<Error> Errors,
    int InternalExceptionCount,
    bool ExperimentalChanged,
    long ElapsedMilliseconds,
    ResultsMain? Results,
    PelreniaChartData Chart,
    PelreniaOptionalChartData? Reflections,
    string FinalInscription,
    double[][][] ExperimentalErrors,
    string? TelcharMessage)
{
    public StartingPointProbe? StartingPoint { get; init; }

    public double[][][]? ExperimentalWeights { get; init; }

    /// <summary>
    /// Defaults to NaN, so an unset value stays distinguishable from a real zero.
    /// </summary>
    public double Rwp { get; init; } = double.NaN;

    /// <summary>
    /// These exception lists and Alerts default to empty collections rather than null.
    /// </summary>
    public IReadOnlyList<System.Exception> InternalExceptions { get; init; } = [];

    public IReadOnlyList<System.Exception> ResultsPassExceptions { get; init; } = [];

    public WorkRunExceptionStage ExceptionStage { get; init; }

    public bool BestCycleNotRecomputed { get; init; }

    public IReadOnlyList<Error> Alerts { get; init; } = [];
}
