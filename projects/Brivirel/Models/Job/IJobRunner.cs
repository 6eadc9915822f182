/*
 * Declares the contract for running a work job and reading its outcome, together with a factory
 * for runners and an exception for failed results passes. A runner exposes setters for the work
 * folder, title and Telchar options, an asynchronous RunInterpret, and getters for errors,
 * chi-squared, divergence, chart data and results. IsRunning gives the current state and
 * IsRunningChanges streams its changes. The factory binds each runner to a terminal progress
 * callback and an optional live callback.
 */
namespace Brivirel.Models.Job;

using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Brivirel.Models.Basic;
using Pelrenia;
using Pelrenia.Runs;
using Pelrenia.Results;

public sealed class ResultsPassException : Exception
{
    /// <summary>
    /// The first exception becomes InnerException, or null when the list is empty; the Exceptions
    /// property keeps the whole list.
    /// </summary>
    public ResultsPassException(IReadOnlyList<Exception> exceptions)
        : base("The results pass of the last run failed.", exceptions.Count > 0 ? exceptions[0] : null)
    {
        Exceptions = exceptions;
    }

    public IReadOnlyList<Exception> Exceptions { get; }
}

public interface IJobRunner
{
    public bool IsRunning { get; }
    public IObservable<bool> IsRunningChanges { get; }
    public void SetWork(string folder, string title);
    public void SetTelcharOptions(TelcharWorkOptions options);
    public Task RunInterpret(char mode, string sinText);
    public WorkRunPersistenceDecision? LastRunDecision { get; }
    public Task<string?> CompleteRunHistoryAsync(string appliedText);
    public Queue<Exception> GetException();
    public WorkRunExceptionStage LastExceptionStage { get; }
    public IReadOnlyList<Error> GetErrors();
    public string GetSinText();
    public double GetChi2();
    public bool LastRunDiverged { get; }
    public double[][][] GetExperimentalErrors();
    public PelreniaChartData GetChartData();
    public Task<ResultsMain> GetResults();
    public Task<PelreniaOptionalChartData> GetPhasesData();
    public Task<PelreniaOptionalChartData> GetBackgroundsData();
    public Task<PelreniaOptionalChartData> GetReflectionsData();
    public Task<PelreniaOptionalChartData> GetWhiteData();
}

public interface IJobRunnerFactory
{
    /// <summary>
    /// liveUpdate defaults to null, so a caller may pass only the terminal progress callback.
    /// </summary>
    public IJobRunner Create(
        Action<PelreniaProgressArgument> terminalUpdate,
        Action<string, PelreniaChartData>? liveUpdate = null);
}
