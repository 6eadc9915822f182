using Brivirel.Models.COD;
using Brivirel.Models.Crystals;
using Pelrenia.CIF;

namespace Brivirel.Business.Crystals;

/// <summary>
/// Database-backed crystal operations: query, load, save and delete rows in the
/// local SQLite crystal database. Callers must <see cref="WaitTaskAccess"/> and
/// set <see cref="SetDBFilePath"/> before use. Search parameters are supplied
/// ready-built (<see cref="CodQuery"/>).
/// </summary>
public interface ICrystalsDBBusiness {
    /// <summary>Number of list rows matching <paramref name="query"/> (navigator total).</summary>
    Task<long> SearchCountAsync(CodQuery query);

    /// <summary>
    /// One page of list rows for <paramref name="query"/>, ordered by
    /// <see cref="CrystalSortColumn"/>.
    /// </summary>
    Task<DBCrystalToShowInList[]> SearchPageAsync(
        CodQuery query, int offset, int pageSize, CrystalSortColumn sort, bool descending);

    /// <summary>
    /// Up to <paramref name="maxCandidates"/> fully hydrated rows for
    /// <paramref name="query"/>.
    /// </summary>
    Task<DBCrystal[]> SearchMatchCandidatesAsync(CodQuery query, int maxCandidates);

    /// <summary>Selects the SQLite file to operate on (may not exist yet).</summary>
    void SetDBFilePath(string dbFilePath);

    /// <summary>Registers the observer for long DB operations.</summary>
    void SetProgressNotification(Progress<DBCrystalProgressArgument> progressNotifier);

    /// <summary>
    /// Blocks until any in-flight database task releases access. Must be called
    /// before database access.
    /// </summary>
    void WaitTaskAccess();

    /// <summary>Loads every row to show in the list/cards from the current DB.</summary>
    Task LoadCrystalsFromDBToShow();

    /// <summary>Adds or updates one crystal.</summary>
    /// <param name="crystalInfo">The crystal to store, with crystallographic/atom data.</param>
    /// <param name="cifFilePath">The CIF file path.</param>
    /// <param name="crystAlert">Optional preparation-alert text; <c>null</c> = none.</param>
    Task AddOrUpdateToDB(DBCrystal crystalInfo, string cifFilePath, string crystAlert);

    /// <summary>
    /// Adds or updates a batch of crystals with their per-crystal CIF paths and alerts.
    /// </summary>
    /// <param name="crystals">Crystals to store.</param>
    /// <param name="cifPaths">CIF file path per crystal (aligned by index), or <c>null</c>.</param>
    /// <param name="crystAlert">Preparation-alert text per crystal (aligned by index), or <c>null</c>.</param>
    Task AddOrUpdateToDB(IEnumerable<DBCrystal> crystals, string[] cifPaths, string[] crystAlert);

    /// <summary>
    /// Adds the crystal only if it is not already in the database and reports
    /// whether it was skipped.
    /// </summary>
    /// <param name="crystalInfo">The crystal to add (no-op if it already exists).</param>
    /// <param name="cifFilePath">eg "1000003.cif".</param>
    /// <param name="crystAlert">Optional preparation-alert text; <c>null</c> = none.</param>
    Task<CrystalsSaveOutcome> AddIfNotExistsToDB(DBCrystal crystalInfo, string cifFilePath, string crystAlert);

    /// <summary>
    /// Adds only crystals that are not already in the database (batch);
    /// reports which were skipped.
    /// </summary>
    /// <param name="crystals">Crystals to add (existing ones are skipped).</param>
    /// <param name="cifPaths">CIF file path per crystal (aligned by index), or <c>null</c>.</param>
    /// <param name="crystAlert">Preparation-alert text per crystal (aligned by index), or <c>null</c>.</param>
    Task<CrystalsSaveOutcome> AddIfNotExistsToDB(
        IEnumerable<DBCrystal> crystals, string[] cifPaths, string[] crystAlert);

    /// <summary>Adds crystal rows.</summary>
    Task AddToDbCrystal(IEnumerable<DBCrystal> crystalsInfo);

    /// <summary>Deletes a crystal row.</summary>
    Task DeleteDBCrystal(DBCrystal crystalInfo);

    /// <summary>Deletes several crystal rows.</summary>
    Task DeleteDBCrystal(int[] crystalsInfo);

    /// <summary>Returns the crystal row with the given id.</summary>
    Task<DBCrystal> GetDBCrystal(int id);

    /// <summary>Returns the crystal row with the given id, including its crystallographic data.</summary>
    Task<DBCrystal> GetIncludingCrystallographic(int id);

    /// <summary>Returns the crystallographic (space-group) data attached to a crystal.</summary>
    /// <param name="dbCrystalId">Id of the owning crystal row.</param>
    Task<DBCrystallographic> GetCrystallographic(int dbCrystalId);

    /// <summary>Returns the source-database names known to the DB.</summary>
    Task<string[]> GetDatabases();

    /// <summary>Returns the complete crystal row.</summary>
    /// <param name="id">Id of the crystal row.</param>
    Task<DBCrystal> GetDBCrystalComplete(int id);

    /// <summary>
    /// Creates and returns a manually added tracked crystal.
    /// </summary>
    ITrackedCrystal AddManually();
}
