/*
 * Imports files into a work folder and keeps an in-memory list of FileWorkInfo entries for it.
 * ProcessFileToAdd sorts each file by extension and content into Pelrenia model, CIF, XY data,
 * XML, text, image, ZIP or binary. It then either copies the file into the target folder, asking
 * through a dialog callback when the name is taken, or, during a folder scan flagged per async
 * flow, registers it where it lies. The shared Files list is written through the FilesLocking
 * helpers, which hold a reader-writer lock, because parallel imports add to it at once. The
 * callbacks from SetInitialAction and the database from SetCrystalDatabase are invoked without
 * null checks, so they need setting before imports reach them.
 */
using Pelrenia;
using Pelrenia.Analysis;
using Pelrenia.Basic;
using Pelrenia.CIF;
using Pelrenia.FileTools;
using BaseLibrary;
using BaseLibrary.Collections;
using BaseLibrary.DependencyInjection;
using BaseLibrary.Numbers;
using Brivirel.Models.Basic;
using Brivirel.Models.Files;
using Brivirel.Models.Job;
using Brivirel.ViewModels.Library;
using Pelrenia.Objects;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using System.Web;


namespace Brivirel.Business.Files
{
    public class FilesBusiness : IFilesBusiness
    {
        /// <summary>
        /// Falls back to the locator when none is injected. It is used for type checks, text
        /// reading, deletion, stamps and free-name lookup.
        /// </summary>
        private IFileServices fileServices;


        /// <summary>
        /// Parallel imports share this list, and additions and removals go through the FilesLocking
        /// helpers under filesLock.
        /// </summary>
        public List<FileWorkInfo> Files { get; } = new List<FileWorkInfo>();

        /// <summary>
        /// Sorted snapshot of the folder's full paths, taken by GetFilesWork at the start of a scan
        /// and compared by VerifyUpdateFiles.
        /// </summary>
        private string[] FilesFromWorkActiveFolder;
        /// <summary>
        /// Compared against upper-cased file names, so it has to stay in upper case.
        /// </summary>
        public string WorkFileName { get; } = "WORKFILE.SIN";
        public string FilePropertiersName { get; } = "PROPERTIES.XML";
        /// <summary>
        /// When false, WORKFILE.SIN and PROPERTIES.XML count as reserved. A scan hides them, and
        /// the model file is refused as a Pelrenia entry.
        /// </summary>
        public bool isCustomFolder { get; set; } = false;

        // Held per call flow, so a folder scan never turns an import running beside it into registering in place.
        private readonly AsyncLocal<bool> getWorkFilesFlow = new AsyncLocal<bool>();
        /// <summary>
        /// The value set in GetFilesWork flows into the awaited AddFiles and its parallel
        /// callbacks, but not back to callers or unrelated flows.
        /// </summary>
        private bool isGetWorkFiles { get => getWorkFilesFlow.Value; set => getWorkFilesFlow.Value = value; }

        /// <summary>
        /// Called once per AddFiles batch after every file has been processed.
        /// </summary>
        private Action UpdateFileToShow;
        /// <summary>
        /// Receives the prompt text and returns true for replace, false for keep both, or null for
        /// cancel.
        /// </summary>
        private Func<string, bool, Task<bool?>> YesNoCancelDialog;
        private Func<string, Task> CopyToClipBoard;

        /// <summary>
        /// Raised after successful adds, deletes, trash moves, data restores and revalidations that
        /// changed data.
        /// </summary>
        public event Action FilesChanged;
        private void RaiseFilesChanged() => FilesChanged?.Invoke();

        /// <summary>
        /// Passed to CrystalPelreniaTextBuilder when CIF crystals are turned into phase text.
        /// </summary>
        protected readonly PelreniaTextServices pelreniaTextServices = new PelreniaTextServices();

        /// <summary>
        /// May be null. RecordDeclaredPhases then tries the locator on every call.
        /// </summary>
        private readonly IDeclaredPhaseStore declaredPhaseStore;
        private readonly object declaredPhasesLock = new object();

        public FilesBusiness(IFileServices _fileServices = null, IDeclaredPhaseStore declaredPhaseStore = null)
        {
            // Resolve is not guarded here, so a locator without IFileServices fails construction.
            fileServices = _fileServices ?? Locator.ConstantContainer.Resolve<IFileServices>();
            this.declaredPhaseStore = declaredPhaseStore;
        }

        /// <summary>
        /// Best-effort resolution of the shared session store; tolerates a locator that has not seen it.
        /// </summary>
        private static IDeclaredPhaseStore TryResolveDeclaredPhaseStore()
        {
            // Any exception from the locator becomes null, so a CIF import still succeeds without
            // a store.
            try { return Locator.ConstantContainer.Resolve<IDeclaredPhaseStore>(); }
            catch { return null; }
        }

        public void SetInitialAction(Action update, Func<string, bool, Task<bool?>> dialog, Func<string, Task> clipBoard)
        {
            UpdateFileToShow = update;
            YesNoCancelDialog = dialog;
            CopyToClipBoard = clipBoard;
        }
        /// <summary>
        /// Null until SetCrystalDatabase is called, and ProcessCIF calls it for each crystal
        /// outside a scan.
        /// </summary>
        private ICifToCrystalDatabase crystalDatabase = null;
        public void SetCrystalDatabase(ICifToCrystalDatabase value)
        {
            crystalDatabase = value;
        }
        private Func<string, bool> ImportSINFunc;
        public void ImportSINFuncLink(Func<string, bool> value)
        {
            ImportSINFunc = value;
        }

        /// <summary>
        /// Deletes from the end of the array towards its start on a pool thread, removing each
        /// entry from the list right after its file. On an exception, the remaining list still
        /// holds the failing file. For example, with [a, b, c], c is deleted and b throws, so the
        /// message lists a and b, while c is already gone from disk and list. FilesChanged is
        /// raised only when every file was handled.
        /// </summary>
        public async Task<BaseLibrary.GOSResult> DeleteFiles(FileWorkInfo[] filesToDelete)
        {
            var filesToDeleteList = filesToDelete.ToList();
            try
            {
                await Task.Run(() =>
                {

                    while (filesToDeleteList.Count > 0)
                    {
                        fileServices.File.TryDeleteFile(filesToDeleteList[filesToDeleteList.Count - 1].GetPathFile());
                        FilesLockingRemoveIfContain(filesToDeleteList[filesToDeleteList.Count - 1]);
                        filesToDeleteList.RemoveAt(filesToDeleteList.Count - 1);
                    }
                });
            }
            catch (Exception ex)
            {
                return new BaseLibrary.GOSResult(false, ex, $"An error occurred while deleting files. The file below could not be deleted:" + Environment.NewLine + string.Join(Environment.NewLine, filesToDeleteList.Select(f => f.GetFullName())));
            }
            RaiseFilesChanged();
            return new BaseLibrary.GOSResult(true);
        }


        /// <summary>
        /// Sends work files to the library's recycle bin as one batch and drops them from the in-memory list
        /// when the move succeeded.
        /// </summary>
        public async Task<BaseLibrary.GOSResult> MoveFilesToTrash(FileWorkInfo[] filesToTrash, ILibraryTrash trash, string workTitle)
        {
            ArgumentNullException.ThrowIfNull(trash);
            // Paths are collected before the batch call, so the trash sees all files at once. On
            // failure the result is returned as it came and the list is left untouched.
            var result = await Task.Run(() => trash.MoveFilesToTrash(filesToTrash.Select(f => f.GetPathFile()).ToArray(), workTitle)).ConfigureAwait(false);
            if (!result.Success)
            {
                return result;
            }

            // Entries leave the in-memory list only after the trash move reports success.
            FilesLockingRemoveIfContain(filesToTrash);
            RaiseFilesChanged();
            return result;
        }

        /// <summary>
        /// Undo side: puts one recycle-bin record back. Raises FilesChanged when data files were restored.
        /// </summary>
        public BaseLibrary.GOSResult RestoreFromTrash(ILibraryTrash trash, LibraryTrashItem item)
        {
            ArgumentNullException.ThrowIfNull(trash);
            var result = trash.Restore(item);
            // Other record kinds are restored without notifying list listeners.
            if (result.Success && item.Kind == LibraryTrashKind.DataFiles)
            {
                RaiseFilesChanged();
            }

            return result;
        }

        /// <summary>
        /// Same end-first order as DeleteFiles, run on the caller's thread with retries against
        /// short locks.
        /// </summary>
        public BaseLibrary.GOSResult DeleteFilesSync(FileWorkInfo[] filesToDelete)
        {
            var filesToDeleteList = filesToDelete.ToList();
            try
            {
                while (filesToDeleteList.Count > 0)
                {
                    // retry a couple of times: the file can briefly stay locked
                    for (int attempt = 3; attempt > 0; attempt--)
                    {
                        try
                        {
                            File.Delete(filesToDeleteList[filesToDeleteList.Count - 1].GetPathFile());
                            break;
                        }
                        catch (IOException) when (attempt > 1)
                        {
                            Thread.Sleep(500);
                        }
                    }

                    // Reached only after a delete returned, so a failed file stays in both the
                    // list and the error message.
                    FilesLockingRemoveIfContain(filesToDeleteList[filesToDeleteList.Count - 1]);
                    filesToDeleteList.RemoveAt(filesToDeleteList.Count - 1);
                }
            }
            catch (Exception ex)
            {
                return new BaseLibrary.GOSResult(false, ex, $"An error occurred while deleting files. The file below could not be deleted:" + Environment.NewLine + string.Join(Environment.NewLine, filesToDeleteList.Select(f => f.GetFullName())));
            }
            RaiseFilesChanged();
            return new BaseLibrary.GOSResult(true);
        }

        /// <summary>
        /// Returns true when the folder no longer matches the snapshot, or when no scan has run
        /// yet. For example, snapshot [a, b] against the folder [a, b, c] differs in length, giving
        /// true. Both sides come from Directory.GetFiles sorted the same way, so equal contents
        /// line up index by index. A missing folder makes GetFiles throw, and awaiting the task
        /// rethrows it.
        /// </summary>
        public async Task<bool> VerifyUpdateFiles(string folderWorkActive)
        {
            Task<bool> task = new Task<bool>(() =>
            {
                bool isWrong = false;


                if (FilesFromWorkActiveFolder == null)
                {
                    isWrong = true;
                }

                if (!isWrong)
                {
                    var videos = Directory.GetFiles(folderWorkActive).OrderBy(x => x).ToArray();

                    if (videos.Length != FilesFromWorkActiveFolder?.Length)
                    {
                        isWrong = true;
                    }

                    // Runs only when the lengths match, and stops at the first differing path.
                    for (int i = 0; !isWrong && i < FilesFromWorkActiveFolder?.Length; i++)
                    {
                        if (FilesFromWorkActiveFolder[i] != videos[i])
                        {
                            isWrong = true;
                        }
                    }
                }
                return isWrong;
            });
            task.Start();
            return await task;
        }
        /// <summary>
        /// Rebuilds the list from scratch: it clears entries, takes the sorted snapshot, then adds
        /// every file with the scan flag set. The files are registered in place rather than copied,
        /// and there are no replace prompts.
        /// </summary>
        public async Task GetFilesWork(string folderWorkActive)
        {
            if (string.IsNullOrWhiteSpace(folderWorkActive))
            {
                return;
            }
            FilesLockingClear();
            // Taken before the adds run, so VerifyUpdateFiles compares against the folder as it
            // was when the scan began.
            FilesFromWorkActiveFolder = Directory.GetFiles(folderWorkActive).OrderBy(x => x).ToArray();
            try
            {
                isGetWorkFiles = true;
                await AddFiles(folderWorkActive, FilesFromWorkActiveFolder, false);
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                // Cleared even when AddFiles throws, so later imports in this flow copy files
                // again.
                isGetWorkFiles = false;
            }

        }


        /// <summary>
        /// Files are processed concurrently, so entries are added to Files in completion order, not
        /// in input order. A null array returns before any callback or event.
        /// </summary>
        public async Task AddFiles(string folderToCopy, string[] files, bool isOnlyToClipBoard)
        {


            if (files == null)
            {
                return;
            }

            await Parallel.ForEachAsync(files, async (file, cancelationToken) =>
            {
                await ProcessFileToAdd(folderToCopy, file, isOnlyToClipBoard);
            });
            UpdateFileToShow();
            RaiseFilesChanged();
        }

        /// <summary>
        /// Detects a transient '.XXX.NEW' / '.XXX.TMP' file written while a file with another extension
        /// is being saved; such files are not imported.
        /// </summary>
        private static bool IsAtomicWriteTemporary(string file)
        {
            // For example, "data.xy.TMP" has ".TMP" last and "data.xy" still has ".xy", so it is
            // skipped. "notes.tmp" has no inner extension and is imported normally.
            string lastExtension = Path.GetExtension(file).ToUpperInvariant(); // '.NEW' or '.TMP'
            // the base name keeps a second extension: '<name>.<ext>'
            return (lastExtension == ".NEW" || lastExtension == ".TMP")
                && !string.IsNullOrEmpty(Path.GetExtension(Path.GetFileNameWithoutExtension(file)));
        }

        /// <summary>
        /// Checks run in order: missing file, backup, temporary write, reserved name during a scan,
        /// then text detection. Non-text files are sorted as image, ZIP or binary.
        /// </summary>
        private async Task ProcessFileToAdd(string folderToCopy, string file, bool isOnlyToClipBoard)
        { 
            if (!File.Exists(file))
            {
                return;
            }
            if (Path.GetExtension(file).ToUpper() == ".BAK")
            {
                return;
            }
            if (IsAtomicWriteTemporary(file))
            {
                return;
            }
            // While the job folder is being scanned, reserved files are registered with type Hidden,
            // so they stay in the list under their names without being parsed or copied.
            if (isGetWorkFiles && IsHiddenReservedWorkFile(Path.GetFileName(file).ToUpper()))
            {
                AddWorkInfoToFiles(file, FileWorkType.Hidden);
                return;
            }
            // Text files first try the handler for their extension. If that handler returns false,
            // the generic attempts below still run.
            if (fileServices.Check.CheckTextFile(file))
            {
                if (Path.GetExtension(file).ToUpper() == ".CIF")
                {
                    if (await ProcessCIF(folderToCopy, file, isOnlyToClipBoard))
                    {
                        return;
                    }
                }
                else if (Path.GetExtension(file).ToUpper() == ".SIN")
                {
                    // ProcessSIN accepts every text file it gets, so .SIN files never reach the
                    // fallbacks.
                    if (await ProcessSIN(folderToCopy, file, isOnlyToClipBoard))
                    {
                        return;
                    }
                }
                else if (Path.GetExtension(file).ToUpper() == ".XML")
                {
                    // Outside a scan this returns false when the user cancels the replace prompt,
                    // which sends the file on to the fallback attempts.
                    if (await ProcessFileToInfo(folderToCopy, file, FileWorkType.XML))
                    {
                        return;
                    }
                }
                else if (Path.GetExtension(file).ToUpper() == ".BAK")
                {
                    if (isGetWorkFiles)
                    {
                        return;
                    }
                    if (await ProcessFileToInfo(folderToCopy, file, FileWorkType.Text))
                    {
                        return;
                    }
                }
                else if (Path.GetExtension(file).ToUpper() == ".DAT" || Path.GetExtension(file).ToUpper() == ".XYE" || Path.GetExtension(file).ToUpper() == ".X_Y" || Path.GetExtension(file).ToUpper() == ".XY")
                {
                    // Extensions known for XY data go straight to the point reader. Prose with no
                    // points falls through to the CIF and text attempts.
                    if (await ProcessXYE(folderToCopy, file))
                    {
                        return;
                    }
                }
                else if (Path.GetExtension(file).ToUpper() == ".TXT")
                {
                    if (await ProcessFileToInfo(folderToCopy, file, FileWorkType.Text))
                    {
                        return;
                    }
                }
                else if (Path.GetExtension(file).Equals(".svg", StringComparison.CurrentCultureIgnoreCase))
                {
                    if (await ProcessFileToInfo(folderToCopy, file, FileWorkType.Image))
                    {
                        return;
                    }
                }

                // Generic fallbacks for text that no extension handler took: XY points first, then
                // CIF, then plain text. The extension checks keep a handler from being tried
                // twice. For example, "scan.csv" with readable points becomes Data; without points
                // it is tried as CIF, then stored as Text.
                if (Path.GetExtension(file).ToUpper() != ".DAT" && Path.GetExtension(file).ToUpper() != ".XYE" && Path.GetExtension(file).ToUpper() != ".X_Y" && Path.GetExtension(file).ToUpper() != ".XY")
                {
                    if (await ProcessXYE(folderToCopy, file))
                    {
                        return;
                    }
                }
                if (Path.GetExtension(file).ToUpper() != ".CIF")
                {
                    if (await ProcessCIF(folderToCopy, file, isOnlyToClipBoard))
                    {
                        return;
                    }
                }
                // A .TXT file was already offered as Text above, so it is not offered again.
                if (Path.GetExtension(file).ToUpper() != ".TXT")
                {
                    // import as TXT file regardless of extension
                    await ProcessFileToInfo(folderToCopy, file, FileWorkType.Text);
                }

                return;
            }
            else if (fileServices.Check.CheckImageFile(file) || Path.GetExtension(file).ToUpper() == ".SVG")
            {
                await ProcessFileToInfo(folderToCopy, file, FileWorkType.Image);
                return;
            }
            else if (fileServices.Check.CheckZipFile(file))
            {
                await ProcessFileToInfo(folderToCopy, file, FileWorkType.ZIP);
                return;
            }

            // Anything not recognised as text, image or ZIP is kept as Binary.
            await ProcessFileToInfo(folderToCopy, file, FileWorkType.Binary);
        }

        /// <summary>
        /// Register a work file in the in-memory collection without copying or saving.
        /// </summary>
        public bool AddWorkInfoToFiles(string file, FileWorkType? type)
        {
            // Returns false only when the core refuses the file, which happens for the model file
            // outside a custom folder.
            return AddWorkInfoToFilesCore(file, type) != null;
        }

        /// <summary>
        /// Registers a file and, when data points are given, installs them with their stamp.
        /// </summary>
        private FileWorkInfo AddWorkInfoToFilesCore(string file, FileWorkType? type, double[] xs = null, double[] ys = null, DataFileStamp? stamp = default)
        {
            // Outside a custom folder, WORKFILE.SIN is never listed as a Pelrenia entry. A scan
            // lists it as Hidden instead, because ProcessSIN passes that type.
            if (type == FileWorkType.Pelrenia && Path.GetFileName(file).ToUpper() == WorkFileName && !isCustomFolder)
            {
                return null; // insist not to add work file if at from work folder 
            }
            var info = new FileWorkInfo(file, fileServices);
            if (info == null)
            {
                return null;
            }
            if (type != null)
            {
                info.UpdateType(type);
            }
            // Points are installed only when both arrays are given. The stamp goes with them so
            // RevalidateDataFilesAsync can tell when the file changed afterwards.
            if (xs != null && ys != null)
            {
                info.SetData(xs, ys);
                info.DataStamp = stamp;
            }
            FilesLockingAdd(info);
            return info;
        }

        /// <summary>
        /// The stamp pairs the last modification time with the size. Any failure, such as the file
        /// vanishing, gives null.
        /// </summary>
        private DataFileStamp? TryReadDataStamp(string path)
        {
            try
            {
                return new DataFileStamp(fileServices.File.FileLastModification(path), fileServices.File.FileSize(path));
            }
            catch
            {
                return null;
            }
        }
        /// <summary>
        /// Copies the Data entries under a read lock, then reads the files without holding it. Each
        /// file whose stamp changed is parsed again. Returns true and raises FilesChanged once if
        /// any entry was updated.
        /// </summary>
        public async Task<bool> RevalidateDataFilesAsync()
        {
            List<FileWorkInfo> dataFiles;
            filesLock.EnterReadLock();
            try { dataFiles = Files.Where(f => f != null && f.Type == FileWorkType.Data).ToList(); }
            finally { filesLock.ExitReadLock(); }

            bool changed = false;
            foreach (var info in dataFiles)
            {
                string path = info.GetPathFile();
                if (!File.Exists(path))
                {
                    // Missing files keep their old points and stamp, so they are checked again
                    // next time.
                    continue;
                }
                var current = TryReadDataStamp(path);
                // A null stamp means the file could not be read now, so it is skipped. An equal
                // stamp means the same time and size, for example (t1, 1200) against (t1, 1200),
                // so nothing is re-read.
                if (current == null || current == info.DataStamp)
                {
                    continue;
                }
                var (xs, ys, _, errors) = await DataTXTProcess.ReadXYEAsync(await fileServices.Text.ReadTXTAsync(path));
                // A null error list counts as a failure as well.
                if (errors?.Count == 0)
                {
                    info.SetData(xs, ys);
                }
                else
                {
                    // A parse failure clears the points but still stores the new stamp, so the
                    // file is not re-read until it changes again.
                    info.SetData(Array.Empty<double>(), Array.Empty<double>());
                }
                info.DataStamp = current;
                changed = true;
            }
            if (changed)
            {
                RaiseFilesChanged();
            }
            return changed;
        }

        /// <summary>
        /// Returns the problem messages, a Pelrenia text with the problems as comment lines
        /// followed by one phase per crystal, and the crystals read. For empty text it returns one
        /// message with a null text and a null crystal list.
        /// </summary>
        public async Task<(List<string> errorList, string resultTxt, List<DBCrystal> crystalList)> CIFCellProcess(string file)
        {
            var cifText = await fileServices.Text.ReadTXTAsync(file);
            if (string.IsNullOrWhiteSpace(cifText))
            {
                return (new List<string> { "texto vazio" }, null, null);
            }
            var crystalList = new List<DBCrystal>();


            // Fills crystalList and returns the problems found, which may be null.
            var result = CifMethods.GetCrystalInfoFromCIF(cifText, crystalList);
            string resultTXT = string.Empty;
            if (result?.Count > 0)
            {
                resultTXT += $"//PROBLEM importing cell from file:" + Environment.NewLine;
                for (int i = 0; i < result?.Count; i++)
                {
                    resultTXT += "//" + result[i] + Environment.NewLine;
                }

            }
            // The i == 0 flag tells the builder which crystal comes first in the combined text.
            for (int i = 0; i < crystalList?.Count; i++)
            {
                try
                {
                    // Each crystal is written as a phase (Phase, Scale, Cell and atoms), as My Crystals and COD
                    // write theirs; identifiers are made unique against the text built so far, so several
                    // phases from one CIF do not clash in the combined text.
                    resultTXT = CrystalPelreniaTextBuilder.Append(resultTXT, crystalList[i], i == 0, pelreniaTextServices);
                }
                catch (Exception ex)
                {
                    resultTXT += "//PROBLEM importing cell from file:" + Environment.NewLine;
                    resultTXT += "//" + ex.Message + Environment.NewLine;
                    // Created on demand, because the parser may have returned null.
                    result ??= new List<string>();
                    result.Add(ex.Message);
                }
            }

            return (result, resultTXT, crystalList);
        }

        /// <summary>
        /// Returns true only when the text parsed without errors and gave at least one point. The
        /// stamp is read before the text, so a change made during the read shows up as a newer
        /// stamp on the next revalidation.
        /// </summary>
        private async Task<bool> ProcessXYE(string folderToCopy, string file)
        {
            var stamp = TryReadDataStamp(file);
            var (x, y, _, errors) = await DataTXTProcess.ReadXYEAsync(await fileServices.Text.ReadTXTAsync(file));
            // A text with no point read (prose, notes) is not a data file.
            if (errors?.Count == 0 && x.Length > 0)
            {

                // An import copies the file and hands over the parsed points and stamp. A scan
                // registers the file in place with them.
                if (!isGetWorkFiles)
                {
                    await CopyFileToWorkFolder(folderToCopy, file, FileWorkType.Data, null, data: (x, y, stamp));
                }
                else
                {
                    AddWorkInfoToFilesCore(file, FileWorkType.Data, x, y, stamp);
                }
                return true;
            }
            return false;
        }

        private async Task<bool> ProcessCIF(string folderToCopy, string file, bool isOnlyToClipBoard)
        {
            (List<string> errorList, string resultTxt, List<DBCrystal> crystalList) = await CIFCellProcess(file);

            // A file counts as CIF only if at least one crystal has data and a cell that could be read
            // (a cell tag whose values do not read leaves Lattice null). Otherwise false lets
            // ProcessFileToAdd try the next format.
            if (crystalList != null && crystalList.Any(x => x.DBCrystallographic?.Lattice != null && CrystalMethods.HasAnyData(x)))
            {
                if (!isGetWorkFiles)
                {
                    if (!isOnlyToClipBoard)
                    {
                        await CopyFileToWorkFolder(folderToCopy, file, FileWorkType.CIF, null);
                    }
                    // The clipboard text (the phases, already indented under an Experimental) is sent
                    // even when isOnlyToClipBoard is false, and also when the CIF was not copied
                    // because the user cancelled the replace.
                    await CopyToClipBoard(resultTxt);

                    // Declared phases are keyed by the destination folder, not by the CIF's own
                    // location.
                    RecordDeclaredPhases(folderToCopy, file, crystalList);
                    // persist each phase to the crystal database
                    for (int i = 0; i < crystalList?.Count; i++)
                    {
                        crystalDatabase.AddCifToDatabase(crystalList[i], file);
                    }
                }
                else
                {
                    // A scan only lists the CIF. It sends no clipboard text, records no phases and
                    // makes no database entries.
                    AddWorkInfoToFiles(file, FileWorkType.CIF);
                }
                return true;
            }
            else
            {
                return false;
            }
        }
        /// <summary>
        /// Outside a scan the model text is always sent to the clipboard, whether or not the copy
        /// happened.
        /// </summary>
        private async Task<bool> ProcessSIN(string folderToCopy, string file, bool isOnlyToClipBoard)
        {
            var sinTXT = await fileServices.Text.ReadTXTAsync(file);
            List<Pelrenia.Error> errorList = new();
            // errorList is always new and empty at this point, so every text file that reaches
            // here is accepted as Pelrenia and true is returned.
            if (errorList == null || errorList.Count == 0)
            {
                if (!isGetWorkFiles)
                {
                    if (!isOnlyToClipBoard)
                    {
                        await CopyFileToWorkFolder(folderToCopy, file, FileWorkType.Pelrenia, null);
                    }
                    await CopyToClipBoard(sinTXT);
                }
                else
                {
                    // the work model itself is not imported as a work file
                    FileWorkType type = Path.GetFileName(file).ToUpper() == WorkFileName && !isCustomFolder
                        ? FileWorkType.Hidden
                        : FileWorkType.Pelrenia;
                    AddWorkInfoToFiles(file, type);
                }
                return true;
            }
            else
            {
                return false;
            }
        }


        /// <summary>
        /// Expects an upper-cased name. The options file is always reserved, and the properties
        /// file only outside a custom folder.
        /// </summary>
        private bool IsHiddenReservedWorkFile(string upperFileName)
        {
            return upperFileName == "TelcharOptions.xml".ToUpperInvariant()
                   || (upperFileName == FilePropertiersName && !isCustomFolder);
        }

        /// <summary>
        /// Outside a scan the result is whether the copy happened. During a scan the file is always
        /// registered and true is returned.
        /// </summary>
        private async Task<bool> ProcessFileToInfo(string folderToCopy, string file, FileWorkType? type)
        {
            if (!isGetWorkFiles)
            {
                return await CopyFileToWorkFolder(folderToCopy, file, type, null);
            }
            else
            {
                string upperFileName = Path.GetFileName(file).ToUpper();
                // During a scan, reserved names get type Hidden. A null type becomes Binary.
                FileWorkType resolvedType = IsHiddenReservedWorkFile(upperFileName)
                    ? FileWorkType.Hidden
                    : type.HasValue ? type.Value : FileWorkType.Binary;
                AddWorkInfoToFiles(file, resolvedType);
                return true;
            }
        }

        /// <summary>
        /// Follows the same pattern as ProcessFileToInfo, with the type fixed to ZIP.
        /// </summary>
        public async Task<bool> ProcessZIP(string folderToCopy, string file, bool isOnlyToClipBoard)
        {
            if (!isGetWorkFiles)
            {
                return await CopyFileToWorkFolder(folderToCopy, file, FileWorkType.ZIP, null);
            }
            else
            {
                AddWorkInfoToFiles(file, FileWorkType.ZIP);
                return true;
            }
        }
        /// <returns>true if file was copied</returns>
        private async Task<bool> CopyFileToWorkFolder(string folderToCopy, string fileOrigin, FileWorkType? type, bool? isReplace, (double[] x, double[] y, DataFileStamp? stamp)? data = default)
        {
            var fileNameOrigin = Path.GetFileNameWithoutExtension(fileOrigin);
            var extension = Path.GetExtension(fileOrigin);
            string newFilePath = Path.Combine(folderToCopy, fileNameOrigin + extension);

            if (File.Exists(newFilePath))
            {
                if (isReplace == null)
                {
                    string message;
                    if (type == FileWorkType.Pelrenia && Path.GetFileName(newFilePath).ToUpper() == WorkFileName && !isCustomFolder)
                    {
                        message = "The work already has a model file. Replace it, or keep both with a new name?";
                    }
                    else
                    {
                        message = $"The file \"{fileNameOrigin + extension}\" already exists in the work. Replace it, or keep both with a new name?";
                    }
                    isReplace = await YesNoCancelDialog(message, true);
                }
                if (isReplace == null)
                {
                    return false;
                }
                else if (isReplace == false)
                {
                    // FileNameAvailable supplies an unused path, and the file is copied under that
                    // path instead.
                    newFilePath = fileServices.Name.FileNameAvailable(newFilePath, 'I');
                }
                else if (isReplace == true)
                {
                    // The old entry is removed by case-insensitive path match, so the new
                    // registration does not leave a duplicate.
                    for (int i = 0; i < Files.Count; i++)
                    {
                        if (FilesLockingRead(i).GetPathFile().ToUpper() == newFilePath.ToUpper())
                        {
                            FilesLockingRemoveAt(i);
                            break;
                        }
                    }

                }
            }

            // Blank only if FileNameAvailable returned no path. In that case nothing is copied and
            // false is returned.
            if (!string.IsNullOrWhiteSpace(newFilePath))
            {
                // Four attempts with 100 ms between them. The filter lets the fourth IOException
                // propagate to the caller.
                for (int i = 0; i < 4; i++)
                {
                    try
                    {
                        File.Copy(fileOrigin, newFilePath, true);
                        File.SetCreationTime(newFilePath, File.GetCreationTime(fileOrigin));
                        // Copying the source times makes the copy match the stamp read from the
                        // source, since the size and last write time are equal.
                        // RevalidateDataFilesAsync then does not re-read a freshly copied file.
                        File.SetLastWriteTime(newFilePath, File.GetLastWriteTime(fileOrigin));

                        // Passes the points parsed from the source, so the copied entry is not
                        // parsed a second time.
                        AddWorkInfoToFilesCore(newFilePath, type, data?.x, data?.y, data?.stamp);

                        return true;
                    }
                    catch (IOException) when (i < 3)
                    {
                        Thread.Sleep(100);
                        continue;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Each helper holds filesLock for one list operation and releases it in finally, even when
        /// that operation throws.
        /// </summary>
        public void FilesLockingAdd(FileWorkInfo info)
        {
            filesLock.EnterWriteLock();
            try
            {
                Files.Add(info);
            }
            finally { filesLock.ExitWriteLock(); }
        }

        public void FilesLockingClear()
        {
            filesLock.EnterWriteLock();
            try
            {
                Files.Clear();
            }
            finally { filesLock.ExitWriteLock(); }
        }

        /// <summary>
        /// An index out of range throws from the list while the read lock is held, and the lock is
        /// still released.
        /// </summary>
        public FileWorkInfo FilesLockingRead(int i)
        {
            filesLock.EnterReadLock();
            try
            {
                return Files[i];
            }
            finally { filesLock.ExitReadLock(); }
        }
        public void FilesLockingRemoveIfContain(FileWorkInfo info)
        {
            filesLock.EnterWriteLock();
            try
            {
                Files.RemoveIfContain(info);
            }
            finally { filesLock.ExitWriteLock(); }
        }
        public void FilesLockingRemoveIfContain(FileWorkInfo[] info)
        {
            filesLock.EnterWriteLock();
            try
            {
                Files.RemoveIfContain(info);
            }
            finally { filesLock.ExitWriteLock(); }
        }
        public void FilesLockingRemoveAt(int i)
        {
            filesLock.EnterWriteLock();
            try
            {
                Files.RemoveAt(i);
            }
            finally { filesLock.ExitWriteLock(); }
        }
        /// <summary>
        /// A default ReaderWriterLockSlim does not allow recursion, so taking it again on a thread
        /// that already holds it throws. These helpers must not be called while filesLock is held.
        /// </summary>
        private ReaderWriterLockSlim filesLock = new ReaderWriterLockSlim();


        /// <summary>
        /// Turns imported CIF phases into DeclaredPhase hints and posts them to the session store.
        /// Dropped silently when there is no store.
        /// </summary>
        private void RecordDeclaredPhases(string folderToCopy, string cifFile, List<DBCrystal> crystalList)
        {
            // The injected store is used first, otherwise the locator is tried on each call.
            var target = declaredPhaseStore ?? TryResolveDeclaredPhaseStore();
            if (target == null || crystalList == null || crystalList.Count == 0)
            {
                return;
            }

            // Crystals without crystallographic data or without a name are left out. Source
            // records the CIF's file name after "cif:".
            var phases = crystalList
                .Where(c => c?.DBCrystallographic != null && !string.IsNullOrWhiteSpace(CifMethods.GetCrystalName(c)))
                .Select(c => new DeclaredPhase(
                    Label: CifMethods.GetCrystalName(c),
                    Formula: c.ChemicalFormula,
                    Z: c.DBCrystallographic.Z,
                    Source: "cif:" + Path.GetFileName(cifFile)))
                .ToList();
            if (phases.Count == 0)
            {
                return;
            }

            // Posts all phases from this CIF in one call, under the folder they were imported
            // into.
            target.Upsert(folderToCopy, phases);
        }
    }
}
