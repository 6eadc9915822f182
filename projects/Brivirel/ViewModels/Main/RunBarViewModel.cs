/*
 * Turns the host's run streams into the text and flags of the status-bar run bar, and exposes
 * commands that start runs in each mode or stop them. The constructor wires each mode command to
 * host.Run and subscribes to the host's observables. Every run event then flows through
 * OnRunEvent. A start resets the counters and starts an elapsed clock, progress counts updates and
 * refreshes χ² with its trend, and a finish stops the clock and posts a notification. The fields
 * chi2InRun, clock and startedAt carry state from one event to the next within a run.
 */
using System;
using System.Reactive;
using Unit = ReactiveUI.Primitives.RxVoid; // ReactiveUI 26 commands take and give RxVoid
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using BaseLibrary;
using Brivirel.ViewModels.Base;
using ReactiveUI;

namespace Brivirel.ViewModels.Main
{
    /// <summary>
    /// Drives the run progress bar that hangs in the status bar. It reports the whole application's run — the model being interpreted or refined,
    /// whether started from the model viewer or by the AI agent — so it is kept here, where every page can reach it, rather than inside the model
    /// viewer it reports on.
    /// </summary>
    public sealed partial class RunBarViewModel : ViewModelBase
    {
        /// <summary>
        /// Held statically because the static FinishedMessage and FormatChi2 both format through
        /// it, so no instance is needed to build a finish message.
        /// </summary>
        private static readonly Brivirel.Business.Results.IResultFormatting Formatting = new Brivirel.Business.Results.ResultFormatting();
        private readonly IRunBarHost host;
        private readonly IScheduler scheduler;
        /// <summary>
        /// The running one-second ticker, or null when no clock is running; StopClock uses the null
        /// to tell whether there is anything to stop.
        /// </summary>
        private IDisposable? clock;
        private DateTimeOffset startedAt;
        /// <summary>
        /// False from a run's start until its first χ² is recorded, so the first update of a run is
        /// not compared against the χ² left over from the previous run.
        /// </summary>
        private bool chi2InRun;

        public RunBarViewModel(IRunBarHost host, IScheduler? scheduler = null, RunHistoryStripViewModel? historyStrip = null)
        {
            ArgumentNullException.ThrowIfNull(host);
            this.host = host;
            HistoryStrip = historyStrip;
            // Tests can pass their own scheduler to control time. Both the clock's ticks and its
            // readings of Now come from this scheduler.
            this.scheduler = scheduler ?? RxSchedulers.MainThreadScheduler.AsScheduler();
            // Every host stream is checked here, so a host that leaves one null fails at
            // construction instead of at the later Subscribe.
            IObservable<RunEvent> runEvents = host.RunEvents ?? throw new ArgumentNullException(nameof(host.RunEvents));
            IObservable<bool> canRun = host.CanRunChanges ?? throw new ArgumentNullException(nameof(host.CanRunChanges));
            IObservable<bool> isRunning = host.IsRunningChanges ?? throw new ArgumentNullException(nameof(host.IsRunningChanges));
            IObservable<string> workTitle = host.WorkTitleChanges ?? throw new ArgumentNullException(nameof(host.WorkTitleChanges));
            IObservable<bool> showsRunBar = host.ShowsRunBarChanges ?? throw new ArgumentNullException(nameof(host.ShowsRunBarChanges));

            // Each mode command passes its letter to host.Run and is enabled only while the latest
            // canRun value is true.
            InterpretCommand = Mode('I', canRun);
            StepCommand = Mode('S', canRun);
            WalkCommand = Mode('W', canRun);
            MarathonCommand = Mode('M', canRun);
            TelcharCommand = Mode('T', canRun);
            // Stop is enabled only while the host reports a run in progress.
            StopCommand = ReactiveCommand.CreateFromTask(host.StopAsync, isRunning);
            // Failures of the stop task are routed to the host's exception report instead of
            // ReactiveUI's default handler for unobserved command errors.
            StopCommand.ThrownExceptions.Subscribe(ex => this.host.ReportExceptionAsync(ex, "[GOS] Run bar Stop", null, true));

            isRunning.Subscribe(running => IsRunning = running);
            workTitle.Subscribe(title => WorkTitle = title);
            showsRunBar.Subscribe(visible => IsVisible = visible);
            // Every run event, from either the model viewer or the agent, arrives through this one
            // handler.
            runEvents.Subscribe(OnRunEvent);
        }

        /// <summary>The record of this project's runs drawn along the bottom of the window. <c>Null</c> only in a test window that needs no history.</summary>
        public RunHistoryStripViewModel? HistoryStrip { get; }

        public ReactiveCommand<Unit, Unit> InterpretCommand { get; }
        public ReactiveCommand<Unit, Unit> StepCommand { get; }
        public ReactiveCommand<Unit, Unit> WalkCommand { get; }
        public ReactiveCommand<Unit, Unit> MarathonCommand { get; }
        public ReactiveCommand<Unit, Unit> TelcharCommand { get; }
        public ReactiveCommand<Unit, Unit> StopCommand { get; }

        [Reactive]
        public partial string? CurrentMode { get; private set; }

        [Reactive]
        public partial string? CurrentModeToolTip { get; private set; }

        [Reactive]
        public partial bool IsRunning { get; private set; }

        /// <summary>Whether the host shows the run bar.</summary>
        [Reactive]
        public partial bool IsVisible { get; private set; }

        [Reactive]
        public partial string? WorkTitle { get; private set; }

        [Reactive]
        public partial double? Chi2 { get; private set; }

        [Reactive]
        public partial string Chi2Text { get; private set; } = string.Empty;

        /// <summary>How χ² moved over the latest update, <see cref="RunTrend"/>.</summary>
        [Reactive]
        public partial RunTrend Chi2Trend { get; private set; }

        /// <summary>
        /// χ²'s movement as it reads on the bar — an arrow — and empty while no two updates have been compared.
        /// </summary>
        [Reactive]
        public partial string Chi2TrendText { get; private set; } = string.Empty;

        /// <summary>The number of updates in the current run, zero before any has arrived.</summary>
        [Reactive]
        public partial int Updates { get; private set; }

        [Reactive]
        public partial string UpdatesText { get; private set; } = string.Empty;

        [Reactive]
        public partial string ElapsedText { get; private set; } = string.Empty;

        /// <summary>The AI agent's current run as the readable path of the file it is reading — empty while no agent run is underway.</summary>
        [Reactive]
        public partial string AgentRunText { get; private set; } = string.Empty;

        /// <summary>
        /// With running false the text is empty whatever the path. For example, (null, true) gives
        /// "AI agent running" and ("a/b.txt", true) gives "AI agent running: a/b.txt".
        /// </summary>
        public void SetAgentRun(string? readablePath, bool running)
        {
            AgentRunText = !running
                ? string.Empty
                : string.IsNullOrWhiteSpace(readablePath)
                    ? "AI agent running"
                    : "AI agent running: " + readablePath;
        }

        /// <summary>
        /// Builds one run command for a mode letter. Its failures are reported under a source
        /// tagged with that letter, for example "[GOS] Run bar W".
        /// </summary>
        private ReactiveCommand<Unit, Unit> Mode(char mode, IObservable<bool> canRun)
        {
            ReactiveCommand<Unit, Unit> command = ReactiveCommand.Create(() => host.Run(mode), canRun);
            command.ThrownExceptions.Subscribe(ex => host.ReportExceptionAsync(ex, "[GOS] Run bar " + mode, null, true));
            return command;
        }

        /// <summary>
        /// An unrecognised letter falls back to the letter itself, so 'x' reads "x". The 'r' reload
        /// mode has a name here although no command on this bar starts it.
        /// </summary>
        public static string ModeName(char mode) => mode switch
        {
            'I' => "Interpret",
            'S' => "Step",
            'W' => "Walk",
            'M' => "Marathon",
            'T' => "Telchar",
            'r' => "Reload objects",
            _ => mode.ToString()
        };

        /// <summary>States what the mode does — read aloud it is the difference between choosing a walk and choosing a marathon.</summary>
        public static string? ModeToolTip(char mode) => mode switch
        {
            'I' => "Read the model and compute the pattern once, without refining.",
            'S' => "One least-squares cycle.",
            'W' => "Refine until the model converges.",
            'M' => "A sequence of walks with increasing freedom.",
            'T' => "Automatic refinement guided by the engine.",
            'r' => "Clear the engine's objects and results. The next run builds every object again from the Pelrenia inscription.",
            _ => null
        };

        #region Pelrenia events

        /// <summary>
        /// Event types not matched below are ignored. A RunFailed only notifies and leaves the
        /// clock and the current mode as they were.
        /// </summary>
        private void OnRunEvent(RunEvent runEvent)
        {
            switch (runEvent)
            {
                case RunStarted started:
                    CurrentMode = ModeName(started.Mode);
                    CurrentModeToolTip = ModeToolTip(started.Mode);
                    Updates = 0;
                    UpdatesText = string.Empty;
                    // Together with clearing chi2InRun, this makes the run's first χ² value read
                    // as Flat instead of a move from the last run.
                    Chi2Trend = RunTrend.Flat;
                    chi2InRun = false;
                    StartClock();
                    break;
                case RunProgress progress:
                    // Only progress events are counted, so the total includes neither the start
                    // nor the finish.
                    Updates++;
                    UpdatesText = "Updates: " + Updates.ToString(System.Globalization.CultureInfo.InvariantCulture);
                    SetChi2(progress.Chi2);
                    break;
                case RunFailed failed:
                    ShowFailure(failed);
                    break;
                case RunFinished finished:
                    // The clock is stopped first so the elapsed text settles on the run's final
                    // duration.
                    StopClock();
                    CurrentMode = null;
                    CurrentModeToolTip = null;
                    // The finishing χ² is compared with the last progress value. If no progress
                    // arrived, chi2InRun is still false and the trend stays Flat.
                    SetChi2(finished.Chi2);
                    // Reloading objects ('r') and runs without a result end silently. Other
                    // finishes post a notice whose action opens the results page.
                    if (finished.HasResult && finished.Mode != 'r')
                    {
                        host.Notify(GOSMessageType.Information, FinishedMessage(finished), showBalloon: true, "Open results", () => host.ShowPage(MainPage.Results));
                    }
                    break;
            }
        }

        /// <summary>
        /// Records χ² and the direction it has moved: lower is <see cref="RunTrend.Down"/>, higher is <see cref="RunTrend.Up"/>, and nothing to compare
        /// with — the first update of a run — is <see cref="RunTrend.Flat"/>.
        /// </summary>
        private void SetChi2(double? chi2)
        {
            // For example, an in-run χ² of 2.5 followed by 2.1 gives Down and "↓". A null on
            // either side, or an equal value, gives Flat and an empty arrow.
            double? previous = chi2InRun ? Chi2 : null;
            chi2InRun = true;
            Chi2Trend = (previous, chi2) switch
            {
                (double earlier, double now) when now < earlier => RunTrend.Down,
                (double earlier, double now) when now > earlier => RunTrend.Up,
                _ => RunTrend.Flat
            };
            Chi2TrendText = Chi2Trend switch { RunTrend.Down => "↓", RunTrend.Up => "↑", _ => string.Empty };
            Chi2 = chi2;
            Chi2Text = chi2 is null ? string.Empty : "χ² " + FormatChi2(chi2.Value);
        }

        private void ShowFailure(RunFailed failed)
        {
            if (failed.Line is int line)
            {
                host.Notify(GOSMessageType.Warning,
                    string.Format(System.Globalization.CultureInfo.InvariantCulture, "Syntax error at line {0}. The model cannot run until it is fixed.", line), showBalloon: true,
                    string.Format(System.Globalization.CultureInfo.InvariantCulture, "Go to line {0}", line), () =>
                    {
                        host.ShowPage(MainPage.Model);
                        host.GoToModelLine(line);
                    });
            }
            else
            {
                // Without a line number, the action can only open the model page.
                host.Notify(GOSMessageType.Warning, "Syntax error in the model. The model cannot run until it is fixed.", showBalloon: true,
                    "Open model", () => host.ShowPage(MainPage.Model));
            }
        }

        /// <summary>
        /// For example, a Walk finish carrying both measures reads "Walk finished. χ² …, Rwp …".
        /// With neither χ² nor Rwp it is just "Walk finished."
        /// </summary>
        internal static string FinishedMessage(RunFinished finished)
        {
            string message = ModeName(finished.Mode) + " finished.";
            // Sized for the two measures a finish can carry.
            var measures = new System.Collections.Generic.List<string>(2);
            if (finished.Chi2 is double chi2)
            {
                measures.Add("χ² " + FormatChi2(chi2));
            }
            if (finished.Rwp is float rwp)
            {
                measures.Add("Rwp " + Formatting.RFactor(rwp));
            }
            return measures.Count == 0 ? message : message + " " + string.Join(", ", measures);
        }

        #endregion

        private static string FormatChi2(double chi2) => Formatting.Chi2Work(chi2);

        #region Clock

        /// <summary>
        /// Any earlier clock is disposed first, so a start that arrives without a prior finish
        /// leaves only one ticker. Each tick measures scheduler.Now against startedAt instead of
        /// counting ticks.
        /// </summary>
        private void StartClock()
        {
            this.clock?.Dispose();
            startedAt = scheduler.Now;
            ElapsedText = FormatElapsed(TimeSpan.Zero);
            clock = Observable.Interval(TimeSpan.FromSeconds(1), scheduler)
                .Subscribe(_ => ElapsedText = FormatElapsed(scheduler.Now - startedAt));
        }

        /// <summary>
        /// A second finish with no clock running returns early and keeps the elapsed text it
        /// already shows. Otherwise the text is recomputed once more at the moment of stopping.
        /// </summary>
        private void StopClock()
        {
            if (clock is null)
            {
                return;
            }
            clock.Dispose();
            clock = null;
            ElapsedText = FormatElapsed(scheduler.Now - startedAt);
        }

        /// <summary>
        /// Minutes are total minutes and do not wrap at the hour. For example, 75 s gives "01:15"
        /// and 3725 s gives "62:05".
        /// </summary>
        internal static string FormatElapsed(TimeSpan elapsed) =>
            ((int)elapsed.TotalMinutes).ToString("00", System.Globalization.CultureInfo.InvariantCulture) + ":" +
            elapsed.Seconds.ToString("00", System.Globalization.CultureInfo.InvariantCulture);

        #endregion
    }
}
