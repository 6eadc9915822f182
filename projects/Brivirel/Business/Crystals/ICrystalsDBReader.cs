using Brivirel.Models.COD;
using Brivirel.Models.Crystals;
using Pelrenia.CIF;

namespace Brivirel.Business.Crystals;

/// <summary>
/// Read-only access to the local SQLite crystal database. The database file
/// path must be set first with <see cref="SetDBFilePath"/>.
/// </summary>
public interface ICrystalsDBReader {
    /// <summary>Selects the SQLite file to read from (may not exist yet).</summary>
    void SetDBFilePath(string dbFilePath);

    /// <summary>Returns every crystal row in the database.</summary>
    DBCrystal[] GetCrystals();

    /// <summary>Returns every element row in the database.</summary>
    DBElement[] GetElements();

    /// <summary>Returns the lightweight rows used to populate the crystal list/cards.</summary>
    DBCrystalToShowInList[] GetCrystalsToShow();

    /// <summary>Returns the crystal row with the given id.</summary>
    /// <param name="id">Primary key of the crystal.</param>
    DBCrystal GetDBCrystal(int id);

    /// <summary>Returns the crystal row with its crystallographic data loaded.</summary>
    /// <param name="idCystal">Primary key of the crystal.</param>
    DBCrystal GetIncludingCrystallographic(int idCystal);

    /// <summary>Returns the crystallographic (space-group) data attached to a crystal.</summary>
    /// <param name="idCystal">Primary key of the owning crystal.</param>
    DBCrystallographic GetCrystallographicOfCrystal(int idCystal);

    /// <summary>Returns the source-database names known to the DB.</summary>
    string[] GetDatabase();

    /// <summary>Returns the complete crystal row.</summary>
    /// <param name="idCystal">Primary key of the crystal.</param>
    DBCrystal GetDBCystalComplete(int idCystal);

    /// <summary>Number of crystal rows matching <paramref name="query"/> (navigator total).</summary>
    long SearchCrystalsToShowCount(CodQuery query);

    /// <summary>One page of list rows for <paramref name="query"/>, ordered by <see cref="CrystalSortColumn"/>.</summary>
    DBCrystalToShowInList[] SearchCrystalsToShowPage(
        CodQuery query, int offset, int pageSize, CrystalSortColumn sort, bool descending);

    /// <summary>
    /// Up to <paramref name="maxCandidates"/> fully hydrated entity rows for
    /// <paramref name="query"/>.
    /// </summary>
    DBCrystal[] SearchMatchCandidates(CodQuery query, int maxCandidates);
}
