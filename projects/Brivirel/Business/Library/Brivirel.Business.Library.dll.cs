/*
 * Keeps a keyed cache of library entries (projects, experiments and works, three folder levels
 * deep), fills it from a works folder and keeps it current through library events. GetLibrary
 * scans the folder level by level, adds each entry to SourceEnties, reports scan errors and
 * recovered entries through the notifier, then checks titles, duplicate codes and, once per
 * VerifyBak request, backup work files on a background task. ApplyLibraryEvent sends created,
 * moved and trashed events to handlers that turn a path into folder segments under the works root,
 * find or create one entry per segment and refresh the topmost ancestor's child info. The cache is
 * keyed by CodeID, and folder names double as keys in lookups. One shared file reader is used by
 * the search and the backup check, so its path setting and read happen together under fileBakLock.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using DynamicData;
using Brivirel.Models.HubWorks;

namespace Brivirel.Business.Library
{
    public class LibraryWorkBusiness : Brivirel.Business.Library.ILibraryWorkBusiness
    {
        private const byte NotificationWarning = 2;
        private const byte NotificationError = 3;
        /// <summary>
        /// The {0} slot is filled twice with the entry's Type minus "Info", so a "ProjectInfo"
        /// entry yields "The information file of a Project was not found...".
        /// </summary>
        private const string RecoveredMessage = "The information file of a {0} was not found. The {0} has been marked as RECOVERED";
        /// <summary>
        /// Workfile.sin is read back for each work that has Workfile.sin.bak in its folder.
        /// </summary>
        private const string WorkFileName = "Workfile.sin";
        private const string WorkFileBakName = "Workfile.sin.bak";

        private IPoolCodeID poolCode;
        private IProgress<BaseLibrary.GOSNotification> notifier;
        private BaseLibrary.IFileTXTIO fileBakTXTIO;
        private IWorkStorageService workStorage;
        /// <summary>
        /// fileBakTXTIO keeps its path between SetPathFile and ReadTXT. The lock keeps
        /// SearchWorkInFile and the background backup check from changing each other's path between
        /// those two calls.
        /// </summary>
        private readonly object fileBakLock = new object();

        /// <summary>
        /// One-shot flag: GetLibrary clears it before starting the backup check, so one request
        /// runs the check once.
        /// </summary>
        public bool VerifyBak { get; set; }
        /// <summary>
        /// Keyed by CodeID, so AddOrUpdate with an existing code replaces that entry. Find and
        /// EnsureEntry also look up folder names here, which only works where a folder is named by
        /// its code.
        /// </summary>
        public DynamicData.SourceCache<Brivirel.Models.HubWorks.WorkInfoBase, string> SourceEnties { get; } = new SourceCache<WorkInfoBase, string>(x => x.CodeID);

        /// <summary>
        /// Pool and file reader fall back to the container and throw ArgumentNullException if
        /// neither is given. Work storage may stay null here and is resolved on first use.
        /// </summary>
        public LibraryWorkBusiness(Brivirel.Models.HubWorks.IPoolCodeID? pool = null, BaseLibrary.IFileTXTIO? fileBakTXTIO = null, Brivirel.Models.HubWorks.IWorkStorageService? workStorage = null)
        {
            this.workStorage = workStorage;
            poolCode = pool ?? BaseLibrary.DependencyInjection.Locator.ConstantContainer.Resolve<IPoolCodeID>() ?? throw new ArgumentNullException(nameof(pool));
            this.fileBakTXTIO = fileBakTXTIO ?? BaseLibrary.DependencyInjection.Locator.ConstantContainer.Resolve<BaseLibrary.IFileTXTIO>() ?? throw new ArgumentNullException(nameof(fileBakTXTIO));
        }

        /// <summary>
        /// Resolved once and cached in the field. Throws InvalidOperationException when the
        /// container has no registration.
        /// </summary>
        private IWorkStorageService WorkStorage =>
            workStorage ??= BaseLibrary.DependencyInjection.Locator.ConstantContainer.Resolve<IWorkStorageService>()
                ?? throw new InvalidOperationException("IWorkStorageService is not registered.");

        /// <summary>
        /// The three creation kinds share one handler because the entry type comes from the path
        /// depth, not from the kind. Unknown kinds return None and change nothing.
        /// </summary>
        public LibraryEventOutcome ApplyLibraryEvent(Pelrenia.Workspace.LibraryEvent libraryEvent, string worksFolder)
        {
            ArgumentNullException.ThrowIfNull(libraryEvent);
            ArgumentException.ThrowIfNullOrWhiteSpace(worksFolder);

            switch (libraryEvent.Kind)
            {
                case "project_created":
                case "experiment_created":
                case "work_created":
                    return ApplyCreated(libraryEvent, worksFolder);
                case "work_moved":
                    return ApplyMoved(libraryEvent, worksFolder);
                case "work_trashed":
                    return ApplyTrashed(libraryEvent);
                default:
                    return LibraryEventOutcome.None;
            }
        }

        public void SetProgressNotification(System.IProgress<BaseLibrary.GOSNotification>? progressNotifier)
        {
            notifier = progressNotifier;
        }

        /// <summary>
        /// Every term must match somewhere (AND). Text is upper-cased but terms are not, so callers
        /// must pass upper-cased terms. Null or empty searchs returns true. Example: terms
        /// ["ABC","XYZ"] with title "abc run": ABC matches the title, and XYZ must then be found in
        /// the description or a sample, or the result is false.
        /// </summary>
        public bool SearchWork(Brivirel.Models.HubWorks.WorkInfoBase info, string[] searchs)
        {
            if (info == null)
                return false;

            for (int i = 0; i < searchs?.Length; i++)
            {
                string term = searchs[i];
                if (info.Title != null && info.Title.ToUpper().Contains(term))
                    continue;
                if (info.Description != null && info.Description.ToUpper().Contains(term))
                    continue;

                bool foundInSamples = false;
                // Samples are searched only for entries that are WorkInfo but neither ProjectInfo
                // nor ExperimentInfo.
                if (info is not ProjectInfo && info is not ExperimentInfo && info is WorkInfo work && work.RelatedSamples.Count > 0)
                {
                    foreach (SampleInfo sample in work.RelatedSamples)
                    {
                        if (sample.Label.ToUpper().Contains(term) || sample.Description.ToUpper().Contains(term))
                        {
                            foundInSamples = true;
                            break;
                        }
                    }
                }
                if (!foundInSamples)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Reads the named file from the work's folder under the lock and upper-cases it whole.
        /// Every term must be contained. Returns false for a non-work entry, a blank file name, a
        /// failed read or empty text.
        /// </summary>
        public bool SearchWorkInFile(Brivirel.Models.HubWorks.WorkInfoBase info, string pelreniaFileName, string[] searchs)
        {
            if (info is not WorkInfo work || string.IsNullOrWhiteSpace(pelreniaFileName))
                return false;

            string text = null;
            lock (fileBakLock)
            {
                fileBakTXTIO.SetPathFile(Path.Combine(work.GetFolder(), pelreniaFileName));
                if (fileBakTXTIO.ReadTXT())
                    text = fileBakTXTIO.TextResult;
            }
            if (string.IsNullOrWhiteSpace(text))
                return false;

            text = text.ToUpper();
            for (int i = 0; i < searchs?.Length; i++)
            {
                if (!text.Contains(searchs[i]))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Only the cache keys are removed. Unlike ApplyTrashed, the entry is not detached from its
        /// parent and no project info is refreshed.
        /// </summary>
        public void RemoveAndChildren(Brivirel.Models.HubWorks.WorkInfoBase? enty)
        {
            // The entry and all its descendants are collected, so no key of the subtree stays.
            var codes = new List<string>();
            CollectCodes(enty, codes);
            SourceEnties.RemoveKeys(codes);
        }

        public async System.Threading.Tasks.Task GetLibrary(string folderWorks)
        {
            var list = new List<WorkInfoBase>();
            // The first scan fills the list with top-level entries only. Each one's children are
            // loaded by the later scans that pass the entry itself.
            await WorkInfoMethods.GetChildrenInfoFromFolderAsync(list, folderWorks, null, poolCode, false, null);
            // The scan's errors sit in a shared queue, so it is drained after every scan and each
            // error is reported next to the scan that made it.
            ReportLoadExceptions();

            for (int i = 0; i < list.Count; i++)
            {
                // IsReady is false while the entry's children load and is set true once that scan
                // returns.
                list[i].IsReady = false;
                SourceEnties.AddOrUpdate(list[i]);
                await WorkInfoMethods.GetChildrenInfoFromFolderAsync(null, null, list[i], poolCode, false, null);
                list[i].IsReady = true;
                ReportLoadExceptions();
            }

            // Second pass: by now every project has its experiments. Each experiment is scanned
            // for its works, and both levels are added to the cache.
            for (int i = 0; i < list.Count; i++)
            {
                WorkInfoBase project = list[i];
                if (project.IsRecupered)
                    notifier?.Report(new BaseLibrary.GOSNotification(string.Format(RecoveredMessage, project.Type.Replace("Info", "")), NotificationWarning, null));

                for (int j = 0; j < project.Children?.Count; j++)
                {
                    WorkInfoBase child = project.Children[j];
                    SourceEnties.AddOrUpdate(child);
                    if (child.IsRecupered)
                        notifier?.Report(new BaseLibrary.GOSNotification(string.Format(RecoveredMessage, child.Type.Replace("Info", "")), NotificationWarning, null));

                    child.IsReady = false;
                    await WorkInfoMethods.GetChildrenInfoFromFolderAsync(null, null, child, poolCode, false, null);
                    child.IsReady = true;
                    ReportLoadExceptions();

                    for (int k = 0; k < child.Children?.Count; k++)
                    {
                        WorkInfoBase grandChild = child.Children[k];
                        // Null grandchildren are skipped rather than added under an empty key.
                        if (grandChild == null)
                            continue;
                        // A work is read whole with its experiment's scan: it is ready (the page shows a loading ring for one that is not).
                        grandChild.IsReady = true;
                        SourceEnties.AddOrUpdate(grandChild);
                        if (grandChild.IsRecupered)
                            notifier?.Report(new BaseLibrary.GOSNotification(string.Format(RecoveredMessage, grandChild.Type.Replace("Info", "")), NotificationWarning, null));
                    }
                }
                // Runs after all levels are loaded, so the project's child info covers the
                // experiments and works just added.
                project.UpdateChildrenInfos();
            }

            VerifyAllTitles(list);
            // Codes are checked only after every entry is loaded, so duplicates across projects
            // are found.
            VerifyAllCodes();
            if (VerifyBak)
            {
                VerifyBak = false;
                // FindTemporaryFiles is not awaited, so GetLibrary can complete before the backup
                // check reports anything.
                FindTemporaryFiles();
            }
        }

        private void ReportLoadExceptions()
        {
            Queue<Exception> exceptions = WorkInfoMethods.Exceptions;
            while (exceptions?.Count > 0)
            {
                Exception exception = exceptions.Dequeue();
                notifier?.Report(new BaseLibrary.GOSNotification(exception.Message, NotificationError, exception));
            }
        }

        /// <summary>
        /// Recurses through each entry's Children and skips null entries. The parameter is a plain
        /// IEnumerable so Children can be passed straight in.
        /// </summary>
        private void VerifyAllTitles(System.Collections.IEnumerable list)
        {
            if (list == null)
                return;

            foreach (WorkInfoBase entry in list)
            {
                if (entry == null)
                    continue;
                WorkInfoMethods.VerifyTitle(entry, true, null);
                VerifyAllTitles(entry.Children);
            }
        }

        private void VerifyAllCodes()
        {
            if (poolCode == null)
                return;

            // Pairs are compared i<j and each matching pair is appended as two items, so
            // duplicates holds pairs at 2n and 2n+1. Example: codes A,B,A give pair (0,2), and
            // only the second item, the one at index 2, gets a new code.
            List<ObjectCodeID> duplicates = null;
            List<ObjectCodeID> codes = poolCode.Read();
            for (int i = 0; i < codes.Count; i++)
            {
                for (int j = i + 1; j < codes.Count; j++)
                {
                    if (codes[i].CodeID == codes[j].CodeID)
                    {
                        duplicates ??= new List<ObjectCodeID>();
                        duplicates.Add(codes[i]);
                        duplicates.Add(codes[j]);
                    }
                }
            }

            if (duplicates?.Count > 0)
            {
                for (int i = 0; i < duplicates.Count / 2; i++)
                {
                    try
                    {
                        duplicates[i * 2 + 1].ChangeCodeID(false);
                    }
                    catch (Exception ex)
                    {
                        // The message is built after the failed change, so it shows the item's
                        // CodeID as it stands after the attempt.
                        notifier?.Report(new BaseLibrary.GOSNotification(string.Format("The code {0} was duplicated and could not be changed", duplicates[i * 2 + 1].CodeID), NotificationError, ex));
                    }
                }
            }
        }

        private async void FindTemporaryFiles()
        {
            // Set before any read so the check's reads run with the StayBak setting off.
            fileBakTXTIO.SetStayBak(false);
            List<WorkInfoBase> infoBak = null;
            List<(WorkInfoBase Work, Exception Error)> infoError = null;

            // Locating and reading the backed-up work files runs on the thread pool. Each read
            // takes the lock because the reader is shared with SearchWorkInFile.
            await Task.Run(() =>
            {
                infoBak = FindWorkWithBak();
                if (infoBak == null || infoBak.Count == 0)
                    return;

                for (int i = 0; i < infoBak.Count; i++)
                {
                    lock (fileBakLock)
                    {
                        fileBakTXTIO.SetPathFile(Path.Combine(infoBak[i].GetFolder(), WorkFileName));
                        if (!fileBakTXTIO.ReadTXT())
                            (infoError ??= new List<(WorkInfoBase Work, Exception Error)>()).Add((infoBak[i], fileBakTXTIO.eRead));
                    }
                }
            });

            if (infoBak == null || infoBak.Count == 0)
                return;
            // Nothing is reported when no work has a backup or every read succeeded.
            if (infoError == null || infoError.Count == 0)
                return;

            // Every failed work's GetAllTreeParent value is joined one per line into a single
            // error notification.
            string works = string.Join("\r\n", infoError.Select(x => x.Work.GetAllTreeParent()));
            notifier?.Report(new BaseLibrary.GOSNotification(
                "The model file of " + Brivirel.Models.Basic.UiText.Count(infoError.Count, "work", null) + " could not be recovered:" + "\r\n" + works,
                NotificationError, null));
        }

        /// <summary>
        /// Checks only WorkInfo entries in the cache. Returns null, not an empty list, when none
        /// has a backup file.
        /// </summary>
        private List<WorkInfoBase> FindWorkWithBak()
        {
            List<WorkInfoBase> worksWithBak = null;
            foreach (WorkInfoBase work in SourceEnties.Items.Where(x => x is WorkInfo))
            {
                if (File.Exists(Path.Combine(work.GetFolder(), WorkFileBakName)))
                    (worksWithBak ??= new List<WorkInfoBase>()).Add(work);
            }
            return worksWithBak;
        }

        private LibraryEventOutcome ApplyCreated(Pelrenia.Workspace.LibraryEvent libraryEvent, string worksFolder)
        {
            if (string.IsNullOrWhiteSpace(libraryEvent.Path))
                return LibraryEventOutcome.None;

            // An event whose code is already cached is a repeat and changes nothing.
            if (!string.IsNullOrWhiteSpace(libraryEvent.Code) && SourceEnties.Lookup(libraryEvent.Code).HasValue)
                return LibraryEventOutcome.None;

            return Load(libraryEvent.Path, worksFolder, out _);
        }

        private LibraryEventOutcome ApplyMoved(Pelrenia.Workspace.LibraryEvent libraryEvent, string worksFolder)
        {
            if (string.IsNullOrWhiteSpace(libraryEvent.Path))
                return LibraryEventOutcome.None;

            // An entry not found by code or old folder name is handled as a creation at the new
            // path.
            WorkInfoBase moved = Find(libraryEvent.Code, libraryEvent.FromPath);
            if (moved == null)
                return Load(libraryEvent.Path, worksFolder, out _);

            // GetDirectoryName gives null for a root path, and then no parent can be placed, so a
            // full reload is asked for.
            string parentFolder = Path.GetDirectoryName(Path.GetFullPath(libraryEvent.Path));
            if (parentFolder == null)
                return LibraryEventOutcome.ReloadRequired;

            // Loading the new parent folder makes sure every entry from the root down to that
            // folder exists before the move.
            LibraryEventOutcome outcome = Load(parentFolder, worksFolder, out WorkInfoBase newParent);
            if (outcome == LibraryEventOutcome.ReloadRequired)
                return outcome;

            // A work is placed only under an experiment. If the parent did not resolve to one but
            // its folder exists, this path cannot place it and asks for a reload.
            if (newParent is not ExperimentInfo)
                return WorkStorage.DirectoryExists(parentFolder) ? LibraryEventOutcome.ReloadRequired : outcome;

            if (moved.Parent == newParent)
                return outcome;

            // The old parent is read first so the root trees of both the old and the new parent
            // get refreshed.
            WorkInfoBase oldParent = moved.Parent;
            newParent.Children.Add(moved);
            SourceEnties.AddOrUpdate(moved);
            UpdateProjectInfos(oldParent);
            UpdateProjectInfos(newParent);
            return LibraryEventOutcome.Changed;
        }

        private LibraryEventOutcome ApplyTrashed(Pelrenia.Workspace.LibraryEvent libraryEvent)
        {
            WorkInfoBase trashed = Find(libraryEvent.Code, libraryEvent.FromPath);
            if (trashed == null)
                return LibraryEventOutcome.None;

            // Codes and parent are read before DetachFromLibrary so the subtree's keys and the
            // former parent are still known after it.
            var codes = new List<string>();
            CollectCodes(trashed, codes);
            WorkInfoBase parent = trashed.Parent;
            trashed.DetachFromLibrary();
            SourceEnties.RemoveKeys(codes);
            UpdateProjectInfos(parent);
            return LibraryEventOutcome.Changed;
        }

        private WorkInfoBase Find(string code, string fromPath)
        {
            // Code lookup comes first. The fallback uses the old folder's name as a key:
            // "C:\Works\P1\E2\" is trimmed and gives "E2".
            if (!string.IsNullOrWhiteSpace(code))
            {
                var byCode = SourceEnties.Lookup(code);
                if (byCode.HasValue)
                    return byCode.Value;
            }

            string folderName = string.IsNullOrWhiteSpace(fromPath) ? null : Path.GetFileName(Path.TrimEndingDirectorySeparator(fromPath));
            if (string.IsNullOrWhiteSpace(folderName))
                return null;

            var byFolder = SourceEnties.Lookup(folderName);
            return byFolder.HasValue ? byFolder.Value : null;
        }

        /// <summary>
        /// Turns the folder into segments under the root, then walks them, finding or creating one
        /// entry per level. Example: root C:\Works and folder C:\Works\P1\E1\W1 give [P1,E1,W1] at
        /// levels 0,1,2 (project, experiment, work). If a folder is missing the walk stops and
        /// entry stays null. ReloadRequired returns at once.
        /// </summary>
        private LibraryEventOutcome Load(string folder, string worksFolder, out WorkInfoBase entry)
        {
            entry = null;
            string root = Path.TrimEndingDirectorySeparator(Path.GetFullPath(worksFolder));
            string[] segments = SegmentsUnder(folder, root);
            if (segments == null)
                return LibraryEventOutcome.None;

            bool changed = false;
            WorkInfoBase parent = null;
            string current = root;
            for (int level = 0; level < segments.Length; level++)
            {
                current = Path.Combine(current, segments[level]);
                LibraryEventOutcome outcome = EnsureEntry(current, segments[level], parent, level, out WorkInfoBase item);
                if (outcome == LibraryEventOutcome.ReloadRequired)
                    return outcome;
                changed |= outcome == LibraryEventOutcome.Changed;
                if (item == null)
                    break;
                parent = item;
                if (level == segments.Length - 1)
                    entry = item;
            }

            // Refreshes the root above the deepest entry reached, which covers every level changed
            // on the way down.
            if (changed)
                UpdateProjectInfos(parent);
            return changed ? LibraryEventOutcome.Changed : LibraryEventOutcome.None;
        }

        private static string[] SegmentsUnder(string folder, string root)
        {
            // A folder on another drive gives a rooted relative path. One outside the root starts
            // with "..", and the root itself gives ".". All three return null.
            string relative = Path.GetRelativePath(root, Path.GetFullPath(folder));
            if (Path.IsPathRooted(relative) || relative == "." || relative == ".."
                || relative.StartsWith(".." + Path.DirectorySeparatorChar, StringComparison.Ordinal))
                return null;

            string[] segments = relative.Split(new[] { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar }, StringSplitOptions.RemoveEmptyEntries);
            // Only depths 1 to 3 map to project, experiment and work, so deeper paths are ignored.
            if (segments.Length < 1 || segments.Length > 3)
                return null;
            return segments;
        }

        /// <summary>
        /// The segment name is used as the code. An existing entry at top level or already under
        /// this parent gives None. One under another parent is attached here and re-added, giving
        /// Changed.
        /// </summary>
        private LibraryEventOutcome EnsureEntry(string folder, string code, WorkInfoBase parent, int level, out WorkInfoBase item)
        {
            var existing = SourceEnties.Lookup(code);
            if (existing.HasValue)
            {
                item = existing.Value;
                if (parent == null || item.Parent == parent)
                    return LibraryEventOutcome.None;
                parent.Children.Add(item);
                SourceEnties.AddOrUpdate(item);
                return LibraryEventOutcome.Changed;
            }

            item = null;
            // A missing folder gives None with a null item, which makes Load stop its walk.
            if (!WorkStorage.DirectoryExists(folder))
                return LibraryEventOutcome.None;

            WorkInfoBase created;
            try
            {
                switch (level)
                {
                    // Projects are built without the code pool. Experiments and works get it.
                    case 0:
                        created = new ProjectInfo(false, folder, null, null, null, null);
                        break;
                    case 1:
                        created = new ExperimentInfo(false, folder, poolCode, null, null, null);
                        break;
                    default:
                        created = new WorkInfo(false, folder, poolCode, null, null, null);
                        break;
                }
            }
            catch (Exception ex) when (ex is BaseLibrary.GOSException || ex is IOException || ex is UnauthorizedAccessException || ex is InvalidOperationException)
            {
                notifier?.Report(new BaseLibrary.GOSNotification(ex.Message, NotificationError, ex));
                return LibraryEventOutcome.ReloadRequired;
            }

            // The new entry is attached to its parent before it enters the cache. It is marked
            // ready here because no later scan runs for it.
            parent?.Children.Add(created);
            created.IsReady = true;
            SourceEnties.AddOrUpdate(created);
            item = created;
            if (created.IsRecupered)
                notifier?.Report(new BaseLibrary.GOSNotification(string.Format(RecoveredMessage, created.Type.Replace("Info", "")), NotificationWarning, null));
            return LibraryEventOutcome.Changed;
        }

        /// <summary>
        /// Pre-order walk: the entry's code comes before its descendants' codes, and blank codes
        /// are skipped. A null entry adds nothing.
        /// </summary>
        private static void CollectCodes(WorkInfoBase entry, List<string> codes)
        {
            if (entry == null)
                return;
            if (!string.IsNullOrWhiteSpace(entry.CodeID))
                codes.Add(entry.CodeID);
            if (entry.Children == null)
                return;
            foreach (WorkInfoBase child in entry.Children)
                CollectCodes(child, codes);
        }

        /// <summary>
        /// Climbs to the topmost ancestor and refreshes its child info: for a work under an
        /// experiment under a project, the project is refreshed. A null entry does nothing.
        /// </summary>
        private static void UpdateProjectInfos(WorkInfoBase entry)
        {
            WorkInfoBase root = entry;
            while (root?.Parent != null)
                root = root.Parent;
            root?.UpdateChildrenInfos();
        }
    }
}
