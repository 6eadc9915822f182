using System;
using System.Threading.Tasks;
using Brivirel.ViewModels.Base;

namespace Brivirel.ViewModels.Main
{
    // What the run bar needs from the window: the run events and state
    // observables, the run and stop commands, page switching, navigation to a
    // model line, notifications and exception reporting.
    public interface IRunBarHost
    {
        IObservable<RunEvent> RunEvents { get; }

        IObservable<bool> CanRunChanges { get; }

        IObservable<bool> IsRunningChanges { get; }

        IObservable<string?> WorkTitleChanges { get; }

        /// <summary>
        /// This stream sets whether the run bar is visible.
        /// </summary>
        IObservable<bool> ShowsRunBarChanges { get; }

        /// <summary>
        /// The mode char is passed through as given.
        /// </summary>
        void Run(char mode);

        Task StopAsync();

        void ShowPage(MainPage page);

        // Jumps the model editor to the given line.
        void GoToModelLine(int line);

        // actionText/action are an optional one-line action shown with the
        // notification; null otherwise.
        void Notify(byte severity, string message, bool showBalloon, string? actionText, Action? action);

        Task ReportExceptionAsync(Exception ex, string messageExtra, string? userMessage, bool notifyUser);
    }
}
