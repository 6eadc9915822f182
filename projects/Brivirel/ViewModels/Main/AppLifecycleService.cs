using Brivirel.Models.Basic;
using Brivirel.Business.Main;
using Brivirel.Business.COD;
using BaseLibrary;
using Brivirel.ViewModels.Base;

namespace Brivirel.ViewModels.Main;

/// <summary>
/// The startup half of the application lifecycle: the cloud check, the
/// manual and tutorial files, the library load, the update check and the
/// compound-database check.
/// </summary>
public sealed class AppLifecycleService
{
    private readonly IAppLifecycleHost host;
    private readonly ICloudFolderService cloudFolder;
    private readonly IProcessControlService processControl;
    private readonly IUpdatePolicy updatePolicy;
    private readonly IUpdateService? updateService;
    private readonly IManualAndTutorialSync manualAndTutorial;
    private readonly ICodDatabaseService? codDatabase;
    private bool codCorrectionNotified;

    public AppLifecycleService(
        IAppLifecycleHost host,
        ICloudFolderService cloudFolder,
        IProcessControlService processControl,
        IUpdatePolicy updatePolicy,
        IUpdateService? updateService,
        IManualAndTutorialSync manualAndTutorial,
        ICodDatabaseService? codDatabase = null)
    {
        this.host = host ?? throw new ArgumentNullException(nameof(host));
        this.cloudFolder = cloudFolder ?? throw new ArgumentNullException(nameof(cloudFolder));
        this.processControl = processControl ?? throw new ArgumentNullException(nameof(processControl));
        this.updatePolicy = updatePolicy ?? throw new ArgumentNullException(nameof(updatePolicy));
        this.updateService = updateService;
        this.manualAndTutorial = manualAndTutorial ?? throw new ArgumentNullException(nameof(manualAndTutorial));
        this.codDatabase = codDatabase;
    }

    /// <summary>
    /// The startup steps, in their order: the cloud check can end in a
    /// shutdown or an elevated restart (and then the rest is skipped), a
    /// failure in one step never stops the next, and the manual/tutorial
    /// files are copied BEFORE the library loads.
    /// </summary>
    public async Task RunStartupAsync(string? userFolder)
    {
        // The gate's false result means the process is already shutting down or restarting; a
        // throw inside it is reported and startup continues as if the folder were ready.
        if (!await RunStepAsync("Cloud sync gate", notifyUser: false, () => EnsureUserFolderIsLocalAsync(userFolder)))
        {
            return; // The process is ending (shutdown or elevated restart).
        }

        // Copied before the library load so the load sees the current manual and tutorial files.
        await RunStepAsync("Manual and tutorial files", notifyUser: true, () => manualAndTutorial.ProcessManualFilesAsync());

        await RunStepAsync("Library load", notifyUser: true, () =>
        {
            // Only starts the load; a failure that happens later is not caught by this step.
            host.StartLibraryLoad();
            return Task.CompletedTask;
        });

        await RunStepAsync("Update check", notifyUser: false, CheckForUpdatesAsync);

        await RunStepAsync("COD database", notifyUser: false, CheckCodDatabaseAsync);
    }

    /// <summary>
    /// Overload for steps with no verdict: success and failure both let startup continue.
    /// </summary>
    private async Task<bool> RunStepAsync(string stepName, bool notifyUser, Func<Task> step)
    {
        try
        {
            await step();
            return true;
        }
        catch (Exception ex)
        {
            await ReportAsync(ex, stepName, notifyUser);
            // A failed step never stops startup, so the result is always true.
            return true;
        }
    }

    /// <summary>
    /// Overload for steps whose false result ends startup; only a returned false stops it, never an
    /// exception.
    /// </summary>
    private async Task<bool> RunStepAsync(string stepName, bool notifyUser, Func<Task<bool>> step)
    {
        try
        {
            return await step();
        }
        catch (Exception ex)
        {
            await ReportAsync(ex, stepName, notifyUser);
            return true; // A failed step does not stop startup.
        }
    }

    /// <summary>
    /// Any exception thrown while reporting is swallowed here, so a broken host cannot stop the
    /// remaining steps.
    /// </summary>
    private async Task ReportAsync(Exception ex, string stepName, bool notifyUser)
    {
        try
        {
            await host.ReportExceptionAsync(ex, stepName, userMessage: null, notifyUser);
        }
        catch
        {
            // Reporting must never break startup.
        }
    }

    /// <summary>
    /// Ensures the user files folder is fully available locally. If it is not,
    /// asks the user to keep them on this device (and download everything),
    /// shows a progress UI while cloud storage fetches them, and then restarts
    /// the application so it picks up the now-local files.
    /// Returns true when the folder is ready and startup may continue.
    /// </summary>
    public async Task<bool> EnsureUserFolderIsLocalAsync(string? userFolder)
    {
        // With no folder configured there is nothing to check, and startup continues.
        if (string.IsNullOrWhiteSpace(userFolder))
        {
            return true;
        }

        if (!cloudFolder.HasOnlineOnlyContent(userFolder))
        {
            return true;
        }

        // A dismissed dialog gives null, which counts as "Not now" and leads to shutdown.
        bool keepLocal = (await host.ConfirmAsync(
            "Brivirel user files folder is in a cloud-synced location (OneDrive, Dropbox or similar) " +
             "and some files are online-only. For Brivirel to work properly the folder must be fully " +
             "available on this computer.\r\n" +
             "\r\n" +
             "Can Brivirel mark the folder as 'always keep on this device' so that everything is downloaded now?",
            "Keep on this device", "Not now")).GetValueOrDefault();

        if (!keepLocal)
        {
            await host.AcknowledgeAsync(
                "Brivirel cannot run while the user files folder is online-only. " +
                "The application will close now.");
            processControl.Shutdown();
            return false;
        }

        await host.AcknowledgeAsync(
            "Click OK to start downloading. Brivirel will be unusable until the folder is fully synchronized.");

        // Progress created here posts each message back to the context that was current when it
        // was created, so the host can update its state from the background wait.
        IProgress<CloudSyncProgress> progress = new Progress<CloudSyncProgress>(p =>
        {
            host.SetCloudSyncState(true, p.Message);
        });

        host.SetCloudSyncState(true, "Preparing…");

        try
        {
            // The wait runs on the thread pool so the calling context stays free to show progress.
            await Task.Run(() => cloudFolder.PinAndWaitForHydrationAsync(userFolder, progress));
        }
        catch (Exception ex)
        {
            // The sync state is cleared before the message, so no progress indicator remains on
            // screen behind it.
            host.SetCloudSyncState(false, string.Empty);
            await host.ReportExceptionAsync(ex, "Cloud sync", userMessage: null, notifyUser: false);
            await host.AcknowledgeAsync(
                "An error occurred while synchronizing the Brivirel user folder. " +
                "Please make sure OneDrive (or your cloud provider) is running, then start Brivirel again. " +
                "The application will close now.\r\n" +
                "\r\n" +
                ex.Message);
            processControl.Shutdown();
            return false;
        }

        host.SetCloudSyncState(false, string.Empty);
        await host.AcknowledgeAsync(
            "All Brivirel user files have been synchronized successfully. " +
            "Brivirel will restart now so the changes take effect.");
        // False even on success: the restart replaces this process, so the remaining steps must
        // not run.
        processControl.Restart();
        return false;
    }

    /// <summary>
    /// When an update check is configured, looks once at startup for a newer
    /// version and — if one is found — downloads it, automatically or after
    /// asking the user. Does nothing when no update service is registered or
    /// updates are turned off.
    /// </summary>
    public async Task CheckForUpdatesAsync()
    {
        if (updateService is null)
        {
            return;
        }

        AppUpdateMode updateMode = updatePolicy.GetAppUpdateMode();
        if (updateMode == AppUpdateMode.NoUpdates)
        {
            return;
        }

        string? newVersion;
        try
        {
            // Any failure in the check is reported silently and the method returns.
            newVersion = await updateService.CheckForUpdatesAsync();
        }
        catch (Exception ex)
        {
            // The update check must never break startup.
            await host.ReportExceptionAsync(ex, "Update check", userMessage: null, notifyUser: false);
            return;
        }

        if (string.IsNullOrWhiteSpace(newVersion))
        {
            return; // No update, or nothing to update.
        }

        if (updateMode == AppUpdateMode.Automatic)
        {
            await DownloadPendingUpdateAsync($"Update {newVersion} is available and has been downloaded. It will be applied the next time you open the app.");
            return;
        }

        string question = $"A new version ({newVersion}) of Brivirel is available. Download now? " +
                          $"It will be applied the next time you open the app.";
        bool? download = await host.ConfirmAsync(question, "Download update", "Later");
        // Null (dismissed) counts the same as "Later".
        if (download != true)
        {
            return;
        }

        await DownloadPendingUpdateAsync($"Update {newVersion} downloaded. It will be applied the next time you open the app.");
    }

    /// <summary>
    /// Looks once at startup for a newer version of the compound database.
    /// Silent when no client is configured.
    /// </summary>
    public async Task CheckCodDatabaseAsync()
    {
        if (codDatabase is null || !codDatabase.IsConfigured)
        {
            return;
        }

        // A throw here is not caught in this method; RunStartupAsync reports it.
        CodDatabaseState state = await codDatabase.RefreshAsync();

        // A correction is announced once, not after every version the user skips.
        if (state != CodDatabaseState.CorrectionAvailable || codCorrectionNotified)
        {
            return;
        }

        codCorrectionNotified = true;
        host.Notify(
            GOSMessageType.Warning,
            CodCorrectionMessage(codDatabase.UpdateNotes));
    }

    /// <summary>
    /// The wording of the most important COD notice, with the operator's own
    /// note when there is one.
    /// </summary>
    public static string CodCorrectionMessage(string? notes)
    {
        // A note gets one trailing space so the two sentences stay apart; an empty or blank note
        // adds nothing.
        string trimmed = string.IsNullOrWhiteSpace(notes) ? string.Empty : notes.Trim() + " ";
        return "An important correction to the COD database is available. " + trimmed +
               "Update it in Library > COD.";
    }

    /// <summary>
    /// Downloads the pending update, telling the user the outcome — a notice
    /// that the update was downloaded, or that it failed.
    /// </summary>
    private async Task DownloadPendingUpdateAsync(string successMessage)
    {
        bool downloaded;
        try
        {
            // Only reached after updateService was checked to be non-null in CheckForUpdatesAsync.
            downloaded = await updateService!.DownloadPendingAsync();
        }
        catch (Exception ex)
        {
            // A thrown failure is logged without notifying the user; only a false result shows the
            // error notice.
            await host.ReportExceptionAsync(ex, "Update download", userMessage: null, notifyUser: false);
            return;
        }

        if (downloaded)
        {
            host.Notify(GOSMessageType.Success, successMessage);
        }
        else
        {
            host.Notify(GOSMessageType.Error, "Failed to download the update. Please try again later.");
        }
    }
}
