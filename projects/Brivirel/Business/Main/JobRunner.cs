using BaseLibrary;
using Brivirel.Models.Job;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Subjects;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using BaseLibrary.Text;
using Brivirel.Models.Basic;
using Pelrenia;
using Pelrenia.Results;
using Pelrenia.Runs;
using Pelrenia.Telchar;
using Pelrenia.Workspace;
using Pelrenia.Interpreter;

namespace Brivirel.Business.Main;

/// <summary>Bridges the presentation to the engine's <see cref="IWorkRunner"/>: runs an operation and
/// raises its rendered progress/terminal lines, reporting errors as exceptions.</summary>
public class JobRunner : IJobRunner
{
	/// <summary>The engine's run strategy, raising its rendered output through the terminal
	/// update callback.</summary>
	private readonly IWorkRunner runner;

	private readonly IWorkRunPersistence persistence;
	private readonly IProgress<TelcharMessage> telcharProgress;
	private bool telcharFirstLine;
	private readonly Action<string, PelreniaChartData>? telcharLiveUpdate;
	private CancellationTokenSource? telcharCts;
	private TelcharWorkOptions? telcharWorkOptions;

	public JobRunner(Action<PelreniaProgressArgument> TerminalUpdate, Action<string, PelreniaChartData>? telcharLiveUpdate = null, ITelchar? telchar = null, IWorkRunPersistence? persistence = null, IInterpreter? interpreter = null, IRunHistoryRecorder? runHistory = null)
	{
		runner = new WorkRunner(new Progress<PelreniaProgressArgument>(TerminalUpdate), interpreter, telchar ?? new Telchar());
		this.persistence = persistence ?? new WorkRunPersistence();
		this.runHistory = runHistory;
		this.telcharLiveUpdate = telcharLiveUpdate;
		// Progress captures the constructing context, so on a UI thread this callback runs there
		// rather than on the engine's thread.
		telcharProgress = new Progress<TelcharMessage>(message =>
		{
			// Only the first Telchar line of a mode T run gets a leading newline; the flag is
			// cleared at once, so later lines arrive with just their trailing newline.
			var prefix = telcharFirstLine ? Environment.NewLine : string.Empty;
			telcharFirstLine = false;

			TerminalUpdate(new PelreniaProgressArgument
			{
				Terminal = $"{prefix}{message}{Environment.NewLine}"
			});
		});
	}

	/// <summary>The persistence decision for the last completed run.</summary>
	public WorkRunPersistenceDecision? LastRunDecision { get; private set; }

	private readonly BehaviorSubject<bool> isRunning = new(false);

	public bool IsRunning
	{
		get => isRunning.Value;

		set
		{
			// Setting the same value again raises nothing, so subscribers see only real changes.
			if (isRunning.Value != value)
				isRunning.OnNext(value);
		}
	}

	/// <summary>
	/// A BehaviorSubject replays the current value, so a new subscriber learns the running state at
	/// once.
	/// </summary>
	public IObservable<bool> IsRunningChanges => isRunning;

	/// <summary>The live interpreter, reached through the runner's opened session.</summary>
	private IInterpreter interpreter => runner.Interpreter;

	private WorkRunOutcome? lastOutcome;

	/// <summary>Whether the engine reports that the experimental data changed.</summary>
	private bool ChangedExp { get; set; }

	private double[][][]
		x,
		y,
		yc,
		yb,
		re;

	private List<string>? experimentalLabels;

	// Run-history tracking: the optional recorder and the in-flight state between `RunInterpret`,
	// `SetWork`, and `CompleteRunHistoryAsync`.
	private readonly IRunHistoryRecorder? runHistory;

	private string? workFolder;
	private RunHistoryPending? pendingHistory;
	private string? historyBeginFailure;
	private WorkRunOutcome? historyOutcome;
	private string? historyNotCompleted;
	private long? historyDurationMs;
	private (string Work, int RunNumber)? recordedRun;

	/// <summary>Whether the last <see cref="GetResults"/> failed in the results pass; it overrides
	/// the run outcome's stage.</summary>
	private bool resultsPassFailed;

	private bool needGetData;

	/// <summary>Runs one engine operation as a <see cref="WorkRunRequest"/>: raises its rendered
	/// output and reports its errors as exceptions. While a run is in progress, a Waste call
	/// cancels it and any other call is ignored.</summary>
	public async Task RunInterpret(char mode, string sinText)
	{
		// A call during a run never starts a second one; only 'W' acts, cancelling the token, and
		// it still returns without running.
		if (IsRunning)
		{
			// A Waste run observes its cancellation through the token the runner hands the engine,
			// which cancels the interpreter's pass (not the interpreter Telchar leaves idle, whose
			// cancel would stop its next pass).
			if (mode == 'W')
			{
				telcharCts?.Cancel();
			}

			return;
		}

		IsRunning = true;

		try
		{
			// In Telchar mode T the first Telchar line is set apart from the preceding output
			// by a newline.
			telcharFirstLine = mode == 'T';

			// The previous source is disposed only here, once no run is using it.
			telcharCts?.Dispose();
			telcharCts = new CancellationTokenSource();

			var request = new WorkRunRequest(sinText, mode)
			{
				SnapshotChart = false,
				HarvestResults = false,
				TelcharSettings = Map(telcharWorkOptions),
				TelcharProgress = telcharProgress,
				OnParameterRefined = update => telcharLiveUpdate?.Invoke(update.Inscription, update.ChartData)
			};

			// Cleared per run, so a results failure from an earlier run does not colour
			// LastExceptionStage.
			resultsPassFailed = false;

			// Begins before the clock starts, so the recorded duration excludes the history read.
			await BeginRunHistory(mode, sinText);

			var clock = System.Diagnostics.Stopwatch.StartNew();

			try
			{
				lastOutcome = await runner.RunAsync(request, telcharCts.Token);
			}
			catch (Exception exc)
			{
				// The run died before an outcome existed: the history entry still finalises,
				// against the exception's message.
				historyNotCompleted = exc.Message;
				// Rethrown after recording the message; IsRunning and needGetData are still reset
				// by the outer finally.
				throw;
			}
			finally
			{
				// Duration is kept on both success and failure.
				historyDurationMs = clock.ElapsedMilliseconds;
			}

			historyOutcome = lastOutcome;

			// Decide what the run persists, from the recorded outcome.
			LastRunDecision = persistence.Decide(
				WorkRunFacts.From(mode, lastOutcome));

			ChangedExp = lastOutcome.ExperimentalChanged;
		}
		finally
		{
			IsRunning = false;
			// Set even after a failed run, so the next chart read refreshes the snapshots.
			needGetData = true;
		}
	}

	/// <summary>Begins a refinement run's history entry before the run starts, off the UI context.
	/// A failure is captured and described but never thrown.</summary>
	private async Task BeginRunHistory(char mode, string sinText)
	{
		// All in-flight history state is cleared first, so a run that does not record leaves
		// nothing from the previous one.
		pendingHistory = null;
		historyBeginFailure = null;
		historyOutcome = null;
		historyNotCompleted = null;
		historyDurationMs = null;
		recordedRun = null;

		// Only refinement modes with a recorder and a set work folder are recorded; others leave
		// pendingHistory null.
		if (runHistory is null || string.IsNullOrEmpty(workFolder) || !WorkRunModes.IsRefinement(mode))
			return;

		// Captured into a local so the background task is not affected if SetWork changes the
		// field meanwhile.
		var work = workFolder!;

		try
		{
			pendingHistory = await Task.Run(() => runHistory.Begin(work, "gui", mode, sinText));
		}
		catch (Exception exc)
		{
			historyBeginFailure = $"the run history could not be read: {exc.Message}";
		}
	}

	/// <summary>Closes a pending history entry into a run with a number, with the text applied to the
	/// work, or <c>null</c>. Returns the notice to show, or <c>null</c> for nothing to say. The
	/// recorder runs off the UI context.</summary>
	public async Task<string?> CompleteRunHistoryAsync(string? appliedText)
	{
		// Taken and cleared up front, so a second call finds nothing pending and returns null.
		var pending = pendingHistory;
		var beginFailure = historyBeginFailure;
		pendingHistory = null;
		historyBeginFailure = null;

		// With no pending entry, the begin failure text, or null, is the only notice.
		if (pending is null || runHistory is null)
			return beginFailure;

		// historyOutcome is null when the run threw; historyNotCompleted then carries the
		// exception message.
		var facts = WorkRunFacts.From(pending.Mode, historyOutcome, historyNotCompleted);
		var decision = persistence.Decide(facts);
		var advice = historyOutcome?.Alerts.Select(a => a.ErrorToString()).ToArray();

		var info = new RunHistoryRunInfo(EngineVersion, advice, DurationMs: historyDurationMs);

		var recorder = runHistory;

		try
		{
			// ConfigureAwait(false) means the rest of this method may run off the UI context.
			var result = await Task.Run(() => recorder!.Complete(pending, facts, decision, appliedText, summary: null, info)).ConfigureAwait(false);

			if (result is { Ok: true, Number: { } run })
			{
				// Remembered so the summary attaches to this numbered run, whether or not its
				// results page is ever opened.
				recordedRun = (pending.Work, run);
				await AttachRunSummary();
				return null;
			}

			return result?.Error ?? "the run history did not record the run";
		}
		catch (Exception exc)
		{
			return exc.Message;
		}
	}

	/// <summary>The entry assembly's version, for run-record provenance.</summary>
	private static string EngineVersion => Assembly.GetEntryAssembly()?.GetName().Version?.ToString() ?? "0.0.0";

	/// <summary>The presentation's settable Telchar options → the workspace settings record that
	/// reaches the engine; <c>null</c> stays <c>null</c>.</summary>
	private static TelcharWorkSettings? Map(TelcharWorkOptions? options)
		=> options is null
			? null
			: new TelcharWorkSettings(
				options.AllowEditInscription,
				options.ProcessPreferredOrientation,
				options.IsLatticeStandard,
				options.RefineInstrumentParameters,
				options.RunFinalMarathon,
				options.EnforcePhysicalDisplacement,
				options.ConvertUisoToUanis,
				TelcharWorkSettings.ClampRestartCount(options.RestartCount));

	/// <summary>The interpreter's collected exceptions.</summary>
	public Queue<Exception> GetException() => interpreter.GetExceptions();

	/// <summary>The failed run's pass stage: a failed results read reports the results stage,
	/// otherwise the run outcome's stage applies.</summary>
	public WorkRunExceptionStage LastExceptionStage
		=> resultsPassFailed ? WorkRunExceptionStage.Results : (lastOutcome?.ExceptionStage ?? WorkRunExceptionStage.None);

	/// <summary>Reads the engine's chart data into the snapshots at most once per run. The flag is
	/// cleared even when the read fails, so a failed read is not retried.</summary>
	private void GetData()
	{
		// Repeated chart reads within one run reuse the snapshot fields.
		if (!needGetData)
			return;

		try
		{
			// Reset first so a failing read leaves ChangedExp false rather than the earlier value.
			ChangedExp = false;

			var data = interpreter.GetChartData();
			var (x, y, yc, yb, re) = data;

			this.x = x;
			this.y = y;
			this.yc = yc;
			this.yb = yb;
			this.re = re;
			// Reuses the label list when it already is a List<string>; otherwise copies it.
			experimentalLabels = data.Labels as List<string> ?? new List<string>(data.Labels);
			ChangedExp = data.ExperimentalChanged;
		}
		finally
		{
			needGetData = false;
		}
	}

	/// <summary>The chart data from the engine's latest snapshots, together with χ².</summary>
	public PelreniaChartData GetChartData()
	{
		GetData();

		// experimentalLabels is asserted non-null; before any successful read, it and the arrays
		// can be null.
		return new PelreniaChartData(x, y, yc, yb, re, experimentalLabels!, ChangedExp, GetChi2());
	}

	public Task<PelreniaOptionalChartData> GetPhasesData() => runner.GetOptionalChartDataAsync('1');
	public Task<PelreniaOptionalChartData> GetBackgroundsData() => runner.GetOptionalChartDataAsync('2');
	public Task<PelreniaOptionalChartData> GetReflectionsData() => runner.GetOptionalChartDataAsync('3');
	public Task<PelreniaOptionalChartData> GetWhiteData() => runner.GetOptionalChartDataAsync('4');

	/// <summary>Points the engine at the work folder and resets the run tracking and the data
	/// snapshots.</summary>
	public void SetWork(string folder, string title)
	{
		// The engine is repointed first, then every per-work field is reset.
		runner.SetWork(folder, title);

		// A pending history entry belongs to the work it was begun on, never to a new one.
		workFolder = folder;
		pendingHistory = null;
		historyBeginFailure = null;
		recordedRun = null;
		lastOutcome = null;
		resultsPassFailed = false;
		LastRunDecision = null;

		x = null;
		y = null;
		yc = null;
		yb = null;
		re = null;
		experimentalLabels?.Clear();
		// True after a work change, so consumers treat the experimental data as new until the next
		// read.
		ChangedExp = true;
	}

	/// <summary>The Telchar-refinement options the next runs take as their settings, read at run time.</summary>
	public void SetTelcharOptions(TelcharWorkOptions options) => telcharWorkOptions = options;

	/// <summary>The engine's structured errors.</summary>
	public IReadOnlyList<Error> GetErrors() => interpreter.GetErrors();

	/// <summary>The loaded work's live Sin text.</summary>
	public string GetSinText() => interpreter.GetSinText();

	public async Task<ResultsMain?> GetResults()
	{
		// Runs with no cancellation token.
		var outcome = await runner.GetResultsAsync(default);

		if (outcome.Exceptions.Count > 0)
		{
			// A failed results read is the results pass's own fault.
			resultsPassFailed = true;
			// Sets the flag before throwing, so LastExceptionStage reports Results.
			throw new ResultsPassException(outcome.Exceptions);
		}

		return outcome.Results;
	}

	/// <summary>Best-effort attachment of the run summary to the recorded run; a failure is
	/// ignored.</summary>
	private async Task AttachRunSummary()
	{
		// Attaches only once per recorded run; the tuple is cleared before the attempt.
		if (runHistory is null || recordedRun is not (var work, var runNumber))
			return;

		recordedRun = null;
		// Read on the calling context before switching to the background task.
		var chart = GetChartData();
		var recorder = runHistory;

		try
		{
			// The results pass runs here when nothing asked for it yet; its outcome is cached for
			// the results page.
			if ((await runner.GetResultsAsync(default)).Results is not { } results)
				return;

			await Task.Run(() =>
			{
				var summary = RunHistorySummaryFactory.From(results, chart);
				return recorder!.AttachSummary(work, runNumber, summary);
			});
		}
		catch (Exception)
		{
			// Best effort: the run's record and history entry already stand.
		}
	}

	/// <summary>χ² from the interpreter.</summary>
	public double GetChi2() => interpreter.GetChi2();

	/// <summary>Whether the refinement just run diverged, read from the recorded run outcome.</summary>
	public bool LastRunDiverged => lastOutcome?.Diverged == true;

	/// <summary>The engine's experimental-error grid.</summary>
	public double[][][] GetExperimentalErrors() => interpreter.GetExperimentalErrors();
}
