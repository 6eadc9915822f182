using Pelrenia.CIF;

namespace Brivirel.Models.Crystals;

/// <summary>
/// Identifiers are read-only here; the full record comes through GetDBCrystal.
/// </summary>
public interface ITrackedCrystal
{
    int IDDictionary { get; }
    int DBCrystalId { get; }

    // Easy access to underlying DBCrystal.
    DBCrystal GetDBCrystal();
}
