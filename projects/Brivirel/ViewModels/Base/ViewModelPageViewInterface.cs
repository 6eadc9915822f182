using BaseLibrary;
using BaseLibrary.DependencyInjection;
using SolteLin;
using ElmeVex;
using EvroMex;
using Brivirel.Models.Basic;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Brivirel.ViewModels.Base
{
    /// <summary>
    /// Base for paginated ViewModels Views.
    /// Implement different properties of the ViewModel and links those changes from the elements of the View
    /// and reverse thanks to ReactiveUI. 
    /// Implement ICommand for different buttons in the View and links those Commands to methods in the ViewModel. 
    /// Methods in this base View model uses Models and those Models use the BackgroundWorker of WorkBase.
    /// </summary>
    // Realiza la logica de view model base uso de los ViewModels.
    public class ViewModelPageViewInterface : ViewModelBase
    {
        public const string ErrorNotice = "An error was found.";

        /// <summary>
        /// General class for Dialogs inside Avalonia
        /// </summary>
        private IDialogService dialog;

        private IGOSNotification notification;
        protected ICopyTextClipboard textClipboard;
        private IExceptionServices exceptionServices;
        protected IUIThreadServices uiThreadServices;
        protected IProtectedFolderAdvisor protectedFolderAdvisor;
        private IEnvironmentFailureAdvisor environmentFailureAdvisor;
        protected IInteractionInvokeServices[] interactionInvokes;
        protected Func<char, object, Task<object>> InteractionInvoke;

        /// <summary>
        /// Total Viewmodels that this ViewModel contains
        /// </summary>
        protected virtual byte TotalIInteractionInvoke { get => 0; }

        /// <summary>
        /// Base constructor; this class holds no copy of the settings pool.
        /// IViewModelPageBase holds the Pool with the settings
        /// </summary>
        public ViewModelPageViewInterface(IDialogService _dialog = default, IGOSNotification _notification = default, IExceptionServices exceptionServices = null, ICopyTextClipboard textClipboard = null,
                                 IUIThreadServices uiThreadServices = null, IProtectedFolderAdvisor protectedFolderAdvisor = null, IEnvironmentFailureAdvisor environmentFailureAdvisor = null)
        {
            // An injected service wins, then the container; dialog, notification, exception,
            // clipboard and UI-thread services are required and throw when both are null.
            dialog = _dialog ?? Locator.ConstantContainer.Resolve<IDialogService>() ?? throw new ArgumentNullException(nameof(_dialog));
            notification = _notification ?? Locator.ConstantContainer.Resolve<IGOSNotification>() ?? throw new ArgumentNullException(nameof(_notification));
            this.exceptionServices = exceptionServices ?? Locator.ConstantContainer.Resolve<IExceptionServices>() ?? throw new ArgumentNullException(nameof(exceptionServices));
            this.textClipboard = textClipboard ?? Locator.ConstantContainer.Resolve<ICopyTextClipboard>() ?? throw new ArgumentNullException(nameof(textClipboard));
            this.uiThreadServices = uiThreadServices ?? Locator.ConstantContainer.Resolve<IUIThreadServices>() ?? throw new ArgumentNullException(nameof(uiThreadServices));
            // The protected-folder and environment-failure advisors may stay null, so every use of
            // them is null-checked.
            this.protectedFolderAdvisor = protectedFolderAdvisor ?? Locator.ConstantContainer.Resolve<IProtectedFolderAdvisor>();
            this.environmentFailureAdvisor = environmentFailureAdvisor ?? Locator.ConstantContainer.Resolve<IEnvironmentFailureAdvisor>();
            
            if (TotalIInteractionInvoke > 0)
                interactionInvokes = new IInteractionInvokeServices[TotalIInteractionInvoke];
        }
                
        /// <summary>
        /// Is being closed
        /// </summary>
        public virtual void IsClosing() 
        { 
        
        }

        /// <summary>
        /// Called when the view is attached to the visual tree and when it is re-activated after
        /// being reused by the page host. Override to (re)apply setup that cannot run in the
        /// constructor. Must be idempotent.
        /// </summary>
        public virtual void ViewAppeared() { }

        /// <summary>
        /// Called when the view is pooled away / closed without its viewmodel being closed.
        /// Override to clear any instance state that would otherwise leak into the next open.
        /// Unlike IsClosing this is NOT final.
        /// </summary>
        public virtual void ViewDisappeared() { }

        /// <summary>
        /// Define the main Interaction of this viewmodel in relation to his GUI <br/>
        /// Also sets the InteractionInvokers with the same Interaction from the View (a PageHost is responding here)
        /// </summary>
        public virtual void SetViewInteractionInvoke(Func<char, object, Task<object>> func)
        {
            // This also reassigns when func is null, so the interaction can be cleared, and it is
            // still passed to every invoker.
            if (InteractionInvoke == null || InteractionInvoke != func)
            {
                InteractionInvoke = func;
            }

            for (int i = 0; i < interactionInvokes?.Length; i++)
            {
                // Every slot of interactionInvokes must be filled before this runs; a null slot
                // throws here.
                interactionInvokes[i].SetInteractionInvoke(InteractionInvoke);
            }

            AfterSetInteractionInvoke();
        }

        protected virtual void AfterSetInteractionInvoke()
        {        
        }

        #region Dialogs Invokers
        /// <summary>
        /// Uses a Avalonia Dialog for selecting a file path
        /// </summary>
        /// <param name="extensions">list of tuples with all possible extensions and their name</param>    
        /// <returns>the selected file paths</returns>
        protected async Task<string[]> OpenFilesDialog(Tuple<List<string>, string>[] extension, string initialFolder, string initialFile)
        {
            // Para obtener el folder abierto por el usuario y retornarlo como valor por defecto
            string[] files = await dialog.OpenFile(extension, true, initialFolder, initialFile);

            if(files?.Length > 0)
            {
                // Only the first selected file sets the remembered folder.
                var file = files[0];

                if (!string.IsNullOrEmpty(file))
                    UpdateFolderOpened(file!);
            }

            return files;
        }

        /// <summary>
        /// Show a Save File Dialog
        /// </summary>
        /// <param name="filters">List<string>,extension, name</param>
        /// <returns></returns>
        protected async Task<string> SaveFileDialog(Tuple<List<string>, string>[] extension, string initialFolder, string initialFile)
        {
            var file = await dialog.SaveFile(extension, false, initialFolder, initialFile);

            if (file?.Length > 0)
                UpdateFolderOpened(file);

            return file;
        }

        /// <summary>
        /// Selects one folder road
        /// </summary>
        /// <returns>folder route</returns>
        protected async Task<string> SelectFolderDialog(string initialFolder)
        {
            var folder = await dialog.SelectFolder(initialFolder);

            if (folder?.Length > 0)
                UpdateFolderOpened(folder);

            return folder;
        }

        /// <summary>
        /// Shows a simple Message Dialog with one option 'Ok'
        /// </summary>
        /// <param name="message"></param>
        protected async Task<bool?> OkDialog(string message)
        {
            // The buttons array is the whole choice set; the bool? result only fits a mapping from
            // the chosen button, which the dialog service decides.
            return await dialog.ConfirmDialog(message, new[] { "OK" });
        }

        protected async Task<bool?> ThreeChoiceDialog(string message, string primary, string secondary, string close)
        {
            return await dialog.ConfirmDialog(message, new[] { primary, secondary, close });
        }

        protected async Task<bool?> NamedConfirmDialog(string message, string confirm, string keep)
        {
            return await dialog.ConfirmDialog(message, new[] { confirm, keep });
        }

        /// <summary>
        /// Shows a one entry text box Dialog with two option 'Confirm' and 'Cancel'
        /// </summary>
        /// <param name="message">Dialog message</param>
        /// <param name="entry">entry text default</param>
        /// <param name="watermark">Watermark text</param>
        protected async Task<string> NamedOneEntryDialog(string message, string entry, string watermark, string confirm)
        {
            // A null entry or watermark becomes an empty string here, while GetOneTextEntryDialog
            // passes them on unchanged.
            return await dialog.GetOneEntryDialog(message, entry ?? string.Empty, watermark ?? string.Empty, true, new[] { confirm, "Cancel" });
        }

        protected async Task<string> GetOneTextEntryDialog(string message, string entry, string watermark, bool canSameInitialEntry, string confirm)
        {
            return await dialog.GetOneEntryDialog(message, entry, watermark, canSameInitialEntry, new[] { confirm, "Cancel" });
        }

        /// <summary>
        /// Show an Avalonia Window with a custom ViewModel
        /// </summary>
        /// <param name="viewmodel"></param>
        /// <param name="title"></param>
        /// <param name="background"></param>
        protected async Task<bool?> FromViewModelDialog(object viewmodel, string title, string[] buttons, byte[] background = null)
        {
            return await dialog.FromViewModelDialog(viewmodel, title, buttons, background);
        }
        #endregion Dialogs Invokers

        #region Notifications Invokers

        /// <summary>
        /// Adds a notification to the Torreren Notifier 
        /// </summary>
        /// <param name="severety">Severity of the notification</br>
        /// 1 Notification Success message</br>
        /// 2 Notification Warning message</br>
        /// 3 Notification Error message</param>
        /// <param name="message">message</param>
        /// <param name="showBallon">Show the notification alone or add it to notification list in panel</param>
        protected void AddNotification(byte severety, string message, bool showBallon = true)
        {
            notification.AddNotification(severety, message, showBallon);
        }

        /// <summary>
        /// Add a notification with a single action button.
        /// </summary>
        protected void AddNotification(byte severity, string message, bool showBallon, string actionText, Action action)
        {
            notification.AddNotification(severity, message, showBallon, actionText, action);
        }

        /// <summary>
        /// Add a notification with two action buttons (primary then cancel).
        /// </summary>
        protected void AddNotification(byte severity, string message, bool showBallon,
            string actionText, Action action, string secondActionText, Action secondAction)
        { 
            notification.AddNotification(severity, message, showBallon, actionText, action, secondActionText, secondAction);
        }

        /// <summary>
        /// Shows a human friendly notification when a failure is an expected environment condition
        /// rather than a real bug. Returns true when the exception was one of
        /// those expected failures and was handled (no telemetry sent, no crash dialog).
        /// </summary>
        protected bool TryNotifyEnvironmentFailure(Exception ex)
        {
            if (environmentFailureAdvisor is not null
                && environmentFailureAdvisor.TryGetUserMessage(ex, out var message))
            {
                // Severity 2 is the warning level in the AddNotification scale.
                AddNotification(GOSMessageType.Warning, message, true);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Async variant for call sites that await an operation which may throw.
        /// </summary>
        protected async Task<bool> SendTelemetryAndAdviseAsync(Exception ex, string messageExtra)
        {
            // Tag telemetry with the sending view model type (additive: callers may include their own local copy in messageExtra).
            messageExtra = ComposeTelemetryExtra(messageExtra, GetType().Name);

            // Telemetry is sent before the protected-folder check, so the error is reported even
            // when the user is advised; a true result means advice was shown.
            await exceptionServices.SendException(ex, true, messageExtra, OSVersionForTelemetry);

            if (protectedFolderAdvisor?.IsLikelyProtectedFolderBlock(ex) == true)
            {
                await protectedFolderAdvisor.AdviseAsync();
                return true;
            }

            return false;
        }

        /// <summary>
        /// Folder activated means opened
        /// </summary>
        /// <param name="folder"></param>
        protected virtual void UpdateFolderOpened(string folder)
        {
        }

        /// <summary>
        /// Adds a notification to the Torreren Notifier from operation result 
        /// </summary>
        /// <param name="result">The result from an operation</param>
        protected void AddNotifierFromResult(GOSResult? result, bool showExceptionToUse)
        {
            if (result is null)
                return;

            // The protected-folder advice replaces any notification, and it is started without
            // awaiting, so this method stays synchronous.
            if (protectedFolderAdvisor?.IsLikelyProtectedFolderBlock(result.Value.Exception) == true)
            {
                _ = protectedFolderAdvisor.AdviseAsync();
                return;
            }

            // Success maps to 1, an exception to 3, a message alone to 2; 255 marks a result with
            // nothing to show. Example: Success false, no exception, message "x" gives 2.
            byte severety = (byte)(result.Value.Success ?
                1 : result.Value.Exception is not null ?
                3 : !string.IsNullOrEmpty(result.Value.Message) ?
                2 : 255);

            if (severety == 255)
                return;

            // With showExceptionToUse, the full exception text, stack included, is shown in place
            // of the message.
            var message = showExceptionToUse && result.Value.Exception is not null ?
                result.Value.Exception.ToString() : result.Value.Message;

            if (string.IsNullOrEmpty(message))
                return;

            AddNotification(severety, message, true);
        }

        /// <summary>
        /// If a text is used on GUI via clip board may be useful to copied out
        /// with this method
        /// </summary>
        /// <param name="message">text to be copied</param>
        protected async Task CopyToClipBoard(string message)
        {
            if (message != null)
                await textClipboard.CopyToClipBoard(message);
        }

        /// <summary>
        /// If a text is used in GUI was copied via clip board may be useful to paste
        /// with this method
        /// </summary>
        protected async Task<string> CopyFromClipBoard()
        {
            return await textClipboard.CopyFromClipBoard();
        }

        /// <summary>
        /// Platform OS identification (name + version) used as the telemetry key for error reporting.
        /// Overridden by view models that have access to IAppState; otherwise telemetry omits it.
        /// </summary>
        protected virtual string OSVersionForTelemetry => null;

        /// <summary>
        /// To show an notifier message that an error is occour and send the exception to the developer
        /// </summary>
        protected async Task SendException(Exception ex, string messageExtra = null, string userMessage = null, bool notifyUser = true)
        {
            // Expected environment failures stop here: no telemetry is sent and no error notice is
            // shown, only a warning when notifyUser is true.
            if (environmentFailureAdvisor is not null
                && environmentFailureAdvisor.TryGetUserMessage(ex, out var friendly))
            {
                if (notifyUser)
                    AddNotification(GOSMessageType.Warning, friendly, true);
                return;
            }

            // Tag telemetry with the sending view model type (additive: callers may include their own local copy in messageExtra).
            messageExtra = ComposeTelemetryExtra(messageExtra, GetType().Name);

            await exceptionServices.SendException(ex, true, messageExtra, OSVersionForTelemetry);

            // Known FileAccess block on user-chosen folders (e.g. Windows Controlled Folder Access)
            if (protectedFolderAdvisor?.IsLikelyProtectedFolderBlock(ex) == true)
            {
                await protectedFolderAdvisor.AdviseAsync();
                return;
            }

            if (notifyUser)
            {
                // Example: userMessage "Save failed" online gives "An error was found.", then
                // "Save failed", then "The developer has been notified", one per line.
                var exceptionMessage = ErrorNotice + (string.IsNullOrEmpty(userMessage) ? string.Empty : 
                    Environment.NewLine + userMessage) +
                    Environment.NewLine + (exceptionServices.IsConnectedToInternet() ?
                    "The developer has been notified" : "The developer will be notified when there is an internet connection.");

                AddNotification(GOSMessageType.Error, exceptionMessage, true);
            }
        }

        /// <summary>
        /// Adds the sending view model type to a telemetry extra message (stable key/value prefix).
        /// Null-safe on messageExtra: null or empty becomes the bare prefix.
        /// </summary>
        protected static string ComposeTelemetryExtra(string messageExtra, string senderName)
        {
            // Example: messageExtra null and sender "Foo" gives a newline then "[TORREREN] Class
            // sender Foo".
            return (messageExtra ?? string.Empty) + Environment.NewLine + "[TORREREN] Class sender " + senderName;
        }

        /// <summary>
        /// Sends the exception to the developer without notifying the user
        /// </summary>
        protected async Task SaveException(Exception ex, string messageExtra, string userMessage, bool notifyUser)
        {
            // Here userMessage and notifyUser are not read and messageExtra gets no sender tag.
            await exceptionServices.SendException(ex, true, messageExtra, OSVersionForTelemetry);
        }

        
        #endregion Notifications Invokers
    }
}
