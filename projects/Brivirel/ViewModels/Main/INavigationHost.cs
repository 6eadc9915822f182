using System;
using System.Threading.Tasks;

namespace Brivirel.ViewModels.Main
{
    // What the view-side navigation handlers need: state observables for the
    // page commands' CanExecute, the dev-mode flag, the open work's title,
    // page switching, notifications and exception reporting.
    public interface INavigationHost
    {
        /// <summary>
        /// Each stream feeds the CanExecute of a page command.
        /// </summary>
        IObservable<bool> HasWorkChanges { get; }

        IObservable<bool> HasDataFilesChanges { get; }

        IObservable<bool> HasFitResultChanges { get; }

        IObservable<bool> HasResultsChanges { get; }

        IObservable<bool> ModeDevChanges { get; }

        IObservable<string?> WorkTitleChanges { get; }

        void ShowPage(MainPage page);

        /// <summary>
        /// Passing showBalloon false asks for no balloon with the notification.
        /// </summary>
        void Notify(byte severity, string message, bool showBalloon);

        Task ReportExceptionAsync(Exception ex, string messageExtra, string? userMessage, bool notifyUser);
    }
}
