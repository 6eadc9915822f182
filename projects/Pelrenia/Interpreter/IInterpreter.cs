using Pelrenia.Objects;
using Pelrenia.Results;

namespace Pelrenia.Interpreter;

/// <summary>
/// The engine that runs a work's Pelrenia text: it reads the text, computes the patterns, refines the
/// flagged parameters and gives the chart data, the results and the text with the refined values.
/// </summary>
public interface IInterpreter
{
    void SetWorkFolder(string? folder, string? name);

    void SetProgressNotification(IProgress<PelreniaProgressArgument> progress);

    /// <summary>
    /// Runs a pass: 'I' interpret, 'S' step (one cycle), 'W' walk (Cycles cycles), 'M' marathon (to
    /// convergence), 'D' impact (as interpret), '0' results, '1' phase curves, '2' backgrounds,
    /// '3' reflections, '4' processing traces. A null text runs the pass on the text last read.
    /// </summary>
    Task ExecuteTaskAsync(char pass, string? inscription = null);

    void ExecuteCancel();

    IReadOnlyList<Error> GetErrors();

    Queue<Exception> GetExceptions();

    bool HasPostCalculationExceptionError();

    bool LastCalculationCompleted();

    bool IsExperimentalChanged();

    LastRunInfo? GetLastRunInfo();

    double GetChi2();

    double GetRwp();

    PelreniaChartData GetChartData();

    PelreniaOptionalChartData GetOptionalChartData(bool differenceCurve = false, bool tickTraceCurve = false, bool reflections = false, bool processingTraceCurves = false);

    double[][][] GetExperimentalErrors();

    double[][][] GetExperimentalWeights();

    string GetSinText();

    IReadOnlyList<Error> GetAlerts();

    ResultsMain? GetResults();
}
