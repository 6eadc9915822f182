using Pelrenia.CIF;

namespace Brivirel.Business.Crystals;

/// <summary>
/// Write access to the local SQLite crystal database.
/// </summary>
public interface ICrystalsDBWriter {
    /// <summary>Adds or updates one crystal row.</summary>
    /// <param name="crystalInfo">The crystal to store.</param>
    void AddOrUpdateToDbCrystal(DBCrystal crystalInfo);

    /// <summary>Adds the given crystal rows.</summary>
    /// <param name="crystalsInfo">The crystals to store.</param>
    void AddToDbCrystal(IEnumerable<DBCrystal> crystalsInfo);

    /// <summary>Deletes a crystal row.</summary>
    /// <param name="crystalInfo">The crystal to delete.</param>
    void DeleteDBCrystal(DBCrystal crystalInfo);

    /// <summary>Deletes several crystal rows.</summary>
    /// <param name="crystalsInfo">Primary keys of the crystals to delete.</param>
    void DeleteDBCrystal(int[] crystalsInfo);

    /// <summary>Updates an existing crystal row.</summary>
    /// <param name="crystalInfo">The crystal to update.</param>
    void UpdateToDbCrystal(DBCrystal crystalInfo);
}
