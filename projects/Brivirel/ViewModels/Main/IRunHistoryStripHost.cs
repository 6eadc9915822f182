using System;
using System.Reactive;
using Unit = ReactiveUI.Primitives.RxVoid; // ReactiveUI 26 commands take and give RxVoid
using System.Threading.Tasks;
using Pelrenia.Runs;

namespace Brivirel.ViewModels.Main
{
    // What the run-history strip reads from the window: the model page visibility, the history
    // store, the event that refreshes the strip, whether results can open, the work folder,
    // and the two window-side actions — opening the history popup and reporting a failure.
    public interface IRunHistoryStripHost
    {
        IObservable<bool> IsModelPageChanges { get; }

        IObservable<Unit> HistoryChanges { get; }

        /// <summary>
        /// This stream sets whether the strip may open results.
        /// </summary>
        IObservable<bool> CanOpenResultsChanges { get; }

        /// <summary>
        /// WorkFolder is null when no work is open.
        /// </summary>
        string? WorkFolder { get; }

        IRunHistoryStore Store { get; }

        void OpenHistory();

        Task ReportExceptionAsync(Exception ex, string messageExtra, string? userMessage, bool notifyUser);
    }
}
