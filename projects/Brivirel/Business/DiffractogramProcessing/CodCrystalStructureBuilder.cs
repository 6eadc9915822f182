/*
 * Converts an app-side COD entry into the library's structure entry and passes it to the library
 * builder to get a crystal. A null entry yields null at either step.
 */
using Pelrenia.CIF;
using Brivirel.Models.COD;
using Pelrenia.SearchMatch.Contracts;

namespace Brivirel.Business.DiffractogramProcessing;

public static class CodCrystalStructureBuilder
{
    public static DBCrystal? Build(CodEntry? entry)
    {
        // Returning early means the library builder is never called with a null entry.
        if (entry == null) return null;
        return Pelrenia.SearchMatch.CodCrystalStructureBuilder.Build(ToStructureEntry(entry));
    }

    public static CodStructureEntry? ToStructureEntry(CodEntry? entry)
    {
        if (entry == null)
            return null;
        return new CodStructureEntry(
            entry.File,
            entry.CellLengthA, entry.CellLengthB, entry.CellLengthC, entry.Alpha, entry.Beta, entry.Gamma,
            entry.Z, entry.Vol, entry.Atoms,
            entry.DataBase, entry.Mineral, entry.ChemName, entry.CommonName, entry.Formula,
            entry.SgHall, entry.Sg, entry.SgNumber);
    }
}
