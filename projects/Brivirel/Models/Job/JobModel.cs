/*
 * Wraps a Pelrenia `Interpreter` and an `ITelchar` refiner behind one reactive object that a GUI
 * can bind to. `RunInterpret` is the entry point for runs. Mode 'T' goes through the Telchar loop
 * and then a plain 'I' pass; other modes go straight to the interpreter. A call with 'W' while a
 * run is active requests cancellation. After each run a flag marks the cached chart arrays as
 * stale, so `GetData` reloads them from the interpreter once. Progress text from both engines goes
 * to the terminal callback given to the constructor.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using Pelrenia;
using Pelrenia.Interpreter;
using Pelrenia.Results;
using Pelrenia.Telchar;

namespace Brivirel.Models.Job;

public class JobModel : ReactiveObject
{
    Progress<PelreniaProgressArgument> pelreniaNotifier;
    Interpreter interpreter = new();

    readonly ITelchar telchar;
    readonly IProgress<TelcharMessage> telcharProgress;
    /// <summary>
    /// Set true at the start of each Telchar run and cleared by its first message, so only that
    /// message gets a leading line break.
    /// </summary>
    bool telcharFirstLine;
    readonly Action<string, PelreniaChartData>? telcharLiveUpdate;
    CancellationTokenSource? telcharCts;

    /// <summary>
    /// Cached chart arrays filled by `GetData`. They are null before the first load and after
    /// `SetWork`.
    /// </summary>
    double[][][]? x, y, yc, yb, re;
    List<string>? experimentalLabels;
    /// <summary>
    /// Set after every run, including failed ones, so the next `GetData` reloads once.
    /// </summary>
    bool needGetData;
    [Reactive] public bool IsRunning { get; set => this.RaiseAndSetIfChanged(ref field, value); }
    public bool ChangedExp { get; private set; }

    public JobModel(Action<PelreniaProgressArgument> TerminalUpdate, Action<string, PelreniaChartData>? telcharLiveUpdate = null, ITelchar? telchar = null)
    {
        // A `Progress<T>` posts to the `SynchronizationContext` captured here, so callbacks run on
        // the constructing thread when it has one.
        pelreniaNotifier = new(TerminalUpdate);
        interpreter.SetProgressNotification(pelreniaNotifier);
        this.telcharLiveUpdate = telcharLiveUpdate;
        this.telchar = telchar ?? new Telchar();
        telcharProgress = new Progress<TelcharMessage>(message =>
        {
            // Example: a first message "step" is sent as "\r\nstep\r\n", and later ones as
            // "step\r\n".
            var prefix = (telcharFirstLine ? "\r\n" : "");
            telcharFirstLine = false;
            TerminalUpdate(new PelreniaProgressArgument() { Terminal = prefix + message + "\r\n" });
        });
    }

    public async Task RunInterpret(char mode, string sinText)
    {
        // While a run is active, no second run starts. Only mode 'W' also signals both engines to
        // stop.
        if (IsRunning)
        {
            if (mode == 'W')
            {
                // Let the active Telchar loop stop and return the best inscription.
                telcharCts?.Cancel();
                interpreter.ExecuteCancel();
            }
            return;
        }

        IsRunning = true;
        try
        {
            if (mode == 'T')
                await RunTelchar(sinText);
            else
                await interpreter.ExecuteTaskAsync(mode, sinText);
            // Reached only when the run finishes without throwing.
            ChangedExp = interpreter.IsExperimentalChanged();
        }
        catch (Exception)
        {
            throw;
        }
        finally
        {
            // Runs on success and on exception, so the model is unlocked and cached data is
            // reloaded either way.
            IsRunning = false;
            needGetData = true;
        }
    }

    /// <summary>
    /// Last inscription reported by `OnParameterRefined`. It is the fallback when the loop is
    /// cancelled.
    /// </summary>
    string? telcharLastInscription;

    /// <summary>
    /// Telchar loop on the inscription, then a final plain pass that builds the chart data.
    /// </summary>
    async Task RunTelchar(string sinText)
    {
        telchar.ResetRefinementMemory();
        telcharFirstLine = true;
        telcharLastInscription = null;
        // The previous run's token source is disposed before a new one replaces it for this run.
        telcharCts?.Dispose();
        telcharCts = new CancellationTokenSource();
        // This is null until `SetTelcharOptions` is called. `AllowEditInscription` then falls back
        // to a literal true, not to the default record.
        var work = telcharWorkOptions;
        var options = TelcharRunOptions.Default with
        {
            MaxSteps = 1000,
            Progress = telcharProgress,
            // Null coalescing keeps the values of TelcharRunOptions.Default when no options are set.
            AllowEditInscription = work?.AllowEditInscription ?? true,
            ProcessPreferredOrientation = work?.ProcessPreferredOrientation ?? TelcharRunOptions.Default.ProcessPreferredOrientation,
            IsLatticeStandard = work?.IsLatticeStandard ?? TelcharRunOptions.Default.IsLatticeStandard,
            RefineInstrumentParameters = work?.RefineInstrumentParameters ?? TelcharRunOptions.Default.RefineInstrumentParameters,
            OnParameterRefined = u => { telcharLastInscription = u.Inscription; telcharLiveUpdate?.Invoke(u.Inscription, u.ChartData); },
        };
        string finalInscription;
        try
        {
            var loop = await telchar.RunAsync(sinText, options, telcharCts.Token);
            // A result whose `Object` is not a string falls back to the text that was passed in.
            finalInscription = loop.Object as string ?? sinText;
        }
        catch (OperationCanceledException)
        {
            // Stop requested: run with the best inscription found so far.
            finalInscription = telcharLastInscription ?? sinText;
        }
        // Runs after the loop completes or is cancelled. Other exceptions from the loop propagate
        // and skip this pass.
        await interpreter.ExecuteTaskAsync('I', finalInscription);
    }

    public Queue<Exception> GetException()
    {
        return interpreter.GetExceptions();
    }

    public void GetData()
    {
        // Between runs, repeated calls reuse the cached arrays without querying the interpreter.
        if (!needGetData)
            return;
        try
        {
            // Cleared first so a throwing `GetChartData` leaves it false. The `finally` block then
            // stops retries until the next run.
            ChangedExp = false;
            var chartData = interpreter.GetChartData();
            (x, y, yc, yb, re) = chartData;
            // Reuses the labels list when it already is a `List<string>`; otherwise it copies it.
            experimentalLabels = chartData.Labels as List<string> ?? new List<string>(chartData.Labels);
            ChangedExp = chartData.ExperimentalChanged;
        }
        finally
        {
            needGetData = false;
        }
    }

    public PelreniaChartData GetChartData()
    {
        GetData();
        // Chi² is read from the interpreter on each call and is not cached.
        return new(x, y, yc, yb, re, experimentalLabels, ChangedExp, GetChi2());
    }

    /// <summary>
    /// Runs phase calculation in Pelrenia and returns the resulting optional chart (phases only).
    /// </summary>
    public async Task<PelreniaOptionalChartData> GetPhasesData()
    {
        try
        {
            await interpreter.ExecuteTaskAsync('1');
        }
        catch (Exception)
        {
            throw;
        }
        return interpreter.GetOptionalChartData(differenceCurve: true);
    }

    /// <summary>
    /// Runs background calculation in Pelrenia and returns the resulting optional chart (backgrounds only).
    /// </summary>
    public async Task<PelreniaOptionalChartData> GetBackgroundsData()
    {
        try
        {
            await interpreter.ExecuteTaskAsync('2');
        }
        catch (Exception)
        {
            throw;
        }
        return interpreter.GetOptionalChartData(tickTraceCurve: true);
    }

    /// <summary>
    /// Runs diffraction simulation in Pelrenia and returns the resulting optional chart (reflections only).
    /// </summary>
    public async Task<PelreniaOptionalChartData> GetReflectionsData()
    {
        try
        {
            await interpreter.ExecuteTaskAsync('3');
        }
        catch (Exception)
        {
            throw;
        }
        return interpreter.GetOptionalChartData(reflections: true);
    }

    /// <summary>
    /// Clears cached arrays but leaves `needGetData` unchanged, so `GetChartData` returns null
    /// arrays until the next run. `ChangedExp` is set so consumers treat the experimental data as
    /// new.
    /// </summary>
    public void SetWork(string folder, string title)
    {
        interpreter.SetWorkFolder(folder,title);
        telchar.SetWorkFolder(folder, title);
        x = null;
        y = null;
        yc = null;
        yb = null;
        re = null;
        experimentalLabels?.Clear();
        ChangedExp = true;
    }

    /// <summary>
    /// Sets the options for the next Telchar run.
    /// </summary>
    public void SetTelcharOptions(TelcharWorkOptions options)
    {
        // Stored reference is read at the start of each later Telchar run, not applied to one
        // already running.
        telcharWorkOptions = options;
    }

    TelcharWorkOptions? telcharWorkOptions;

    public IReadOnlyList<Error> GetErrors()
    {
        return interpreter.GetErrors();
    }

    public string GetSinText()
    {
        return interpreter.GetSinText();
    }

    public async Task<ResultsMain> GetResults()
    {
        // Mode '0' must run first so the interpreter has results to return.
        await interpreter.ExecuteTaskAsync('0');
        return interpreter.GetResults();
    }

    public double GetChi2()
    {
        return interpreter.GetChi2();
    }
}
