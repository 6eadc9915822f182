/*
 * Builds the project, experiment and work tree from folders on disk and keeps titles unique among
 * siblings. GetChildrenInfoFromFolderAsync loads one level at a time: it lists subfolders, builds
 * the matching info objects off the calling thread, then adds them to the parent's Children or to
 * a top-level collection under a lock. VerifyTitle and AvailableTitle rename a clashing item with
 * a numbered variant and persist the result with WriteProperty. Recoverable errors from either
 * path go into one shared static queue.
 */
using BaseLibrary;
using BaseLibrary.DependencyInjection;
using BaseLibrary.General;
using BaseLibrary.Text;
using System.Collections.Concurrent;
using System.Runtime.CompilerServices;

namespace Brivirel.Models.HubWorks
{
    public static class WorkInfoMethods
    {
        /// <summary>
        /// Each distinct main collection instance gets its own lock object, stored weakly so it
        /// lives only as long as that collection; every load into the same collection then locks on
        /// the same object.
        /// </summary>
        private static readonly ConditionalWeakTable<object, object> _mainCollectionLocks = new();
        static object GetMainCollectionLock(IList<WorkInfoBase> mainCollection) =>
            _mainCollectionLocks.GetValue(mainCollection, _ => new object());

        /// <summary>
        /// Shared by every call; WorkInfoBase.CopyAsync also locks on this same queue when it
        /// enqueues.
        /// </summary>
        static Queue<Exception> _exceptions = new Queue<Exception>();
        private static void EnqueueException(Exception ex)
        {
            lock (_exceptions)
                _exceptions.Enqueue(ex);
        }
        public static Queue<Exception> Exceptions
        {
            get
            {
                return _exceptions;
            }
        }


        /// <summary>
        /// Returns the subfolders of folderPath with study folders removed. A blank or missing
        /// path, or a folder that vanishes before listing, yields an empty array; access and I/O
        /// errors are queued and also yield an empty array.
        /// </summary>
        private static string[] GetDirectoriesCarefully(IWorkStorageService workStorage, string folderPath)
        {
            if (string.IsNullOrWhiteSpace(folderPath) || !workStorage.DirectoryExists(folderPath))
                return Array.Empty<string>();

            try
            {
                var directories = workStorage.GetSubdirectories(folderPath);

                // Filtering only happens when a study folder exists, so {A, study, B} becomes {A,
                // B}, while {A, B} is returned as listed.
                if (Array.Exists(directories, StudyFolderName.IsStudyFolder))
                    return Array.FindAll(directories, f => !StudyFolderName.IsStudyFolder(f));
                else
                    return directories;
            }
            catch (DirectoryNotFoundException)
            {
                return Array.Empty<string>();
            }
            catch (UnauthorizedAccessException ex)
            {
                EnqueueException(ex);
                return Array.Empty<string>();
            }
            catch (IOException ex)
            {
                EnqueueException(ex);
                return Array.Empty<string>();
            }
        }

        /// <summary>
        /// Loads only the direct children of parent, not the whole tree. A null parent turns each
        /// folder into a ProjectInfo, a ProjectInfo parent gives ExperimentInfo children and an
        /// ExperimentInfo parent gives WorkInfo children. CopyAsync calls it again for each
        /// experiment when it needs the next level.
        /// </summary>
        public static async Task GetChildrenInfoFromFolderAsync(IList<WorkInfoBase> mainCollection, string folderParent, WorkInfoBase parent, IPoolCodeID poolCodeID, bool isCopying, IWorkStorageService workStorage = null)
        {
            workStorage ??= Locator.ConstantContainer.Resolve<IWorkStorageService>();
            // folderParent is only checked when parent is null, because otherwise
            // parent.GetFolder() supplies the folder.
            if (parent == null)
            {
                if (string.IsNullOrWhiteSpace(folderParent)) throw new Exception("The folderWorks is null");
                if (!workStorage.DirectoryExists(folderParent)) throw new Exception("The folderWorks not exist: " + folderParent);
            }
            if (poolCodeID == null) throw new Exception("The PoolCodeID is null");
            if (parent is WorkInfo)
                return;

            ConcurrentQueue<WorkInfoBase> infosTemp = new ConcurrentQueue<WorkInfoBase>();

            string[] childrenFolders = null;
            if (parent == null)
                childrenFolders = GetDirectoriesCarefully(workStorage, folderParent);
            else
                childrenFolders = GetDirectoriesCarefully(workStorage, parent.GetFolder());

            if (childrenFolders == null || childrenFolders.Length == 0)
                return;

            // Each constructor reads its folder and Info.xml, so construction runs on a pool
            // thread. A recoverable GOSException leaves info null and skips that folder; any other
            // exception propagates to the awaiting caller.
            await Task.Run(() =>
            {
                foreach (string folder in childrenFolders)
                {
                    WorkInfoBase info = null;
                    if (parent == null) //Project
                    {
                        try
                        {
                            info = new ProjectInfo(isCopying, folder);
                        }
                        catch (GOSException err)
                        {
                            // A recoverable GOSException is queued and the loop goes on, and
                            // that folder is skipped.
                            if (err.CanContinue) EnqueueException(err);
                            else throw;
                        }
                        catch (Exception)
                        { throw; }
                    }
                    else if (parent is ProjectInfo) //Experiment
                    {
                        try
                        {
                            info = new ExperimentInfo(isCopying, folder, poolCodeID);
                        }
                        catch (GOSException err)
                        {
                            if (err.CanContinue) EnqueueException(err);
                            else throw;
                        }
                        catch (Exception)
                        { throw; }
                    }
                    else if (parent is ExperimentInfo)
                    {
                        try
                        {
                            info = new WorkInfo(isCopying, folder, poolCodeID);
                        }
                        catch (GOSException err)
                        {
                            if (err.CanContinue) EnqueueException(err);
                            else throw;
                        }
                        catch (Exception)
                        { throw; }
                    }
                    //Work
                    if (info != null) infosTemp.Enqueue(info);
                }
            }).ConfigureAwait(false);

            // While isGetChildren is set, each Add skips the ChildChanged recalculation. Totals
            // are not refreshed here, and CopyAsync follows with UpdateChildrenInfos.
            parent?.OnStartGetChildren();
            if (parent != null)
            {
                // After ConfigureAwait(false) this can run on any thread, so the adds are
                // serialized with other code that locks ChildrenSyncRoot.
                lock (parent.ChildrenSyncRoot)
                {
                    while (infosTemp.TryDequeue(out var info))
                    {
                        try
                        {
                            // The Add raises ChildrenChanged, which sets the child's parent and
                            // detaches it from any other parent.
                            parent.Children.Add(info);
                        }
                        catch (GOSException err)
                        {
                            if (err.CanContinue) EnqueueException(err);
                            else throw;
                        }
                        catch (Exception)
                        { throw; }
                    }
                }
            }
            else if (mainCollection != null)
            {
                var sync = GetMainCollectionLock(mainCollection);
                lock (sync)
                {
                    while (infosTemp.TryDequeue(out var info))
                    {
                        mainCollection.Add(info);
                    }
                }
            }
            parent?.OnFinishGetChildren();
        }
        #region Titles - Parte para forçar cada item a ter a sua titulação
        /// <summary>
        /// A blank title first goes through VerifyPropertiersFile, which can set "RECOVERED" when a
        /// CodeID exists. Siblings are the parent's children, or the pool's objects for top-level
        /// items. mode is passed through unchanged, as 'C' from CopyAsync and 'M' from MoveTo.
        /// </summary>
        public static void VerifyTitle(this WorkInfoBase info, bool isCreatingListVerify = false, char? mode = null)
        {
            if (info == null)
                throw new ArgumentNullException(nameof(info));
            if (string.IsNullOrWhiteSpace(info.Title))
                info.VerifyPropertiersFile(null);
            WorkInfoBase info_Parent = info.GetParent();
            System.Collections.IEnumerable? objectsParent;
            if (info_Parent != null)
                objectsParent = info_Parent.Children;
            else
                objectsParent = info.GetPoolCodeID().Read();
            if (objectsParent == null)
                return;
            AvailableTitle(info, objectsParent, isCreatingListVerify, mode);
        }
        /// <summary>
        /// Procura nos objetos se há algum do mesmo tipo com título igual ao do objeto obj, caso exista, ajusta o título para que ele fique disponível.
        /// </summary>
        /// <param name="obj">Objeto que possui o título a ser verificado</param>
        /// <param name="objects">Lista contendo os objetos a serem verificados</param>
        private static void AvailableTitle(this WorkInfoBase obj, System.Collections.IEnumerable objects, bool isCreatingListVerify, char? mode)
        {
            if (objects == null) throw new ArgumentNullException(nameof(objects));
            string originalTitle = obj.Title.Substring(0);
            // If cleaning leaves nothing, "RECOVERED" becomes the base for the numbered variants.
            originalTitle = FileMethods.CutCharacterFileForbiden(originalTitle, false);
            string newTitle = originalTitle.Substring(0);
            if (string.IsNullOrEmpty(newTitle))
                newTitle = "RECOVERED";
            (string _newTitle, string _notAllowedExpressions) = newTitle.GetNameAndSufixAvailable(mode);
            newTitle = _newTitle;
            string notAllowedExpressions = _notAllowedExpressions;
            int i = 1;
            bool trueOrFalse;
            WorkInfoBase objectDone = null; //Usado se aquele trabalho que possui o nome for o mais antigo e precisa corrigir consultando
            // Each pass stops at the first sibling of exactly the same runtime type whose title
            // equals the candidate, ignoring case. That candidate is then replaced by variant i
            // and the scan restarts. For example, if siblings hold "Scan" and variant 1, "Scan"
            // becomes variant 1 and then variant 2. The loop ends after a full pass with no match.
            do
            {
                bool isTrue = false; //Faz essa variável verdadeira se encontrar itens com o mesmo nome. Se depois for removido, então volta a false, saindo do dowhile!
                foreach (var item in objects)
                {
                    if (item is WorkInfoBase work)
                    {
                        if ((work != obj) && (work.GetType() == obj.GetType()) && (!string.IsNullOrWhiteSpace(work.Title)) && (originalTitle.ToUpper() == work.Title.ToUpper()))
                        {
                            isTrue = true; //só deixa falso se o nome for único!
                            // Only the first clash is kept, which is the sibling holding the
                            // original title.
                            objectDone ??= work;
                            originalTitle = BaseLibrary.Text.TextExtensions.CombineNameAndSufix(newTitle, notAllowedExpressions, i);
                            i++;
                            break;
                        }
                    }
                }
                trueOrFalse = isTrue;
            }
            while (trueOrFalse);
            // No clash and no cleanup change means nothing is written.
            if (originalTitle == obj.Title) return;

            if (objectDone != null)
            {
                // Outside list verification, obj always takes the new title. During list
                // verification, the item whose title changed later gets the numbered title, and a
                // tie goes to obj. For example, if obj changed at 10:00 and the sibling at 10:05,
                // the sibling is renamed.
                if ((!isCreatingListVerify) || (obj.LastTitleChanged >= objectDone.LastTitleChanged))
                {
                    // SetTitleVerifing bypasses the Title setter, so there is no trimming, CodeID
                    // change or pool registration; WriteProperty then saves the title to Info.xml.
                    obj.SetTitleVerifing(originalTitle);
                    obj.WriteProperty();

                }
                else
                {
                    objectDone.SetTitleVerifing(originalTitle);
                    objectDone.WriteProperty();
                }
            }
            else
            {
                // With no clash, the change comes only from character cleanup, the "RECOVERED"
                // fallback or the suffix parsing.
                obj.SetTitleVerifing(originalTitle);
                obj.WriteProperty();
            }
        }
        #endregion
    }
}
