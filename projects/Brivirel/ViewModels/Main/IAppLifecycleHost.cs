using System;
using System.Threading.Tasks;

namespace Brivirel.ViewModels.Main
{
    // What the App startup and shutdown need from the window, so App can drive
    // them without referring to the window itself.
    // ReportExceptionAsync(ex, messageExtra, userMessage, notifyUser): app-level telemetry plus the user
    // notification. SetCloudSyncState sets the app's own cloud sync status text and flag.
    public interface IAppLifecycleHost
    {
        /// <summary>
        /// The result can be null as well as true or false.
        /// </summary>
        Task<bool?> ConfirmAsync(string message, string confirm, string keep);

        Task AcknowledgeAsync(string message);

        /// <summary>
        /// The severity is a byte; the status bar treats 2 as a warning and 3 as an error.
        /// </summary>
        void Notify(byte severity, string message);

        Task ReportExceptionAsync(Exception ex, string messageExtra, string? userMessage, bool notifyUser);

        void SetCloudSyncState(bool isSyncing, string message);

        // Starts loading the work library.
        void StartLibraryLoad();
    }
}
