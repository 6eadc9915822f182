/*
 * Keeps the bundled tutorial and example projects and the manual up to date in the user's folders.
 * ProcessManualFilesAsync first runs TutorialFolderVerifyAsync without rewriting, then gives the
 * folder paths to the manual business object and verifies the manual online. It notifies on
 * success and reports failures, apart from a few known copy and lock messages.
 * TutorialFolderVerifyAsync removes project entries and folders that are due for deletion, then
 * asks the folder business object to recreate the projects and adds the results back into the work
 * tree. Both methods stop quietly when the host has no AppState.
 */
using BaseLibrary;
using BaseLibrary.Collections;
using Brivirel.Business.Main;
using Brivirel.Models.Basic;
using Brivirel.Models.HubWorks;
using Brivirel.ViewModels.Library;

namespace Brivirel.ViewModels.Main
{
    public sealed class ManualAndTutorialService : IManualAndTutorialSync
    {
        /// <summary>
        /// Given to the folder business object once in the constructor.
        /// </summary>
        private static readonly string[] pelreniaFolderNames = ["Tutorials", "Examples"];

        private readonly IManualAndTutorialHost host;
        private readonly IPelreniaFolderSinBusiness pelreniaFolderSinBusiness;
        private readonly IPelreniaManualBusiness pelreniaManualBusiness;
        private readonly IFileServices fileServices;
        private readonly ICloudFolderService cloudFolder;

        /// <summary>
        /// When set, the next verification deletes the codes from GetProjectCodesOld and clears the
        /// flag. Nothing shown here sets it to true.
        /// </summary>
        private bool needDeleteProjectsThisVersion;

        public ManualAndTutorialService(
            IManualAndTutorialHost host,
            IPelreniaFolderSinBusiness pelreniaFolderSinBusiness,
            IPelreniaManualBusiness pelreniaManualBusiness,
            IFileServices fileServices,
            ICloudFolderService cloudFolder)
        {
            this.host = host ?? throw new ArgumentNullException(nameof(host));
            this.pelreniaFolderSinBusiness = pelreniaFolderSinBusiness ?? throw new ArgumentNullException(nameof(pelreniaFolderSinBusiness));
            this.pelreniaManualBusiness = pelreniaManualBusiness ?? throw new ArgumentNullException(nameof(pelreniaManualBusiness));
            this.fileServices = fileServices ?? throw new ArgumentNullException(nameof(fileServices));
            this.cloudFolder = cloudFolder ?? throw new ArgumentNullException(nameof(cloudFolder));

            this.pelreniaFolderSinBusiness.SetPelreniaFolderNames(pelreniaFolderNames);
        }

        public async Task ProcessManualFilesAsync()
        {
            // Runs whatever the manual outcome, and exits on its own unless a rewrite, pending
            // deletion or new app version calls for work.
            await TutorialFolderVerifyAsync(false);

            IAppState? state = host.AppState;

            if (state is null) return;

            pelreniaManualBusiness.SetFolders(
                state.FolderControl,
                state.FolderApp,
                state.FolderAppData);

            BaseLibrary.GOSResult result;

            try
            {
                result = await pelreniaManualBusiness.VerifyManualOnline();
            }
            catch (Exception exception)
            {
                // The exception is reported at once, then wrapped in a failed result (code 4) so
                // the filters below still see it.
                await host.ReportExceptionAsync(
                    exception,
                    null,
                    null,
                    false);

                result = new GOSResult(
                    false,
                    exception,
                    "Error trying to verify the Pelrenia manual online",
                    4);
            }

            if (result.Success)
            {
                host.Notify(GOSMessageType.Success, result.Message);

                return;
            }

            // A failure without an exception is dropped without any message.
            if (result.Exception is null) return;

            bool report = true;

            // An exception message containing "429" is not reported.
            if (result.Exception.Message.Contains("429")) report = false;

            // These three checks skip reporting known IO and access failures on the manual PDF or
            // its version file. Each check matches both the exception type and the message text.
            if (report &&
                result.Exception is System.IO.IOException &&
                result.Message is not null &&
                result.Message.Contains("because it is being used by another process") &&
                result.Message.Contains("Pelrenia manual.pdf"))
            {
                report = false;
            }

            if (report &&
                result.Exception is System.IO.IOException &&
                result.Message is not null &&
                result.Message.Contains("Error copying manual version file from app folder to user folder") &&
                result.Message.Contains("pelrenia_manual_version.txt"))
            {
                report = false;
            }

            if (report &&
                result.Exception is System.UnauthorizedAccessException &&
                result.Message is not null &&
                result.Message.Contains("Access denied while copying '") &&
                (result.Message.Contains("Pelrenia manual.pdf") ||
                 result.Message.Contains("pelrenia_manual_version.txt")))
            {
                report = false;
            }

            if (report)
            {
                await host.ReportExceptionAsync(
                    result.Exception,
                    result.Message,
                    null,
                    false);
            }
        }

        public async Task TutorialFolderVerifyAsync(bool rewrite)
        {
            IAppState? appState = host.AppState;

            if (appState is null) return;
            // Nothing is done until the works folder exists.
            if (!System.IO.Directory.Exists(appState.FolderWorks)) return;

            IWorkTreeSync? workTree = host.WorkTree;

            if (workTree is null) return;

            string folderApp = appState.FolderApp;
            int projectCodeSize = ObjectCodeID.SizeCodeID;
            string folderWorks = appState.FolderWorks;
            IPoolCodeID poolCodeID = workTree.GetPoolCodeID();

            // With no rewrite, no pending deletion and no new app version, neither deletion nor
            // recreation runs. A new version alone skips the loop's deletions and goes straight to
            // creation.
            if (!rewrite &&
                !needDeleteProjectsThisVersion &&
                !appState.IsNewBrivirelVersion)
            {
                return;
            }

            // Each pass handles one deletion source: the flag first, then rewrite. With both set,
            // the first pass deletes the old codes and clears the flag; rewrite is still true, so
            // a second pass deletes the existing project folders and then breaks.
            while (true)
            {
                string[]? projectCodesToDelete = null;

                if (needDeleteProjectsThisVersion)
                {
                    projectCodesToDelete = pelreniaFolderSinBusiness.GetProjectCodesOld();
                    needDeleteProjectsThisVersion = false;
                }
                else if (rewrite)
                {
                    projectCodesToDelete = pelreniaFolderSinBusiness.DoesProjectFoldersAlreadyExist(
                        poolCodeID,
                        folderWorks,
                        projectCodeSize);

                    rewrite = false;
                }

                if (projectCodesToDelete is not null)
                {
                    for (int i = 0; i < projectCodesToDelete.Length; i++)
                    {
                        if (projectCodesToDelete[i] is null) continue;

                        string projectCode = projectCodesToDelete[i];

                        // Codes that are blank or not exactly SizeCodeID long are skipped, so they
                        // never build a path under the works folder.
                        if (string.IsNullOrWhiteSpace(projectCode) ||
                            projectCode.Length != projectCodeSize)
                        {
                            continue;
                        }

                        // The tree entry is removed only when the pool resolves the code to a
                        // ProjectInfo; the folder is deleted either way.
                        if (poolCodeID.Get(projectCode) is ProjectInfo projectInfo)
                        {
                            workTree.DeleteEntry(projectInfo);
                        }

                        string projectFolder = Path.Combine(appState.FolderWorks, projectCode);

                        if (!Directory.Exists(projectFolder)) continue;

                        try
                        {
                            await DeleteDirectorySafeAsync(projectFolder);
                        }
                        catch (Exception exception)
                        {
                            // A failed delete reports the error, removes the version verification
                            // file, and returns. The remaining codes and the project creation step
                            // are both skipped.
                            await host.ReportExceptionAsync(
                                exception,
                                "Tutorial/Example Folder Verify",
                                "An error occurred while trying to update the tutorial/example works. We will try again.",
                                true);

                            if (File.Exists(appState.FileVersionVerification))
                            {
                                try
                                {
                                    File.Delete(appState.FileVersionVerification);
                                }
                                catch (Exception deleteVersionFileException)
                                {
                                    // A failure to remove the verification file is also reported,
                                    // with the last flag false.
                                    await host.ReportExceptionAsync(
                                        deleteVersionFileException,
                                        "Tutorial/Example Folder Verify",
                                        null,
                                        false);
                                }
                            }

                            return;
                        }
                    }
                }

                if (!rewrite &&
                    !needDeleteProjectsThisVersion)
                {
                    break;
                }
            }

            GOSResult result = await pelreniaFolderSinBusiness.CreateProjectsFromPelreniaFolder(
                poolCodeID,
                folderApp,
                appState.FolderAppData,
                folderWorks,
                projectCodeSize);

            // A failure without an exception returns without any notice.
            if (!result.Success)
            {
                if (result.Exception is not null)
                {
                    await host.ReportExceptionAsync(
                        result.Exception,
                        "Tutorial/Example Folder Verify",
                        result.Message,
                        true);
                }

                return;
            }

            if (result.Message.IsNotNullOrEmpty()) host.NotifyFromResult(result);

            // Each non-null project whose folder exists is added to the work tree with its
            // children, and gets its own success notice. If Object is not a ProjectInfo array, an
            // error notice is shown even though the result succeeded.
            if (result.Object is ProjectInfo[] projectInfoToIncludeOrUpdate)
            {
                for (int i = 0; i < projectInfoToIncludeOrUpdate.Length; i++)
                {
                    if (projectInfoToIncludeOrUpdate[i] is null) continue;

                    if (!Directory.Exists(projectInfoToIncludeOrUpdate[i].GetFolder())) continue;

                    workTree.IncludeOrUpdateEntryAndChildren(projectInfoToIncludeOrUpdate[i]);

                    host.Notify(
                        GOSMessageType.Success,
                        $"The {projectInfoToIncludeOrUpdate[i].Title} projects have been created or updated");
                }
            }
            else
            {
                host.Notify(GOSMessageType.Error, "Unable to create tutorial and example projects");
            }
        }

        /// <summary>
        /// Deletes the folder recursively, making up to 5 attempts. It returns as soon as the
        /// folder is gone, even between attempts.
        /// </summary>
        private async Task DeleteDirectorySafeAsync(string folder)
        {
            if (!Directory.Exists(folder)) return;

            const int maxRetries = 5;
            const int delay = 200;

            for (int i = 0; i < maxRetries; i++)
            {
                if (!Directory.Exists(folder)) return;

                try
                {
                    Directory.Delete(folder, true);
                    return;  // Exclusão foi bem-sucedida
                }
                catch (UnauthorizedAccessException)
                {
                    // On an access error, the folder and its top-level files are set to Normal
                    // attributes and the next attempt runs without waiting.
                    if (!Directory.Exists(folder)) return;

                    new DirectoryInfo(folder).Attributes = FileAttributes.Normal;

                    foreach (var file in Directory.GetFiles(folder))
                    {
                        File.SetAttributes(file, FileAttributes.Normal);
                    }
                }
                catch (IOException)
                {
                    // An IO error waits 200 ms before retrying and is rethrown on the fifth
                    // attempt.
                    if (i == maxRetries - 1) throw;

                    await Task.Delay(delay);
                }
            }

            // Reached only when every attempt hit an access error, or the folder came back, so the
            // caller gets an InvalidOperationException.
            if (Directory.Exists(folder))
                throw new InvalidOperationException($"Failed to delete folder after {maxRetries} attempts. It may still be in use: {folder}");
        }
    }
}
