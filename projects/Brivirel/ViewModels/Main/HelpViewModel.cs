/*
 * Backs the help actions of the main window: the About dialog, the feedback form, the local copy
 * of the Pelrenia manual and two links that open a Web page. Each action reads the current
 * application state through the appState delegate at the moment it runs, so it sees the latest
 * folders and versions, and does nothing, or less, when that delegate returns null. The About and
 * feedback actions each keep their dialog's view model in a field and guard against being started
 * twice while their dialog is open, clearing that guard in a finally block. Failures are reported
 * through SendException or AddNotification instead of being thrown to the caller.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Diagnostics.CodeAnalysis;
using Avalonia;
using Avalonia.Threading;
using SolteLin;
using ElmeVex;
using EvroMex;
using ReactiveUI;
using ReactiveUI.Primitives;
using ReactiveUI.Binding;
using ReactiveUI.SourceGenerators;
using BaseLibrary;
using BaseLibrary.DependencyInjection;
using Brivirel.ViewModels.Base;
using Brivirel.Models.Basic;

namespace Brivirel.ViewModels.Main
{
    /// <summary>
    /// This is the part of the Help view model that deals with the About dialog, the feedback message to the
    /// developers, the Pelrenia manual, and the two actions that leave Brivirel for a Web page.
    /// </summary>
    public sealed class HelpViewModel : ViewModelPageViewInterface
    {
        /// <summary>
        /// Each service not passed in is taken from Locator.ConstantContainer; if neither source
        /// gives one, the constructor throws ArgumentNullException.
        /// </summary>
        public HelpViewModel(Func<IAppState?> appState, IHTTPServices? httpServices = null, IEmailSender? emailSender = null,
            IFileServices? fileServices = null, IDialogService? dialog = null, IGOSNotification? notification = null,
            IExceptionServices? exceptionServices = null, ICopyTextClipboard? textClipboard = null) : base(
                _dialog: dialog, _notification: notification, exceptionServices: exceptionServices, textClipboard: textClipboard)
        {
            this.appState = appState ?? throw new ArgumentNullException(nameof(appState));
            this.httpServices = httpServices ?? Locator.ConstantContainer.Resolve<IHTTPServices>() ?? throw new ArgumentNullException(nameof(httpServices));
            this.emailSender = emailSender ?? Locator.ConstantContainer.Resolve<IEmailSender>() ?? throw new ArgumentNullException(nameof(emailSender));
            this.fileServices = fileServices ?? Locator.ConstantContainer.Resolve<IFileServices>() ?? throw new ArgumentNullException(nameof(fileServices));
        }

        /// <summary>
        /// A delegate, not a value, so each call gets the state as it is then; it may return null.
        /// </summary>
        private readonly Func<IAppState?> appState;
        private readonly IHTTPServices httpServices;
        private readonly IEmailSender emailSender;
        private readonly IFileServices fileServices;

        /// <summary>
        /// Created on first use by AboutVM and reused afterwards, so what it was last given stays
        /// in it between openings.
        /// </summary>
        private AboutViewModel? aboutVM;
        private bool isAboutOpen = false;

        /// <summary>
        /// Kept after a cancelled or failed send so the user's draft is still there next time; set
        /// back to null only after a successful send.
        /// </summary>
        private SendMessageViewModel? messageVM;
        private bool isSendMessageOpen = false;

        private static readonly string[] buttonsClose = ["Close"];
        private static readonly string[] buttonsSendCancel = ["Send", "Cancel"];

        /// <summary>
        /// Null when there is no application state.
        /// </summary>
        protected override string? OSVersionForTelemetry => appState()?.OSVersion;

        /// <summary>There is only one About: opening it a second time reuses it.</summary>
        private AboutViewModel AboutVM => aboutVM ??= new AboutViewModel(fileServices, httpServices);


        public Task ShowAboutAsync() => ShowAboutAsync(openChangeLog: false);

        public async Task ShowAboutAsync(bool openChangeLog)
        {
            // A second call while the dialog is still open returns at once; the finally block
            // below clears the flag however the method leaves.
            if (isAboutOpen)
                return;
            isAboutOpen = true;

            try
            {
                // Without application state, SetVersions is skipped and the reused AboutVM keeps
                // whatever versions it had.
                var app = appState();
                if (app is not null)
                    AboutVM.SetVersions(app.BrivirelVersion, app.PelreniaVersion);

                // The four texts are read one after another before the dialog opens; if any read
                // throws, the dialog is not shown and the user is told through SendException.
                await AboutVM.ReadLicenseText();
                await AboutVM.ReadChangeLogText();
                await AboutVM.ReadPrivacyPolicyText();
                await AboutVM.ReadCitationAsync();

                AboutVM.PrepareToOpen(openChangeLog);
                await FromViewModelDialog(AboutVM, null, buttonsClose);
            }
            catch (Exception ex)
            {
                await SendException(ex, notifyUser: true);
                return;
            }
            finally
            {
                isAboutOpen = false;
            }
        }

        public async Task SendMessageAsync()
        {
            if (isSendMessageOpen)
                return;
            isSendMessageOpen = true;

            try
            {
                // Checked before the form opens, so an offline user never types a message that
                // cannot go.
                if (!httpServices.IsConnectedToInternet())
                {
                    AddNotification(GOSMessageType.Warning, "[Send Feedback] You don't have internet connection. Try later");
                    return;
                }

                messageVM ??= new SendMessageViewModel();

                bool? response = await FromViewModelDialog(messageVM, "Send feedback", buttonsSendCancel);
                // Null and false both end here without sending, and the draft in messageVM is
                // kept.
                if (response is null || response == false)
                    return;

                if (string.IsNullOrWhiteSpace(messageVM.Message))
                {
                    AddNotification(GOSMessageType.Warning, "[Send Feedback] The message is empty. Try to write a message");
                    return;
                }

                string username;
                // Only the report type at index 2 needs the sender's e-mail, which must be present
                // and pass IsValidEmail before anything is sent.
                if (messageVM.ReportTypeSelectedIndex == 2)
                {
                    if (string.IsNullOrWhiteSpace(messageVM.SenderEmail))
                    {
                        AddNotification(GOSMessageType.Error, "[Send Feedback] To answer your question it is necessary to write your e-mail. The message was not sent");
                        return;
                    }

                    if (httpServices.IsValidEmail(messageVM.SenderEmail) == false)
                    {
                        AddNotification(GOSMessageType.Error, $"[Send Feedback] Your written e-mail ({messageVM.SenderEmail}) is not valid. The message was not sent");
                        return;
                    }

                    // The body then starts with "User e-mail: ", the address, two CRLF pairs, and
                    // then the message.
                    username = $"User e-mail: {messageVM.SenderEmail}{"\r\n"}{"\r\n"}{messageVM.Message}";
                }
                else
                {
                    username = messageVM.Message;
                }

                // The title puts the report type, in upper case and with spaces removed, after the
                // "@X#" prefix in brackets, then a space and the subject if one was given: report
                // type "Bug report" with subject "Crash" gives "[@X#BUGREPORT] Crash".
                var sendMessageResult = await emailSender.SendMessage(
                    destinationEmail: "feedback@product.example",
                    title: $"[@X#{messageVM.ReportType[messageVM.ReportTypeSelectedIndex].ToUpper().Replace(" ", string.Empty)}]" +
                      $"{(string.IsNullOrWhiteSpace(messageVM.Subject) ? string.Empty : $" {messageVM.Subject}")}",
                    body: username,
                    isHTML: true);

                // The failure is reported and the draft is kept, so the user can try again.
                if (sendMessageResult.Exception is not null)
                {
                    await SendException(sendMessageResult.Exception, "Send Feedback", "[Send Feedback] Unable to send the message. Try again");
                    return;
                }
                else
                {
                    AddNotification(GOSMessageType.Success, "[Send Feedback] The message has been sent");
                    // Dropping the view model makes the next feedback form start empty.
                    messageVM = null;
                }
            }
            finally
            {
                isSendMessageOpen = false;
            }
        }

        /// <summary>
        /// Opens the Pelrenia manual PDF. The PDF shipped with the application is copied to the control folder
        /// and opened from there.
        /// 	If the copy does not exist yet, or it was written before the shipped file, the copy is renewed; a
        /// newer manual that the manual update (IPelreniaManualBusiness) downloaded there is kept and opened.
        /// </summary>
        public async Task OpenPelreniaManualAsync()
        {
            // Without application state there is no folder to copy to or open from, so nothing
            // happens.
            var app = appState();
            if (app is null)
                return;

            string pdfInAppFolder = Path.Combine(app.FolderControl, "Pelrenia manual.pdf");
            string pdfInPackage = Path.Combine(app.FolderApp, "Pelrenia manual.pdf");

            // The shipped PDF is copied when the copy is missing or was last written before the
            // shipped file; a copy written later, such as a downloaded newer manual, is left as it
            // is and opened.
            if (File.Exists(pdfInAppFolder) == false)
            {
                try
                {
                    fileServices.File.CopyFileCarefulEncription(pdfInPackage, pdfInAppFolder, app.FolderAppData);
                }
                catch (Exception ex)
                {
                    // After a failed copy the method stops and does not open the old or missing
                    // file.
                    await SendException(ex, notifyUser: true);
                    return;
                }
            }
            else if (File.GetLastWriteTime(pdfInAppFolder) < File.GetLastWriteTime(pdfInPackage))
            {
                try
                {
                    fileServices.File.CopyFileCarefulEncription(pdfInPackage, pdfInAppFolder, app.FolderAppData);
                }
                catch (Exception ex)
                {
                    await SendException(ex, notifyUser: true);
                    return;
                }
            }

            try
            {
                // The operating system from the application state is passed along for OpenFile to
                // use.
                fileServices.File.OpenFile(pdfInAppFolder, app.OS);
            }
            catch (Exception ex)
            {
                // Unlike a failed copy, a failure to open the file is reported with
                // notifyUser false.
                await SendException(ex, notifyUser: false);
                return;
            }
        }

        /// <summary>
        /// Runs synchronously and returns a completed task; offline, it only shows an error
        /// notification and opens no browser.
        /// </summary>
        public Task OpenBrivirelWebAsync()
        {
            if (!httpServices.IsConnectedToInternet())
            {
                AddNotification(GOSMessageType.Error, "[Visit the Brivirel website] You don't have internet connection");
                return Task.CompletedTask;
            }

            httpServices.OpenUrlDefaultBrowse("https://www.product.example");
            return Task.CompletedTask;
        }

        /// <summary>
        /// Same pattern as OpenBrivirelWebAsync, with its own notification text and address.
        /// </summary>
        public Task OpenBrivirelYoutubeAsync()
        {
            if (!httpServices.IsConnectedToInternet())
            {
                AddNotification(GOSMessageType.Error, "[Visit the Brivirel YouTube channel] You don't have internet connection");
                return Task.CompletedTask;
            }

            httpServices.OpenUrlDefaultBrowse("https://www.youtube.com/@productchannel");
            return Task.CompletedTask;
        }
    }
}
