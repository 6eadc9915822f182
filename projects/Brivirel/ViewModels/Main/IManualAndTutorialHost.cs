using System;
using System.Threading.Tasks;
using BaseLibrary;
using Brivirel.Models.Basic;
using Brivirel.ViewModels.Library;

namespace Brivirel.ViewModels.Main
{
    // What the manual + tutorial machinery needs from the window.
    // ReportExceptionAsync(ex, messageExtra, userMessage, notifyUser) keeps the sync machinery
    // testable without reaching into App.
    public interface IManualAndTutorialHost
    {
        /// <summary>
        /// The host gives access to the app state and the work tree that the sync reads and
        /// updates.
        /// </summary>
        IAppState AppState { get; }
        IWorkTreeSync WorkTree { get; }

        void Notify(byte severity, string message);

        // Notifies the user of an operation's result.
        void NotifyFromResult(GOSResult result);

        Task ReportExceptionAsync(Exception ex, string messageExtra, string? userMessage, bool notifyUser);
    }
}
