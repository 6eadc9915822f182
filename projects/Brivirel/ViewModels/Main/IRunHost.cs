using System;
using System.Threading.Tasks;
using Brivirel.ViewModels.Base;
using Brivirel.ViewModels.LiveCharts;
using Brivirel.ViewModels.Diffractogram;
using Brivirel.ViewModels.Pelrenia;

namespace Brivirel.ViewModels.Main
{
    // What a run expects from the window: the editor, terminal, chart and
    // diffractogram targets, the run-state and result setters, the run-quality
    // record, the switch from the diffractogram to the editor, notifications,
    // confirmation, exception reporting and the run-failure report.
    public interface IRunHost
    {
        IRunEditor Editor { get; }

        IRunTerminal Terminal { get; }

        IRunChartTarget EditorChart { get; }

        IRunDiffractogramTarget Diffractogram { get; }

        void SetRunning(bool isRunning);

        /// <summary>
        /// A null chi2 clears the shown value.
        /// </summary>
        void SetChi2(double? chi2);

        void SetTelcharRunning(bool isRunning);

        void SetHasPelreniaResult(bool hasResult);

        /// <summary>
        /// Rwp is optional, but chi2 is always given.
        /// </summary>
        void RecordRunQuality(float chi2, float? rwp);

        void ShowEditorInsteadOfDiffractogram();

        void Notify(byte severity, string message, bool showBalloon);

        Task<bool?> ConfirmAsync(string message);

        Task ReportExceptionAsync(Exception ex, string messageExtra, string? userMessage, bool notifyUser);

        /// <summary>
        /// It returns whether the failure notification was shown.
        /// </summary>
        bool NotifyRunFailure(RunFailureNotice notice, string details, Exception? exception);

        RunFailureEnvironment FailureEnvironment { get; }
    }
}
