/*
 * Serializes crystal database work through a task queue and mirrors the listed crystals in a
 * DynamicData cache keyed by IDDictionary. Loading clears the cache, fetches list rows on the
 * queue and turns them into tracked crystals, recording a counter that AddManually continues from.
 * Saving waits for queued work to drain, matches each crystal against the stored ones to sort it
 * into added, updated or skipped, and writes on the queue. It then copies computed values into the
 * matching cached items and reports grouped messages through the progress notifier. Deletes run on
 * the queue before the matching cache keys are removed, and reads and searches are single enqueued
 * calls.
 */
using BaseLibrary;
using BaseLibrary.DependencyInjection;
using BaseLibrary.Text;
using Pelrenia.CIF;
using DynamicData;
using Brivirel.Models.COD;
using Brivirel.Models.Crystals;

namespace Brivirel.Business.Crystals;

public class CrystalsDBBusiness : ICrystalsDBBusiness
{
    private readonly ICrystalsDBAccess crystalsDBAccess;
    private readonly ITaskQueue tasksProcess;
    private readonly ITrackedCrystalFactory crystalFactory;

    /// <summary>
    /// Stays null until SetProgressNotification is called; until then save reports are built but
    /// never delivered.
    /// </summary>
    private IProgress<DBCrystalProgressArgument> notifier;

    /// <summary>
    /// Guards MaxIDInDictionary, which is reset by loading, set by the list transform and
    /// incremented by AddManually, possibly from different threads.
    /// </summary>
    private readonly object lockMaxId = new();
    private int MaxIDInDictionary;

    /// <summary>
    /// Keyed by each item's IDDictionary, so AddOrUpdate with a key already present replaces that
    /// item rather than adding a second one.
    /// </summary>
    public SourceCache<ITrackedCrystal, int> SourceCache { get; } = new((x => x.IDDictionary));

    /// <summary>
    /// Each missing argument falls back to the Locator container, and ArgumentNullException is
    /// thrown only if the container also yields null.
    /// </summary>
    public CrystalsDBBusiness(ICrystalsDBAccess? crystalsDBAccess = null, ITaskQueue? poolTasks = null, ITrackedCrystalFactory? crystalFactory = null)
    {
        this.crystalsDBAccess = crystalsDBAccess ?? Locator.ConstantContainer.Resolve<ICrystalsDBAccess>() ?? throw new ArgumentNullException(nameof(crystalsDBAccess));
        this.tasksProcess = poolTasks ?? Locator.ConstantContainer.Resolve<ITaskQueue>() ?? throw new ArgumentNullException(nameof(poolTasks));
        this.crystalFactory = crystalFactory ?? Locator.ConstantContainer.Resolve<ITrackedCrystalFactory>() ?? throw new ArgumentNullException(nameof(crystalFactory));
    }

    #region to call from outside, they needs asynnchronicity

    public void SetDBFilePath(string dbFilePath)
    {
        this.crystalsDBAccess.SetDBFilePath(dbFilePath);
    }

    public void SetProgressNotification(Progress<DBCrystalProgressArgument> progressNotifier)
    {
        notifier = progressNotifier ?? throw new ArgumentNullException(nameof(progressNotifier));
    }

    /// <summary>
    /// Blocks the calling thread until every task queued so far has finished.
    /// </summary>
    public void WaitTaskAccess()
    {
        this.tasksProcess.WaitAll();
    }

    #endregion


    #region private methods

    /// <summary>
    /// Returns null for null input. The factory receives the whole array plus an index for each
    /// row.
    /// </summary>
    private ITrackedCrystal[] TransformToCrystalToShowInitial(DBCrystalToShowInList[] crystals)
    {
        if (crystals == null)
            return default;

        var cristalsToShow = new ITrackedCrystal[crystals.Length];

        int i = 0;
        for (; i < crystals.Length; i++)
        {
            cristalsToShow[i] = this.crystalFactory.CreateFromList(crystals, i);
        }

        // The loop exits with i equal to the length, so the decrement stores the last index used;
        // for example, 3 rows leave the counter at 2.
        lock (this.lockMaxId)
            this.MaxIDInDictionary = --i;

        return cristalsToShow;
    }

    #endregion

    /// <summary>
    /// Increments the counter and creates the crystal inside one lock, so concurrent calls never
    /// share a number. After loading 3 rows the counter is 2, and the next manual crystal gets 3.
    /// The cache insert happens outside the lock.
    /// </summary>
    public ITrackedCrystal AddManually()
    {
        ITrackedCrystal crystal;

        lock (this.lockMaxId)
        {
            this.MaxIDInDictionary = ++MaxIDInDictionary;
            crystal = this.crystalFactory.CreateManual(new DBCrystal(), this.MaxIDInDictionary);
        }

        this.SourceCache.AddOrUpdate(crystal);

        return crystal;
    }

    /// <summary>
    /// Clears the cache and resets the counter before fetching, so the list is empty while the
    /// query runs. A null or empty result leaves it empty with the counter at 0, and the first
    /// manual add then gets 1.
    /// </summary>
    public async Task LoadCrystalsFromDBToShow()
    {
        this.SourceCache.Clear();

        lock (this.lockMaxId)
            this.MaxIDInDictionary = 0;

        var cristals = await this.tasksProcess.Enqueue(() =>
        {
            return this.crystalsDBAccess.GetCrystalsToShow();
        }).ConfigureAwait(false);

        if (cristals == default || cristals.Length == 0)
            return;

        var cristalsInfo = this.TransformToCrystalToShowInitial(cristals);

        if (cristalsInfo != default)
            this.SourceCache.AddOrUpdate(cristalsInfo);
    }

    /// <summary>
    /// Wraps the single values into one-element arrays. The returned Task hides the
    /// CrystalsSaveOutcome that the shared save path produces.
    /// </summary>
    public Task AddOrUpdateToDB(DBCrystal crystalInfo, string cifFilePath, string crystAlert)
    {
        return this.AddOrUpdateToDB(new[] { crystalInfo }, new[] { cifFilePath }, new[] { crystAlert });
    }

    public Task AddOrUpdateToDB(IEnumerable<DBCrystal> crystals, string[] cifPaths, string[] crystAlerts)
    {
        return this.SaveCoreAsync(crystals, cifPaths, crystAlerts, updateExisting: true);
    }

    public Task<CrystalsSaveOutcome> AddIfNotExistsToDB(DBCrystal crystalInfo, string cifFilePath, string crystAlert)
    {
        return this.AddIfNotExistsToDB(new[] { crystalInfo }, new[] { cifFilePath }, new[] { crystAlert });
    }

    public Task<CrystalsSaveOutcome> AddIfNotExistsToDB(IEnumerable<DBCrystal> crystals, string[] cifPaths, string[] crystAlerts)
    {
        return this.SaveCoreAsync(crystals, cifPaths, crystAlerts, updateExisting: false);
    }

    /// <summary>
    /// Validates the three inputs, then drains pending queued work so the matching step sees
    /// earlier writes. It materializes the enumerable once and runs the database batch on the
    /// queue. After that it enqueues the cache and notification step separately.
    /// </summary>
    private async Task<CrystalsSaveOutcome> SaveCoreAsync(IEnumerable<DBCrystal> crystals, string[] cifPaths, string[] crystAlerts, bool updateExisting)
    {
        if (crystals == null)
            throw new ArgumentNullException(nameof(crystals));
        if (cifPaths == null)
            throw new ArgumentNullException(nameof(cifPaths));
        if (crystAlerts == null)
            throw new ArgumentNullException(nameof(crystAlerts));

        // Awaiting a drain before enqueuing means reads or writes queued earlier are finished
        // before the stored crystals are loaded for matching.
        await this.tasksProcess.WaitAllAsync().ConfigureAwait(false);

        var crystalsArr = crystals.ToArray();
        // Invariant for grouping by index between crystals, cifPaths and crystAlerts
        if (crystalsArr.Length != cifPaths.Length || crystalsArr.Length != crystAlerts.Length)
            throw new ArgumentException("crystals, cifPaths and crystAlerts must have the same length.");

        var (added, updated, skipped) = await this.tasksProcess.Enqueue(() =>
        {
            return this.SaveBatch(crystalsArr, cifPaths, crystAlerts, updateExisting);
        }).ConfigureAwait(false);

        // These counts and the skipped names are taken before ApplySaveResults runs, because that
        // step clears the added and updated queues it receives.
        var addedCount = added.Count;
        var updatedCount = updated.Count;
        var skippedCount = skipped.Count;
        var skippedNames = skipped.Select(s => GetCrystalDisplayName(s.cryst)).ToList();

        await this.tasksProcess.Enqueue(() => this.ApplySaveResults(added, updated)).ConfigureAwait(false);

        return new CrystalsSaveOutcome(addedCount, updatedCount, skippedCount, skippedNames);
    }

    /// <summary>
    /// Falls back in order through mineral name, chemical name, formula, then database plus code.
    /// For example, with no names, Database "COD" and code "9000" give "COD 9000". With nothing
    /// usable it gives "crystal #" followed by the id.
    /// </summary>
    private static string GetCrystalDisplayName(DBCrystal c)
    {
        var name = !string.IsNullOrWhiteSpace(c.MineralName) ? c.MineralName
                 : !string.IsNullOrWhiteSpace(c.ChemicalName) ? c.ChemicalName
                 : !string.IsNullOrWhiteSpace(c.ChemicalFormula) ? c.ChemicalFormula
                 : !string.IsNullOrWhiteSpace(c.DataBaseCode) ? (c.Database + " " + c.DataBaseCode).Trim()
                 : null;

        if (!string.IsNullOrWhiteSpace(name))
            return name;

        return $"crystal #{c.DBCrystalId}";
    }

    /// <summary>
    /// Runs on the task queue. A null crystal is dropped entirely, so it appears in no queue and no
    /// count. New crystals are written in one batch call, and updates are written one by one.
    /// </summary>
    private (Queue<(DBCrystal cryst, string cifPath, string alert)> added,
             Queue<(DBCrystal cryst, string cifPath, string alert)> updated,
             Queue<(DBCrystal cryst, string cifPath, string alert)> skipped) SaveBatch(
        DBCrystal[] crystals, string[] cifPaths, string[] crystAlerts, bool updateExisting)
    {
        var crysAdd = new Queue<(DBCrystal cryst, string cifPath, string alert)>();
        var crysUpdate = new Queue<(DBCrystal cryst, string cifPath, string alert)>();
        var crysSkip = new Queue<(DBCrystal cryst, string cifPath, string alert)>();

        var issInDb = this.IsAlreadyInDb(crystals);

        for (int i = 0; i < crystals.Length; i++)
        {
            var crC = crystals[i];
            if (crC == null) continue;

            var pth = cifPaths[i];
            var aer = crystAlerts[i];

            // A null or empty match array from IsAlreadyInDb means no stored crystal matched, so
            // the crystal is treated as new.
            if (issInDb[i] == null || issInDb[i].Length == 0)
            {
                crysAdd.Enqueue((crC, pth, aer));
            }
            else if (updateExisting)
            {
                // When several stored crystals match, only the first id is taken, so exactly one
                // record is updated.
                crC.DBCrystalId = issInDb[i][0];
                crysUpdate.Enqueue((crC, pth, aer));
            }
            else
            {
                crysSkip.Enqueue((crC, pth, aer));
            }
        }

        if (crysAdd.Count > 0)
        {
            this.crystalsDBAccess.AddToDbCrystal(crysAdd.Select(x => x.cryst).ToArray());
        }

        if (crysUpdate.Count > 0)
        {
            foreach (var u in crysUpdate)
            {
                this.crystalsDBAccess.AddOrUpdateToDbCrystal(u.cryst);
            }
        }

        return (crysAdd, crysUpdate, crysSkip);
    }

    /// <summary>
    /// Index 0 handles updated entries and index 1 handles added ones, so the update report is
    /// always sent before the add report. An empty group is skipped without any report. Both queues
    /// are cleared afterwards.
    /// </summary>
    private void ApplySaveResults(Queue<(DBCrystal cryst, string cifPath, string alert)> added, Queue<(DBCrystal cryst, string cifPath, string alert)> updated)
    {
        for (int isUpdate = 0; isUpdate < 2; isUpdate++)
        {
            var entries = (isUpdate == 0 ? updated : added).ToArray();
            if (entries.Length == 0) continue;

            var update = isUpdate == 0;
            this.PropagateSavedComputedValues(entries);
            this.ReportSaveProgress(entries, update);
        }

        added.Clear();
        updated.Clear();
    }

    /// <summary>
    /// Finds the cached item by DBCrystalId first and falls back to IDDictionary when that key is
    /// positive. SingleOrDefault throws if more than one cached item shares the searched value. The
    /// computed values are applied only to the item's own DBCrystal when it has one.
    /// </summary>
    private void PropagateSavedComputedValues((DBCrystal cryst, string cifPath, string alert)[] entries)
    {
        foreach (var (crystal, _, _) in entries)
        {
            var track = this.SourceCache.Items.SingleOrDefault(x => x.DBCrystalId == crystal.DBCrystalId);

            if(track == default && crystal.IDDictionary > 0)
                track = this.SourceCache.Items.SingleOrDefault(x => x.IDDictionary == crystal.IDDictionary);
            
            if (track != default)
            {
                var cache = track.GetDBCrystal();

                if (cache != null)
                {
                    DBCrystalsMethods.ApplySavedComputedValues(cache, crystal);
                }
            }
        }
    }

    /// <summary>
    /// A fresh argument with empty message and alert queues is built for every call.
    /// </summary>
    private void ReportSaveProgress((DBCrystal cryst, string cifPath, string alert)[] entries, bool isUpdate)
    {
        var operation = isUpdate ? DBCrystalProgressArgument.DBOperations.Update : DBCrystalProgressArgument.DBOperations.Add;
        var arg = new DBCrystalProgressArgument(null, new Queue<string>(), new Queue<string>(), operation);
        BuildProgressMessages(entries, isUpdate, arg);

        if (this.notifier != null)
            this.notifier.Report(arg);
    }

    /// <summary>
    /// Entries are grouped by CIF path. An update that has a file goes to the update list. An entry
    /// with no alert that is not such an update goes to the completed list. An entry with an alert
    /// goes to the alert list, so an updated file with an alert is listed twice. For example, two
    /// added crystals from files, one with an alert, give one "has been added" message and one
    /// "added with alerts" alert.
    /// </summary>
    private static void BuildProgressMessages((DBCrystal cryst, string cifPath, string alert)[] entries, bool isUpdate, DBCrystalProgressArgument arg)
    {
        string comp = string.Empty;
        string alrt = string.Empty;
        string updt = string.Empty;
        int nCrystalComp = 0, nCrystalAlrt = 0, nCrystalUpdt = 0;

        foreach (var grp in entries.GroupBy(x => x.cifPath))
        {
            var arr = grp.ToArray();
            if (arr.Length == 0) continue;

            var cifPath = arr[0].cifPath; // all in group share path
            foreach (var (cryst, _, alert) in arr)
            {
                var stdN = cryst.GetCrystalName();
                var stName = stdN != null ? stdN + " " : string.Empty;

                // Without a path, the entry has no file line and its structure text starts on the
                // same line as the previous entry.
                var hasFile = !cifPath.IsNullOrWhiteSpace();
                var filePrefix = hasFile ? Environment.NewLine + "- file: " + Path.GetFileName(cifPath) : string.Empty;
                var stuInfo = (hasFile ? Environment.NewLine : string.Empty) + " . structure: " + stName;

                var isUpdateCif = isUpdate && hasFile;
                if (isUpdateCif)
                {
                    updt += filePrefix + stuInfo;
                    nCrystalUpdt++;
                }

                if (alert.IsNullOrWhiteSpace())
                {
                    if (!isUpdateCif)
                    {
                        comp += filePrefix + stuInfo;
                        nCrystalComp++;
                    }
                }
                else
                {
                    alrt += filePrefix + stuInfo;
                    nCrystalAlrt++;
                }
            }
        }

        var action = isUpdate ? "updated" : "added";
        if (nCrystalComp != 0)
            comp = (nCrystalComp > 1 ? $"{nCrystalComp} crystal have been {action}: " : "The crystal has been " + action + ": ") + Environment.NewLine + comp;
        
        if (nCrystalUpdt != 0)
        {
            updt = (nCrystalUpdt > 1
                ? "The following CIF files already exist in the internal database and were updated:"
                : "The following CIF file already exists in the internal database and was updated:")
                + Environment.NewLine + updt;
            
            // The update block is placed before any alert entries. If there are no alerts, it is
            // queued as the alert text without the alert header added below.
            alrt = alrt.IsNullOrWhiteSpace() ? updt : updt + Environment.NewLine + Environment.NewLine + alrt;
        }
        
        // Counts above one use the numbered header; exactly one uses the singular sentence.
        if (nCrystalAlrt != 0)
            alrt = (nCrystalAlrt > 1 ? $"{nCrystalAlrt} crystal have been {action} with alerts: " : "The crystal has been " + action + " with alerts: ") + Environment.NewLine + alrt;

        if (!comp.IsNullOrWhiteSpace())
            arg.Messages?.Enqueue(comp);
        
        if (!alrt.IsNullOrWhiteSpace())
            arg.Alerts?.Enqueue(alrt);
    }

    /// <summary>
    /// Loads all stored crystals once and returns one array of matching ids per input, where an
    /// empty array means new. Each item tries, in order, the same object reference, then the same
    /// nonzero DBCrystalId. Next it tries a case-insensitive Database plus DataBaseCode match, and
    /// finally crystallographic equality.
    /// </summary>
    private int[][] IsAlreadyInDb(IReadOnlyList<DBCrystal> crystalInfo)
    {
        var results = new int[crystalInfo.Count][];
        var dbCrystals = this.crystalsDBAccess.GetCrystals();

        for (int i = 0; i < crystalInfo.Count; i++)
        {
            var item = crystalInfo[i];
            if (item == null)
            {
                results[i] = Array.Empty<int>();
                continue;
            }

            // 1. by reference.
            var byRef = dbCrystals.FirstOrDefault(x => ReferenceEquals(x, item));
            if (byRef != null)
            {
                results[i] = new[] { byRef.DBCrystalId };
                continue;
            }

            // 2. by DBCrystalId
            if (item.DBCrystalId != 0 && dbCrystals.Any(x => x.DBCrystalId == item.DBCrystalId))
            {
                results[i] = new[] { item.DBCrystalId };
                continue;
            }

            // 3. by Database and DataBaseCode (cod ID).
            if (!string.IsNullOrWhiteSpace(item.Database) && !string.IsNullOrWhiteSpace(item.DataBaseCode))
            {
                results[i] = dbCrystals
                    .Where(c => c?.Database != null && c.DataBaseCode != null
                                && c.Database.Equals(item.Database, StringComparison.OrdinalIgnoreCase)
                                && c.DataBaseCode.Equals(item.DataBaseCode, StringComparison.OrdinalIgnoreCase))
                    .Select(c => c.DBCrystalId)
                    .ToArray();
                // Continues even when nothing matched, so an item with a database and code is
                // never compared crystallographically.
                continue;
            }

            // 4. by crystallographic with conditions.
            if (item.DBCrystallographic != null && item.DBCrystallographic.SpaceGroupIndex >= 0 && item.DBCrystallographic.Lattice != null)
            {
                if (item.DBCrystallographic.DBAtoms?.Count > 0)
                {
                    results[i] = dbCrystals
                        .Where(c => c?.DBCrystallographic != null && DBCrystalMethods.IsEqual(c.DBCrystallographic, item.DBCrystallographic))
                        .Select(c => c.DBCrystalId)
                        .ToArray();
                    continue;
                }
            }

            results[i] = Array.Empty<int>();
        }

        return results;
    }


    /// <summary>
    /// Writes directly on the queue, skipping the matching step, the cache and the progress
    /// notification.
    /// </summary>
    public async Task AddToDbCrystal(IEnumerable<DBCrystal> crystalsInfo)
    {
        if (crystalsInfo == null)
            throw new ArgumentNullException(nameof(crystalsInfo));

        await this.tasksProcess.Enqueue(() => this.crystalsDBAccess.AddToDbCrystal(crystalsInfo)).ConfigureAwait(false);
    }

    /// <summary>
    /// The cache key is removed only after the queued delete completes, so a failing delete leaves
    /// the cache unchanged.
    /// </summary>
    public async Task DeleteDBCrystal(DBCrystal crystalInfo)
    {
        if (crystalInfo is null)
            throw new ArgumentNullException(nameof(crystalInfo));

        await this.tasksProcess.Enqueue(() => this.crystalsDBAccess.DeleteDBCrystal(crystalInfo)).ConfigureAwait(false);
        this.SourceCache.RemoveKey(crystalInfo.IDDictionary);
    }

    public async Task DeleteDBCrystal(int[] DBCrystalIDs)
    {
        if (DBCrystalIDs == null)
            throw new ArgumentNullException(nameof(DBCrystalIDs));

        await this.tasksProcess.Enqueue(() => this.crystalsDBAccess.DeleteDBCrystal(DBCrystalIDs)).ConfigureAwait(false);
        // Removes every cached item whose DBCrystalId is in the list, including several items
        // sharing one id.
        var arr = this.SourceCache.Items.Where(x => DBCrystalIDs.Contains(x.DBCrystalId)).Select(x => x.IDDictionary).ToArray();
        this.SourceCache.RemoveKeys(arr);
    }

    public Task<DBCrystal> GetDBCrystal(int id)
    {
        return this.tasksProcess.Enqueue(() => this.crystalsDBAccess.GetDBCrystal(id));
    }

    public Task<DBCrystal> GetIncludingCrystallographic(int id)
    {
        return this.tasksProcess.Enqueue(() => this.crystalsDBAccess.GetIncludingCrystallographic(id));
    }

    public Task<DBCrystallographic> GetCrystallographic(int dbCrystalId)
    {
        return this.tasksProcess.Enqueue(() => this.crystalsDBAccess.GetCrystallographicOfCrystal(dbCrystalId));
    }

    /// <summary>
    /// Returns null when the access layer returns null, and otherwise drops null entries.
    /// </summary>
    public Task<string[]> GetDatabases()
    {
        return this.tasksProcess.Enqueue(() =>
        {
            var dbs = this.crystalsDBAccess.GetDatabase();
            if (dbs == null)
                return default;

            return dbs.Where(s => s != null).Cast<string>().ToArray();
        });
    }

    public Task<DBCrystal> GetDBCrystalComplete(int id)
    {
        return this.tasksProcess.Enqueue(() => this.crystalsDBAccess.GetDBCystalComplete(id));
    }

    /// <summary>
    /// The null check runs on the calling thread, so a null query throws immediately instead of
    /// faulting the returned task.
    /// </summary>
    public Task<long> SearchCountAsync(CodQuery query)
    {
        if (query == null)
            throw new ArgumentNullException(nameof(query));

        return this.tasksProcess.Enqueue(() => this.crystalsDBAccess.SearchCrystalsToShowCount(query));
    }

    public Task<DBCrystalToShowInList[]> SearchPageAsync(CodQuery query, int offset, int pageSize, CrystalSortColumn sort, bool descending)
    {
        if (query == null)
            throw new ArgumentNullException(nameof(query));

        return this.tasksProcess.Enqueue(() => this.crystalsDBAccess.SearchCrystalsToShowPage(query, offset, pageSize, sort, descending));
    }

    /// <summary>
    /// The maxCandidates limit is passed through unchecked to the access layer.
    /// </summary>
    public Task<DBCrystal[]> SearchMatchCandidatesAsync(CodQuery query, int maxCandidates)
    {
        if (query == null)
            throw new ArgumentNullException(nameof(query));

        return this.tasksProcess.Enqueue(() => this.crystalsDBAccess.SearchMatchCandidates(query, maxCandidates));
    }
}
