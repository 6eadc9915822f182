using BaseLibrary;
using BaseLibrary.DependencyInjection;
using Brivirel.Models.HubWorks;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace Brivirel.Business.Library
{
    /// <summary>
    /// Defines methods for exporting work entries from the library to a file and for
    /// importing work entries from a file into the library.
    /// </summary>
    /// <remarks>Use this business's methods to manage the transfer of work data between the library and
    /// external files, such as for backup or sharing purposes. Export and import operations are asynchronous and may perform file
    /// I/O. Exceptions may be thrown for invalid file paths or input data.</remarks>
    public class LibraryWorkExportBusiness : ILibraryWorkExportBusiness
    {
        private IFileServices _fileServices;


        private IPoolCodeID poolCodeID;

        private IList<WorkInfoBase> projects;

        private ITaskQueue tasksImport;
        private ITaskQueue tasksExport;

        private bool hasWorksInLibrary;

        private string folderTemp => Path.Combine(Path.GetTempPath(), "Brivirel");
        private string folderTempToExport => Path.Combine(folderTemp, "toExport");
        private string folderTempToImport => Path.Combine(folderTemp, "toImport");

        private string folderTempToExportWorks => Path.Combine(folderTempToExport, folderWorks);
        private string folderTempToImportWorks => Path.Combine(folderTempToImport, folderWorks);

        private readonly string folderWorks = "Works";

        /// <summary>
        /// Initializes a new instance of the LibraryWorkExportBusiness class, providing optional dependencies for
        /// file operations and task queuing.
        /// </summary>
        /// <remarks>If optional dependencies are not provided, the constructor attempts to resolve them
        /// from the service container. This allows for flexible dependency injection and simplifies testing by enabling
        /// the caller to supply mock or custom implementations as needed.</remarks>
        /// <param name="fileServices">An instance of IFileServices used for file system operations. If null, the service container is queried; an
        /// exception is thrown if the service cannot be resolved.</param>
        /// <param name="poolTasksImport">An instance of ITaskQueue used to manage queued import tasks. If null, the service container is queried; an
        /// exception is thrown if the service cannot be resolved.</param>
        /// <param name="poolTasksExport">An instance of ITaskQueue used to manage queued export tasks. If null, the service container is queried; an
        /// exception is thrown if the service cannot be resolved.</param>
        public LibraryWorkExportBusiness(
            IFileServices? fileServices = null,
            ITaskQueue? poolTasksImport = null,
            ITaskQueue? poolTasksExport = null)
        {
            this._fileServices =
                fileServices ?? Locator.ConstantContainer.Resolve<IFileServices>() ?? throw new ArgumentNullException(nameof(fileServices));

            this.tasksImport =
                poolTasksImport ?? Locator.ConstantContainer.Resolve<ITaskQueue>() ?? throw new ArgumentNullException(nameof(poolTasksImport));
            this.tasksExport =
                poolTasksExport ?? Locator.ConstantContainer.Resolve<ITaskQueue>() ?? throw new ArgumentNullException(nameof(poolTasksExport));
        }

        /// <summary>
        /// Sets the initial pool code identifier and project list used for subsequent operations.
        /// </summary>
        /// <remarks>Call this method before performing any operations that depend on the pool code or
        /// project list. These values are typically required to properly initialize internal state.</remarks>
        /// <param name="poolCode">The pool code identifier to associate with this instance. This value is used to uniquely identify the
        /// operational context.</param>
        /// <param name="projects">The list of project information objects to be used by this instance.</param>
        public void SetInitialObjects(IPoolCodeID poolCode, IList<WorkInfoBase> projects)
        {
            this.poolCodeID = poolCode;
            this.projects = projects;
        }

        /// <summary>
        /// Exports the specified work entries to a compressed file at the designated path.
        /// </summary>
        /// <remarks>The method prepares and copies the specified work entries before compressing
        /// them. Ensure that the directory for the export file exists and that the application has the necessary
        /// permissions to write to the specified path. This method is asynchronous and should be awaited to ensure
        /// proper completion.</remarks>
        /// <param name="workEntries">An array of work entries to be exported. Cannot be null.</param>
        /// <param name="filePathToExport">The full file path where the exported file will be created. The path must be valid and point to a writable
        /// location. Cannot be null or empty.</param>
        /// <returns>A task that represents the asynchronous export operation. The task result contains a GOSResult indicating the
        /// success or failure of the export.</returns>
        public async Task<GOSResult> ExportWorkEntries(WorkInfoBase[] workEntries, string filePathToExport)
        {
            // Waiting for queued work first and then enqueuing keeps exports to one at a time,
            // because every export reuses the same temporary folder.
            await tasksExport.WaitAllAsync();

            return await tasksExport.Enqueue(() =>
            {
                #region Prepare Folders to Export Works

                try
                {
                    // Leftovers from an earlier export are removed so that no Works from that run
                    // are packed again.
                    if (Directory.Exists(folderTempToExport))
                        Directory.Delete(folderTempToExport, true);

                    _fileServices.Directory.CreatAllPath(folderTempToExport);

                    _fileServices.Directory.CreatAllPath(folderTempToExportWorks);
                }
                catch (Exception ex)
                {
                    return new GOSResult(false,
                        ex,
                        $"Error creating temporary folder {folderTempToExport} to export. Try again");
                }

                #endregion

                #region Prepare Works

                for (int i = 0; i < workEntries.Length; i++)
                    processUntilFindWork(workEntries[i]);

                #endregion

                #region Create Zip File

                // CreateFromDirectory throws if the destination file exists, so an old file at
                // that path is removed first.
                if (File.Exists(filePathToExport))
                {
                    try
                    {
                        File.Delete(filePathToExport);
                    }
                    catch (Exception ex)
                    {
                        return new GOSResult(false, ex,
                            $"Error deleting file {filePathToExport}");
                    }
                }

                // includeBaseDirectory is false, so the archive root holds the "Works" folder
                // directly; ImportWorkEntry relies on this when it lists folderTempToImportWorks
                // after extraction.
                ZipFile.CreateFromDirectory(
                    folderTempToExport,
                    filePathToExport,
                    CompressionLevel.Fastest,
                    false);

                #endregion

                return new GOSResult(true);
            });
        }

        /// <summary>
        /// Recursively traverses the specified work item hierarchy until a work object is found, and prepares it for
        /// export processing.
        /// </summary>
        /// <param name="info">The root work item to examine. The method searches through child items until it encounters a <see
        /// cref="WorkInfo"/> instance. Cannot be null.</param>
        private void processUntilFindWork(WorkInfoBase info)
        {
            if (info is WorkInfo work)
            {
                PrepareToExportWork(work);
                return;
            }


            // When Children is null, the comparison with a null count is false and the loop does
            // not run.
            for (int i = 0; i < info.Children?.Count; i++)
                processUntilFindWork(info.Children[i]);
        }

        /// <summary>
        /// Prepares the specified Work for export by mirroring its folder and its ancestor hierarchy.
        /// </summary>
        /// <remarks>The method ensures that the Work's folder structure is correctly mirrored in the
        /// export directory.</remarks>
        /// <param name="work">The Work whose folder structure and ancestor entries are to be prepared. Must contain a valid folder
        /// hierarchy and have exactly two ancestor entries in its chain.</param>
        /// <exception cref="Exception">Thrown if the Work does not have exactly two ancestor entries in its chain, indicating an
        /// invalid or unexpected folder structure.</exception>
        private void PrepareToExportWork(WorkInfo work)
        {
            Stack<WorkInfoBase> stkWorks = new();
            WorkInfoBase? workInfo = work;
            while (workInfo != null)
            {
                stkWorks.Push(workInfo);
                workInfo = workInfo.GetParent();
            }

            // The chain from the Work up to the root must have exactly three levels, the Work and
            // two ancestors. Any other depth throws, and the exception escapes the queued export
            // task instead of becoming a failed GOSResult.
            if (stkWorks.Count != 3) throw new Exception();

            // The walk starts at the Works folder of the export tree. Each popped entry, root
            // first, moves parentFolder one level down, so the copy mirrors the library nesting.
            string folderParent = folderTempToExportWorks.Substring(0);
            while (stkWorks.Count > 0)
            {
                PreparerFoldersToExport(
                    stkWorks.Pop(),
                    ref folderParent);
            }
        }

        /// <summary>
        /// Prepares the specified folder structure for export by creating or copying a corresponding folder in the
        /// target export directory.
        /// </summary>
        /// <remarks>If the target folder already exists and the entry is a Work, an
        /// exception is thrown. For other types, the export target is updated to reflect the existing folder. A Work folder
        /// is copied whole; for other entries only the properties file and the non-private study folders are copied.</remarks>
        /// <param name="entry">The folder or item to be exported. If null, nothing is done.</param>
        /// <param name="parentFolder">A reference to the parent folder path. On return, this value is updated to reference the path of the newly
        /// prepared export folder, allowing for further nested operations.</param>
        /// <exception cref="Exception">Thrown if the target folder already exists and the entry is a Work.</exception>
        private void PreparerFoldersToExport(WorkInfoBase entry, ref string parentFolder)
        {
            if (entry == null) return;

            string copyTargetFolder =
                Path.Combine(parentFolder, entry.CodeID);

            // Ancestors shared by several selected Works are copied only once; later Works reuse
            // the existing folder. A Work folder that already exists means the same Work was
            // reached twice, and that throws.
            if (!Directory.Exists(copyTargetFolder))
            {
                Directory.CreateDirectory(copyTargetFolder);

                if (entry is WorkInfo)
                {
                    _fileServices.Directory.DirectoryCopy(
                        entry.GetFolder(),
                        copyTargetFolder, true);
                }
                else
                {
                    string filePathToCopy = entry.GetPropertiesFilePath();
                    string filename = Path.GetFileName(filePathToCopy);
                    string target = Path.Combine(copyTargetFolder, filename);

                    _fileServices.File.CopyConserveTime(
                        filePathToCopy,
                        target,
                        true);

                    // For a non-Work entry, only its properties file and its non-private study
                    // folders go into the archive; its child folders come only through the
                    // selected Works.
                    StudyFolderName.CopyWithoutPrivate(entry.GetFolder(), copyTargetFolder);
                }
            }
            else if (entry is WorkInfo)
            {
                throw new Exception();
            }

            // Passed back by ref so the next, deeper entry is created inside this folder.
            parentFolder = copyTargetFolder;
        }

        /// <summary>
        /// Imports a work entry and its related entries from the specified file path, processes any import conflicts,
        /// and returns the import results and conflict information.
        /// </summary>
        /// <remarks>If the provided file contains work entries that already exist in the library, those entries
        /// are returned as conflicts, the result reports failure and the import queue stays blocked until
        /// <see cref="ReleaseImportTask"/> is called. If the import fails, the changes made are rolled back.</remarks>
        /// <param name="filePathToImport">The path to the file to import. Must specify a valid, accessible file path that contains exported work
        /// data.</param>
        /// <returns>A tuple containing: (1) a list of conflicting import entries; (2) a list of successfully imported work
        /// entries; and (3) a result indicating whether the import completed without conflicts.</returns>
        public async Task<(List<SelectWorkToImportModel>?, List<WorkInfoBase>?, GOSResult)>
            ImportWorkEntry(string filePathToImport)
        {
            // SetInitialObjects must be called before importing; without a pool no codes can be
            // checked.
            if (poolCodeID == null)
                throw new ArgumentNullException(nameof(poolCodeID));

            if (string.IsNullOrWhiteSpace(filePathToImport))
                throw new ArgumentNullException(nameof(filePathToImport));

            // Import tasks run one at a time through this queue. A previous import that is still
            // held for conflicts keeps this call waiting here until ReleaseImportTask is called.
            await tasksImport.WaitAllAsync();

            var (sameTemp, importedTemp, ex) = await tasksImport.Enqueue(() =>
            {
                List<SelectWorkToImportModel>? same = null;
                List<WorkInfoBase>? imported = null;

                // One rollback tracker covers the whole file, so a failure on any Work undoes
                // every folder and entry created by this import, including Works imported before
                // it.
                var rollback = new ImportRollback(poolCodeID, projects, _fileServices);

                try
                {
                    // The extraction target is emptied first, so only folders from this file are
                    // scanned.
                    if (Directory.Exists(folderTempToImport))
                        Directory.Delete(folderTempToImport, true);

                    _fileServices.Directory.CreatAllPath(folderTempToImport);

                    ZipFile.ExtractToDirectory(
                        filePathToImport,
                        folderTempToImport,
                        true);

                    // Each top-level folder is a project-level entry. The recursion descends to
                    // the Work folders and does not stop at the first conflict.
                    string[] worksFolders = Directory.GetDirectories(folderTempToImportWorks);
                    for (int i = 0; i < worksFolders.Length; i++)
                    {
                        var (samePartial, importedPartial) =
                            ProcessUntilImportWork(worksFolders[i], rollback);

                        if (samePartial != null)
                            (same ??= new()).AddRange(samePartial);

                        if (importedPartial != null)
                            (imported ??= new()).AddRange(importedPartial);
                    }

                    return (same, imported, (Exception)null);
                }
                catch (Exception ex)
                {
                    rollback.Rollback();
                    return (null, null, ex);
                }
            });

            if (ex != null)
            {
                return (
                    null,
                    null,
                    new GOSResult(
                        false,
                        ex,
                        "The import from the file \"" + Path.GetFileName(filePathToImport) + "\" could not be completed and no Work was imported. Try again."));
            }

            // Counts Works that were imported and subtracts the conflicts. For example, 3 imported
            // Works and 1 conflict give 2, and the value is clamped at zero.
            int countWorksImported = (importedTemp?.Count(x => x is WorkInfo) ?? 0) - (sameTemp?.Count ?? 0);
            if (countWorksImported < 0) countWorksImported = 0;

            string importResultMessage = BuildImportResultMessage(importedTemp, countWorksImported);
            importResultMessage +=
                sameTemp?.Count > 0
                    ? $"\r\nthere {(sameTemp.Count == 1
                    ? "is a work"
                    : $"are {sameTemp.Count} works")} of import file identical in your library"
                    : "";

            // With conflicts, a task that spins until ReleaseImportTask clears this flag is
            // queued, not awaited. It holds the import queue so no other import can reuse the
            // extracted folder while the user chooses.
            hasWorksInLibrary = sameTemp?.Count > 0;

            if (hasWorksInLibrary)
            {
                _ = tasksImport.Enqueue(() =>
                {
                    while (hasWorksInLibrary) Thread.Sleep(20);
                });
            }

            // Success is false whenever conflicts exist, even if other Works from the same file
            // were imported.
            GOSResult result =
                new((sameTemp == null || sameTemp.Count == 0), importResultMessage);

            return (sameTemp, importedTemp, result);
        }

        /// <summary>
        /// Releases the import queue that is waiting while Works already in the library are resolved.
        /// </summary>
        public void ReleaseImportTask()
        {
            hasWorksInLibrary = false;
        }

        /// <summary>
        /// Confirms the import of the specified work entries by running an asynchronous import operation.
        /// </summary>
        /// <remarks>Call this method to import work entries that conflict
        /// with existing data, according to the choice made for each one. The operation runs asynchronously to avoid blocking the calling thread.</remarks>
        /// <param name="same">The work entries to confirm for import, each with the choice made for it.</param>
        /// <returns>The imported entries and a GOSResult indicating whether the import operation succeeded or failed, along with any relevant status
        /// information.</returns>
        public async Task<(List<WorkInfoBase>?, GOSResult)>
            ConfirmImportWork(List<SelectWorkToImportModel> same)
        {
            // Runs through Task.Run rather than the import queue, because that queue is held by
            // the spinning task until ReleaseImportTask.
            var (resultEntries, resultImport) = await Task.Run(() =>
            {
                List<WorkInfoBase>? entriesImported = null;

                for (int index = 0; index < same?.Count; index++)
                {
                    if (same[index] == null) continue;

                    string workImportPath = same[index].WorkToImportPath;
                    WorkReplaceBackup? workReplaceBackup = null;

                    // Each conflicting Work gets its own rollback, so a failure undoes only the
                    // current Work; earlier choices in the list stay imported.
                    ImportRollback localRollback = new(poolCodeID, projects, _fileServices);

                    try
                    {
                        switch (same[index].Choice)
                        {
                            case Choice.None:
                                continue;

                            case Choice.Replace:
                                // The library Work is moved aside and removed from the pool before
                                // importing. Without this, ProcessFolderImport would find its
                                // folder and throw because the Work already exists.
                                workReplaceBackup = WorkReplaceBackup.Create(same[index].WorkLibrary, poolCodeID, _fileServices);
                                break;

                            case Choice.ImportNew:
                            default:
                                // Unknown choice values are treated as ImportNew and written back,
                                // so the changeCode argument below matches what was done.
                                if (same[index].Choice != Choice.ImportNew)
                                {
                                    same[index].Choice = Choice.ImportNew;
                                }

                                // The new code keeps the leading 'W', which ProcessFolderImport
                                // and ProcessUntilImportWork use to recognise a Work folder.
                                string newCodeID =
                                    "W" + BaseLibrary.Numbers.NumbersMethods.GenerateCodeID(10);

                                string origin = workImportPath.Substring(0);
                                workImportPath =
                                    Path.Combine(
                                        Path.GetDirectoryName(workImportPath), newCodeID);

                                // The extracted folder is renamed to the new code because the
                                // folder name is the code. GetFolderInLibrary then maps it to a
                                // new library folder beside the existing Work.
                                Directory.Move(origin, workImportPath);
                                break;
                        }

                        var entriesImportedLocal =
                            ProcessFolderImport(
                                workImportPath, localRollback);

                        ProcessWorkInfoBaseToImport(
                            entriesImportedLocal,
                            workImportPath,
                            same[index].Choice == Choice.ImportNew);

                        // The backup of the replaced Work is deleted only after the new one has
                        // been fully imported.
                        workReplaceBackup?.Commit();

                        if (entriesImportedLocal != null)
                            (entriesImported ??= new()).AddRange(entriesImportedLocal);
                    }
                    catch (Exception ex)
                    {
                        // Newly created folders and entries are removed first, then the original
                        // Work folder and its pool and parent links are put back.
                        localRollback.Rollback();
                        workReplaceBackup?.Restore();

                        // Returning here skips ReleaseImportTask, so the import queue stays held
                        // after a failure.
                        return (
                            (List<WorkInfoBase>?)null,
                            new GOSResult(
                                false,
                                ex,
                                $"The imported Work could not replace \"{same[index].WorkLibrary?.Title}\" in your library. The original Work was kept. Try again."));
                    }
                }

                return (entriesImported, new GOSResult(true));
            });

            if (!resultImport.Success)
            {
                return (null, resultImport);
            }

            #region Release Importation

            // Releasing lets the spinning task queued by ImportWorkEntry finish, which frees the
            // import queue.
            ReleaseImportTask();

            #endregion

            int countWorksImported = resultEntries?.Count(x => x is WorkInfo) ?? 0;
            string message = countWorksImported > 0
                ? BuildImportResultMessage(resultEntries, countWorksImported)
                : null;

            resultImport = new GOSResult(countWorksImported > 0, message);

            return (resultEntries, resultImport);
        }

        /// <summary>
        /// Builds a status message that describes the outcome of importing work entries.
        /// </summary>
        /// <remarks>The returned message indicates whether no works were imported, or that the specified
        /// number of works were successfully imported. If no works were imported, no additional details about imported
        /// work paths are included.</remarks>
        /// <param name="importedEntries">A collection of imported work entries to include in the status message. May be null.</param>
        /// <param name="countWorksImported">The number of works that were successfully imported.</param>
        /// <returns>A string containing a summary of the import result. If no works were imported, the message indicates that
        /// nothing was imported.</returns>
        public static string BuildImportResultMessage(
            IEnumerable<WorkInfoBase>? importedEntries,
            int countWorksImported)
        {
            // A zero or negative count gives a fixed message and ignores the entries.
            if (countWorksImported <= 0)
                return "No Work was imported.";

            // Paths are title chains. Duplicates and blank chains are dropped, and the rest are
            // sorted so the message order does not depend on import order.
            List<string> importedWorkPaths =
                importedEntries?
                    .OfType<WorkInfo>()
                    .Select(GetWorkFullPath)
                    .Where(x => !string.IsNullOrWhiteSpace(x))
                    .Distinct()
                    .OrderBy(x => x)
                    .ToList()
                ?? new List<string>();

            StringBuilder sb = new();
            sb.Append($"{(countWorksImported == 1
                                    ? "The Work was"
                                    : $"{countWorksImported} Works were")} successfully imported");

            if (importedWorkPaths.Count > 0)
            {
                sb.AppendLine();
                sb.Append("Imported Work paths:");

                foreach (string path in importedWorkPaths)
                {
                    sb.AppendLine();
                    sb.Append(" - ");
                    sb.Append(path);
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// Builds the full hierarchical title path for the specified work item.
        /// </summary>
        /// <remarks>The returned value includes the titles of each ancestor work item, separated by
        /// " > " to indicate the hierarchy. Empty titles are skipped. No
        /// filesystem operations are performed; the method only reads properties of the provided objects.</remarks>
        /// <param name="work">The work item for which to obtain the full title path, including all ancestors. Cannot be null.</param>
        /// <returns>A string containing the titles of the work item and all its ancestors, separated by " > ".</returns>
        private static string GetWorkFullPath(WorkInfo work)
        {
            // Titles are pushed from the Work upward, so popping through Join lists them root
            // first, for example "Project > Group > Work". Blank titles are skipped.
            Stack<string> titles = new();
            WorkInfoBase? current = work;

            while (current != null)
            {
                if (!string.IsNullOrWhiteSpace(current.Title))
                    titles.Push(current.Title);

                current = current.GetParent();
            }

            return string.Join(" > ", titles);
        }

        /// <summary>
        /// Recursively walks the specified folder until Work folders are found and imports them, updating the
        /// provided rollback tracker as needed.
        /// </summary>
        /// <remarks>If a work item with the specified code ID already exists in the pool, it is returned
        /// as a conflict and not imported. Otherwise, the method recursively processes subfolders until a Work is reached.
        /// Import tracking is managed through the provided rollback object.</remarks>
        /// <param name="folderToImportFrom">The path to the folder containing the work item to import. The folder must have a valid code identifier.</param>
        /// <param name="rollback">A rollback tracker used to record import operations that may need to be reverted. Cannot be null.</param>
        /// <returns>A tuple containing the Works that already exist in the library and the entries that were imported;
        /// either may be null.</returns>
        /// <exception cref="ImportWorkException">Thrown if the work item to import has a missing or invalid code ID, or if an existing pool entry with the same
        /// code is not a valid work item.</exception>
        private (List<SelectWorkToImportModel>?, List<WorkInfoBase>?)
            ProcessUntilImportWork(string folderToImportFrom, ImportRollback rollback)
        {
            // The folder name is the entry's code, and it must pass VerifyCodeID before anything
            // is created.
            string workToImportCode = Path.GetFileName(folderToImportFrom);
            if (!ObjectCodeID.VerifyCodeID(workToImportCode))
            {
                throw new ImportWorkException(
                    $"Control code of the entry to import is invalid: '{workToImportCode}'.");
            }

            // Non-Work folders are only walked through. Study folders are skipped because they
            // hold data of the entry itself, not child entries.
            if (workToImportCode[0] != 'W')
            {
                string[] foldersToImport =
                    Array.FindAll(
                        Directory.GetDirectories(folderToImportFrom),
                        d => !StudyFolderName.IsStudyFolder(d));

                List<SelectWorkToImportModel>? same = null;
                List<WorkInfoBase>? imported = null;

                for (int i = 0; i < foldersToImport.Length; i++)
                {
                    var (samePartial, importedPartcial) =
                        ProcessUntilImportWork(foldersToImport[i], rollback);

                    if (samePartial?.Count > 0)
                        (same ??= new()).AddRange(samePartial);

                    if (importedPartcial?.Count > 0)
                        (imported ??= new()).AddRange(importedPartcial);
                }

                return (same, imported);
            }

            // A Work whose code is already in the pool is not imported. It is returned with its
            // extracted path so ConfirmImportWork can later replace it or import it under a new
            // code.
            if (poolCodeID.HasCode(workToImportCode))
            {
                // The code is in use by something that is not a Work; no choice can resolve that,
                // so the import fails.
                if (poolCodeID.Get(workToImportCode) is not WorkInfo workToImportInLibrary)
                {
                    throw new ImportWorkException(
                        $"A library entry with the code '{workToImportCode}' exists but is not a Work.");
                }

                return (new() { new(workToImportInLibrary, folderToImportFrom) }, null);
            }

            var importedEntries =
                ProcessFolderImport(folderToImportFrom, rollback);

            ProcessWorkInfoBaseToImport(
                importedEntries,
                folderToImportFrom,
                false);

            return (null, importedEntries);
        }

        /// <summary>
        /// Processes the specified list of work item objects to be imported, establishing parent-child relationships
        /// and integrating them into the appropriate project or group collections.
        /// </summary>
        /// <remarks>This method is typically used as part of an import workflow to maintain the hierarchical
        /// structure of work items. If an item is a project, it is added to the projects collection if not already
        /// present; otherwise, items are added to their parent collections as
        /// appropriate. All items are marked as ready and have their titles verified after processing.</remarks>
        /// <param name="entriesImported">The list of work item objects to import. Exactly one item must be a Work for the import to succeed.</param>
        /// <param name="folderToImportFrom">The source folder path from which the entries are being imported. Must be a valid directory path containing
        /// the entries to be imported.</param>
        /// <exception cref="ImportWorkException">Thrown if the list of entries does not contain a Work to import, if an entry's parent code is invalid, or if a
        /// required parent entry cannot be found.</exception>
        private void ProcessWorkInfoBaseToImport(
            List<WorkInfoBase>? entriesImported,
            string folderToImportFrom,
            bool changeCode)
        {
            // Exactly one Work is required; SingleOrDefault also throws if the chain holds more
            // than one.
            WorkInfoBase? entry = entriesImported?.SingleOrDefault(x => x is WorkInfo);
            if (entry == null)
            {
                throw new ImportWorkException(
                    "The imported entry chain does not contain a Work to import.");
            }

            // Walks up the folder path and the entry chain together: each step takes the parent
            // code from the name of the enclosing folder.
            string folderEntry = folderToImportFrom.Substring(0);

            while (entry != null)
            {
                // For a project the enclosing folder is the Works root, whose name is not a valid
                // code. That is accepted only for ProjectInfo, and the loop ends after the project
                // because its parent lookup gives null.
                string codeParent = Path.GetFileName(Path.GetDirectoryName(folderEntry));
                if (!ObjectCodeID.VerifyCodeID(codeParent) &&
                    entry is not ProjectInfo)
                {
                    throw new ImportWorkException(
                        $"The parent identifier '{codeParent}' of the entry to import is invalid.");
                }

                // The parent is looked up first among the entries just created, then in the pool,
                // which covers ancestors that already existed in the library.
                WorkInfoBase? entryParent =
                    entriesImported?.SingleOrDefault(x => x.CodeID == codeParent)
                    ?? poolCodeID.Get(codeParent) as WorkInfoBase;

                if (entryParent == null &&
                    entry is not ProjectInfo)
                {
                    throw new ImportWorkException(
                        $"The parent entry '{codeParent}' of the entry to import was not found.");
                }

                if (entry is ProjectInfo)
                {
                    // Contains checks avoid adding the same project or child twice when several
                    // Works share ancestors.
                    if (projects?.Contains(entry) != true)
                        projects?.Add(entry);
                }
                else if (!entryParent!.Children.Contains(entry))
                    entryParent.Children.Add(entry);

                entry.IsReady = true;

                entry?.VerifyTitle(false, 'I');

                entry = entryParent;
                folderEntry = Path.GetDirectoryName(folderEntry);
            }
        }

        /// <summary>
        /// Recursively imports a folder and its parent folders into the library, returning a collection of newly
        /// created work entries.
        /// </summary>
        /// <remarks>Parent folders that already exist in the library are not imported again. Created folders and entries
        /// are recorded in the rollback tracker. A Work folder is copied whole; for other folders only the information
        /// file and the non-private study folders are copied.</remarks>
        /// <param name="folderToImport">The path to the folder to import. Must specify a valid, existing folder with a valid control code as its
        /// name. Its parent folders will also be processed.</param>
        /// <returns>A collection of <see cref="WorkInfoBase"/> objects representing the work entries created during the import
        /// process. May be null if no entries were imported.</returns>
        /// <exception cref="ImportWorkException">Thrown if the specified folder or any of its parent folders have an invalid control code, or if a Work
        /// already exists in the library for the imported code.</exception>
        private List<WorkInfoBase>? ProcessFolderImport(
            string folderToImport,
            ImportRollback rollback)
        {
            List<WorkInfoBase>? importedEntries = null;

            // The folder name is the code, and its first letter sets the kind: 'P' project, 'E'
            // ExperimentInfo, any other valid code a Work.
            string codeEntry = Path.GetFileName(folderToImport);
            if (!ObjectCodeID.VerifyCodeID(codeEntry))
            {
                throw new ImportWorkException(
                    $"Control code of the folder to import is invalid: '{codeEntry}'.");
            }

            // Recursion goes upward until the project folder, so ancestors are created before
            // their children and the list is ordered root first.
            if (codeEntry[0] != 'P')
            {
                string folderNextToImport = Path.GetDirectoryName(folderToImport);
                var entries =
                    ProcessFolderImport(
                        folderNextToImport, rollback);

                if (entries?.Count > 0)
                    (importedEntries ??= new()).AddRange(entries);
            }

            string folderInLibrary = GetFolderInLibrary(folderToImport);

            // An existing ancestor folder is kept and gets no new entry, so only entries created
            // here are returned and tracked. An existing Work folder is an error.
            if (Directory.Exists(folderInLibrary))
            {
                if (codeEntry[0] != 'W') return importedEntries;

                throw new ImportWorkException(
                    $"A Work with the identifier '{codeEntry}' already exists in the library.");
            }

            // Non-Work folders get only their info file and their non-private study folders; their
            // other children come only through the Works being imported.
            if (codeEntry[0] != 'W')
            {
                Directory.CreateDirectory(folderInLibrary);

                // Tracked before copying, so a partly copied folder is still removed on rollback.
                rollback.TrackCreatedFolder(folderInLibrary);

                if (File.Exists(Path.Combine(folderToImport, ObjectToFolder.InfoXMLFileName)))
                {
                    _fileServices.File.CopyConserveTime(
                        Path.Combine(folderToImport, ObjectToFolder.InfoXMLFileName),
                        Path.Combine(folderInLibrary, ObjectToFolder.InfoXMLFileName),
                        true);
                }

                StudyFolderName.CopyWithoutPrivate(folderToImport, folderInLibrary);
            }
            else if (!Directory.Exists(folderInLibrary))
            {
                // Tracked before the copy starts, so a failure during the copy still removes the
                // folder.
                rollback.TrackCreatedFolder(folderInLibrary);

                _fileServices.Directory.DirectoryCopy(folderToImport, folderInLibrary, true);
            }

            WorkInfoBase importedEntry = codeEntry[0] switch
            {
                'P' => new ProjectInfo(false, folderInLibrary, poolCodeID),
                'E' => new ExperimentInfo(false, folderInLibrary, poolCodeID),
                _ => new WorkInfo(false, folderInLibrary, poolCodeID),
            };

            // Every created entry is tracked so Rollback can detach it from its parent or the
            // project list and remove it from the pool.
            rollback.TrackCreatedEntry(importedEntry);

            (importedEntries ??= new()).Add(importedEntry);

            return importedEntries;
        }

        /// <summary>
        /// Maps an extracted path onto the library root by its path relative to the Works folder.
        /// For example, toImport/Works/Pa/Eb/Wc becomes FolderRootLibraryWork/Pa/Eb/Wc.
        /// </summary>
        private string GetFolderInLibrary(string folderToImport)
        {
            string relative = Path.GetRelativePath(
                folderTempToImportWorks,
                folderToImport);

            return Path.Combine(
                poolCodeID.FolderRootLibraryWork,
                relative);
        }

        /// <summary>
        /// Records what one import created so a failure can undo it. Entries and folders are added
        /// root first and undone in reverse.
        /// </summary>
        private sealed class ImportRollback
        {
            private readonly IPoolCodeID _pool;
            private readonly IList<WorkInfoBase>? _projects;
            private readonly IFileServices _fileServices;
            private readonly List<WorkInfoBase> _entries = new();
            private readonly List<string> _folders = new();

            public ImportRollback(
                IPoolCodeID pool,
                IList<WorkInfoBase>? projects,
                IFileServices fileServices)
            {
                _pool = pool;
                _projects = projects;
                _fileServices = fileServices;
            }

            public void TrackCreatedFolder(string folder)
            {
                if (!string.IsNullOrWhiteSpace(folder))
                    _folders.Add(folder);
            }

            public void TrackCreatedEntry(WorkInfoBase entry)
            {
                if (entry != null)
                    _entries.Add(entry);
            }

            /// <summary>
            /// Each step swallows its own exception so one failure does not stop the remaining
            /// removals. The lists are cleared so a second call does nothing.
            /// </summary>
            public void Rollback()
            {
                for (int i = _entries.Count - 1; i >= 0; i--)
                {
                    WorkInfoBase entry = _entries[i];

                    try
                    {
                        if (entry is ProjectInfo)
                            _projects?.Remove(entry);
                        else
                            entry.GetParent()?.Children.Remove(entry);
                    }
                    catch { }

                    try
                    {
                        _pool.Remove(entry);
                    }
                    catch { }
                }

                // Folders are deleted in reverse creation order, deepest first.
                for (int i = _folders.Count - 1; i >= 0; i--)
                    SafeDeleteFolder(_fileServices, _folders[i]);

                _entries.Clear();
                _folders.Clear();
            }
        }

        /// <summary>
        /// Keeps a replaced Work recoverable: its folder is moved aside and its pool and parent
        /// links are remembered until Commit or Restore.
        /// </summary>
        private sealed class WorkReplaceBackup
        {
            private readonly WorkInfo _work;
            private readonly IPoolCodeID _pool;
            private readonly IFileServices _fileServices;
            private readonly WorkInfoBase? _parent;
            private readonly string? _originalFolder;
            private readonly string? _backupFolder;

            private WorkReplaceBackup(
                WorkInfo work,
                IPoolCodeID pool,
                IFileServices fileServices,
                WorkInfoBase? parent,
                string? originalFolder,
                string? backupFolder)
            {
                _work = work;
                _pool = pool;
                _fileServices = fileServices;
                _parent = parent;
                _originalFolder = originalFolder;
                _backupFolder = backupFolder;
            }

            public static WorkReplaceBackup Create(
                WorkInfo work,
                IPoolCodeID pool,
                IFileServices fileServices)
            {
                string? originalFolder = work.GetFolder();
                WorkInfoBase? parent = work.GetParent();

                // The backup sits beside the original under a unique name, for example "…\Wx"
                // becomes "…\Wx.importbak-" followed by 32 hex digits, so repeated replaces do not
                // collide.
                string? backupFolder =
                    originalFolder + ".importbak-" + Guid.NewGuid().ToString("N");

                if (!string.IsNullOrWhiteSpace(originalFolder)
                    && Directory.Exists(originalFolder))
                {
                    Directory.Move(originalFolder, backupFolder);
                }

                // The Work is detached from its parent and removed from the pool with its children
                // so the import can register the same code again.
                parent?.Children.Remove(work);

                pool.RemoveAndChildren(work);

                return new WorkReplaceBackup(
                    work,
                    pool,
                    fileServices,
                    parent,
                    originalFolder,
                    backupFolder);
            }

            public void Commit()
            {
                SafeDeleteFolder(_fileServices, _backupFolder);
            }

            public void Restore()
            {
                try
                {
                    // A folder at the original path, while a backup exists, is what the failed
                    // import created; it is deleted so the backup can be moved back.
                    if (!string.IsNullOrWhiteSpace(_originalFolder)
                        && Directory.Exists(_originalFolder)
                        && Directory.Exists(_backupFolder))
                    {
                        SafeDeleteFolder(_fileServices, _originalFolder);
                    }

                    if (Directory.Exists(_backupFolder))
                        Directory.Move(_backupFolder!, _originalFolder!);
                }
                catch { }

                // The Work is added back to the pool without ID verification, since its code was
                // valid before it was removed.
                try
                {
                    _pool.AddWithoutVerificationID(_work);
                }
                catch { }

                try
                {
                    if (_parent != null && _parent.Children != null
                        && !_parent.Children.Contains(_work))
                    {
                        _parent.Children.Add(_work);
                    }
                }
                catch { }
            }
        }

        /// <summary>
        /// Normal attributes are set first so read-only files do not block the recursive delete.
        /// Any failure is swallowed because this runs during cleanup.
        /// </summary>
        private static void SafeDeleteFolder(IFileServices fileServices, string? folder)
        {
            try
            {
                if (!string.IsNullOrWhiteSpace(folder)
                    && Directory.Exists(folder))
                {
                    fileServices.Directory.SetAttributesNormal(folder);
                    Directory.Delete(folder, true);
                }
            }
            catch { }
        }
    }
}
